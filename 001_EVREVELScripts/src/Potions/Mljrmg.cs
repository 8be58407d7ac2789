/*
 * Event potion usable on any creature in combat, with one effect for players and another for
 * monsters. On a player it finds the current max mana in the Mlyw relic or, failing that, in the
 * Mlsmmz power stack, and cuts it to 1. Unless Mlcdxnnl or Mlhddlpower is present, it also cuts
 * current mana to 1, and it grants max HP worth twice the max mana removed. On a monster it
 * doubles max HP and applies -10 Strength.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Entities.Potions;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models.Powers;
using STS2RitsuLib.Combat.CardTargeting;
using STS2RitsuLib.Interop.AutoRegistration;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Relics;
using System.Threading.Tasks;
using STS2RitsuLib.Scaffolding.Content;
using STS2RitsuLib.Combat.SecondaryResources;

namespace EVREVEL.Scripts.Potions;

[RegisterPotion(typeof(EvrevelPotionPool))]
public class Mljrmg : ModPotionTemplate
{
    public override PotionRarity Rarity => PotionRarity.Event;

    public override PotionUsage Usage => PotionUsage.CombatOnly;

    public override TargetType TargetType => CustomTargetType.Anyone;

    protected override IEnumerable<DynamicVar> CanonicalVars => [];

    public override PotionAssetProfile AssetProfile =>
        new("res://EVREVEL/ui/potions/mljrmg.png",
            "res://EVREVEL/ui/potions/mljrmg.png");

    protected override async Task OnUse(PlayerChoiceContext choiceContext, Creature? target)
    {
        if (target == null) return;

        if (target.IsPlayer)
        {
            Player? targetPlayer = target.Player;
            if (targetPlayer == null) return;

            Mlyw? storageRelic = targetPlayer.GetRelic<Mlyw>();
            int currentMaxMana;

            if (storageRelic != null)
            {
                currentMaxMana = storageRelic.MaxMana;
            }
            else
            {
                // Without the relic, a player with no positive Mlsmmz stack or with no current
                // mana is left unchanged.
                Mlsmmz? mlsmmzPower = target.GetPower<Mlsmmz>();
                if (mlsmmzPower == null || mlsmmzPower.Amount <= 0) return;
                int mana = SecondaryResourceCmd.Get(targetPlayer, ManaConstants.FullId);
                if (mana <= 0) return;
                currentMaxMana = mlsmmzPower.Amount;
            }

            if (currentMaxMana <= 0) return;

            // Worked example: a max mana of 5 gives reduceAmount 4, which later becomes 8 max HP;
            // a max of 1 gives 0 and no HP gain.
            int reduceAmount = currentMaxMana - 1;

            if (storageRelic != null)
                storageRelic.SetMaxMana(1);
            else
                await PowerCmd.Apply<Mlsmmz>(choiceContext, target, -target.GetPowerAmount<Mlsmmz>() + 1, Owner.Creature, null);

            int currentMana = SecondaryResourceCmd.Get(targetPlayer, ManaConstants.FullId);
            // Either of these powers leaves current mana untouched, even if it now exceeds the new
            // max of 1.
            bool unlimited = target.HasPower<Mlcdxnnl>()
                             || target.HasPower<Mlhddlpower>();
            if (!unlimited && currentMana > 1)
                await SecondaryResourceCmd.Set(targetPlayer, ManaConstants.FullId, 1);

            int maxHpIncrease = reduceAmount * 2;
            if (maxHpIncrease > 0)
            {
                await CreatureCmd.GainMaxHp(target, maxHpIncrease);
            }
        }
        else if (target.IsMonster)
        {
            // Gaining max HP equal to the monster's own MaxHp doubles it, for example 40 becomes
            // 80.
            await CreatureCmd.GainMaxHp(target, target.MaxHp);
            await PowerCmd.Apply<StrengthPower>(choiceContext, target, -10m, Owner.Creature, null);
        }
    }
}
