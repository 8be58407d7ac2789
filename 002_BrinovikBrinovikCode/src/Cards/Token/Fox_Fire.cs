using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;

namespace Brinovik.BrinovikCode.Cards.Token;

/// <summary>
/// 狐火：one-cost fire attack made by the Fox_Fire cards and powers. It keeps its "Damage" var (which
/// Little_Flame_Power raises while it is held) and, unlike the VirtualImage tokens, stays in the piles
/// after play, where Fox_Fire_Chain counts it.
/// </summary>
public class Fox_Fire : BrinovikTokenCard
{
    public Fox_Fire()
        : base(1, CardType.Attack, CardRarity.Token, TargetType.AnyEnemy)
    {
    }

    public override string PortraitPath => BrinovikCard.CardPortrait("FoxFire.png");

    protected override IEnumerable<DynamicVar> CanonicalVars => new DynamicVar[]
    {
        new DamageVar(6m, DamageProps.card)
    };

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        await BrinovikAnimHelper.PlayMagicAttackAsync(Owner.Creature, 3f);
        await DamageCmd.Attack(DynamicVars.Damage.BaseValue)
            .FromCard(this)
            .Targeting(cardPlay.Target)
            .BeforeDamage(() =>
            {
                // Purely visual; a null node skips both the sound and the effect.
                var vfxNode = NGroundFireVfx.Create(cardPlay.Target);
                if (vfxNode != null)
                {
                    SfxCmd.Play("event:/sfx/characters/attack_fire", 1f);
                    vfxNode.Scale = Vector2.One * 0.8f;
                    NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(vfxNode);
                }
                return Task.CompletedTask;
            })
            .Execute(choiceContext);
        BrinovikAnimHelper.SwitchToIdle();
    }

    protected override void OnUpgrade()
    {
        DynamicVars.Damage.UpgradeValueBy(3m);
    }
}
