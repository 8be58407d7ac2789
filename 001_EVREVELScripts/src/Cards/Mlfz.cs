/*
 * A rare power costing 3 energy that applies Mlfzjn to its owner, with the amount taken from the
 * EVREVEL-Mlxh var: 1 at base and 2 after an upgrade. When the play is enqueued, it places a fire
 * effect on the owner, awaits a cast animation and starts a cast sound; OnPlay itself only applies
 * the power. It cannot be played while any hand card lists Mlcf among its canonical keywords, and
 * its hover tips include Mlfzjn.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Saves.Runs;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.DynamicVars;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using Godot;

namespace EVREVEL.Scripts.Cards
{
    [RegisterCard(typeof(EvrevelCardPool))]
    public class Mlfz : ModCardTemplate
    {
        public Mlfz() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
        {
        }

        private const int energyCost = 3;
        private const CardType type = CardType.Power;
        private const CardRarity rarity = CardRarity.Rare;
        private const TargetType targetType = TargetType.Self;
        private const bool shouldShowInCardLibrary = true;
        /// <summary>
        /// This constant is not read. The applied amount comes from the EVREVEL-Mlxh var.
        /// </summary>
        private const int ApplyAmount = 1;

        [SavedProperty]
        public int SavedMaxUpgradeLevel
        {
            get => _maxUpgradeLevel;
            set => _maxUpgradeLevel = value;
        }

        public override int MaxUpgradeLevel => _maxUpgradeLevel;

        public void SetMaxUpgradeLevel(int value)
        {
            _maxUpgradeLevel = value;
        }
        private int _maxUpgradeLevel = 1;
        /// <summary>
        /// MlxhVar is read back by the key "EVREVEL-Mlxh" in OnPlay and OnUpgrade, so that key must
        /// match.
        /// </summary>
        protected override IEnumerable<DynamicVar> CanonicalVars => new DynamicVar[]
        {
            new MlxhVar(1m)
        };

        public override IEnumerable<CardKeyword> CanonicalKeywords => new[] { MyKeywords.Mltx, MyKeywords.MlJx };

        protected override bool IsPlayable
        {
            get
            {
                // 自身不可打出 当且仅当 手牌中有具有「秘咒·仪式」的卡牌
                if (!base.IsPlayable) return false;
                // Counts cards whose canonical keywords include Mlcf; one such card in hand is
                // enough to make this card unplayable.
                var cardsWithMlcf = PileType.Hand.GetPile(Owner).Cards.Count(card => card.CanonicalKeywords != null && card.CanonicalKeywords.Contains(MyKeywords.Mlcf));
                if (cardsWithMlcf > 0) return false;
                return true;
            }
        }
        /// <summary>
        /// Adds a tooltip for Mlfzjn so the applied power can be read from the card.
        /// </summary>
        protected override IEnumerable<IHoverTip> AdditionalHoverTips => new[]
        {
            HoverTipFactory.FromPower<Mlfzjn>()
        };

        public override CardAssetProfile AssetProfile => new(
            CardImagePath: "res://EVREVEL/ui/cards/mlfz.png",
            FramePath: GetFramePathByType()
        );

        private string GetFramePathByType()
        {
            // type is the constant Power, so the power frame is always returned.
            return type switch
            {
                CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
                CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
                CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
                _ => "res://EVREVEL/ui/kakuang/power.png"
            };
        }

        /// <summary>
        /// 播放施法音效
        /// </summary>
        private void PlayCastSound()
        {
            var audioStream = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mlmfrh.mp3");
            if (audioStream != null)
            {
                var player = new AudioStreamPlayer();
                player.Stream = audioStream;
                // The player removes itself when the clip finishes; nothing is created when the
                // load returns null.
                player.Finished += () => player.QueueFree();
                NCombatRoom.Instance?.AddChildSafely(player);
                player.Play();
            }
        }

        /// <summary>
        /// 播放施法特效、动画和音效
        /// </summary>
        public override async Task OnEnqueuePlayVfx(Creature? target)
        {
            // With no owner creature, the effect, the animation and the sound are all skipped.
            var player = Owner.Creature;
            if (player != null)
            {
                // 播放 fire_burning 特效（覆盖在角色身上）
                var fireVfx = NFireBurningVfx.Create(player);
                if (fireVfx != null)
                {
                    // The effect is added to the combat VFX container only when both the effect
                    // and the combat room exist.
                    NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(fireVfx);
                }

                // 播放施法动画
                await CreatureCmd.TriggerAnim(player, EvrevelCharacter.ResolveAnim(Owner, "cast"), Owner.Character.CastAnimDelay);

                // 播放施法音效
                PlayCastSound();
            }
        }

        protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
        {
            // The amount is the var's base value, so one upgrade raises the applied Mlfzjn from 1
            // to 2.
            await PowerCmd.Apply<Mlfzjn>(
                choiceContext,
                Owner.Creature,
                DynamicVars["EVREVEL-Mlxh"].BaseValue,
                Owner.Creature,
                this
            );
        }

        protected override void OnUpgrade()
        {
            // Raises the var by 1; the energy cost of 3 is left unchanged on upgrade.
            DynamicVars["EVREVEL-Mlxh"].UpgradeValueBy(1m);
        }
    }
}
