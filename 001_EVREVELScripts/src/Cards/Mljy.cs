/*
 * Defines a zero-cost, self-targeted status card registered in the status card pool. Playing it
 * heals its owner by HealAmount, then applies one stack of Mlyq to the owner, with the card itself
 * recorded as the source. The heal figure shown on the card and the heal actually done both read
 * HealAmount, so the two stay in step.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.CardPools;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Powers;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(StatusCardPool))]
public class Mljy() : ModCardTemplate(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
{
    #region 参数

    private const int energyCost = 0;
    private const CardType type = CardType.Status;
    private const CardRarity rarity = CardRarity.Ancient;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = true;

    private const int HealAmount = 1;

    #endregion

    /// <summary>
    /// The heal var holds HealAmount for display; OnPlay passes the same HealAmount to
    /// Heal.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars => [new HealVar( HealAmount )];

    /// <summary>
    /// The keyword list is fixed, and OnUpgrade does not touch it, so an upgraded copy keeps all
    /// three keywords.
    /// </summary>
    public override IEnumerable<CardKeyword> CanonicalKeywords =>
    [
        CardKeyword.Exhaust,
        CardKeyword.Ethereal,
        MyKeywords.Yqtx
    ];

    public override CardAssetProfile AssetProfile => new(
        PortraitPath: "res://EVREVEL/ui/cards/mljy.png",
        FramePath: GetFramePathByType());
    
    /// <summary>
    /// Since type is the constant Status, this always yields the skill frame; the null branch is
    /// never reached.
    /// </summary>
    private string GetFramePathByType() => type switch
    {
        CardType.Status => "res://EVREVEL/ui/kakuang/skill.png",
        _ => null
    };

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // The heal is awaited to completion before Mlyq is applied, so the heal always resolves
        // first.
        await CreatureCmd.Heal(Owner.Creature, HealAmount, true);
        await PowerCmd.Apply< Mlyq >( choiceContext, Owner.Creature, 1M, Owner.Creature, this );
    }


    protected override void OnUpgrade()
    {
    }
}
