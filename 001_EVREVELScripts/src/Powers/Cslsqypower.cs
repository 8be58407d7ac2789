/*
 * Defines a one-turn buff that gives its owner 2 Mlyq for each Attack the owner's player plays. At
 * the end of the owner's turn it takes back up to one Mlyq per card played and removes itself.
 * AfterCardPlayed adds stacks as cards are played, while BeforeSideTurnEnd counts the turn's plays
 * from the combat history. The two hooks share no field and meet only through the owner's Mlyq
 * amount.
 */
using HarmonyLib;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Context;
using MegaCrit.Sts2.Core.DevConsole;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.CardRewardAlternatives;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Merchant;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.Entities.Relics;
using MegaCrit.Sts2.Core.Entities.Rooms;
using MegaCrit.Sts2.Core.GameActions;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Hooks;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Localization.Formatters;
using MegaCrit.Sts2.Core.Localization.Macros;
using MegaCrit.Sts2.Core.Logging;
using MegaCrit.Sts2.Core.Map;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Cards;
using MegaCrit.Sts2.Core.Models.Monsters;
using MegaCrit.Sts2.Core.Models.Orbs;
using MegaCrit.Sts2.Core.Models.Osty;
using MegaCrit.Sts2.Core.Nodes;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.GodotExtensions;
using MegaCrit.Sts2.Core.Nodes.Rewards;
using MegaCrit.Sts2.Core.Rooms;
using MegaCrit.Sts2.Core.Rooms.Events.Features;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Nodes.Vfx.Backgrounds;
using MegaCrit.Sts2.Core.Nodes.Vfx.Backgrounds.Sky;
using MegaCrit.Sts2.Core.Nodes.Vfx.Particles;
using Cslsqy = EVREVEL.Scripts.Cards.Cslsqy;
using System;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using MegaCrit.Sts2.Core.Combat.History.Entries;

namespace EVREVEL.Scripts.Powers;

[RegisterPower]
public class Cslsqypower : ModPowerTemplate
{
    public override PowerType Type => PowerType.Buff;
    public override PowerStackType StackType => PowerStackType.Single;
    public override PowerAssetProfile AssetProfile => new("res://EVREVEL/ui/powers/mlyqbhpower.png", "res://EVREVEL/ui/powers/mlyqbhpower.png");

    // 玩家打出牌后
    public override async Task AfterCardPlayed(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        if (cardPlay.Card.Owner != Owner.Player) return;
        // Only Attacks count here, while the end-of-turn reduction counts every card the player
        // finished playing this turn.
        if (cardPlay.Card.Type != CardType.Attack) return;

        // 为自己施加 2 层 Mlyq
        await PowerCmd.Apply<Mlyq>(choiceContext, [Owner], 2m, Owner, null, false);
    }

    // 自己回合结束前
    public override async Task BeforeSideTurnEnd(PlayerChoiceContext choiceContext, CombatSide side, IEnumerable<Creature> participants)
    {
        if (side != Owner.Side) return;
        var playedThisTurn = MegaCrit.Sts2.Core.Combat.CombatManager.Instance.History.CardPlaysFinished
            .Count(e => e.HappenedThisTurn(Owner.CombatState) && e.CardPlay.Card.Owner == Owner.Player);
        var currentMlyq = Owner.GetPowerAmount<Mlyq>();
        // Clamped to the current Mlyq so the negative application never asks for more than the
        // owner has. Example: 2 Attacks and 1 Skill give 4 Mlyq; at turn end 3 plays are counted
        // and 3 is removed, leaving 1.
        var reduceAmount = Math.Min(playedThisTurn, currentMlyq);
        if (reduceAmount > 0)
        {
            await PowerCmd.Apply<Mlyq>(choiceContext, [Owner], -reduceAmount, Owner, null, false);
        }
        // Runs each time the owner's side ends its turn, even when nothing was reduced, so the
        // power lasts one turn.
        await PowerCmd.Remove(this);
    }
}
