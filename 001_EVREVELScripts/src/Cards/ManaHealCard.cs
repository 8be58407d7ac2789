/*
 * Heals a chosen player with the owner's mana. The card spends part of the owner's current mana,
 * and the heal equals the mana left afterwards. The cost is 30% of current mana rounded up,
 * lowered by Mlxhtz stacks but never below 0, and Mlmllbnl doubles the heal. Two computed vars
 * show this cost and heal on the card before play, and both read mana through GetCurrentMana.
 * IsPlayable blocks the card while any card in hand has the Mlcf keyword. Upgrading lowers the
 * energy cost by one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Saves.Runs;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using STS2RitsuLib.Interop.AutoRegistration;
using EVREVEL.Scripts.Powers;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Helpers;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Combat.SecondaryResources;
using STS2RitsuLib.Scaffolding.Content;


namespace EVREVEL.Scripts.Cards
{
    [RegisterCard(typeof(EvrevelCardPool))]
    public class ManaHealCard() : ModCardTemplate(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
    {
        private const int energyCost = 3;
        private const CardType type = CardType.Skill;
        private const CardRarity rarity = CardRarity.Uncommon;
        private const TargetType targetType = TargetType.AnyPlayer;
        private const bool shouldShowInCardLibrary = true;
        /// <summary>
        /// This fraction is used in both the preview and OnPlay. For example, 5 mana gives 5 × 0.3
        /// = 1.5, which rounds up to a cost of 2.
        /// </summary>
        private const float ManaPercentCost = 0.3f;

        [SavedProperty]
        public int SavedMaxUpgradeLevel
        {
            get => _maxUpgradeLevel;
            set => _maxUpgradeLevel = value;
        }

        private int _maxUpgradeLevel = 1;
        public override int MaxUpgradeLevel => _maxUpgradeLevel;

        public void SetMaxUpgradeLevel(int value) => _maxUpgradeLevel = value;


        /// <summary>
        /// A null player is treated as having 0 mana, so previews shown outside a player context
        /// show 0.
        /// </summary>
        private int GetCurrentMana(Player player)
        {
            if (player == null) return 0;
            return SecondaryResourceCmd.Get(player, ManaConstants.FullId);
        }
        protected override IEnumerable<DynamicVar> CanonicalVars =>
        [
            new DynamicVar("EVREVEL-MLZL-MANA-REWARD", 0m).WithSharedTooltip("EVREVEL-MLZL-EXTRA", "static_hover_tips"),
            ModCardVars.Computed(
                "ManaCost",
                0m,
                (card, _) =>
                {
                    // A card with no owner, such as one shown in the library, previews 0 for both
                    // values.
                    var player = card?.Owner;
                    if (player == null) return 0m;
                    int currentMana = GetCurrentMana(player);
                    // This cost preview leaves out the Mlxhtz reduction that HealAmount and OnPlay
                    // apply.
                    return (decimal)(int)Math.Ceiling(currentMana * ManaPercentCost);
                }),
            ModCardVars.Computed(
                "HealAmount",
                0m,
                (card, _) =>
                {
                    var player = card?.Owner;
                    if (player == null) return 0m;
                    int currentMana = GetCurrentMana(player);
                    // With no mana there is nothing to spend or heal, so the preview is 0.
                    if (currentMana <= 0) return 0m;
                    int baseCost = (int)Math.Ceiling(currentMana * ManaPercentCost);
                    int mlxhtzAmount = player.Creature.GetPowerAmount<Mlxhtz>();
                    // For the preview, Mlxhtz stacks lower the spent portion, floored at 0.
                    // Example: 7 mana, base 3, Mlxhtz 2 gives 1 spent and 6 healed, or 12 with
                    // Mlmllbnl.
                    int costNeeded = mlxhtzAmount > 0 ? Math.Max(0, baseCost - mlxhtzAmount) : baseCost;
                    if (currentMana < costNeeded) return 0m; // 魔量不足
                    int manaLeft = currentMana - costNeeded;
                    int heal = manaLeft;
                    if (player.Creature.HasPower<Mlmllbnl>())
                    {
                        heal *= 2;
                    }
                    return (decimal)heal;
                })
        ];

        public override IEnumerable<CardKeyword> CanonicalKeywords => [MyKeywords.Mltx, MyKeywords.MlJx];

        protected override bool IsPlayable
        {
            get
            {
                // The base checks, such as energy, run first. A card in hand with the Mlcf keyword
                // then blocks play, however many there are.
                if (!base.IsPlayable) return false;
                int mlcfCount = PileType.Hand.GetPile(Owner).Cards.Count(c => c.CanonicalKeywords?.Contains(MyKeywords.Mlcf) == true);
                if (mlcfCount > 0) return false;
                return true;
            }
        }

        public override CardAssetProfile AssetProfile => new(
            PortraitPath: "res://EVREVEL/ui/cards/mlzl.png",
            FramePath: GetFramePathByType());

        private static string GetFramePathByType() => type switch
        {
            CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
            CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
            CardType.Power => "res://EVREVEL/ui/kakuang/skill.png",
            _ => "res://EVREVEL/ui/kakuang/skill.png"
        };

        /// <summary>
        /// The stream is loaded again on each play. If it fails to load, no sound plays. The player
        /// node frees itself when the sound finishes.
        /// </summary>
        private void PlayCastSound()
        {
            var sndHeal = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mlheal.mp3");
            if (sndHeal != null)
            {
                var player = new AudioStreamPlayer
                {
                    Stream = sndHeal
                };
                player.Finished += () => player.QueueFree();
                NCombatRoom.Instance?.AddChildSafely(player);
                player.Play();
            }
        }

        protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
        {
            // If there is no target, the owner heals itself.
            var target = cardPlay.Target ?? Owner.Creature;
            int currentMana = SecondaryResourceCmd.Get(Owner, ManaConstants.FullId);
            int baseCost = (int)Math.Ceiling(currentMana * ManaPercentCost);
            int mlxhtzAmount = Owner.Creature.GetPowerAmount<Mlxhtz>();
            // The Math.Max guards against a negative cost. With 5 mana and no Mlxhtz, the cost is
            // 2. With 3 Mlxhtz stacks, the cost is floored at 0.
            int costNeeded = mlxhtzAmount > 0 ? Math.Max(0, baseCost - mlxhtzAmount) : Math.Max(0, baseCost);

            // If this check fails, the card does nothing further: no animation, no spending and no
            // heal.
            if (currentMana >= costNeeded)
            {
                await CreatureCmd.TriggerAnim(Owner.Creature, "cast", Owner.Character.CastAnimDelay);
                PlayCastSound();

                await SecondaryResourceCmd.Spend(Owner, ManaConstants.FullId, costNeeded);

                // Mana is read again after spending, so the heal matches the mana actually left.
                // In the 5-mana example, 3 is left, so the heal is 3, or 6 with Mlmllbnl.
                int manaLeft = SecondaryResourceCmd.Get(Owner, ManaConstants.FullId);
                int heal = manaLeft;
                if (Owner.Creature.HasPower<Mlmllbnl>())
                {
                    heal = manaLeft * 2;
                }

                var creatureNode = NCombatRoom.Instance?.GetCreatureNode(target);
                // The visual effect is only skipped when no node is found for the target. The heal
                // below still happens.
                if (creatureNode != null)
                {
                    var vfx = NGaseousImpactVfx.Create(creatureNode.VfxSpawnPosition, new Godot.Color("44ff44"));
                    NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(vfx);
                }

                await CreatureCmd.Heal(target, heal);
            }
        }

        protected override void OnUpgrade()
        {
            // The guard keeps the cost from going below 0. Since the cap starts at 1, the usual
            // result is 3 dropping to 2.
            if (EnergyCost.Canonical > 0)
            {
                EnergyCost.UpgradeBy(-1);
            }
        }
    }
}
