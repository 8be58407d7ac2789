/*
 * Defines a debuff intent with its own icon and the "debuff" animation. The strong flag, false by
 * default, is passed straight to the base class.
 */
using MegaCrit.Sts2.Core.Assets;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.MonsterMoves.Intents;
using Godot;

namespace EVREVEL.Scripts.Intents;

/// <summary>
/// 门门Boss的诅咒意图
/// </summary>
public class MlzzIntent : DebuffIntent
{
    protected override string IntentPrefix => "MLZZ";

    public MlzzIntent(bool strong = false) : base(strong)
    {
    }

    public override Texture2D? GetTexture(IEnumerable<Creature> targets, Creature owner)
    {
        var path = ImageHelper.GetImagePath("intents/mlzzintent.png");
        // Loads this intent's icon from the preload cache.
        return PreloadManager.Cache.GetTexture2D(path);
    }
    
    public override string GetAnimation(IEnumerable<Creature> targets, Creature owner)
    {
        return "debuff";
    }
}
