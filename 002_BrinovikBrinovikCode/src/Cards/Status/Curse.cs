/*
 * Zero-cost curse that cannot be upgraded and carries Retain and `VirtualImage`. Playing it
 * exhausts one random card from the owner's draw pile, then removes the curse itself from combat.
 * An empty draw pile skips the exhaust, but the curse still leaves combat. Selection draws from
 * the `CombatCardSelection` random stream.
 */
using Godot;
using Brinovik.BrinovikCode.Extensions;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.DevConsole;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Hooks;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Logging;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.PowersByCard;
using MegaCrit.Sts2.Core.MonsterMoves.Intents;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Random;
using MegaCrit.Sts2.Core.ValueProps;
using Brinovik.BrinovikCode;
using Brinovik.BrinovikCode.Extensions;
using RestraintCard = Brinovik.BrinovikCode.Cards.Status.Restraint;

namespace Brinovik.BrinovikCode.Cards.Status;

public class Curse : BrinovikCard
{
    public Curse() : base(0, CardType.Curse,
        CardRarity.Status, TargetType.Self)
    {
    } 
    public override string PortraitPath => CardPortrait("Curse.png");

    /// <summary>
    /// Zero upgrade levels means this card cannot be upgraded.
    /// </summary>
    public override int MaxUpgradeLevel => 0;

    public override IEnumerable<CardKeyword> CanonicalKeywords =>
        new[] { CardKeyword.Retain, BrinovikKeyword.VirtualImage };
        
    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // 1️⃣ 获取抽牌堆（Draw Pile）
        CardPile drawPile = PileType.Draw.GetPile(Owner);

        if (drawPile.Cards.Count > 0)
        {
            // 2️⃣ 随机选择一张牌（只返回 CardModel）
            Rng rng = Owner.RunState.Rng.CombatCardSelection;
            CardModel? cardToExhaust = rng.NextItem(drawPile.Cards);
            if (cardToExhaust != null)
            {
                // 3️⃣ 直接对 CardModel 执行消耗
                await CardCmd.Exhaust(choiceContext, cardToExhaust);
            }
        }
        // Runs whether or not a card was exhausted, so playing the curse always gets rid of it.
        await CardPileCmd.RemoveFromCombat(this);
    }
}
