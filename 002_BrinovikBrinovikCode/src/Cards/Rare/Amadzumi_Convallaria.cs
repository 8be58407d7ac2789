/*
 * Attack card with two damage paths. Playing it runs an attack animation and hits the chosen enemy
 * for `Damage`. While the card lies in its owner's exhaust pile, it also hooks the owner's hand
 * draw. Each time, it deals `EXDamage` to one random hittable enemy, and that damage is
 * unblockable and unpowered.
 */
using Godot;
using Brinovik.BrinovikCode;
using Brinovik.BrinovikCode.Extensions;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.DevConsole;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Hooks;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Logging;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.PowersByCard;
using MegaCrit.Sts2.Core.MonsterMoves.Intents;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.ValueProps;

namespace Brinovik.BrinovikCode.Cards.Rare;

public class Amadzumi_Convallaria : BrinovikCard
{
    public Amadzumi_Convallaria() : base(2, CardType.Attack,
        CardRarity.Rare, TargetType.AnyEnemy) { } 
    public override string PortraitPath => CardPortrait("AmadzumiConvallaria.png");

    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new DamageVar(8, DamageProps.card),
        new DynamicVar("EXDamage", 16)
        
    ];

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // The animation is awaited before the damage so the hit lands after the swing starts; idle
        // is restored only after the attack resolves.
        await BrinovikAnimHelper.PlayAttackAsync(base.Owner.Creature, 3f);
        // Uses the base value of `Damage`, 8 normally or 11 upgraded.
        await DamageCmd.Attack(this.DynamicVars.Damage.BaseValue).FromCard(this).Targeting(cardPlay.Target).Execute(choiceContext);
        BrinovikAnimHelper.SwitchToIdle();
    }
    public override async Task BeforeHandDraw(Player player, PlayerChoiceContext choiceContext, ICombatState combatState)
    {
        CardPile? pile = this.Pile;
        // The hook fires for every player's draw. It is gated to this card's owner and to the card
        // being in the exhaust pile, so a copy in hand, in the draw pile or outside any pile
        // (null) does nothing.
        if (pile != null && pile.Type == PileType.Exhaust && player == Owner)
        {
            IReadOnlyList<Creature> enemies = base.CombatState.HittableEnemies;
            // 如果场上有存活的敌人
            if (enemies.Count > 0)
            {
                // 使用随机数生成器
                var rng = Owner.RunState.Rng.CombatTargets;
                // 从列表中随机选一个作为目标
                var randomTarget = rng.NextItem(enemies);

                // The key "EXDamage" must match the name given in `CanonicalVars`; a mismatch
                // would fail the lookup.
                int exDamage = this.DynamicVars["EXDamage"].IntValue;

                // 发动额外的固定伤害
                await CreatureCmd.Damage(
                    choiceContext, 
                    new Creature[] { randomTarget }, 
                    exDamage, 
                    ValueProp.Unblockable | ValueProp.Unpowered,
                    null, 
                    null
                );
            }
        }
    }


    /// <summary>
    /// Upgraded values: hit 8 becomes 11, exhaust-pile damage 16 becomes 21.
    /// </summary>
    protected override void OnUpgrade()
    {
        base.DynamicVars.Damage.UpgradeValueBy(3);
        base.DynamicVars["EXDamage"].UpgradeValueBy(5);
    }
}
