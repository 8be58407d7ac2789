/*
 * Exhausting attack that deals 15 damage (20 upgraded), then adds two clones of itself to the
 * owner's draw pile, each shown in a short preview. The clones are the same card type, so they
 * also carry Exhaust and repeat the clone step when played.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Nodes.CommonUi;
using MegaCrit.Sts2.Core.ValueProps;

namespace Brinovik.BrinovikCode.Cards.Uncommon;

/// <summary>
/// 渴求的爱：消耗。伤害 15（升级 20），向抽牌堆加入两张复制。
/// </summary>
public class Craving_For_Love : BrinovikCard
{
    public Craving_For_Love() : base(
        cost: 2,
        type: CardType.Attack,
        rarity: CardRarity.Uncommon,
        target: TargetType.AnyEnemy)
    {
    }

    public override string PortraitPath => CardPortrait("CravingForLove.png");

    protected override IEnumerable<DynamicVar> CanonicalVars => new DynamicVar[]
    {
        new DamageVar(15m, DamageProps.card)
    };

    public override IEnumerable<CardKeyword> CanonicalKeywords => new[]
    {
        CardKeyword.Exhaust
    };

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // Throws when no enemy is chosen, before the animation starts.
        System.ArgumentNullException.ThrowIfNull(cardPlay.Target, nameof(cardPlay.Target));

        await BrinovikAnimHelper.PlayAttackAsync(Owner.Creature, duration: 3f);

        await DamageCmd
            .Attack(DynamicVars.Damage.BaseValue)
            .FromCard(this)
            .Targeting(cardPlay.Target)
            .Execute(choiceContext);

        BrinovikAnimHelper.SwitchToIdle();

        // Fixed at two copies per play; the count is not a variable and is not raised by
        // upgrading.
        for (int i = 0; i < 2; i++)
        {
            var clone = CreateClone();
            var result = await CardPileCmd.AddGeneratedCardToCombat(clone, PileType.Draw, Owner);
            // Each clone gets its own 0.5 second preview as it goes into the draw pile.
            CardCmd.PreviewCardPileAdd(result, duration: 0.5f, CardPreviewStyle.HorizontalLayout);
        }
    }

    protected override void OnUpgrade()
    {
        DynamicVars.Damage.UpgradeValueBy(5m);
    }
}
