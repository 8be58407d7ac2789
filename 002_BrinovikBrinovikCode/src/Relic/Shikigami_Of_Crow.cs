/*
 * On the owner's first turn of a combat, applies one stack of Curse_Power to every hittable enemy,
 * with the owner's creature as the source.
 */
using BaseLib.Abstracts;
using BaseLib.Utils;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Relics;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Cards;
using MegaCrit.Sts2.Core.Models.Monsters;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.Nodes;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.CommonUi;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Nodes.Vfx.Backgrounds;
using MegaCrit.Sts2.Core.Nodes.Vfx.Backgrounds.CeremonialBeast;
using MegaCrit.Sts2.Core.Nodes.Vfx.Backgrounds.CrystalSphere;
using MegaCrit.Sts2.Core.Nodes.Vfx.Backgrounds.FallingEmbers;
using MegaCrit.Sts2.Core.ValueProps;
using Brinovik.BrinovikCode.Cards.Token;
using Brinovik.BrinovikCode.Charaters;
using Brinovik.BrinovikCode.Powers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Permissions;
using System.Threading.Tasks;

namespace Brinovik.BrinovikCode.Relic
{
    [Pool(typeof(BrinovikRelicPool))]
    public class Shikigami_Of_Crow : BrinovikRelics
    {
        public override RelicRarity Rarity => RelicRarity.Rare;
        public override string PackedIconPath => "res://Brinovik/Images/Relics/ShikigamiOfCrow.png";
        protected override string PackedIconOutlinePath => "res://Brinovik/Images/Relics/ShikigamiOfCrow.png";
        protected override string BigIconPath => "res://Brinovik/Images/Relics/ShikigamiOfCrow.png";
        /// <summary>
        /// The hover tip explains Curse_Power, the power this relic applies.
        /// </summary>
        protected override IEnumerable<IHoverTip> ExtraHoverTips => new List<IHoverTip>
        {
            HoverTipFactory.FromPower<Curse_Power>(),
        };
        /// <summary>
        /// Acts only when the owner takes part in the starting side turn and their turn number is 1
        /// or below, so enemies are cursed once per combat.
        /// </summary>
        public override async Task BeforeSideTurnStart(PlayerChoiceContext choiceContext, CombatSide side, IReadOnlyList<Creature> participants, ICombatState combatState)
        {
            // 只在玩家方回合开始时触发，且仅限第一回合
            if (participants.Contains(Owner.Creature) && Owner.PlayerCombatState.TurnNumber <= 1)
            {
                Flash();
                // A list copy is taken before any Apply call, so changes to the enemy set during
                // the loop do not change which enemies are visited.
                var enemies = combatState.HittableEnemies.ToList();
                foreach (var enemy in enemies)
                {
                    // One stack per enemy, with the owner's creature as applier and no card
                    // source; each Apply is awaited before the next enemy.
                    await PowerCmd.Apply<Curse_Power>(choiceContext,enemy, 1, Owner.Creature, null);
                }
            }
        }
    }
}
