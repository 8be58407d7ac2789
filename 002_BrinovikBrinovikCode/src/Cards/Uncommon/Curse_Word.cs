/*
 * Skill that first draws cards, 1 at base and 2 upgraded, then applies 1 Weak and 1 Curse_Power to
 * the chosen enemy. Only the draw count scales with upgrading; both debuff amounts are fixed.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Models.Powers;
using Brinovik.BrinovikCode.Powers;

namespace Brinovik.BrinovikCode.Cards.Uncommon;

/// <summary>
/// 诅咒言语：抽1牌
/// 给目标施加1层虚弱与1层<see cref="Curse_Power"/>。
/// </summary>
public class Curse_Word : BrinovikCard
{
    public Curse_Word() : base(
        cost: 1,
        type: CardType.Skill,
        rarity: CardRarity.Uncommon,
        target: TargetType.AnyEnemy)
    {
    }

    public override string PortraitPath => CardPortrait("CurseWord.png");

    protected override IEnumerable<DynamicVar> CanonicalVars => new DynamicVar[]
    {
        new CardsVar(1)
    };

    protected override IEnumerable<IHoverTip> ExtraHoverTips => new List<IHoverTip>
    {
        HoverTipFactory.FromPower<Curse_Power>(),
        HoverTipFactory.FromPower<WeakPower>()
    };

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // Throws if no enemy was chosen, before anything is drawn.
        System.ArgumentNullException.ThrowIfNull(cardPlay.Target, nameof(cardPlay.Target));

        int drawCount = DynamicVars.Cards.IntValue;
        // Skips the draw call when the count is zero or less.
        if (drawCount > 0)
        {
            // Drawing comes before the debuffs, so the new cards are already in hand when Weak and
            // Curse_Power land.
            await CardPileCmd.Draw(choiceContext, drawCount, Owner);
        }

        await PowerCmd.Apply<WeakPower>(
            choiceContext,
            cardPlay.Target,
            1m,
            Owner.Creature,
            this);

        await PowerCmd.Apply<Curse_Power>(
            choiceContext,
            cardPlay.Target,
            1m,
            Owner.Creature,
            this);
    }

    protected override void OnUpgrade()
    {
        // Raises the Cards variable from 1 to 2; the Weak and Curse_Power amounts stay at 1.
        DynamicVars.Cards.UpgradeValueBy(1m);
    }
}
