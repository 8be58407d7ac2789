/*
 * Defines an attack intent with a fixed per-hit damage and hit count, both set once in the
 * constructor. Its total damage, label, texture and animation are all derived from these two
 * numbers.
 */
using MegaCrit.Sts2.Core.Assets;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.MonsterMoves.Intents;
using Godot;

namespace EVREVEL.Scripts.Intents;

/// <summary>
/// 门门小怪的攻击意图
/// </summary>
public class MlgjxbIntent : AttackIntent
{
    private int _damage;
    private int _hitCount;

    public override int Repeats => _hitCount;

    protected override string IntentPrefix => "MLGJXB";

    /// <summary>
    /// Neither value is checked. A hit count of 0 makes Repeats 0, so the total damage is 0.
    /// </summary>
    public MlgjxbIntent(int damage, int hitCount)
    {
        _damage = damage;
        _hitCount = hitCount;
        // DamageCalc returns the stored damage. The value stays fixed for the life of the intent.
        DamageCalc = () => _damage;
    }

    public override int GetTotalDamage(IEnumerable<Creature> targets, Creature owner)
    {
        // The single-hit damage is truncated to an int before it is multiplied. For example, 6
        // damage with 3 hits totals 18.
        return (int)GetSingleDamage(targets, owner) * Repeats;
    }

    public override LocString GetIntentLabel(IEnumerable<Creature> targets, Creature owner)
    {
        // Fills the shared multi-hit format with Damage and Repeat.
        var locString = new LocString("intents", "FORMAT_DAMAGE_MULTI");
        var singleDamage = GetSingleDamage(targets, owner);
        locString.Add("Damage", (int)singleDamage);
        locString.Add("Repeat", Repeats);
        return locString;
    }

    public override Texture2D? GetTexture(IEnumerable<Creature> targets, Creature owner)
    {
        var path = ImageHelper.GetImagePath("intents/mlgjxbintent.png");
        // The texture comes from the preload cache by its image path.
        return PreloadManager.Cache.GetTexture2D(path);
    }

    public override string GetAnimation(IEnumerable<Creature> targets, Creature owner)
    {
        // The animation name is "unknown".
        return "unknown";
    }
}
