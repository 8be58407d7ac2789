/*
 * Implements a bribe skill card. The price depends on the target's missing health and the room
 * type. If the owner has enough gold, the card takes it and the target escapes. Otherwise the
 * target's queued move is replaced by one of two forced attacks. The RequiredGold display var and
 * OnPlay repeat the same price math. The forced attacks are MoveState closures that capture the
 * target and the play's choice context and run when the monster performs that move, using the
 * shared helpers for effects, sounds, animation, MLXJTZ resolution and the MLYQ threshold check.
 */
using Godot;
using EVREVEL.Scripts.Intents;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Monsters;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Relics;
using EVREVEL.Scripts.Timeline;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Gold;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.MonsterMoves.Intents;
using MegaCrit.Sts2.Core.MonsterMoves.MonsterMoveStateMachine;
using MegaCrit.Sts2.Core.Nodes;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Random;
using MegaCrit.Sts2.Core.Rooms;
using MegaCrit.Sts2.Core.Saves.Runs;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

// ReSharper disable InconsistentNaming

namespace EVREVEL.Scripts.Cards;

/// <summary>
/// 命令:命令[行贿] - 打出执行行贿:金钱足够则支付并使敌人逃跑,否则敌人随机切换为MLGJXX或MLGJXB攻击意图
/// </summary>
[RegisterCard(typeof(EvrevelCardPool))]
[RequireEpoch(typeof(EVREVELCardEpoch))]
public class Mlhb : ModCardTemplate
{
    /// <summary>
    /// Fixed card identity passed to the base constructor: 2 energy and a single enemy target,
    /// which OnPlay relies on by throwing when the target is null.
    /// </summary>
    private const int energyCost = 2;
    private const CardType type = CardType.Skill;
    private const CardRarity rarity = CardRarity.Uncommon;
    private const TargetType targetType = TargetType.AnyEnemy;
    private const bool shouldShowInCardLibrary = true;

    /// <summary>
    /// Upgrade cap, default 1, persisted through SavedMaxUpgradeLevel so a changed cap survives
    /// saving and loading; MaxUpgradeLevel reports it.
    /// </summary>
    private int _maxUpgradeLevel = 1;

    [SavedProperty] public int SavedMaxUpgradeLevel
    {
        get => _maxUpgradeLevel;
        set => _maxUpgradeLevel = value;
    }

    public override int MaxUpgradeLevel => _maxUpgradeLevel;

    /// <summary>
    /// Lets other code change the upgrade cap at run time; the new value is saved through
    /// SavedMaxUpgradeLevel.
    /// </summary>
    public void SetMaxUpgradeLevel(int value)
    {
        _maxUpgradeLevel = value;
    }

    // 升级后基础贿赂金额
    private const int UpgradedBribeGold = 200;

    // 倍率常量
    private const float EliteMultiplier = 1.5f;
    /// <summary>
    /// Room multipliers: base 300 becomes 450 for elites and 900 for bosses, and upgraded 200
    /// becomes 300 and 600; the int casts truncate any fraction.
    /// </summary>
    private const float BossMultiplier = 3f;

    // 「行贿-lh」:借用 egbx 的特效与贿赂数值规则,并根据上一次掷骰结果决定特效与攻击意图。
    private const string MlgjxxEffectPath = "res://EVREVEL/scenes/mlgjxx.tscn";
    /// <summary>
    /// Filled lazily by the Load methods and left null when the resource path does not exist, in
    /// which case PlayEffect shows nothing.
    /// </summary>
    private PackedScene? _mlgjxxEffectScene;
    private const string MlgjxbEffectPath = "res://EVREVEL/scenes/mlgjxb.tscn";
    private PackedScene? _mlgjxbEffectScene;

    // 行贿基础金额(无敌人/普通敌人)
    private int _baseBribeGold = 300;

    public Mlhb() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
    {
    }

    /// <summary>
    /// RequiredGold feeds the card text and must stay in step with the price OnPlay charges; it
    /// recomputes base, room multiplier, health discount and halving on every evaluation.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new DynamicVar("EVREVEL-MLHB-EXTRA", 0m).WithSharedTooltip("EVREVEL-MLHB-EXTRA", "static_hover_tips"),
        // 动态计算需支付的金钱(根据目标血量和MLMLLBNL状态计算含折扣后的金额)
        ModCardVars.Computed("RequiredGold", 0m, (card, target) =>
        {
            // Without a card or a target there is no health to discount from, so the text shows 0.
            if (card == null || target == null) return 0m;

            var actualBaseGold = card.IsUpgraded ? UpgradedBribeGold : 300;

            // 检查是否为精英或BOSS战
            var player = card.Owner;
            if (player?.RunState?.CurrentRoom is CombatRoom combatRoom)
            {
                if (combatRoom.RoomType == RoomType.Elite)
                {
                    actualBaseGold = (int)(actualBaseGold * EliteMultiplier);
                }
                else if (combatRoom.RoomType == RoomType.Boss)
                {
                    actualBaseGold = (int)(actualBaseGold * BossMultiplier);
                }
            }

            // The price falls linearly with missing health. Example: base 300 and a target at 65
            // of 100 HP gives damagePercent 0.35, reduction 105, required 195.
            var healthPercent = (decimal)target.CurrentHp / target.MaxHp;
            var damagePercent = 1m - healthPercent;

            var moneyReduction = (int)(actualBaseGold * damagePercent);
            var finalRequiredGold = Math.Max(0, actualBaseGold - moneyReduction);

            // 检查打出者是否有MLMLLBNL自吐槽能力,如果有则所需金钱减半
            var caster = card.Owner?.Creature;
            if (caster != null && caster.HasPower<Mlmllbnl>())
            {
                // Halving rounds up, so 195 becomes ceil(97.5) = 98, not 97.
                finalRequiredGold = (int)Math.Ceiling(finalRequiredGold / 2m);
            }

            return finalRequiredGold;
        })
    ];

    public override IEnumerable<CardKeyword> CanonicalKeywords => [MyKeywords.Yqtx];

    protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
    [
        HoverTipFactory.FromPower<Mlmllbnl>()
    ];

    public override CardAssetProfile AssetProfile
    {
        get => new("res://EVREVEL/ui/cards/mlhb.png", FramePath: GetFramePathByType());
    }

    private string GetFramePathByType()
    {
        return type switch
        {
            CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
            _ => "res://EVREVEL/ui/kakuang/skill.png"
        };
    }

    // 播放贿赂声效
    private void PlayCoinSound()
    {
        // Loads the coin MP3 on every bribe and plays it through a throwaway player node in the
        // combat room.
        var streamMp3 = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/coin.mp3")!;

        if (streamMp3 != null)
        {
            var player = new AudioStreamPlayer();
            player.Stream = streamMp3;
            // The player node frees itself when playback ends, so repeated bribes do not
            // accumulate audio nodes.
            player.Finished += () => player.QueueFree();

            NCombatRoom.Instance?.AddChildSafely(player);
            player.Play();
        }
    }

    /// <summary>
    /// Computes the price from GetActualBaseGold with the same health and halving steps as
    /// RequiredGold, then branches on whether the owner's gold, truncated to int, covers it.
    /// </summary>
    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        ArgumentNullException.ThrowIfNull(cardPlay.Target);
        var target = cardPlay.Target;

        // 计算与EGBX一致的初始贿赂上限
        var baseGold = GetActualBaseGold();
        var healthPercent = (decimal)target.CurrentHp / target.MaxHp;
        var damagePercent = 1m - healthPercent;
        var moneyReduction = (int)(baseGold * damagePercent);
        // Math.Max keeps the price at or above 0; a target at full health pays the whole base,
        // e.g. 900 in a boss fight with the non-upgraded card.
        var actualRequiredGold = Math.Max(0, baseGold - moneyReduction);

        // 检查打出者是否有MLMLLBNL自吐槽能力,如果有则所需金钱减半
        var caster = Owner.Creature;
        var hasMlmllbnl = caster.HasPower<Mlmllbnl>();
        if (hasMlmllbnl)
        {
            actualRequiredGold = (int)Math.Ceiling(actualRequiredGold / 2m);
        }

        var playerGold = (int)Owner.Gold;

        // When short of gold nothing is paid and the target gets a forced attack instead; a target
        // without a monster or a move state machine leaves the card with no effect.
        if (playerGold < actualRequiredGold)
        {
            // 金钱不足,更新敌方意图
            var monster = target.Monster;
            if (monster != null)
            {
                var stateMachine = monster.MoveStateMachine;
                if (stateMachine != null)
                {
                    // 获取当前状态ID,用于确定后续状态
                    var currentStateId = GetCurrentStateId(stateMachine);

                    // 如果当前状态ID为空,获取起始状态
                    if (string.IsNullOrEmpty(currentStateId))
                    {
                        // When no current state id is found, the first registered state becomes
                        // the follow-up; with an empty States map this is the default key, null.
                        currentStateId = stateMachine.States.FirstOrDefault().Key;
                    }

                    // The run's Shuffle stream picks the attack type, and PlayRandomSound later
                    // draws from the same stream, so both advance it.
                    var rng = Owner.RunState.Rng.Shuffle;
                    // 随机选择攻击类型:0=MLGJXX(5层),1=MLGJXB(2次)
                    var attackType = rng.NextInt(0, 2);

                    // Type 0 forces MLGJXX with 5 MLXJTZ triggers, 5 MLYQ and an MLJY card; any
                    // other value forces MLGJXB with 2, 2 and an MLCS05YS card.
                    if (attackType == 0)
                    {
                        // Loaded before the move is built so the cached scene is ready when the
                        // closure later calls PlayEffect.
                        LoadMlgjxxEffectScene();

                        var mlgjxxIntent = new MlgjxxIntent(0, 5); // 0层基础伤害吐槽,摸5个MLCSYQ1诅咒牌			
                        var mlzzIntent = new MlzzIntent(false); // 为MLGJXX添加“MLZZ”intent,表示铺垫吐槽

                        // Once this forced move has been performed at least once, FollowUpStateId
                        // sends the monster back to the move it had queued; the closure keeps
                        // target and choiceContext from this play.
                        var mlgjxxState = new MoveState(
                            "MLHB_ATTACK_TYPE0",
                            targets => AttackTargetWithType0Async(target, targets, choiceContext),
                            mlgjxxIntent, mlzzIntent)
                        {
                            FollowUpStateId = currentStateId,
                            MustPerformOnceBeforeTransitioning = true
                        };

                        // Replaces the queued move at once; the creature node's intent display is
                        // refreshed afterwards so the new attack is shown.
                        monster.SetMoveImmediate(mlgjxxState, true);

                        // 更新意图显示
                        var targetCreatureNode = target.GetCreatureNode();
                        if (targetCreatureNode != null)
                        {
                            await targetCreatureNode.UpdateIntent([]);
                        }
                    }
                    else
                    {
                        LoadMlgjxbEffectScene();

                        var mlgjxbIntent = new MlgjxbIntent(0, 2); // 0层基础伤害吐槽,摸2个MLCS05YS诅咒牌			
                        var mlzzIntent = new MlzzIntent(false); // 为MLGJXB添加“MLZZ”intent,表示铺垫吐槽

                        var mlgjxbState = new MoveState(
                            "MLHB_ATTACK_TYPE1",
                            targets => AttackTargetWithType1Async(target, targets, choiceContext),
                            mlgjxbIntent, mlzzIntent)
                        {
                            FollowUpStateId = currentStateId,
                            MustPerformOnceBeforeTransitioning = true
                        };

                        monster.SetMoveImmediate(mlgjxbState, true);

                        // 更新意图显示
                        var targetCreatureNode = target.GetCreatureNode();
                        if (targetCreatureNode != null)
                        {
                            await targetCreatureNode.UpdateIntent([]);
                        }
                    }
                }
            }
        }
        else
        {
            // 金钱足够,执行正常行贿流程
            await PlayerCmd.LoseGold(actualRequiredGold, Owner, GoldLossType.Stolen);

            // 播放贿赂声音
            PlayCoinSound();

            // VFX 播放
            var creatureNode = NCombatRoom.Instance?.GetCreatureNode(target);
            if (creatureNode != null)
            {
                // Gold burst at the target's VFX spawn point, skipped when the target has no node.
                var vfx = NGaseousImpactVfx.Create(creatureNode.VfxSpawnPosition, new Color("FFD700")); // 金色
                NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(vfx);
            }

            // The owner's "yqact" animation runs with the character's cast delay, and only after
            // it does the target escape.
            await CreatureCmd.TriggerAnim(Owner.Creature, "yqact", Owner.Character.CastAnimDelay);

			// 打出后立刻逃跑
			await CreatureCmd.Escape(target, true);
		}
	}

	/// <summary>
	/// Loads at most once and only when the resource exists, so later plays reuse the cached scene.
	/// </summary>
	private void LoadMlgjxxEffectScene()
	{
		if (_mlgjxxEffectScene == null && ResourceLoader.Exists(MlgjxxEffectPath))
		{
			_mlgjxxEffectScene = GD.Load<PackedScene>(MlgjxxEffectPath);
		}
	}

	private void LoadMlgjxbEffectScene()
	{
		if (_mlgjxbEffectScene == null && ResourceLoader.Exists(MlgjxbEffectPath))
		{
			_mlgjxbEffectScene = GD.Load<PackedScene>(MlgjxbEffectPath);
		}
	}

	/// <summary>
	/// Instantiates the scene as a Node2D, centres it in the visible viewport on the global UI
	/// layer and frees it after 2 seconds; a null scene or a failed instantiation shows nothing.
	/// </summary>
	private void PlayEffect(PackedScene? effectScene)
	{
		if (effectScene == null) return;

		var effect = effectScene.Instantiate<Node2D>();
		if (effect == null) return;

		var viewport = NRun.Instance?.GetViewport();
		if (viewport != null)
		{
			var effectPos = viewport.GetVisibleRect().Size / 2;
			effect.GlobalPosition = effectPos;
		}

		NRun.Instance?.GlobalUi.AddChildSafely(effect);

		// The tween belongs to the effect node, so after the 2-second wait the node frees itself
		// if it is still in the tree.
		var tween = effect.CreateTween();
		tween.TweenInterval(2.0);
		tween.TweenCallback(Callable.From(() =>
		{
			if (effect.IsInsideTree()) effect.QueueFree();
		}));
	}

	/// <summary>
	/// Picks one path uniformly with the Shuffle RNG and plays it as a WAV in the combat room; an
	/// empty array returns before any draw is made.
	/// </summary>
	private void PlayRandomSound(string[] sounds)
	{
		if (sounds.Length == 0) return;

		var rng = Owner.RunState.Rng.Shuffle;
		var soundPath = sounds[rng.NextInt(0, sounds.Length)];
		var audio = GD.Load<AudioStreamWav>(soundPath);

		if (audio != null)
		{
			var player = new AudioStreamPlayer { Stream = audio };
			player.Finished += () => player.QueueFree();
			NCombatRoom.Instance?.AddChildSafely(player);
			player.Play();
		}
	}

	/// <summary>
	/// Tries each name in order and stops at the first TriggerAnim call that does not throw; if all
	/// four throw, the exceptions are swallowed and no animation plays.
	/// </summary>
	private async Task TryPlayAttackAnim(Creature creature)
	{
		string[] possibleAnimNames =
		[
			"Attack", "attack", "Cast", "cast"
		];

		foreach (var animName in possibleAnimNames)
		{
			try
			{
				await CreatureCmd.TriggerAnim(creature, animName, 0.2f);
				return;
			}
			catch
			{
				// 忽略无该动画时的异常,继续尝试下一个名字
			}
		}
	}
	/// <summary>
	/// 统一的 MLXJTZ(吐槽致死) 兜底触发逻辑：
	/// 每次减1层，加1逻辑：直接增加Max HP 3%并获得8点活力(MLMLLBNL时效果翻倍)。
	/// 用于 MLGJXB / MLGJXX 的兜底结算。
	/// </summary>
	private async Task TriggerMlxjtz(PlayerChoiceContext choiceContext, Creature? target, int triggerCount)
	{
		// Returns without effect on a null target, a missing MLXJTZ power or stacks at or below
		// zero.
		if (target == null) return;

		// 查找 MLXJTZ Power
		var mlxjtzPower = target.GetPower<Mlxjtz>();
		if (mlxjtzPower == null) return;

		int currentStacks = mlxjtzPower.Amount;
		if (currentStacks <= 0) return;

		// 计算实际需要触发的次数
		int actualTriggerCount = Math.Min(triggerCount, currentStacks);

		// Runs min(triggerCount, stacks) times and re-reads MLMLLBNL and MaxHp on each pass, so
		// gains compound. Example: MaxHp 100 without MLMLLBNL gains 3, then 3 (103 × 0.03 = 3.09
		// truncated), plus 8 vigor each pass; MaxHp 30 gains (int)0.9 = 0, so only vigor and the
		// stack loss apply.
		for (int i = 0; i < actualTriggerCount; i++)
		{
			bool hasMlmllbnl = target.HasPower<Mlmllbnl>();
			int multiplier = hasMlmllbnl ? 2 : 1;
			
			// 计算并增加 Max HP :3%'maxhp
			int maxHpIncrease = (int)(target.MaxHp * 0.03m * multiplier);
			if (maxHpIncrease > 0)
			{
				await CreatureCmd.GainMaxHp(target, maxHpIncrease);
			}

			// 增加 8点活力(倍增逻辑已应用) 
			int vigorAmount = 8 * multiplier;
			if (vigorAmount > 0)
			{
				// Vigor is applied with the target as its own source, then one MLXJTZ stack is
				// removed by applying -1.
				await PowerCmd.Apply<VigorPower>(
					choiceContext,
					target,
					vigorAmount,
					target,
					null);
			}
			// 减少 MLXJTZ 一层
			await PowerCmd.Apply<Mlxjtz>(
				choiceContext,
				target,
				-1,
				target,
				null);
		}
	}

	/// <summary>
	/// 为接口 A (子弹天国) 编写的一体化执行逻辑。
	/// </summary>
	private async Task AttackTargetWithType0Async(
		Creature target,
		IReadOnlyList<Creature> targets,
		PlayerChoiceContext choiceContext)
	{
		// === U层:播放 mlgjxxsegment 烟雾特效 + 贿赂声音和攻击动画 ===
		PlayEffect(_mlgjxxEffectScene);
		PlayRandomSound(Type0Sounds);
		// Here target is the bribed monster captured by the closure, so the monster animates, not
		// the players.
		await TryPlayAttackAnim(target);

		// === 玩家侧:负面牌 ===
		foreach (var creature in targets)
		{
			// Only creatures with a Player are affected; any other creature in targets is skipped.
			var player = creature.Player;
			if (player == null) continue;

			// 1. 每次mlzz生效时都会触发一次MLXJTZ
			//    减 MLXJTZ → 更新 Max HP → 获得活力增益(MLMLLBNL时效果翻倍)
			await TriggerMlxjtz(choiceContext, creature, 5);

			// MLXJTZ resolves before MLYQ is added, so its triggers use the stacks held before
			// this attack; MLYQ is applied with the monster as source.
			await PowerCmd.Apply<Mlyq>(
				choiceContext,
				creature,
				5,
				target,
				null);

			// 2. 加入1张MLJY牌
			await CardPileCmd.AddToCombatAndPreview<Mljy>(
				[creature],
				PileType.Draw,
				1,
				player);

			// === 加载记录值 ===
			var mlcqmy = player.GetRelic<Mlcqmy>();
			var hasMlcqmy = mlcqmy != null;
			// Holding the MLCQMY relic doubles the MLYQ threshold from 12 to 24.
			int stackLimit = hasMlcqmy ? 24 : 12;

			// Read after this attack's MLYQ was applied. Example: 13 MLYQ with no MLGCJZ reaches
			// the limit of 12 but not the relic's 24.
			int currentMlyqStacks = creature.GetPowerAmount<Mlyq>();
			int currentMlgcjzStacks = creature.GetPowerAmount<Mlgcjz>();

			// === 检测mlyq层数阈值和mlgcjz是否为0,添加MLCG诅咒牌 ===
			if (currentMlyqStacks >= stackLimit && currentMlgcjzStacks < 1)
			{
				// Adds one MLCSYQ1 to the draw pile, then autoplays a copy found there.
				await CardPileCmd.AddToCombatAndPreview<Mlcsyq1>(
					[creature],
					PileType.Draw,
					1,
					player);
					
				var drawPile = PileType.Draw.GetPile(player);
				var drawCards = drawPile.Cards;
				CardModel? mlcsyqCard = null;
				// Takes the first MLCSYQ1 in draw-pile order, which may be an older copy rather
				// than the one just added; if none is found, nothing is autoplayed.
				foreach (var drawCard in drawCards)
				{
					if (drawCard is Mlcsyq1 mlcsyq)
					{
						mlcsyqCard = mlcsyq;
						break;
					}
				}

				if (mlcsyqCard != null)
				{
					await CardCmd.AutoPlay(
						choiceContext,
						mlcsyqCard,
						null,
						AutoPlayType.Default);
				}
			}
		}

			// === G层:目标身上特效表现 ===
			var creatureNode = NCombatRoom.Instance?.GetCreatureNode(target);
			// Pink burst on the monster once every player has been processed, skipped when the
			// monster has no node.
			if (creatureNode != null)
			{
				var vfx = NGaseousImpactVfx.Create(creatureNode.VfxSpawnPosition, new Color("FF88FF"));
				NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(vfx);
			}
		}
	/// <summary>
	/// 为接口 B (子弹水资源) 编写的一体化执行逻辑。
	/// </summary>
	private async Task AttackTargetWithType1Async(
		Creature target,
		IReadOnlyList<Creature> targets,
		PlayerChoiceContext choiceContext)
	{
		// === U层:播放 MLGJXB 烟雾特效 + 贿赂声音和攻击动画 ===
		PlayEffect(_mlgjxbEffectScene);
		// Same flow as type 0, with the MLGJXB scene and sounds, 2 MLXJTZ triggers, 2 MLYQ and one
		// MLCS05YS card.
		PlayRandomSound(Type1Sounds);
		await TryPlayAttackAnim(target);

		// === 玩家侧:负面牌 ===
		foreach (var creature in targets)
		{
			var player = creature.Player;
			if (player == null) continue;

			// 1. 每次mlzz生效时都会触发一次MLXJTZ
			//    减 MLXJTZ → 更新 Max HP → 获得活力增益(MLMLLBNL时效果翻倍)
			await TriggerMlxjtz(choiceContext, creature, 2);

			await PowerCmd.Apply<Mlyq>(
				choiceContext,
				creature,
				2,
				target,
				null);

			// 2. 加入1张攻击类诅咒牌
			await CardPileCmd.AddToCombatAndPreview<Mlcs05ys>(
				[creature],
				PileType.Draw,
				1,
				player);

			// === 加载记录值 ===
			var mlcqmy = player.GetRelic<Mlcqmy>();
			var hasMlcqmy = mlcqmy != null;
			// Same 12/24 threshold rule as type 0, checked after this attack's 2 MLYQ.
			int stackLimit = hasMlcqmy ? 24 : 12;

			int currentMlyqStacks = creature.GetPowerAmount<Mlyq>();
			int currentMlgcjzStacks = creature.GetPowerAmount<Mlgcjz>();

			// === 检测mlyq层数阈值和mlgcjz是否为0,添加MLCG诅咒牌 ===
			if (currentMlyqStacks >= stackLimit && currentMlgcjzStacks < 1)
			{
				await CardPileCmd.AddToCombatAndPreview<Mlcsyq1>(
					[creature],
					PileType.Draw,
					1,
					player);
					
				// Same lookup as type 0: the first MLCSYQ1 in the draw pile is autoplayed.
				var drawPile = PileType.Draw.GetPile(player);
				var drawCards = drawPile.Cards;
				CardModel? mlcsyqCard = null;
				foreach (var drawCard in drawCards)
				{
					if (drawCard is Mlcsyq1 mlcsyq)
					{
						mlcsyqCard = mlcsyq;
						break;
					}
				}

				if (mlcsyqCard != null)
				{
					await CardCmd.AutoPlay(
						choiceContext,
						mlcsyqCard,
						null,
						AutoPlayType.Default);
				}
			}
		}

		// === G层:目标身上特效表现 ===
		var creatureNode = NCombatRoom.Instance?.GetCreatureNode(target);
		if (creatureNode != null)
		{
			var vfx = NGaseousImpactVfx.Create(creatureNode.VfxSpawnPosition, new Color("FF88FF"));
			NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(vfx);
		}
	}

	// 计算行贿基础金额(含房间倍率)
	private int GetActualBaseGold()
	{
		// An upgraded card uses 200 directly, and OnUpgrade also writes 200 into _baseBribeGold,
		// so either branch gives 200 after upgrading.
		var baseGold = IsUpgraded ? UpgradedBribeGold : _baseBribeGold;
		var room = Owner.RunState.CurrentRoom;

		// 根据房间类型应用倍率
		if (room is CombatRoom combatRoom)
		{
			// Non-combat rooms and ordinary combat rooms fall through and keep the base unchanged.
			if (combatRoom.RoomType == RoomType.Elite)
			{
				return (int)(baseGold * EliteMultiplier); // 精英战 x1.5
			}

			if (combatRoom.RoomType == RoomType.Boss)
			{
				return (int)(baseGold * BossMultiplier); // BOSS战 x3
			}
		}


		return baseGold; // 普通战斗或非战斗 x1
	}

	// 辅助方法:获取当前状态ID
	private string? GetCurrentStateId(MonsterMoveStateMachine stateMachine)
	{
		// 通过反射获取当前状态ID
		var currentStateField = typeof(MonsterMoveStateMachine).GetField("_currentState",
			System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
		// Reads the state machine's private _currentState field by reflection, then looks up its
		// key by reference in States; null results when the field is absent, holds no MoveState,
		// or holds a state not registered in States.
		if (currentStateField?.GetValue(stateMachine) is MoveState currentState)
		{
			// 遍历检查哪个状态ID对应当前状态
			foreach (var kvp in stateMachine.States)
			{
				if (kvp.Value == currentState)
				{
					return kvp.Key;
				}
			}
		}

		return null;
	}

	// 播放两种MLHB音效(保持原版两类命名逻辑)
	private static readonly string[] Type0Sounds =
	[
		"res://EVREVEL/sounds/sqgjxx1.wav",
		"res://EVREVEL/sounds/sqgjxx2.wav"
	];

	/// <summary>
	/// Sound pools for PlayRandomSound: Type0Sounds for MLGJXX and these for MLGJXB.
	/// </summary>
	private static readonly string[] Type1Sounds =
	[
		"res://EVREVEL/sounds/sqgj1.wav",
		"res://EVREVEL/sounds/sqgj2.wav"
	];

	/// <summary>
	/// Only the base gold changes on upgrade; RequiredGold checks IsUpgraded instead of this field,
	/// and both arrive at 200.
	/// </summary>
	protected override void OnUpgrade()
	{
		_baseBribeGold = UpgradedBribeGold;
	}
}
