/*
 * Drives a character through a four-state machine of idle, move, accelerated and jump every
 * LateUpdate, moving it by the stored velocity with the CharacterController and cross-fading the
 * Animation clip assigned to each state. Other code sets Velocity, IsAccelerated and the gravity
 * options; this class changes only the vertical velocity, and only in the jump state. Clips are
 * kept in an array indexed by the state's enum value, so the enum order must match the array
 * slots.
 */
using UnityEngine;

[RequireComponent(typeof(CharacterController))]
[RequireComponent(typeof(Animation))]
public class PersonController : MonoBehaviour
{
    #region 角色状态
    /// <summary>
    /// 角色状态
    /// </summary>
    public enum PersonState
    {
        /// <summary>
        /// 静止
        /// </summary>
        Idel,
        /// <summary>
        /// 移动
        /// </summary>
        Move,
        /// <summary>
        /// 加速
        /// </summary>
        Accelerated,
        /// <summary>
        /// 跳跃
        /// </summary>
        Jump,
    }
    #endregion

    #region 角色动画片段
    /// <summary>
    /// 角色空闲动画
    /// </summary>
    public AnimationClip IdleAnimation
    {
        get { return _animationClips[(int)PersonState.Idel]; }
        // Registers the clip with the Animation component under its own name, which ChangeState
        // later cross-fades to; the value must not be null, since its name is read.
        set
        {
            _animationClips[(int)PersonState.Idel] = value;
            animation.AddClip(_animationClips[(int)PersonState.Idel], _animationClips[(int)PersonState.Idel].name);
        }
    }
    /// <summary>
    /// 角色移动动画（走路/RunDefault）
    /// </summary>
    public AnimationClip MoveAnimation
    {
        get { return _animationClips[(int)PersonState.Move]; }
        // Same pattern as IdleAnimation, for slot 1.
        set
        {
            _animationClips[(int)PersonState.Move] = value;
            animation.AddClip(_animationClips[(int)PersonState.Move], _animationClips[(int)PersonState.Move].name);
        }
    }
    /// <summary>
    /// 角色移动动画（跑动
    /// </summary>
    public AnimationClip AccelerateAnimation
    {
        get { return _animationClips[(int)PersonState.Accelerated]; }
        set
        {
            _animationClips[(int)PersonState.Accelerated] = value;
            animation.AddClip(_animationClips[(int)PersonState.Accelerated], _animationClips[(int)PersonState.Accelerated].name);
        }
    }
    /// <summary>
    /// 角色跳跃动画
    /// </summary>
    public AnimationClip JumpAnimation
    {
        get { return _animationClips[(int)PersonState.Jump]; }
        set
        {
            _animationClips[(int)PersonState.Jump] = value;
            animation.AddClip(_animationClips[(int)PersonState.Jump], _animationClips[(int)PersonState.Jump].name);
        }
    }
    #endregion

    #region 绑定属性
    /// <summary>
    /// 加速或减速
    /// </summary>
    public bool IsAccelerated
    {
        get { return _isAccelerated; }
        set { _isAccelerated = value; }
    }
    /// <summary>
    /// 重力是否可用
    /// </summary>
    public bool GravityEnabled
    {
        get { return _gravityEnabled; }
        set { _gravityEnabled = value; }
    }
    /// <summary>
    /// 重力
    /// </summary>
    public float Gravity
    {
        get { return _gravity; }
        set { _gravity = value; }
    }

    /// <summary>
    /// 角色速度
    /// </summary>
    public Vector3 Velocity
    {
        get { return _velocity; }
        set { _velocity = value; }
    }
    /// <summary>
    /// 角色当前状态
    /// </summary>
    public PersonState State
    {
        get { return _state; }
    }
    #endregion

    /// <summary>
    /// Starts as Idel, the enum's default value.
    /// </summary>
    private PersonState _state;

    /// <summary>
    /// 已绑定的角色控制器
    /// </summary>
    private CharacterController _characterController;
    /// <summary>
    /// 重力是否可用
    /// </summary>
    private bool _gravityEnabled = true;
    /// <summary>
    /// 重力
    /// </summary>
    private float _gravity = 9.8f;
    /// <summary>
    /// 角色速度
    /// </summary>
    private Vector3 _velocity = Vector3.zero;
    /// <summary>
    /// 是否正在移动
    /// </summary>
    private bool _isMoving;
    /// <summary>
    /// 加速或减速
    /// </summary>
    private bool _isAccelerated;
    /// <summary>
    /// 角色动画片段
    /// 0，空闲动画；1，移动动画（走路/RunDefault）；2，移动动画（跑动）；3，跳跃动画
    /// </summary>
    private AnimationClip[] _animationClips = new AnimationClip[4];

    void Start()
    {
        // Cached here before the first LateUpdate, which needs it.
        _characterController = GetComponent<CharacterController>();
    }
    /// <summary>
    /// Runs after all Update calls in the frame, so velocity changes made in Update are used the
    /// same frame.
    /// </summary>
    void LateUpdate()
    {
        Move();
    }

    #region 角色移动控制
    /// <summary>
    /// 角色移动控制
    /// </summary>
    void Move()
    {
        // Accelerated moves at twice the stored horizontal velocity.
        float speedScale = 1;
        //速度判定
        if (Mathf.Approximately(_velocity.x, 0) && Mathf.Approximately(_velocity.z, 0))
        {
            _isMoving = false;
        }
        else
        {
            _isMoving = true;
        }
        // At most one transition happens per frame, and the move below uses the velocity as
        // already changed by the current state's branch.
        switch (_state)
        {
            case PersonState.Idel:

                //跳跃事件判定
                if (!_characterController.isGrounded && _gravityEnabled)
                {
                    // Leaving the ground while gravity is on counts as a jump, e.g. walking off a
                    // ledge.
                    ChangeState(PersonState.Jump);
                    break;
                }
                // An upward speed above 0.1 set by other code starts a jump; with gravity off
                // neither test fires and the vertical velocity is kept as it is.
                if (_velocity.y > 0.1f && _gravityEnabled)
                {
                    ChangeState(PersonState.Jump);
                    break;
                }
                if (_isMoving)
                {
                    ChangeState(PersonState.Move);
                }
                break;
            case PersonState.Move:

                //跳跃事件判定
                if (!_characterController.isGrounded && _gravityEnabled)
                {
                    ChangeState(PersonState.Jump);
                    break;
                }
                if (_velocity.y > 0.1f && _gravityEnabled)
                {
                    ChangeState(PersonState.Jump);
                    break;
                }

                //静止事件判定
                if (!_isMoving)
                {
                    ChangeState(PersonState.Idel);
                    break;
                }

                //加速事件判定
                if (_isAccelerated)
                {
                    ChangeState(PersonState.Accelerated);
                }

                break;
            case PersonState.Accelerated:
                // Set before the transition checks, so the doubled speed applies for this whole
                // frame even when leaving the state; velocity (3, 0, 4) moves by (6, 0, 8) per
                // second.
                speedScale = 2;

                //跳跃事件判定
                if (!_characterController.isGrounded && _gravityEnabled)
                {
                    ChangeState(PersonState.Jump);
                    break;
                }
                if (_velocity.y > 0.1f && _gravityEnabled)
                {
                    ChangeState(PersonState.Jump);
                    break;
                }

                //静止事件判定
                if (!_isMoving)
                {
                    ChangeState(PersonState.Idel);
                    break;
                }

                //非加速事件判定
                if (!_isAccelerated)
                {
                    ChangeState(PersonState.Move);
                }
                break;
            case PersonState.Jump:

                //落地事件判定
                _velocity.y -= Time.deltaTime * _gravity;
                if (_characterController.isGrounded)
                {
                    ChangeState(PersonState.Idel);
                    // On landing a small downward speed of dt·gravity (0.196 with 9.8 and a 0.02 s
                    // frame) keeps the controller pressed into the ground so isGrounded stays true
                    // the next frame.
                    _velocity.y = -Time.deltaTime * _gravity;
                }
                break;
        }

        // LookRotation only gets a vector here when the horizontal velocity is not approximately
        // zero; vertical speed never tilts the facing.
        if (_isMoving)
        {
            //调整朝向
            transform.rotation = Quaternion.LookRotation(new Vector3(_velocity.x, 0, _velocity.z));
        }
        //移动角色
        _characterController.Move(new Vector3(_velocity.x * speedScale, _velocity.y, _velocity.z * speedScale) * Time.deltaTime);
    }
    /// <summary>
    /// 状态转移
    /// </summary>
    /// <param name="state"></param>
    void ChangeState(PersonState state)
    {
        // A state without a clip switches silently and the previous animation keeps playing.
        _state = state;
        if (_animationClips[(int)_state] != null)
        {
            animation.CrossFade(_animationClips[(int)_state].name);
        }
    }
    #endregion
}
