/*
 * A one-cost uncommon skill that grants energy and applies one stack each of Weak and Vulnerable
 * to every hittable enemy. It also carries a lingering cost once it sits in the exhaust pile.
 * Energy starts at two and upgrading adds one. While the card is in its owner's exhaust pile, its
 * BeforeHandDraw hook adds a Curse card to the bottom of that player's draw pile each time the
 * hook fires, so the penalty repeats for as long as it stays there.
 */
using BaseLib.Abstracts;
using BaseLib.Utils;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Hooks;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.Nodes.Cards;
using MegaCrit.Sts2.Core.Nodes.CommonUi;
using Brinovik.BrinovikCode.Cards.Status;
using static MegaCrit.Sts2.Core.Entities.Cards.CardKeyword;

namespace Brinovik.BrinovikCode.Cards.Uncommon;

public class Reality_Cheat_Code() : BrinovikCard(1, CardType.Skill, CardRarity.Uncommon, TargetType.Self)
{
    public override string PortraitPath => CardPortrait("RealityCheatCode.png");

    protected override IEnumerable<IHoverTip> ExtraHoverTips =>
    [
        HoverTipFactory.FromCard<Curse>()
    ];

    protected override IEnumerable<DynamicVar> CanonicalVars => [
        new EnergyVar(2)
    ];

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // Gain Energy
        int energyGain = DynamicVars.Energy.IntValue;
        await PlayerCmd.GainEnergy(energyGain, Owner);

        // Apply Weak and Vulnerable to ALL enemies

        var enemies = CombatState.HittableEnemies.ToList();
        // The enemies are copied with ToList before the awaited power calls, so the loop walks a
        // fixed snapshot of the enemies present when the card was played.
        foreach (var enemy in enemies)
        {
            await PowerCmd.Apply<WeakPower>(choiceContext, enemy, 1m, Owner.Creature, this);
            await PowerCmd.Apply<VulnerablePower>(choiceContext, enemy, 1m, Owner.Creature, this);
        }
    }

    public override async Task BeforeHandDraw(Player player, PlayerChoiceContext choiceContext, ICombatState combatState)
    {
        // Pile is null when the card belongs to no pile. The owner check keeps the curse from
        // being added on another player's hand draw.
        if (Pile != null && Pile.Type == PileType.Exhaust && player == Owner)
        {
            // Add Curse of Fate to draw pile
            var curse = CombatState.CreateCard<Curse>(Owner);
            // Bottom placement means the curse is drawn last from the current draw pile rather
            // than on the next draw.
            var result = await CardPileCmd.AddGeneratedCardToCombat(curse, PileType.Draw, Owner, CardPilePosition.Bottom);
            CardCmd.PreviewCardPileAdd(result);
        }
    }

    protected override void OnUpgrade()
    {
        DynamicVars.Energy.UpgradeValueBy(1m);
    }
}
