/*
 * Runs a staged event with the same availability rule as its sibling, and on start it unlocks an
 * image on the owner's Mlyw relic. The first page upgrades two deck cards, or enters a branch that
 * a non-EVREVEL owner exits at once. Deeper pages trade Mlyw max or stored mana, curses and Mlmlsx
 * cards against 150 gold, Cspy-keyword cards, or the Mlzssj relic. A page whose mana check fails
 * finishes the event immediately. Each handler returns with no page change when Owner is null.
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
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;

namespace EVREVEL.Scripts.Events;

[RegisterSharedEvent]
public class Mlxgyj : ModEventTemplate
{
    public override EventAssetProfile AssetProfile => new(
        Background: "res://EVREVEL/ui/events/mlxgyj.png");

    /// <summary>
    /// TakeGold grants this gold value.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new GoldVar(150),
        new HealVar(5)
    ];

    public override bool IsAllowed(MegaCrit.Sts2.Core.Runs.IRunState? runState)
    {
        if (runState == null) return false;
        // 控制事件在Mfml角色存在且行动数少于3时显示
        return runState.Players.Any(p => p.Character is EvrevelCharacter) && runState.CurrentActIndex < 3;
    }
    
    // 解锁虚星鉴定背景
    public override async Task AfterEventStarted()
    {
        var relic = Owner?.GetRelic<Scripts.Relics.Mlyw>();
        // The number passed here is different from the sibling event's, so each event unlocks its
        // own image.
        relic?.UnlockCg(34);
        await Task.CompletedTask;
    }

    protected override IReadOnlyList<EventOption> GenerateInitialOptions()
    {
        return
        [
            new EventOption(this, UpgradeCards, InitialOptionKey("UPGRADE_CARDS")),
            new EventOption(this, EnterRuins, InitialOptionKey("ENTER_RUINS")),
        ];
    }
    
    async Task UpgradeCards()
    {
        if (Owner == null) return;
        var prefs = new CardSelectorPrefs(CardSelectorPrefs.UpgradeSelectionPrompt, 2);
        // The player chooses up to the prefs' amount of upgradable deck cards. Each returned card
        // is then upgraded with a preview.
        var cardsToUpgrade = await CardSelectCmd.FromDeckForUpgrade(Owner, prefs);
        foreach (var card in cardsToUpgrade)
        {
            CardCmd.Upgrade(card, CardPreviewStyle.MessyLayout);
        }
        SetEventFinished(L10NLookup($"{Id.Entry}.pages.UPGRADE_FINISH.description"));
    }

    async Task EnterRuins()
    {
        if (Owner == null) return;

        // 检查是否为Mfml角色
        bool isEvrevelCharacter = Owner.Character is EvrevelCharacter;

        // Because availability only needs some EVREVEL player in the run, a non-EVREVEL owner is
        // stopped here.
        if (!isEvrevelCharacter)
        {
            SetEventFinished(L10NLookup($"{Id.Entry}.pages.NOT_EVREVEL.description"));
            return;
        }

        // 进入第二阶段
        SetEventState(L10NLookup($"{Id.Entry}.pages.PHASE2.description"), new EventOption[]
        {
            new(this, TakeGold, ModOptionKey("PHASE2", "TAKE_GOLD")),
            new(this, InjectMana, ModOptionKey("PHASE2", "INJECT_MANA")),
        });
    }
    
    // 获取 150 金
    async Task TakeGold()
    {
        if (Owner == null) return;
        await PlayerCmd.GainGold((int)DynamicVars.Gold.BaseValue, Owner);
        SetEventFinished(L10NLookup($"{Id.Entry}.pages.GOLD_GOT.description"));
    }

    // 注入内蕴 5 点
    async Task InjectMana()
    {
        if (Owner == null) return;
        var storageRelic = Owner.GetRelic<Scripts.Relics.Mlyw>();
        // A missing relic or a max below 5 ends the event. A max of exactly 5 passes and drops to
        // 0.
        if (storageRelic == null || storageRelic.MaxMana < 5)
        {
            SetEventFinished(L10NLookup($"{Id.Entry}.pages.NOT_ENOUGH_MAX_MANA.description"));
            return;
        }

        storageRelic.MaxMana -= 5;
        
        // 强制裁剪当前存储的能量，确保不超过新的理智上限
        if (storageRelic.StoredCurrentMana > storageRelic.MaxMana)
        {
            // Clamping keeps stored mana at or below the new max. For example, if max is 12 and
            // stored is 10, max becomes 7 and stored is cut to 7.
            storageRelic.StoredCurrentMana = storageRelic.MaxMana;
        }

        SetEventState(L10NLookup($"{Id.Entry}.pages.PHASE3.description"), new EventOption[]
        {
            new(this, FleePhase3, ModOptionKey("PHASE3", "FLEE")),
            new(this, TryCloseCrystal, ModOptionKey("PHASE3", "TRY_CLOSE")),
        });
    }
    
    // 逃跑
    async Task FleePhase3()
    {
        if (Owner == null) return;
        // Fleeing costs one Mlcsyq2 curse and also adds a freshly created Mlmlsx card to the deck.
        await CardPileCmd.AddCurseToDeck<Scripts.Cards.Mlcsyq2>(Owner);
        var mlmlsxCard = Owner.RunState.CreateCard<Scripts.Cards.Mlmlsx>(Owner);
        await CardPileCmd.Add(mlmlsxCard, PileType.Deck);
        SetEventFinished(L10NLookup($"{Id.Entry}.pages.FLEE_PHASE3.description"));
    }

    // 强行关闭水晶
    async Task TryCloseCrystal()
    {
        if (Owner == null) return;
        // Two copies of the curse are added before the fourth page is reached.
        await CardPileCmd.AddCurseToDeck<Scripts.Cards.Mlcsyq2>(Owner);
        await CardPileCmd.AddCurseToDeck<Scripts.Cards.Mlcsyq2>(Owner);

        // 进入第四阶段
        SetEventState(L10NLookup($"{Id.Entry}.pages.PHASE4.description"), new EventOption[]
        {
            new(this, AcceptKnowledge, ModOptionKey("PHASE4", "ACCEPT_KNOWLEDGE")),
            new(this, RejectKnowledge, ModOptionKey("PHASE4", "REJECT_KNOWLEDGE")),
        });
    }

    // 接受知识
    async Task AcceptKnowledge()
    {
        if (Owner == null) return;

        // The EVREVEL pool is used whatever the owner's character is. Only cards whose canonical
        // keywords include Cspy qualify, and cards with null keywords are excluded.
        var options = CardCreationOptions.ForNonCombatWithUniformOdds(
            new[] { ModelDb.CardPool<EvrevelCardPool>() },
            (CardModel c) => c.CanonicalKeywords != null && c.CanonicalKeywords.Contains(MyKeywords.Cspy)
        );

        // All three rewards go straight into the deck, with no selection screen.
        var rewards = CardFactory.CreateForReward(Owner, 3, options);

        foreach (var reward in rewards)
        {
            await CardPileCmd.Add(reward.Card, PileType.Deck);
        }

        await CardPileCmd.AddCurseToDeck<Scripts.Cards.Mlcsyq1>(Owner);
        SetEventFinished(L10NLookup($"{Id.Entry}.pages.ACCEPT_KNOWLEDGE.description"));
    }

    // 拒绝知识
    async Task RejectKnowledge()
    {
        if (Owner == null) return;

        var storageRelic = Owner.GetRelic<Scripts.Relics.Mlyw>();
        // The check is inclusive. With 5 stored mana the balance drops to 0, while 4 ends the
        // event.
        if (storageRelic == null || storageRelic.StoredCurrentMana < 5)
        {
            SetEventFinished(L10NLookup($"{Id.Entry}.pages.NOT_ENOUGH_MANA.description"));
            return;
        }

        storageRelic.StoredCurrentMana -= 5;

        // This page offers only one choice, so rejecting the knowledge always leads to
        // CloseCrystal.
        SetEventState(L10NLookup($"{Id.Entry}.pages.PHASE5.description"), new EventOption[]
        {
            new(this, CloseCrystal, ModOptionKey("PHASE5", "CLOSE_CRYSTAL")),
        });
    }

    // 关闭水晶
    async Task CloseCrystal()
    {
        if (Owner == null) return;

        await RelicCmd.Obtain<Scripts.Relics.Mlzssj>(Owner);
        await CardPileCmd.AddCurseToDeck<Scripts.Cards.Mlsqsj02>(Owner);

        // 获取2张升级后的明灯手记
        for (int i = 0; i < 2; i++)
        {
            // Each copy is created, upgraded, and only then added to the deck, so both copies
            // arrive upgraded.
            var upgradedCard = Owner.RunState.CreateCard<Scripts.Cards.Mlmlsx>(Owner);
            CardCmd.Upgrade(upgradedCard, CardPreviewStyle.MessyLayout); 
            await CardPileCmd.Add(upgradedCard, PileType.Deck);
        }

        SetEventFinished(L10NLookup($"{Id.Entry}.pages.CLOSE_CRYSTAL.description"));
    }
}
