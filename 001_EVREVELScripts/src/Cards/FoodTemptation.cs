/*
 * An unplayable, Ethereal Status token, registered in the status card pool and shown in the card
 * library, with a portrait and no effects of its own. It has no upgrade levels. Its turn-end hook
 * is switched off, and if it is called it finishes at once without acting.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Cards;
using MegaCrit.Sts2.Core.Models.CardPools;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.Models.Relics;
using MegaCrit.Sts2.Core.Nodes.Cards.Holders;
using MegaCrit.Sts2.Core.ValueProps;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using STS2RitsuLib;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(StatusCardPool))]
public class FoodTemptation : ModCardTemplate
{
    private const int energyCost = -1;
    private const CardType type = CardType.Status;
    private const CardRarity rarity = CardRarity.Token;
    private const TargetType targetType = TargetType.None;
    private const bool shouldShowInCardLibrary = true;

    /// <summary>
    /// False keeps the turn-end-in-hand hook unused, matching the empty OnTurnEndInHand below.
    /// </summary>
    public override bool HasTurnEndInHandEffect => false;

    public override int MaxUpgradeLevel => 0;

    public override IEnumerable<CardKeyword> CanonicalKeywords =>
    [
        CardKeyword.Ethereal,
        CardKeyword.Unplayable
    ];

    public override CardAssetProfile AssetProfile => new(
        PortraitPath: "res://EVREVEL/ui/cards/food_temptation.png");

    public FoodTemptation() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
    {
    }

    /// <summary>
    /// Returns an already completed task, so anything awaiting the hook continues without any game
    /// action.
    /// </summary>
    protected override async Task OnTurnEndInHand(PlayerChoiceContext choiceContext)
    {
        await Task.CompletedTask;
    }
}
