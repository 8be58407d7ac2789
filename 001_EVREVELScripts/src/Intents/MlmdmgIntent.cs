/*
 * Defines a status intent that shows a count of cards. The count is passed to the base class and
 * also kept here, where it fills the label.
 */
using MegaCrit.Sts2.Core.Assets;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.MonsterMoves.Intents;
using Godot;

namespace EVREVEL.Scripts.Intents;

/// <summary>
/// 门门Boss的加后悔卡牌意图
/// </summary>
public class MlmdmgIntent : StatusIntent
{
    private int _cardCount;
    
    protected override string IntentPrefix => "MLMDMG";

    /// <summary>
    /// The same count goes to the base constructor and into the local field that the label reads.
    /// </summary>
    public MlmdmgIntent(int cardCount) : base(cardCount)
    {
        _cardCount = cardCount;
    }

    public override Texture2D? GetTexture(IEnumerable<Creature> targets, Creature owner)
    {
        var path = ImageHelper.GetImagePath("intents/mlmdmgintent.png");
        return PreloadManager.Cache.GetTexture2D(path);
    }

    public override LocString GetIntentLabel(IEnumerable<Creature> targets, Creature owner)
    {
        var locString = new LocString("intents", "FORMAT_STATUS_CARD_COUNT");
        // Fills the CardCount placeholder of the shared status-card format.
        locString.Add("CardCount", _cardCount);
        return locString;
    }

    public override string GetAnimation(IEnumerable<Creature> targets, Creature owner)
    {
        // The animation name is "unknown".
        return "unknown";
    }
}
