/*
 * Offers a rest-site option that spends half, rounded up, of the mana stored on the owner's Mlyw
 * relic and lowers the relic's EVREVEL_StoredMlnl1 counter. IsEnabled and OnSelect make the same
 * checks: the relic must be present and its stored mana above zero. A disabled option would
 * therefore also refuse selection. After selection, the local and remote VFX hooks both call
 * PlaySound. They differ in volume, and the remote hook also shakes the owner's character.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Godot;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Entities.RestSite;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.RestSite;
using EVREVEL.Scripts.Relics;

namespace EVREVEL.Scripts.RestSite
{
    public class Mlhdxx : RestSiteOption
    {
        /// <summary>
        /// Shared by all instances; it is loaded once by the first constructor call and reused
        /// after that.
        /// </summary>
        private static Texture2D? _cachedIcon;
        public override string OptionId => "MLHDXX";

        public Mlhdxx(Player owner) : base(owner)
        {
            _cachedIcon ??= GD.Load<Texture2D>("res://images/ui/rest_site/option_mlhdxx.png");
        }

        /// <summary>
        /// Throws rather than returning null when the load did not produce a texture.
        /// </summary>
        public Texture2D Icon => _cachedIcon ?? throw new InvalidOperationException("Failed to load icon for Mlhdxx");

        public override bool IsEnabled
        {
            get
            {
                if (!base.IsEnabled) return false;
                var relic = base.Owner.GetRelic<Mlyw>();
                if (relic == null) return false;
                return relic.StoredCurrentMana > 0;
            }
        }

        public override async Task<bool> OnSelect()
        {
            var relic = base.Owner.GetRelic<Mlyw>();
            if (relic == null) return false;

            int currentMana = relic.StoredCurrentMana;
            if (currentMana <= 0) return false;

            // Rounds half up: 5 stored mana consumes ceil(2.5) = 3 and leaves 2, while 1 consumes
            // 1 and leaves 0.
            int consumeAmount = (int)Math.Ceiling(currentMana * 0.5f);
            if (consumeAmount < 1) consumeAmount = 1;

            relic.StoredCurrentMana -= consumeAmount;

            // Reduced by one only when it is above 1, so this step never takes it below 1.
            if (relic.EVREVEL_StoredMlnl1 > 1)
            {
                relic.EVREVEL_StoredMlnl1 -= 1;
            }

            return true;
        }

        private void PlaySound(float volume = 1.0f)
        {
            var stream = GD.Load<AudioStreamWav>("res://EVREVEL/sounds/psjs.wav");
            if (stream != null)
            {
                var audioPlayer = new AudioStreamPlayer();
                audioPlayer.Stream = stream;
                audioPlayer.VolumeDb = Mathf.LinearToDb(volume);
                // Frees the audio player node once playback ends so repeated selections do not pile up
                // nodes.
                audioPlayer.Finished += () => audioPlayer.QueueFree();
                // With no rest-site room the audio player is never parented, but Play is still called.
                NRestSiteRoom.Instance?.AddChildSafely(audioPlayer);
                audioPlayer.Play();
            }
        }

        public override Task DoLocalPostSelectVfx(CancellationToken ct = default)
        {
            PlaySound(1.0f);
            return Task.CompletedTask;
        }

        public override Task DoRemotePostSelectVfx()
        {
            PlaySound(0.5f);
            // Finds the owner's character among the room's characters; with no room instance,
            // nothing is shaken.
            var selectedChar = NRestSiteRoom.Instance?.Characters.FirstOrDefault(c => c.Player == base.Owner);
            selectedChar?.Shake();
            return Task.CompletedTask;
        }
    }
}
