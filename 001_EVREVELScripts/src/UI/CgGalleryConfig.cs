/*
 * Holds the lookup from CG index to image resource path, and a control that shows the local
 * player's mana as current/max text. ManaDisplayHandler is set up through Initialize, which stores
 * the label, finds the local player from the run state and hides the parent control. From then on,
 * _Process polls mana every frame, toggles the parent's visibility and rewrites the label only
 * when either number has changed.
 */
using System.Collections.Generic;
using Godot;

namespace EVREVEL.Scripts.UI
{
    public static class CgGalleryConfig
    {
        /// <summary>
        /// Keys are not contiguous: 0–17 and 30–37 exist and 18–29 do not, so callers should test
        /// with HasCg or GetCgPath rather than iterate up to a count.
        /// </summary>
        public static readonly Dictionary<int, string> CgEntries = new()
        {
            { 0, "res://EVREVEL/ui/CG/sjcg00.png" },
            { 1, "res://EVREVEL/ui/CG/sjcg01.png" },
            { 2, "res://EVREVEL/ui/CG/sjcg02.png" },
            { 3, "res://EVREVEL/ui/CG/sjcg03.png" },
            { 4, "res://EVREVEL/ui/CG/sjcg04.png" },
            { 5, "res://EVREVEL/ui/CG/sjcg05.png" },
            { 6, "res://EVREVEL/ui/CG/sjcg06.png" },
            { 7, "res://EVREVEL/ui/CG/sjcg07.png" },
            { 8, "res://EVREVEL/ui/CG/sjcg08.png" },
            { 9, "res://EVREVEL/ui/CG/sjcg09.png" },
            { 10, "res://EVREVEL/ui/CG/sjcg10.png" },
            { 11, "res://EVREVEL/ui/CG/sjcg11.png" },
            { 12, "res://EVREVEL/ui/CG/sjcg12.png" },
            { 13, "res://EVREVEL/ui/CG/sjcg13.png" },
            { 14, "res://EVREVEL/ui/CG/sjcg14.png" },
            { 15, "res://EVREVEL/ui/CG/sjcg15.png" },
            { 16, "res://EVREVEL/ui/CG/sjcg16.png" },
            { 17, "res://EVREVEL/ui/CG/sjcg17.png" },
            { 30, "res://EVREVEL/ui/CG/sjcg30.png" },
            { 31, "res://EVREVEL/ui/CG/sjcg31.png" },
            { 32, "res://EVREVEL/ui/CG/sjcg32.png" },
            { 33, "res://EVREVEL/ui/CG/sjcg33.png" },
            { 34, "res://EVREVEL/ui/CG/sjcg34.png" },
            { 35, "res://EVREVEL/ui/CG/sjcg35.png" },
            { 36, "res://EVREVEL/ui/CG/sjcg36.png" },
            { 37, "res://EVREVEL/ui/CG/sjcg37.png" }
        };

        public static string GetCgPath(int index)
        {
            // Returns null for an index not in the table, such as 20.
            return CgEntries.TryGetValue(index, out var path) ? path : null;
        }

        public static bool HasCg(int index)
        {
            return CgEntries.ContainsKey(index);
        }
    }

    public partial class ManaDisplayHandler : Control
    {
        private Label _label;
        /// <summary>
        /// Both start at -1 so the first non-negative values polled differ from them and the label
        /// gets written.
        /// </summary>
        private int _currentMana = -1;
        private int _currentMaxMana = -1;

        private MegaCrit.Sts2.Core.Entities.Players.Player _localPlayer;
        private Control _rootDisplay;

        public void Initialize(Label label)
        {
            _label = label;
            _label.Text = "0/0";

            // The parent is the control whose visibility and tooltip are managed; the label itself
            // only shows text.
            _rootDisplay = GetParent<Control>();

            var runManager = MegaCrit.Sts2.Core.Runs.RunManager.Instance;
            if (runManager?.DebugOnlyGetState() is { } runState)
            {
                _localPlayer = MegaCrit.Sts2.Core.Context.LocalContext.GetMe(runState);
            }

            // Without a local player, the method returns before enabling processing and leaves the
            // parent's visibility untouched.
            if (_localPlayer == null) return;

            if (_rootDisplay != null)
            {
                // Starts hidden; the first _Process call decides visibility from mana and
                // character.
                _rootDisplay.Visible = false;
                _rootDisplay.TooltipText = "魔力\n魔法少女梅林积攒魔力\n通关普通/精英/BOSS房间时\n分别增涨1/2/3点最大魔力\n小梅林角色跨战斗保留";
                _rootDisplay.MouseFilter = Control.MouseFilterEnum.Stop;
            }

            SetProcess(true);
        }

        public override void _Process(double delta)
        {
            if (_label == null || _localPlayer == null) return;

            int mana = STS2RitsuLib.Combat.SecondaryResources.SecondaryResourceCmd.Get(_localPlayer, ManaConstants.FullId);
            int maxMana = GetCurrentMaxMana();

            bool isEvrevelCharacter = _localPlayer.Character is EvrevelCharacter;
            // Shown to the EvrevelCharacter always, and to other characters only while they hold
            // mana.
            bool shouldBeVisible = (mana > 0) || isEvrevelCharacter;
            if (_rootDisplay != null && _rootDisplay.Visible != shouldBeVisible)
            {
                _rootDisplay.Visible = shouldBeVisible;
            }

            // Rewrites the text only on change, for example going from 3/10 to 4/10, instead of
            // setting the label every frame.
            if (mana != _currentMana || maxMana != _currentMaxMana)
            {
                _currentMana = mana;
                _currentMaxMana = maxMana;
                _label.Text = $"{mana}/{maxMana}";
            }
        }

        private int GetCurrentMaxMana()
        {
            // Falls back to 10 when there is no local player.
            if (_localPlayer == null) return 10;
            return ManaConstants.GetEffectiveMax(_localPlayer);
        }
    }
}
