/*
 * Defines an unplayable event curse that hurts its owner while held and expires after a set number
 * of combats. Each time a turn ends with it in hand, the owner gets 2 Weak and 2 Mlyq. After each
 * combat in which it sits in the deck pile, it counts one more combat and updates the Combats
 * variable to the remaining count. It removes itself from the deck once 5 combats have been
 * counted.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models.Orbs;
using MegaCrit.Sts2.Core.Rooms;
using MegaCrit.Sts2.Core.Saves;
using MegaCrit.Sts2.Core.Saves.Runs;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Models.Powers;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mlsqsj01 : ModCardTemplate
{
    private const int energyCost = -1;
    private const CardType type = CardType.Curse;
    private const CardRarity rarity = CardRarity.Event;
    private const TargetType targetType = TargetType.None;
    private const bool shouldShowInCardLibrary = false;

    public override int MaxUpgradeLevel => 0;
    public override bool CanBeGeneratedInCombat => false;
    public override bool CanBeGeneratedByModifiers => false;
    public override bool HasTurnEndInHandEffect => true;

    protected override IEnumerable<DynamicVar> CanonicalVars => [
        new DynamicVar("Combats", maxCombats)
    ];

    public override IEnumerable<CardKeyword> CanonicalKeywords => [
        CardKeyword.Unplayable // 禁用
    ];

    public override CardAssetProfile AssetProfile => new CardAssetProfile(
        "res://EVREVEL/ui/cards/mlsqsj01.png",  // 如有专属立绘可放这里
        FramePath: "res://EVREVEL/ui/kakuang/cscfk.png",  // 默认诅咒框
        FramePortraitPath: "res://EVREVEL/ui/kakuang/cscfkhf.png",  // 默认高分辨率诅咒框
        EnergyIconPath: "res://EVREVEL/ui/kakuang/cscfkhf.png"
    );

    private const int maxCombats = 5;
    /// <summary>
    /// Combats counted so far; saved through CombatsSeen so the countdown carries across saves.
    /// </summary>
    private int _combatsSeen; // 已经见过几场战斗

    [SavedProperty]
    public int CombatsSeen
    {
        get => _combatsSeen;
        set
        {
            // Every change passes AssertMutable first, then the field and the remaining-combats
            // display are updated together; after 2 combats, Combats shows 5 − 2 = 3.
            AssertMutable();
            _combatsSeen = value;
            DynamicVars["Combats"].BaseValue = maxCombats - CombatsSeen;
        }
    }

    public Mlsqsj01() :
        base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
    {
    }

    protected override async Task OnTurnEndInHand(PlayerChoiceContext choiceContext)
    {
        // Without an owner creature there is nothing to animate or debuff, so the whole effect is
        // skipped.
        if (Owner?.Creature == null) return;  // 确保拥有者创建物存在
        await CreatureCmd.TriggerAnim(Owner.Creature, "csdebuff", Owner.Character.CastAnimDelay);
        await PowerCmd.Apply<WeakPower>(choiceContext,  Owner.Creature, 2, Owner.Creature, this);
        await PowerCmd.Apply<Mlyq>(choiceContext,  Owner.Creature, 2, Owner.Creature, this);
    }
    
    public override async Task AfterCombatEnd(CombatRoom room)
    {
        CardPile? pile = Pile;
        // A combat counts only while the card is in the deck pile, so copies in other piles do not
        // advance the countdown.
        if (pile?.Type == PileType.Deck)
        {
            CombatsSeen++;
            if (CombatsSeen >= maxCombats)
            {
                if (pile.Type == PileType.Deck)
                {
                    await CardPileCmd.RemoveFromDeck(this);
                }
            }
        }
    }
    
    protected override void OnUpgrade()
    {
    }
}
