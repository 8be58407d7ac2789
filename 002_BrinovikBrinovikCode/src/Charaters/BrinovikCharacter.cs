using BaseLib.Abstracts;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Potions;
using Brinovik.BrinovikCode.Cards.Basic;
using Brinovik.BrinovikCode.Relic;

namespace Brinovik.BrinovikCode.Charaters;

/// <summary>
/// 纽娜（Brinovik）角色：初始牌组是三张基础牌，初始遗物是 Lust_God。
/// Max HP follows the deck through Lust_God: the run starts at 1 HP and the starting relic's
/// AfterObtained adds the deck size, the same deck size + 1 that every won combat resets it to.
/// </summary>
public class BrinovikCharacter : CharacterModel, ICustomModel
{
    public override int StartingHp => 1;

    public override CardPoolModel CardPool => ModelDb.CardPool<BrinovikCardPool>();
    public override RelicPoolModel RelicPool => ModelDb.Get<BrinovikRelicPool>();
    public override PotionPoolModel PotionPool => ModelDb.Get<SharedPotionPool>();

    /// <summary>
    /// Strike-tagged attacks and Defend-tagged blocks in the usual 5 and 4, plus one signature card.
    /// </summary>
    public override IEnumerable<CardModel> StartingDeck =>
    [
        .. Enumerable.Repeat<CardModel>(ModelDb.Card<BrinovikAttack>(), 5),
        .. Enumerable.Repeat<CardModel>(ModelDb.Card<BrinovikBlock>(), 4),
        ModelDb.Card<Exorcism_Operation_Fox_Fire>(),
    ];

    public override IEnumerable<RelicModel> StartingRelics => [ModelDb.Relic<Lust_God>()];
}
