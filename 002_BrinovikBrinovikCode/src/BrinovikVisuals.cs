/*
 * Node script that swaps between an Idle and an Attack sprite child. TriggerAttackAnimation shows
 * and plays the attack, and the attack's AnimationFinished signal switches back to idle. _Ready
 * must run first, since it fetches both children.
 */
using Godot;

public partial class BrinovikVisuals : Node2D
{
    private AnimatedSprite2D _spriteIdle;
    private AnimatedSprite2D _spriteAttack;
    /// <summary>
    /// True from the start of an attack until its finish signal; any trigger in between is ignored.
    /// </summary>
    private bool _isPlayingAttack = false;

    public override void _Ready()
    {
        // 1. 获取节点（请确保你的场景树中名字和这里一致）
        _spriteIdle = GetNode<AnimatedSprite2D>("Idle");
        _spriteAttack = GetNode<AnimatedSprite2D>("Attack");

        // 2. 初始状态：显示 Idle，隐藏 Attack
        SwitchToIdle();

        // 3. 订阅攻击动画结束的信号
        _spriteAttack.AnimationFinished += OnAttackAnimationComplete;
    }

    /// <summary>
    /// [核心功能] 当实体发动攻击时，由外部调用此方法
    /// </summary>
    public void TriggerAttackAnimation()
    {
        // 如果正在播放攻击动画，防止重复播放
        if (_isPlayingAttack) return;

        _isPlayingAttack = true;

        // --- 启动时刻 ---
        _spriteIdle.Visible = false;   // 藏起待机
        _spriteAttack.Visible = true;  // 显示攻击
        
        // 播放 "attack" 动画
        _spriteAttack.Play("attack");
    }

    // 动画播放完毕回调
    private void OnAttackAnimationComplete()
    {
        // Clearing the flag first lets a new attack start as soon as idle resumes.
        _isPlayingAttack = false;
        SwitchToIdle();
    }

    // 切回待机状态
    private void SwitchToIdle()
    {
        _spriteIdle.Visible = true;
        _spriteAttack.Visible = false;
        _spriteIdle.Play("idle");
    }
    
    // 朝向控制
    public void SetFacing(float direction)
    {
        // Only a negative direction flips; zero keeps the unflipped facing.
        bool flip = direction < 0;
        _spriteIdle.FlipH = flip;
        _spriteAttack.FlipH = flip;
    }
}
