/*
 * Runs a multi-page event offered while any player is an EvrevelCharacter and the act index is
 * below 3. On start it unlocks an image on the owner's Mlyw relic, if held. The first page offers
 * a 10% max HP raise or a branch that only an EVREVEL owner continues. That branch gives rare card
 * picks, two relics, or both. Taking both opens a last page where 15 stored mana on Mlyw avoids
 * the Mlzzzbj relic and Mlsqsj01 curse; the compromise adds gold but also takes both.
 */
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Events;
using MegaCrit.Sts2.Core.HoverTips;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Assets;
using MegaCrit.Sts2.Core.CardSelection;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Factories;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.CommonUi;
using MegaCrit.Sts2.Core.Runs;

namespace EVREVEL.Scripts.Events;

[RegisterSharedEvent]
public class Mlsysy : ModEventTemplate
{
    public override EventAssetProfile AssetProfile => new(
        Background: "res://EVREVEL/ui/events/mlsysy.png");

    /// <summary>
    /// Compromise reads the gold value through DynamicVars.Gold.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new GoldVar(300),
        new HealVar(10)
    ];

    public override bool IsAllowed(MegaCrit.Sts2.Core.Runs.IRunState? runState)
    {
        // A null run state always hides the event. Otherwise act indices 0, 1 and 2 pass and index
        // 3 fails, as long as at least one player's character is EvrevelCharacter.
        if (runState == null) return false;
        // 控制事件在Mfml角色存在且行动数少于3时显示
        return runState.Players.Any(p => p.Character is EvrevelCharacter) && runState.CurrentActIndex < 3;
    }

    // 解锁圆谷游觉事件背景
    public override async Task AfterEventStarted()
    {
        // Either a null Owner or a missing Mlyw relic skips the unlock.
        var relic = Owner?.GetRelic<Scripts.Relics.Mlyw>();
        relic?.UnlockCg(36);
        // Nothing is awaited before this, so the override completes synchronously.
        await Task.CompletedTask;
    }
    
    protected override IReadOnlyList<EventOption> GenerateInitialOptions()
    {
        // Both options are always listed, so ApplyModel has to recheck the character itself.
        return
        [
            new EventOption(this, EatCake, InitialOptionKey("EAT_CAKE")),
            new EventOption(this, ApplyModel, InitialOptionKey("APPLY_MODEL")),
        ];
    }

    async Task EatCake()
    {
        if (Owner == null) return;

        int currentMaxHp = Owner.Creature.MaxHp;
        // Decimal multiplication followed by an int cast truncates. For example, 75 max HP gives
        // 7.5, which becomes 7, and 9 max HP gives 0.
        int increaseAmount = (int)(currentMaxHp * 0.1m); // 计算 10% 并向下取整

        // When the raise rounds to 0, no gain is issued, but the event still finishes.
        if (increaseAmount > 0)
        {
            // 增加最大生命值
            await CreatureCmd.GainMaxHp(Owner.Creature, increaseAmount);
        }
        SetEventFinished(L10NLookup($"{Id.Entry}.pages.CAKE_EATEN.description"));
    }

    async Task ApplyModel()
    {
        if (Owner == null) return;

        // 检查是否为Mfml角色
        bool isEvrevelCharacter = Owner.Character is EvrevelCharacter;

        // IsAllowed only needs some player to be EVREVEL, so the owner may not be one. In that
        // case the event ends here.
        if (!isEvrevelCharacter)
        {
            SetEventFinished(L10NLookup($"{Id.Entry}.pages.NOT_EVREVEL.description"));
            return;
        }

        // 进入第二阶段
        SetEventState(L10NLookup($"{Id.Entry}.pages.PHASE2.description"), new EventOption[]
        {
            new(this, DailyPhoto, ModOptionKey("PHASE2", "DAILY_PHOTO")),
            new(this, BritishPhoto, ModOptionKey("PHASE2", "BRITISH_PHOTO")),
            new(this, AllRewards, ModOptionKey("PHASE2", "ALL_REWARDS")),
        });
    }

    // 圆谷游觉日常
    async Task DailyPhoto()
    {
        if (Owner == null) return;
        // Only Rare cards from the owner's own character pool qualify.
        CardCreationOptions options = CardCreationOptions.ForNonCombatWithUniformOdds(new[] { Owner.Character.CardPool }, (CardModel c) => c.Rarity == CardRarity.Rare);
        // Five rare rewards are generated and materialised into a list before the selection grid
        // is shown.
        List<CardCreationResult> cards = CardFactory.CreateForReward(Owner, 5, options).ToList();
        // The player picks from the grid, and the selector prefs are built with 2 as their amount.
        IEnumerable<CardModel> selectedCards = await CardSelectCmd.FromSimpleGridForRewards(new BlockingPlayerChoiceContext(), cards, Owner, new CardSelectorPrefs(L10NLookup($"{Id.Entry}.pages.DAILY_PHOTO.selectionPrompt"), 2));
        foreach (CardModel card in selectedCards)
        {
            // Each chosen card is awaited into the deck first, and the result of that add is then
            // previewed.
            CardCmd.PreviewCardPileAdd(await CardPileCmd.Add(card, PileType.Deck), 1.2f, CardPreviewStyle.MessyLayout);
        }
        SetEventFinished(L10NLookup($"{Id.Entry}.pages.DAILY_PHOTO.description"));
    }

    // 圆谷游觉英国
    async Task BritishPhoto()
    {
        if (Owner == null) return;
        // Two pulls are made, and a null pull is skipped, so fewer than two relics can be gained.
        for (int i = 0; i < 2; i++)
        {
            RelicModel relic = RelicFactory.PullNextRelicFromFront(Owner);
            if (relic != null)
            {
                await RelicCmd.Obtain(relic.ToMutable(), Owner);
            }
        }
        SetEventFinished(L10NLookup($"{Id.Entry}.pages.BRITISH_PHOTO.description"));
    }

    // 一切产出
    async Task AllRewards()
    {
        if (Owner == null) return;
        // This repeats DailyPhoto's card step, including its selection prompt key, and then
        // BritishPhoto's relic step.
        CardCreationOptions options = CardCreationOptions.ForNonCombatWithUniformOdds(new[] { Owner.Character.CardPool }, (CardModel c) => c.Rarity == CardRarity.Rare);
        List<CardCreationResult> cards = CardFactory.CreateForReward(Owner, 5, options).ToList();
        IEnumerable<CardModel> selectedCards = await CardSelectCmd.FromSimpleGridForRewards(new BlockingPlayerChoiceContext(), cards, Owner, new CardSelectorPrefs(L10NLookup($"{Id.Entry}.pages.DAILY_PHOTO.selectionPrompt"), 2));
        foreach (CardModel card in selectedCards)
        {
            CardCmd.PreviewCardPileAdd(await CardPileCmd.Add(card, PileType.Deck), 1.2f, CardPreviewStyle.MessyLayout);
        }
        for (int i = 0; i < 2; i++)
        {
            RelicModel relic = RelicFactory.PullNextRelicFromFront(Owner);
            if (relic != null)
            {
                await RelicCmd.Obtain(relic.ToMutable(), Owner);
            }
        }
        // Unlike the other rewards, this one keeps the event open and moves it to the third page.
        SetEventState(L10NLookup($"{Id.Entry}.pages.PHASE3.description"), new EventOption[]
        {
            new(this, DefeatCultist, ModOptionKey("PHASE3", "DEFEAT_CULTIST")),
            new(this, Compromise, ModOptionKey("PHASE3", "COMPROMISE")),
        });
    }

    async Task DefeatCultist()
    {
        if (Owner == null) return;
        var storageRelic = Owner.GetRelic<Scripts.Relics.Mlyw>();
        // The check is inclusive. With 15 stored mana the balance drops to 0, while 14 falls to
        // the fail branch.
        if (storageRelic != null && storageRelic.StoredCurrentMana >= 15)
        {
            storageRelic.StoredCurrentMana -= 15;
            SetEventFinished(L10NLookup($"{Id.Entry}.pages.DEFEAT_SUCCESS.description"));
        }
        else
        {
            // On the fail branch, the relic is gained and then the curse is added.
            await RelicCmd.Obtain<Scripts.Relics.Mlzzzbj>(Owner);
            await CardPileCmd.AddCurseToDeck<Scripts.Cards.Mlsqsj01>(Owner);
            SetEventFinished(L10NLookup($"{Id.Entry}.pages.DEFEAT_FAIL.description"));
        }
    }

    async Task Compromise()
    {
        if (Owner == null) return;
        // The gold base value of 300 is cast to int before it is granted.
        await PlayerCmd.GainGold((int)DynamicVars.Gold.BaseValue, Owner);
        await CardPileCmd.AddCurseToDeck<Scripts.Cards.Mlsqsj01>(Owner);
        await RelicCmd.Obtain<Scripts.Relics.Mlzzzbj>(Owner);
        SetEventFinished(L10NLookup($"{Id.Entry}.pages.COMPROMISE.description"));
    }
}
