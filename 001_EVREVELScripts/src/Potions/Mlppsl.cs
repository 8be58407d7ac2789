/*
 * Defines an uncommon potion that hits every living enemy. For each one it spawns two impact
 * effects at the enemy's node, deals 20 unpowered damage and applies 6 stacks of Mllxnl, all
 * sourced from the potion's owner. The target argument is not read; the enemy list comes from the
 * owner's combat state. Each enemy's damage and power are awaited before the loop moves on to the
 * next enemy.
 */
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Potions;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Pools;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using System.Linq;

namespace EVREVEL.Scripts.Potions;

[RegisterPotion(typeof(EvrevelPotionPool))]
public class Mlppsl : ModPotionTemplate
{
    private const int DamageAmount = 20;
    private const int BleedAmount = 6;

    public override PotionRarity Rarity => PotionRarity.Uncommon;
    public override PotionUsage Usage => PotionUsage.CombatOnly;
    public override TargetType TargetType => TargetType.AllEnemies;
    
    public override PotionAssetProfile AssetProfile => new(
        ImagePath: "res://EVREVEL/ui/potions/mlppsl.png",
        OutlinePath: "res://EVREVEL/ui/potions/mlppsl.png"
    );

    /// <summary>
    /// Both vars are built from the constants above, which OnUse also uses, so editing a constant
    /// keeps the tooltip numbers and the applied amounts together.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new DamageVar(DamageAmount, ValueProp.Unpowered),
        new PowerVar<Mllxnl>(BleedAmount)
    ];

    protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
    [
        HoverTipFactory.FromPower<Mllxnl>()
    ];

    protected override async Task OnUse(PlayerChoiceContext choiceContext, Creature? target)
    {
        // 对所有敌人造成20伤害并施加6层Mllxnl

        // 检查战斗状态
        var combatState = Owner.Creature.CombatState;
        // Outside combat there is no creature list to draw enemies from, so the potion ends
        // without effect.
        if (combatState == null)
        {
            return;
        }

        var enemies = combatState.Creatures
            .Where(c => c.Side == CombatSide.Enemy && c.IsAlive);

        foreach (var enemy in enemies)
        {
            // Visual effects spawn only when a combat room instance exists and has a node for this
            // enemy; without one, the damage and Mllxnl are still applied.
            var enemyNode = MegaCrit.Sts2.Core.Nodes.Rooms.NCombatRoom.Instance?.GetCreatureNode(enemy);
            if (enemyNode != null)
            {
                var splashVfx = MegaCrit.Sts2.Core.Nodes.Vfx.NSplashVfx.Create(enemyNode.VfxSpawnPosition, new Godot.Color("4488ff"));
                MegaCrit.Sts2.Core.Nodes.Rooms.NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(splashVfx);
                
                var gaseousVfx = MegaCrit.Sts2.Core.Nodes.Vfx.NGaseousImpactVfx.Create(enemyNode.VfxSpawnPosition, new Godot.Color("4488ff"));
                MegaCrit.Sts2.Core.Nodes.Rooms.NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(gaseousVfx);
            }
            
            await CreatureCmd.Damage(choiceContext, enemy, DamageAmount, ValueProp.Unpowered, Owner.Creature);
            await PowerCmd.Apply<Mllxnl>(choiceContext, enemy, BleedAmount, Owner.Creature, null);
        }
    }
}
