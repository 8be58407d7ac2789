/*
 * Automatic token potion used on its owner. It heals 5 and raises max mana by 3, through the Mlyw
 * relic when the owner holds it and through the Mlsmmz power otherwise. It then grants 10 mana:
 * through ManaConstants.GainMana during combat, or into the relic's stored current mana outside
 * combat. An owner without the relic gains no current mana outside combat.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Entities.Potions;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models.Powers;
using STS2RitsuLib.Interop.AutoRegistration;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Relics;
using System.Threading.Tasks;
using STS2RitsuLib.Scaffolding.Content;
using STS2RitsuLib.Combat.SecondaryResources;

namespace EVREVEL.Scripts.Potions;

[RegisterPotion(typeof(EvrevelPotionPool))]
public class Mllyj : ModPotionTemplate
{
    private const int ManaGain = 10;
    private const int MaxManaIncrease = 3;
    private const int HealAmount = 5;
    public override PotionRarity Rarity => PotionRarity.Token;

    public override PotionUsage Usage => PotionUsage.Automatic;

    public override TargetType TargetType => TargetType.Self;

    protected override IEnumerable<DynamicVar> CanonicalVars => [];

    public override PotionAssetProfile AssetProfile =>
        new("res://EVREVEL/ui/potions/mllyj.png",
            "res://EVREVEL/ui/potions/mllyj.png");

    protected override async Task OnUse(PlayerChoiceContext choiceContext, Creature? target)
    {
        // With no owner or owner creature, nothing happens, including the heal.
        if (Owner?.Creature == null) return;

        Player player = Owner;
        Creature creature = player.Creature;
        Mlyw? storageRelic = player.GetRelic<Mlyw>();
        bool isEvrevel = storageRelic != null;

        await CreatureCmd.Heal(creature, HealAmount, true);
        if (isEvrevel)
        {
            storageRelic.AddMaxMana(MaxManaIncrease);
        }
        else
        {
            // A player's first Mlsmmz application starts the stack at 13 (base 10 plus 3); an
            // existing stack only grows by 3.
            int baseMax = creature.HasPower<Mlsmmz>() ? 0 : ManaGain;
            await PowerCmd.Apply<Mlsmmz>(choiceContext, creature, baseMax + MaxManaIncrease, creature, null);
        }

        // Combat counts as active only when the CombatManager instance exists and reports a combat
        // in progress.
        bool isInCombat = MegaCrit.Sts2.Core.Combat.CombatManager.Instance != null && MegaCrit.Sts2.Core.Combat.CombatManager.Instance.IsInProgress;

        if (isInCombat)
        {
            await ManaConstants.GainMana(player, ManaGain);
        }
        else if (isEvrevel)
        {
            storageRelic.AddCurrentMana(ManaGain);
        }
    }
}
