/*
 * Drives a creature that either flies to a point in the camera's viewport or trails a target
 * transform, playing move, idle and hide clips as it goes. Update follows the goal, turns to face
 * the camera or target once movement has stopped for 0.1 s, and in viewport mode casts a ray from
 * the screen centre every third frame. A hit on a StopPoint bound to this creature makes it fly
 * there with an iTween and park; a miss sends it back to following. Show and Hide flip the
 * _isActived, _isShowing and _isHiding flags and run timed coroutines that clear them and raise
 * the OnShowed or OnHided lists.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Clips are registered and played through the animation shortcut, so an Animation component is
/// required.
/// </summary>
[RequireComponent(typeof(Animation))]
public class Elf : MonoBehaviour 
{
	#region 属性、字段、组件
	
	[SerializeField] private AnimationClip _idleAnimation; //待机动画						
	[SerializeField] private AnimationClip _moveAnimation; //移动动画
	[SerializeField] private AnimationClip _hideAnimation; //隐藏动画
	/// <summary>
	/// Layers the centre-screen ray in Raycast can hit.
	/// </summary>
	[SerializeField] private LayerMask _cullingMask; //射线检测的层
	[SerializeField] private Camera _elfCamera; //对应的相机
	private Transform _elfCameraTransform; //对应相机的Transform
	[SerializeField] private Transform _target; //跟随的目标
	/// <summary>
	/// Reset to Time.time on every frame the creature still moves, so LookAt runs only after 0.1 s
	/// without movement.
	/// </summary>
	private float _arrivedTime; //到达时间
	[SerializeField] private FollowType _type; //跟随类型
	/// <summary>
	/// Reused by each Raycast call to receive the hit.
	/// </summary>
	private RaycastHit _hit; //射击碰到的碰撞体信息
	
	//泊位的属性
	private StopPoint _currentStopPoint;
	/// <summary>
	/// Serialized, so a creature marked active in the Inspector runs Update without first calling
	/// Show.
	/// </summary>
	[SerializeField] private bool _isActived;
	private bool _isShowing;
	private bool _isHiding;
	
	//事件
	[HideInInspector] public System.Collections.Generic.List<EventDelegate> OnShowed = new System.Collections.Generic.List<EventDelegate>();
	[HideInInspector] public System.Collections.Generic.List<EventDelegate> OnHided = new System.Collections.Generic.List<EventDelegate>();
	[HideInInspector] public System.Collections.Generic.List<EventDelegate> OnParked = new System.Collections.Generic.List<EventDelegate>();
	
	public enum FollowType
	{
		ViewPort,
		Target
	}
	
	//待机动画对应的动画剪辑
	public AnimationClip IdleAnimation
	{
		set
		{
			_idleAnimation = value;
		}
		get
		{
			return _idleAnimation;
		}
	}
	
	//移动动画对应的动画剪辑
	public AnimationClip MoveAnimation
	{
		set
		{
			_moveAnimation = value;
		}
		get
		{
			return _moveAnimation;
		}
	}
	
	//隐藏动画对应的动画剪辑
	public AnimationClip HideAnimation
	{
		set
		{
			_hideAnimation = value;
		}
		get
		{
			return _hideAnimation;
		}
	}
	
	//遮罩层
	public LayerMask CullingMask
	{
		set
		{
			_cullingMask = value;
		}
		get
		{
			return _cullingMask;
		}
	}
	
	//偏移后的位置
	[SerializeField] private Vector3 _offset = Vector3.zero;
	public Vector3 Offset
	{
		set
		{
			_offset = value;
		}
		get
		{
			return _offset;
		}
	}		

	//小精灵对于的相机
	public Camera ElfCamera
	{
		set
		{
			_elfCamera = value;
			if(_elfCamera != null)
				_elfCameraTransform = _elfCamera.transform;
		}
		get
		{
			return _elfCamera;
		}
	}
	
	//小精灵跟随的目标
	public Transform Target
	{
		set
		{
			_target = value;
		}
		get
		{
			return _target;
		}
	}
	
	//射线的长度
	public float Range
	{
		// Shares _rayLength with RayLength, so both properties set the same ray length.
		set
		{
			_rayLength = value;
		}
		get
		{
			return _rayLength;
		}
	}
	
	//跟随类型
	public FollowType Type
	{
		set
		{
			_type = value;
		}
		get
		{
			return _type;
		}
	}
	
	//当前泊位
	public StopPoint CurrentStopPoint
	{
		get
		{
			return _currentStopPoint;
		}
	}
	
	//跟随是否可用
	private bool _followEnabled = true; 
	public bool FollowEnabled
	{
		set
		{
			_followEnabled = value;
		}
		get
		{
			return _followEnabled;
		}
	}
	
	//是否朝向视点方向
	private bool _lookAtEnabled = true;
	public bool LookAtEnabled
	{
		set
		{
			_lookAtEnabled = value;
		}
		get
		{
			return _lookAtEnabled;
		}
	}
	
	private Vector3 _positionVelocity = Vector3.zero;
	/// <summary>
	/// 射线的长度
	/// </summary>
	private float _rayLength = 4F;
	
	public float RayLength
	{
		set
		{
			_rayLength = value;
		}
		get
		{
			return _rayLength;
		}
	}
	
	public bool Actived
	{
		get
		{
			// True only when shown and not in the middle of showing or hiding.
			return _isActived && !_isHiding && !_isShowing;
		}
	}
	#endregion
	
	void Awake()
	{
		// Clips are stored under the names Idle, Move and Hide, which the CrossFade and IsPlaying
		// calls below rely on.
		if(_idleAnimation != null)
			animation.AddClip(_idleAnimation, "Idle");
		
		if(_moveAnimation != null)
			animation.AddClip(_moveAnimation, "Move");
		
		if(_hideAnimation != null)
			animation.AddClip(_hideAnimation, "Hide");
		
		// Falls back to the main camera; if there is none, an error is logged and the transform is
		// not cached.
		if(_elfCamera == null)
			_elfCamera = Camera.main;
		
		if(_elfCamera != null)
			_elfCameraTransform = _elfCamera.transform;
		else
		{
			Debug.LogError("找不到小精灵所对应的相机");
			return;
		}
	}
	
	void Update()
	{
		// Following still runs during the show phase so the creature flies in from its spawn
		// point, but looking and raycasting wait until it ends.
		if(!_isActived || _isHiding)
			return;
		
		if(_followEnabled)
			Follow();
		
		if(_isShowing)
			return;
		
		//小精灵已经到达
		if(Time.time - _arrivedTime > 0.1F)
		{
			if(_lookAtEnabled)
			{
				LookAt();
			}
		}
		
		// The ray runs only on every third frame and only in viewport mode, so parking can react
		// up to two frames late.
		if(Time.frameCount % 3 == 0 && _type == FollowType.ViewPort)
			Raycast();
	}
	
	/// <summary>
	/// Wraps both angles into 0 to 360 and returns their absolute difference. For 370 and 20 this
	/// gives 10 and 20, so 10; for 350 and 10 it gives 340, not the shorter 20.
	/// </summary>
	private float AngleDistance(float a, float b)
	{
		a = Mathf.Repeat(a, 360);
		b = Mathf.Repeat(b, 360);
		return Mathf.Abs(b - a);
	}
	
	/// <summary>
	/// 跟随
	/// </summary>
	private void Follow()
	{
		Vector3 destination = Vector3.zero;
		float sqrMagnitude = 0F;
		
		switch(_type)
		{
			case FollowType.ViewPort:
				if(_elfCamera == null)
				{
					Debug.LogError("找不到小精灵关联的相机");
					return;
				}
				
				// The x and y of _offset are viewport fractions and z is the distance from the
				// camera in world units.
				destination = _elfCamera.ViewportToWorldPoint(_offset);
				sqrMagnitude = (transform.position - destination).sqrMagnitude;
				break;
			case FollowType.Target:
				if(_target == null)
				{
					Debug.LogError("找不到小精灵所绑定的对象");
					return;
				}
				
				// The offset is in the target's local frame, so it turns with the target.
				destination = _target.position + _target.rotation * _offset;
				sqrMagnitude = (transform.position - destination).sqrMagnitude;
				break;
		}
		
		//到达终点后，不再跟随
		if(sqrMagnitude > 0.0001F)
		{
			//播放移动动画
			if(_moveAnimation != null && !animation.IsPlaying("Move"))
			{
				animation.CrossFade("Move");
				animation.wrapMode = WrapMode.Loop;
			}
			
			// Turns only about y, and only when there is horizontal distance, so a purely vertical
			// move does not spin the creature.
			if(Mathf.Abs(transform.position.x - destination.x) > 0.001F || Mathf.Abs(transform.position.z - destination.z) > 0.001F)
				iTween.LookUpdate(gameObject, iTween.Hash("looktarget", destination, "axis", "y", "time", 10F));

			// Beyond 10 units (squared 100) it catches up with a 0.08 s smooth time capped at 30
			// units per second; nearer, it uses 0.2 s capped at 15.
			if(sqrMagnitude > 100F)
				transform.position = Vector3.SmoothDamp(transform.position, destination, ref _positionVelocity, 0.08F, 30F);
			else
				transform.position = Vector3.SmoothDamp(transform.position, destination, ref _positionVelocity, 0.2F, 15F);
			
			_arrivedTime = Time.time;
		}
	}
	
	/// <summary>
	/// 朝向目标
	/// </summary>
	private void LookAt()
	{
		//播放待机动画
		if(_idleAnimation == null)
		{
			if(animation.isPlaying)
				animation.Stop();
		}
		else if(!animation.IsPlaying("Idle"))
		{
			animation.CrossFade("Idle");
			animation.wrapMode = WrapMode.Loop;
		}
		
		switch(_type)
		{
			case FollowType.ViewPort:
				if(_elfCamera == null)
				{
					Debug.LogError("找不到小精灵关联的相机");
					return;
				}
				
				iTween.LookUpdate(gameObject, iTween.Hash("looktarget", _elfCameraTransform.position, "time", 10F));
				break;

			case FollowType.Target:
				if(_target == null)
				{
					Debug.LogError("找不到小精灵所绑定的对象");
					return;
				}
				
				// A following creature is turned by Follow, so facing the target here happens only
				// when following is off.
				if(!_followEnabled)
					iTween.LookUpdate(gameObject, iTween.Hash("looktarget", _target.position, "time", 10F));
				
				break;
		}
	}
		
	/// <summary>
	/// 发射射线
	/// </summary>
	private void Raycast()
	{
		// Casts from the centre of the viewport. A hit on something that is not this creature's
		// StopPoint changes nothing, and only a clean miss calls Back.
		if(Physics.Raycast(_elfCamera.ViewportPointToRay(new Vector3(0.5F, 0.5F)), out _hit, _rayLength, _cullingMask))
		{
			StopPoint sp = _hit.collider.GetComponent<StopPoint>();
			if(sp != null && sp.TargetElf == this)
			{
				// 设置泊位属性并移动到泊位位置
				Park(sp);
			}
		}
		else
		{
			Back();
		}
	}
	
	/// <summary>
	/// 已经泊位之后的属性和行为
	/// </summary>
	/// <param name="sp">Sp.</param>
	private void Parked(StopPoint sp)
	{
		//播放待机动画
		if(_idleAnimation == null)
		{
			if(animation.isPlaying)
				animation.Stop();
		}
		else if(!animation.IsPlaying("Idle"))
		{
			animation.CrossFade("Idle");
			animation.wrapMode = WrapMode.Loop;
		}
		
		_lookAtEnabled = true;

		EventDelegate.Execute(OnParked);
	}
	
	/// <summary>
	/// 延迟一段时间后隐藏小精灵
	/// </summary>
	/// <returns>The object.</returns>
	/// <param name="time">Time.</param>
	private IEnumerator HideObject(float time)
	{
		// Waits for the hide clip plus 0.5 s, then deactivates the object and clears the flags so
		// Show can run again.
		yield return new WaitForSeconds(time + 0.5F);
		gameObject.SetActive(false);
		_isHiding = false;
		_isActived = false;
		
		//After hided
		EventDelegate.Execute(OnHided);
	}
	
	private IEnumerator Showed()
	{
		// Looking and raycasting stay suppressed for 1.5 s after Show.
		yield return new WaitForSeconds(1.5F);
		_isShowing = false;
		
		//After showed
		EventDelegate.Execute(OnShowed);
	}
	
	/// <summary>
	/// 显示小精灵
	/// </summary>
	public void Show()
	{
		// Ignored while already active or mid-hide.
		if(_isActived || _isHiding)
			return;
		
		_isActived = true;
		_isShowing = true;
		
		//开启对象
		if(!gameObject.activeSelf)
			gameObject.SetActive(true);
		
		//播放移动动画
		if(_moveAnimation != null  && !animation.IsPlaying("Move"))
		{
			animation.CrossFade("Move");
			animation.wrapMode = WrapMode.Loop;
		}
		
		//显示出生点，根据摄像机与视口的变换公式得出
		if(_elfCamera != null)
			transform.position = _elfCamera.ViewportToWorldPoint(new Vector3(0.3F, 2F, 10F));

		//恢复小精灵的移动
		if(_currentStopPoint == null)
			_followEnabled = true;
		else
		{
			// The stored stop point is cleared first because Park returns at once when given the
			// point it already holds.
			StopPoint sp = _currentStopPoint;
			_currentStopPoint = null;
			Park(sp);
		}
		
		//等待登场结束
		StartCoroutine(Showed());
	}
	
	/// <summary>
	/// 隐藏小精灵
	/// </summary>
	public void Hide()
	{
		//非激活或者正在出现时不隐藏
		if(!_isActived || _isShowing)
			return;
		
		_isHiding = true;
		
		//如果小精灵没有泊位则停止小精灵的移动
		if(_currentStopPoint == null)
			_followEnabled = false;
		
		//播放小精灵隐藏的动画
		if(_hideAnimation != null)
		{
			animation.CrossFade("Hide");
			animation.wrapMode = WrapMode.Once;
		
			StartCoroutine(HideObject(_hideAnimation.length));
		}
		else
		{
			StartCoroutine(HideObject(0));
		}
	}
		
	/// <summary>
	/// 停靠在给定的停靠点
	/// </summary>
	/// <param name="sp">停靠点</param>
	public void Park(StopPoint sp)
	{
		// Raycast calls this every third frame while the ray stays on the point, so the early
		// return keeps the tween from restarting.
		if(_currentStopPoint == sp)
			return;
		
		_currentStopPoint = sp;
		// Both are turned off so Follow and LookAt do not fight the tween; Parked turns looking
		// back on when it arrives.
		_followEnabled = false;
		_lookAtEnabled = false;

		// Any earlier Park tween of this creature is stopped by name so that two MoveTo tweens do
		// not fight over the position.
		iTween.StopByName(gameObject, "Park");

		//播放移动动画
		if(_moveAnimation != null  && !animation.IsPlaying("Move"))
		{
			animation.CrossFade("Move");
			animation.wrapMode = WrapMode.Loop;
		}			

		//移动小精灵到泊位
		iTween.MoveTo(gameObject, iTween.Hash("name", "Park", "position", sp.transform.position, "time", 1, "orienttopath", true, "oncomplete", "Parked", "oncompleteparams", sp, "easetype", iTween.EaseType.easeOutQuad));
	}
	
	/// <summary>
	/// 回到视口中心
	/// </summary>
	public void Back()
	{
		// Does something only while following is off, as after Park or Hide; it stops any park
		// tween and resumes following.
		if(!_followEnabled)
		{
			iTween.StopByName(gameObject, "Park");

			_lookAtEnabled = true;
			_followEnabled = true;
			
			_currentStopPoint = null;
		}
	}
}
