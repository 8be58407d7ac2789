/*
 * A skill that plays a cast animation and sound, then applies Mlfmpower to its owner, with the
 * owner as both target and source. The amount comes from the _damageIncrease field: 5 at base and
 * 8 after an upgrade, which also lowers the energy cost from 2 to 1. It cannot be played while any
 * hand card lists Mlcf among its canonical keywords. Its shown mana cost of 2 drops with the
 * owner's Mlxhtz amount.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Saves.Runs;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using STS2RitsuLib.Combat.SecondaryResources;
using Godot;

namespace EVREVEL.Scripts.Cards
{
    [RegisterCard(typeof(EvrevelCardPool))]
    public class Mlfm : ModCardTemplate
    {
        public Mlfm() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
        {
            // Sets the secondary mana cost of 2; the ManaCost var below derives its value from the
            // same constant.
            this.SecondaryCosts().Set(ManaConstants.FullId, BaseManaCost);
        }

        private const int energyCost = 2;
        private const CardType type = CardType.Skill;
        private const CardRarity rarity = CardRarity.Uncommon;
        private const TargetType targetType = TargetType.Self;
        private const bool shouldShowInCardLibrary = true;
        private const int BaseManaCost = 2;

        // 伤害加成值
        private int _damageIncrease = 5;

        [SavedProperty]
        public int SavedMaxUpgradeLevel
        {
            get => _maxUpgradeLevel;
            set => _maxUpgradeLevel = value;
        }

        public override int MaxUpgradeLevel => _maxUpgradeLevel;

        public void SetMaxUpgradeLevel(int value)
        {
            _maxUpgradeLevel = value;
        }
        private int _maxUpgradeLevel = 1;

        protected override IEnumerable<DynamicVar> CanonicalVars
        {
            get
            {
                // The DamageIncrease var starts from the field's current value, and OnUpgrade
                // writes the raised field back into it so the card text matches the applied
                // amount.
                return new DynamicVar[]
                {
                    new IntVar("DamageIncrease", _damageIncrease),
                    ModCardVars.Computed(
                        "ManaCost",
                        BaseManaCost,
                        (card, _) =>
                        {
                            var owner = card?.Owner?.Creature;
                            var mlxhtzAmount = owner?.GetPowerAmount<Mlxhtz>() ?? 0;
                            // For example, an Mlxhtz amount of 1 shows 2 - 1 = 1, and 2 or more
                            // shows 0; with no owner, 2 is shown.
                            return mlxhtzAmount > 0 ? Math.Max(0, BaseManaCost - mlxhtzAmount) : BaseManaCost;
                        })
                };
            }
        }

        public override IEnumerable<CardKeyword> CanonicalKeywords => new[] { MyKeywords.Mltx, MyKeywords.MlJx };

        private int GetDamageIncrease()
        {
            // OnPlay applies this field directly, not the DamageIncrease var, so any change must
            // reach both, as OnUpgrade does.
            return _damageIncrease;
        }
        protected override bool IsPlayable
        {
            get
            {
                // 自身不可打出 当且仅当 手牌中有具有「秘咒·仪式」的卡牌
                if (!base.IsPlayable) return false;
                // Only each card's canonical keyword list is checked, and a single matching card
                // is enough to block this card.
                var cardsWithMlcf = PileType.Hand.GetPile(Owner).Cards.Count(card => card.CanonicalKeywords != null && card.CanonicalKeywords.Contains(MyKeywords.Mlcf));
                if (cardsWithMlcf > 0) return false;
                return true;
            }
        }

        public override CardAssetProfile AssetProfile => new(
            CardImagePath: "res://EVREVEL/ui/cards/mlfm.png",
            FramePath: GetFramePathByType()
        );

        private string GetFramePathByType()
        {
            // type is the constant Skill, so this always returns the skill frame.
            return type switch
            {
                CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
                CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
                CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
                _ => "res://EVREVEL/ui/kakuang/attack.png"
            };
        }

        /// <summary>
        /// 播放施法音效
        /// </summary>
        private void PlayCastSound()
        {
            var audioStream = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/castyx.mp3");
            if (audioStream != null)
            {
                var player = new AudioStreamPlayer();
                player.Stream = audioStream;
                // The player frees itself once the clip ends; if the clip fails to load, no node
                // is created.
                player.Finished += () => player.QueueFree();
                NCombatRoom.Instance?.AddChildSafely(player);
                player.Play();
            }
        }

        protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
        {
            // 手动播放施法动画
            await CreatureCmd.TriggerAnim(Owner.Creature, "jsbuff", Owner.Character.CastAnimDelay);

            // 播放施法音效
            PlayCastSound();

            // 计算增加的伤害
            var increaseAmount = GetDamageIncrease();

            // 为玩家施加伤害增加效果（本回合有效）
            await PowerCmd.Apply<Mlfmpower>(
                choiceContext,
                Owner.Creature,
                increaseAmount,
                Owner.Creature,
                this,
                false
            );
        }

        protected override void OnUpgrade()
        {
            // 升级后增加的伤害+3
            _damageIncrease += 3;
            // Keeps the displayed value in step with the field, for example 5 + 3 = 8.
            DynamicVars["DamageIncrease"].BaseValue = _damageIncrease;
            // 升级后消耗减1
            if (EnergyCost.Canonical > 0)
            {
                // Energy goes from 2 to 1; the mana cost stays at 2.
                EnergyCost.UpgradeBy(-1);
            }
        }
    }
}
