/*
 * Defines an uncommon potion that grants extra mana to a targeted player, scaled by how much Mlyq
 * they carry. It acts only if the target player owns at least one of the relics Mfsnfz, Mfsnfzfy,
 * Mfsnfzsj or Mfsnfzsjfy and currently has positive mana. Mana is read from RitsuLib's secondary
 * resource under ManaConstants.FullId.
 */
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Relics;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.Entities.Potions;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.ValueProps;
using STS2RitsuLib.Combat.CardTargeting;
using STS2RitsuLib.Combat.SecondaryResources;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Potions;

[RegisterPotion(typeof(EvrevelPotionPool))]
public class Mlqcys : ModPotionTemplate
{
    public override PotionRarity Rarity => PotionRarity.Uncommon;
    public override PotionUsage Usage => PotionUsage.CombatOnly;
    public override TargetType TargetType => TargetType.AnyPlayer;
    
    public override PotionAssetProfile AssetProfile => new(
        ImagePath: "res://EVREVEL/ui/potions/mlqcys.png",
        OutlinePath: "res://EVREVEL/ui/potions/mlqcys.png"
    );

    protected override IEnumerable<DynamicVar> CanonicalVars => Array.Empty<DynamicVar>();

    protected override async Task OnUse(PlayerChoiceContext choiceContext, Creature? target)
    {
        if (target == null)
        {
            return;
        }

        // Creatures without a Player, such as monsters, are rejected on the next line.
        var targetPlayer = target.Player;

        if (targetPlayer == null) return;

        bool hasRequiredRelic =
            targetPlayer.GetRelic<Mfsnfz>() != null ||
            targetPlayer.GetRelic<Mfsnfzfy>() != null ||
            targetPlayer.GetRelic<Mfsnfzsj>() != null ||
            targetPlayer.GetRelic<Mfsnfzsjfy>() != null;

        if (!hasRequiredRelic) return;

        int curseAmount = target.GetPowerAmount<Mlyq>();
        int currentMana = STS2RitsuLib.Combat.SecondaryResources.SecondaryResourceCmd.Get(targetPlayer, ManaConstants.FullId);

        if (currentMana <= 0) return;

        // Worked example with 4 current mana: 0 Mlyq gives 12, 1 to 4 Mlyq gives 4, and 5 or more
        // leaves gainAmount at 0, so nothing is granted.
        int gainAmount = 0;
        if (curseAmount == 0)
        {
            // 0咒怨：获取当前灵力3倍
            gainAmount = currentMana * 3;
        }
        else if (curseAmount <= 4)
        {
            // 1-4咒怨：获取当前灵力1倍
            gainAmount = currentMana;
        }

        // The gain is added on top of current mana, so in the 0 Mlyq case the player ends at four
        // times the starting amount.
        if (gainAmount > 0)
        {
            await ManaConstants.GainMana(targetPlayer, gainAmount);
        }
    }
}
