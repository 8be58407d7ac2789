/*
 * Defines an unplayable event curse whose end-of-turn penalty grows with how many cards its owner
 * played that turn, and which leaves the deck after 3 combats. At the end of each turn with the
 * card in hand, it counts the owner's card plays started this turn from the combat history. It
 * then applies 2 Mlyq per play to the owner. After each combat in which it is in the deck pile, it
 * raises CombatsSeen, which also refreshes the remaining-combats display, and removes itself once
 * the count reaches 3.
 */
using MegaCrit.Sts2.Core.Combat;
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
using System.Linq;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mlsqsj02 : ModCardTemplate
{
    private const int energyCost = -1;
    private const CardType type = CardType.Curse;
    private const CardRarity rarity = CardRarity.Event;
    private const TargetType targetType = TargetType.None;
    private const bool shouldShowInCardLibrary = false;
    /// <summary>
    /// Mlyq stacks added per card the owner played this turn; 3 plays give 6.
    /// </summary>
    private const int CursePerCard = 2;

    public override int MaxUpgradeLevel => 0;
    public override bool CanBeGeneratedInCombat => false;
    public override bool CanBeGeneratedByModifiers => false;
    public override bool HasTurnEndInHandEffect => true;

    protected override IEnumerable<DynamicVar> CanonicalVars => [
        new DynamicVar("Combats", maxCombats)
    ];

    public override IEnumerable<CardKeyword> CanonicalKeywords => [
        CardKeyword.Unplayable
    ];

    public override CardAssetProfile AssetProfile => new CardAssetProfile(
        "res://EVREVEL/ui/cards/mlsqsj02.png",  // 如有专属立绘可放这里
        FramePath: "res://EVREVEL/ui/kakuang/cscfk.png",  // 默认诅咒框
        FramePortraitPath: "res://EVREVEL/ui/kakuang/cscfkhf.png",  // 默认高分辨率诅咒框
        EnergyIconPath: "res://EVREVEL/ui/kakuang/cscfkhf.png"
    );

    private const int maxCombats = 3;
    private int _combatsSeen; // 已经见过几场战斗

    [SavedProperty]
    public int CombatsSeen
    {
        get => _combatsSeen;
        set
        {
            AssertMutable();
            _combatsSeen = value;
            DynamicVars["Combats"].BaseValue = maxCombats - CombatsSeen;
        }
    }

    public Mlsqsj02() :
        base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
    {
    }

    /// <summary>
    /// Counts plays started this turn whose card belongs to this card's owner, so other players'
    /// cards are ignored; when CombatState is null it returns 0.
    /// </summary>
    private int GetCardsPlayedThisTurn()
    {
        if (CombatState == null) return 0;
        
        return CombatManager.Instance.History.CardPlaysStarted
            .Count(e => e.HappenedThisTurn(CombatState) && e.CardPlay.Card.Owner == Owner);
    }

    protected override async Task OnTurnEndInHand(PlayerChoiceContext choiceContext)
    {
        if (Owner?.Creature == null) return;  // 确保拥有者创建物存在
        
        await CreatureCmd.TriggerAnim(Owner.Creature, "csdebuff", Owner.Character.CastAnimDelay);
        
        int cardsPlayed = GetCardsPlayedThisTurn();
        // A turn with no plays by the owner adds no Mlyq, though the animation above has already
        // run.
        if (cardsPlayed > 0)
        {
            int curseToAdd = cardsPlayed * CursePerCard;
            await PowerCmd.Apply<Mlyq>(choiceContext, Owner.Creature, curseToAdd, Owner.Creature, this);
        }
    }
    
    public override async Task AfterCombatEnd(CombatRoom room)
    {
        CardPile? pile = Pile;
        // A combat counts toward removal only while the card is in the deck pile; at 3 counted
        // combats it is removed from the deck.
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
