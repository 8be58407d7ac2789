/*
 * Defines a rare, self-targeted Skill card. On play it counts the other Mlcf-keyword cards in hand
 * plus every Mlcf card in the draw pile, then applies Mlmd to each hittable enemy once per counted
 * card. Each application equals the owner's Mlyq power amount, doubled when the owner has
 * Mlmllbnl. The computed NumbnessAmount variable repeats the same counting and arithmetic outside
 * of play, so the card text can show the per-enemy total; the two blocks must be kept in step. The
 * upgrade limit lives in a private field that SavedMaxUpgradeLevel persists and SetMaxUpgradeLevel
 * can change at runtime.
 */
using System.Threading.Tasks;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Timeline;
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Characters;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.Nodes;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Saves.Runs;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using System.Collections.Generic;
using System.Linq;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(
    typeof(EvrevelCardPool))]
[RequireEpoch(typeof(EVREVELBossEpoch))]
public class Mlyd : ModCardTemplate
{
    private const int energyCost = 3;
    private const CardType type = CardType.Skill;
    private const CardRarity rarity = CardRarity.Rare;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = true;

    /// <summary>
    /// Defaults to one upgrade. The saved property and SetMaxUpgradeLevel both write this field and
    /// MaxUpgradeLevel reads it, so a changed limit carries through save and load.
    /// </summary>
    private int _maxUpgradeLevel = 1;

    [SavedProperty]
    public int SavedMaxUpgradeLevel
    {
        get => _maxUpgradeLevel;
        set => _maxUpgradeLevel = value;
    }

    public override int MaxUpgradeLevel => _maxUpgradeLevel;

    public void SetMaxUpgradeLevel(int value) => _maxUpgradeLevel = value;

    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new DynamicVar("EVREVEL-MLLQZB-MANA-REWARD", 0).WithSharedTooltip("EVREVEL-MLLQZB-EXTRA", "static_hover_tips"),
        ModCardVars.Computed("NumbnessAmount", 0m, (card, target) =>
        {
            // Outside live combat, or without an owning creature or player, the preview shows zero
            // instead of reading piles.
            if (card is null) return 0m;
            var combatState = card.CombatState;
            if (combatState == null || !combatState.IsLiveCombat()) return 0m;
            var owner = card.Owner?.Creature;
            if (owner == null) return 0m;
            var player = owner.Player;
            if (player == null) return 0m;

            var mlyqAmount = owner.GetPowerAmount<Mlyq>();
            var handCards = PileType.Hand.GetPile(player).Cards;
            var drawCards = PileType.Draw.GetPile(player).Cards;

            var mlcfCount = 0;
            // The card itself is left out of the hand count, but the draw pile is counted in full,
            // as OnPlay does.
            mlcfCount += handCards.Count(c => c != card && c.CanonicalKeywords != null && c.CanonicalKeywords.Contains(MyKeywords.Mlcf));
            mlcfCount += drawCards.Count(c => c.CanonicalKeywords != null && c.CanonicalKeywords.Contains(MyKeywords.Mlcf));

            // Example: Mlyq 3 with two Mlcf cards gives 6, or 12 with Mlmllbnl. This is the total
            // per enemy; OnPlay reaches it as several separate applications.
            var baseAmount = mlyqAmount * mlcfCount;
            if (owner.HasPower<Mlmllbnl>()) baseAmount *= 2;
            return baseAmount;
        })
    ];

    public override IEnumerable<CardKeyword> CanonicalKeywords =>
        [MyKeywords.Yqtx];

    protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
    [
        HoverTipFactory.FromPower<Mlmd>(),
        HoverTipFactory.FromPower<Mlmllbnl>()
    ];

    public override CardAssetProfile AssetProfile =>
        new CardAssetProfile("res://EVREVEL/ui/cards/mlyd.png", null, GetFramePathByType());

    /// <summary>
    /// Because type is the constant Skill, this resolves to the skill frame; the other arms matter
    /// only if type changes.
    /// </summary>
    private string GetFramePathByType() => type switch
    {
        CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
        CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
        CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
        _ => "res://EVREVEL/ui/kakuang/attack.png"
    };

    public Mlyd() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
    {
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // The smoke effect is spawned before any check, so it appears even when the card goes on
        // to do nothing.
        NSmokyVignetteVfx? smokeEffect = NSmokyVignetteVfx.Create(new Color("ff69b4"), new Color("ff69b4"));
        if (smokeEffect != null) NRun.Instance?.GlobalUi.AddChildSafely(smokeEffect);

        var owner = Owner;
        if (owner == null) return;

        var mlyqAmount = owner.Creature.GetPowerAmount<Mlyq>();
        var handCards = PileType.Hand.GetPile(owner).Cards;
        var drawCards = PileType.Draw.GetPile(owner).Cards;

        var mlcfCount = 0;
        mlcfCount += handCards.Count(c => c != this && c.CanonicalKeywords != null && c.CanonicalKeywords.Contains(MyKeywords.Mlcf));
        mlcfCount += drawCards.Count(c => c.CanonicalKeywords != null && c.CanonicalKeywords.Contains(MyKeywords.Mlcf));

        // With no Mlcf cards or no Mlyq, play stops here, before the animation, and the smoke is
        // the only effect.
        if (mlcfCount <= 0 || mlyqAmount <= 0) return;

        var numbnessPerApplication = mlyqAmount;
        var hasMlmllbnl = owner.Creature.HasPower<Mlmllbnl>();
        if (hasMlmllbnl) numbnessPerApplication *= 2;

        await CreatureCmd.TriggerAnim(owner.Creature, "yqact", owner.Character.CastAnimDelay);

        if (CombatState == null) return;
        // Powers are applied enemy by enemy, each as its own awaited command. For example, two
        // counted cards and Mlyq 3 apply 3 twice to each enemy, 6 per enemy in all.
        foreach (var enemy in CombatState.HittableEnemies)
        {
            for (int i = 0; i < mlcfCount; i++)
            {
                await PowerCmd.Apply<Mlmd>(choiceContext, enemy, numbnessPerApplication, owner.Creature, this);
            }
        }
    }

    protected override void OnUpgrade()
    {
        // Lowers the cost by one but not below zero, so the base cost of 3 becomes 2 after
        // upgrading.
        if (EnergyCost.Canonical > 0)
        {
            EnergyCost.UpgradeBy(-1);
        }
    }
}
