/*
 * Event combat-only potion usable on any creature. On a player it raises max mana by 3, through
 * the Mlyw relic or the Mlsmmz power, grants 3 mana, and refreshes the max mana display on each of
 * the four Mfsnfz-family relics the player holds. On a monster it deals unpowered damage equal to
 * the owner's current mana times 3.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Entities.Potions;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.ValueProps;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Cards;
using STS2RitsuLib.Combat.CardTargeting;
using STS2RitsuLib.Interop.AutoRegistration;
using EVREVEL.Scripts.Pools;
using STS2RitsuLib.Relics;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Relics;

using System.Threading.Tasks;
using STS2RitsuLib.Scaffolding.Content;
using STS2RitsuLib.Utils;
using STS2RitsuLib.Combat.SecondaryResources;

namespace EVREVEL.Scripts.Potions;

[RegisterPotion(typeof(EvrevelPotionPool))]
public class Mlmlmg : ModPotionTemplate
{
    private const int DamagePerMana = 3;
    private const int MaxManaIncrease = 3;

    public override PotionRarity Rarity => PotionRarity.Event;

    public override PotionUsage Usage => PotionUsage.CombatOnly;

    public override TargetType TargetType => CustomTargetType.Anyone;

    protected override IEnumerable<DynamicVar> CanonicalVars => [];

    public override PotionAssetProfile AssetProfile =>
        new("res://EVREVEL/ui/potions/mlmlmg.png",
            "res://EVREVEL/ui/potions/mlmlmg.png");

    protected override async Task OnUse(PlayerChoiceContext choiceContext, Creature? target)
    {
        if (target == null) return;

        if (target.IsPlayer)
        {
            Player? targetPlayer = target.Player;
            if (targetPlayer == null) return;

            Mlyw? storageRelic = targetPlayer.GetRelic<Mlyw>();
            if (storageRelic != null)
            {
                storageRelic.AddMaxMana(MaxManaIncrease);
            }
            else
            {
                // The first Mlsmmz application sets the stack to 13 (base 10 plus 3); later ones
                // only add 3.
                int baseMax = target.HasPower<Mlsmmz>() ? 0 : 10;
                await PowerCmd.Apply<Mlsmmz>(choiceContext, target, baseMax + MaxManaIncrease, Owner.Creature, null);
            }
            // Mana is granted only after max mana has been raised.
            await ManaConstants.GainMana(targetPlayer, MaxManaIncrease);
            // Each relic is refreshed only if held; missing ones are skipped by the
            // null-conditional calls.
            Mfsnfz? chargeRelic = targetPlayer.GetRelic<Mfsnfz>();
            chargeRelic?.ReloadMaxManaDisplay();
            Mfsnfzfy? defenseRelic = targetPlayer.GetRelic<Mfsnfzfy>();
            defenseRelic?.ReloadMaxManaDisplay();

            Mfsnfzsj? chargeUpgradedRelic = targetPlayer.GetRelic<Mfsnfzsj>();
            chargeUpgradedRelic?.ReloadMaxManaDisplay();
            Mfsnfzsjfy? defenseUpgradedRelic = targetPlayer.GetRelic<Mfsnfzsjfy>();
            defenseUpgradedRelic?.ReloadMaxManaDisplay();
        }
        else if (target.IsMonster)
        {
            // Damage scales with the potion owner's mana, not with anything on the target monster.
            int ownerMana = SecondaryResourceCmd.Get(Owner, ManaConstants.FullId);
            if (ownerMana > 0)
            {
                // Worked example: 4 owner mana deals 12 damage; with 0 mana the branch above skips
                // the attack entirely.
                int damage = ownerMana * DamagePerMana;
                await CreatureCmd.Damage(choiceContext, target, damage, ValueProp.Unpowered, null);
            }
        }
    }
}
