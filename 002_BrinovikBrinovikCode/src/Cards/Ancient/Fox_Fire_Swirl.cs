/*
 * A one-cost ancient attack that hits one enemy for 24 damage, or 30 once upgraded, and then puts
 * three Fox_Fire cards at the bottom of the hand. The caster animation is awaited before the
 * attack. The green ground fire appears through the attack's before-damage callback. Idle resumes
 * after the hit. The generated cards follow this card's upgrade state and cost nothing this turn.
 */
using BaseLib.Abstracts;
using BaseLib.Utils;
using Godot;
using MegaCrit.Sts2.Core.Assets;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.Extensions;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Cards;
using MegaCrit.Sts2.Core.Models.Characters;
using MegaCrit.Sts2.Core.Models.Monsters;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.CommonUi;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Nodes.Vfx.Backgrounds;
using MegaCrit.Sts2.Core.Nodes.Vfx.Backgrounds.Fire;
using MegaCrit.Sts2.Core.ValueProps;
using Brinovik.BrinovikCode.Cards.Token;

namespace Brinovik.BrinovikCode.Cards.Ancient;

public class Fox_Fire_Swirl : BrinovikCard
{
    public Fox_Fire_Swirl() : base(1, CardType.Attack, CardRarity.Ancient, TargetType.AnyEnemy)
    {
    }

    public override string PortraitPath => CardPortrait("FoxFireSwirl.png");

    protected override IEnumerable<DynamicVar> CanonicalVars =>
        [new DamageVar(24, ValueProp.Move)];

    protected override IEnumerable<IHoverTip> ExtraHoverTips =>
    [
        HoverTipFactory.FromCard<Fox_Fire>(false)
    ];

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        await BrinovikAnimHelper.PlayMagicAttackAsync(Owner.Creature, 3f);

        // The damage variable's BaseValue is the attack amount. OnUpgrade raises it from 24 to 30.
        await DamageCmd.Attack(DynamicVars.Damage.BaseValue)
            .FromCard(this)
            .Targeting(cardPlay.Target)
            .BeforeDamage(SpawnGroundFire)
            .Execute(choiceContext);

        BrinovikAnimHelper.SwitchToIdle();
        int count = 3;
        for (int i = 0; i < count; i++)
        {
            var foxFire = CombatState.CreateCard<Fox_Fire>(Owner);
            if (IsUpgraded)
            {
                // Each generated card is upgraded before it is added, so it enters the hand
                // already upgraded.
                CardCmd.Upgrade(new List<CardModel> { foxFire }, CardPreviewStyle.None);
            }
            foxFire.SetToFreeThisTurn();
            await CardPileCmd.AddGeneratedCardToCombat(foxFire, PileType.Hand, Owner,
                CardPilePosition.Bottom);
        }

        // The attack calls this before dealing damage. It works synchronously and returns a
        // completed task. The sound and effect are skipped if no effect is created.
        Task SpawnGroundFire()
        {
            var groundFire = NGroundFireVfx.Create(cardPlay.Target, VfxColor.Green);
            if (groundFire != null)
            {
                SfxCmd.Play("event:/sfx/characters/attack_fire");
                groundFire.Scale = Vector2.One * 0.8f;
                NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(groundFire);
            }
            return Task.CompletedTask;
        }
    }

    protected override void OnUpgrade()
    {
        DynamicVars.Damage.UpgradeValueBy(6);
    }
}
