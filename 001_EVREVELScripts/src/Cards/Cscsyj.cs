/*
 * Defines a 2-cost Ancient Power card that removes copies of Cszz from the owner's draw pile and
 * gives out free cards that carry the Cspy keyword. OnPlay first looks for at least triggerCount
 * Cszz cards. If there are enough, it exhausts that many, picked with the run's shuffle RNG, and
 * adds a Cscsyt to the bottom of the hand. It then generates the BsjsVar count of distinct Cspy
 * cards from the character's unlocked pool, marks each one free and puts it in hand, unless an
 * early return in the first branch ends play. The card is registered to EvrevelCardPool and gated
 * behind an epoch.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Factories;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Saves.Runs;
using EVREVEL.Scripts.DynamicVars;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Timeline;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Cards;
[RegisterCard(typeof(EvrevelCardPool))]
[RequireEpoch(typeof(EVREVELAscensionOneEpoch))]
public class Cscsyj : ModCardTemplate
{
    const int energyCost = 2;
    static readonly CardType type = CardType.Power;
    static readonly CardRarity rarity = CardRarity.Ancient;
    static readonly TargetType targetType = TargetType.Self;
    const bool shouldShowInCardLibrary = true;
    /// <summary>
    /// Used both as the minimum number of Cszz cards needed and as the number exhausted: with 4 in
    /// the draw pile, 3 are exhausted and 1 stays; with 2, none are touched.
    /// </summary>
    const int triggerCount = 3;  // 触发次数，用于展示


    /// <summary>
    /// Reads and writes the same field that MaxUpgradeLevel returns, so a value restored here or
    /// set through SetMaxUpgradeLevel replaces the default of 1.
    /// </summary>
    [SavedProperty]
    public int SavedMaxUpgradeLevel
    {
        get => _maxUpgradeLevel;
        set => _maxUpgradeLevel = value;
    }
    int _maxUpgradeLevel = 1;
    
    public override int MaxUpgradeLevel => _maxUpgradeLevel;
    
    public void SetMaxUpgradeLevel(int value)
    {
        _maxUpgradeLevel = value;
    }

    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new BsjsVar(1)
    ];

    public override IEnumerable<CardKeyword> CanonicalKeywords =>
    [
        MyKeywords.Cspy
    ];

    public override CardAssetProfile AssetProfile =>
        new(
            PortraitPath: "res://EVREVEL/ui/cards/cscsyj.png",
            FramePath: GetFramePathByType(),
            PortraitBorderPath: null,
            BannerTexturePath: null,
            IconTexturePath: null,
            FrameMaterialPath: null,
            OverlayScenePath: "res://EVREVEL/scenes/cards/overlays/cspy.tscn"
        );

    /// <summary>
    /// Always yields the skill frame, because the switch reads a local fixed to Power and not the
    /// class field.
    /// </summary>
    private string GetFramePathByType()
    {
        var type = CardType.Power;
        return type switch
        {
            CardType.Power => "res://EVREVEL/ui/kakuang/skill.png",
            _ => null
        };
    }

    protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
    [
        HoverTipFactory.FromCard<Cscsyt>(),
        HoverTipFactory.FromCard<Cscskc>(),
    ];

    public Cscsyj() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
    {
    }

    /// <summary>
    /// Checks both the canonical and the current keyword lists, and treats a null list as not
    /// containing the keyword.
    /// </summary>
    private static bool HasKeyword(CardModel card, CardKeyword keyword)
    {
        return (card.CanonicalKeywords != null && card.CanonicalKeywords.Contains(keyword))
               || (card.Keywords != null && card.Keywords.Contains(keyword));
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // 效果1: 从抽牌堆选择3张「诫真之锁」，并除去3次
        var drawPile = PileType.Draw.GetPile(Owner);
        // Matches by exact runtime type, so subclasses of Cszz are not counted.
        var cszzCards = drawPile.Cards.Where(c => c.GetType() == typeof(Cszz)).ToList();
        
        if (cszzCards.Count >= triggerCount)
        {
            var rng = Owner.RunState.Rng.Shuffle;
            // Works on a copy so each pick can be removed from it, which keeps the exhausted cards
            // distinct from one another.
            var candidates = cszzCards.ToList();
            for (int i = 0; i < triggerCount; i++)
            {
                var selected = rng.NextItem(candidates);
                if (selected == null)
                {
                    continue;
                }
                candidates.Remove(selected);
                // 对抽牌堆的该牌执行「除去」效果
                await CardCmd.Exhaust(choiceContext, selected);
            }

            // 效果2: 生成「诫真之痛」到手牌堆
            if (CombatState == null)
            {
                // Returning here also skips the Cspy card generation below, which still runs when
                // too few Cszz cards are present.
                return;
            }
            var generatedCard = CombatState.CreateCard<Cscsyt>(Owner);
            if (generatedCard == null)
            {
                return;
            }
            await CardPileCmd.AddGeneratedCardToCombat(generatedCard, PileType.Hand, Owner, CardPilePosition.Bottom);
            await Cmd.Wait(0.5f);
        }

        // 效果3: 生成BsjsVar张带「Cspy」关键词的牌
        var gainCount = (int)DynamicVars["EVREVEL-Bsjs"].BaseValue;
        // The pool is filtered to unlocked cards that pass HasKeyword for Cspy before the factory
        // picks gainCount distinct ones with the combat card generation RNG.
        var generatedCards = CardFactory.GetDistinctForCombat(
            Owner,
            Owner.Character.CardPool.GetUnlockedCards(Owner.UnlockState, Owner.RunState.CardMultiplayerConstraint)
                .Where(c => HasKeyword(c, MyKeywords.Cspy)),
            gainCount,
            Owner.RunState.Rng.CombatCardGeneration
        ).ToList();

        foreach (var generated in generatedCards)
        {
            // 设置免费
            if (generated is Cscslz cscslz)
            {
                cscslz.GrantedFreeByCscsyj = true;
            }
            else if (generated is Csqmtl csqmtl)
            {
                csqmtl.GrantedFreeByCscsyj = true;
            }
            else
            {
                generated.SetToFreeThisTurn();
            }
            await CardPileCmd.AddGeneratedCardToCombat(generated, PileType.Hand, Owner, CardPilePosition.Bottom);
        }
    }

    protected override void OnUpgrade()
    {
        // Raises the generated count from 1 to 2.
        DynamicVars["EVREVEL-Bsjs"].UpgradeValueBy(1m);
    }
}
