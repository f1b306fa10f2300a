/*
 * Moves the camera toward target position, offset, Euler angles, distance and field of view in two
 * stages each frame. First each working value steps toward its target at a fixed speed and is
 * clamped so it never overshoots. Then Unity's SmoothDamp eases the real transform or field of
 * view toward that working value. The property setters snap working value and target together,
 * while the SmoothTo methods set only the target, and optionally a speed, so the change plays out
 * over several frames. LateUpdate runs rotation, movement and zoom in that order and fires one
 * callback after each step.
 */
using UnityEngine;

/// <summary>
/// Zoom writes camera.fieldOfView through the component shortcut, so a Camera must be on the same
/// object.
/// </summary>
[RequireComponent(typeof(Camera))]

/// <summary>
/// 摄像机控制器
/// </summary>
public class CameraController : MonoBehaviour 
{
	/// <summary>
	/// Velocity state that Mathf.SmoothDamp reads and writes in Zoom; it has to persist between
	/// frames or the easing restarts from rest.
	/// </summary>
	private float _fovVelocity;	// 在相机做透视变换时用到的临时变量

	/// <summary>
	/// The working values below step toward their _target counterparts; the transform and field of
	/// view then ease toward these, not toward the targets directly.
	/// </summary>
	private Vector3 _location = new Vector3(35F, -60F, 0F);	// 摄像机位置
	private Vector3 _offset = new Vector3(0F, 0.5F, 0F);	// 摄像机位置的偏移量
	private Vector3 _angles = new Vector3(21F, 0F, 0F);	// 摄像机角度
	private float _distance = 1F;	// 相机距离摄像机位置的距离
	private float _fov = 60F;	// 相机的视野

	/// <summary>
	/// Targets written by the property setters and the SmoothTo methods; Move, Rotate and Zoom only
	/// read them.
	/// </summary>
	private Vector3 _targetLocation = new Vector3(35F, -60F, 0F);	// 摄像机目标位置
	private Vector3 _targetOffset = new Vector3(0F, 0.5F, 0F);	// 摄像机目标位置的偏移量
	private Vector3 _targetAngles = new Vector3(21F, 0F, 0F);	// 摄像机目标角度
	private float _targetDistance = 1F;	// 相机距离摄像机目标位置的距离
	private float _targetFOV = 60F;	// 相机目标视野

	/// <summary>
	/// Units per second on each axis. At 6 and 0.02 s per frame the step is 0.12, so moving x from
	/// 35 to 36 takes nine frames, the last one clamped to 36.
	/// </summary>
	private Vector3 _locationSpeed = new Vector3(6F, 6F, 6F);	// 相机在某个方向靠近目标时的速度
	private Vector3 _offsetSpeed = new Vector3(1F, 1F, 1F);	// 摄像机目标位置偏移量靠近目标时的速度
	/// <summary>
	/// Degrees per second; Rotate steps only the x and y components.
	/// </summary>
	private Vector3 _anglesSpeed = new Vector3(90F, 90F, 90F);	// 摄像机转动的速度
	private float _distanceSpeed = 1.5F;	// 摄像机靠近目标的距离时的速度
	private float _fovSpeed = 10F;	// 相机视野靠近目标时的速度

	/// <summary>
	/// SmoothDamp velocities carried from frame to frame, one for position and one per Euler axis.
	/// </summary>
	private Vector3 _positionVelocity = Vector3.zero; // 位置平滑变化的计算变量
	private Vector3 _angleVelocity = Vector3.zero; // 角度平滑变化的计算变量
	
	/// <summary>
	/// Each callback fires every LateUpdate right after its step, whether or not anything moved.
	/// </summary>
	public System.Action OnRotated;
	public System.Action OnMoved;
	public System.Action OnZoomed;
	
	public Vector3 Location
	{
		// Snaps the working value and the target together, so no stepping follows; the transform
		// still eases over through SmoothDamp in Move.
		set
		{
			_location = _targetLocation = value;
		}
		get
		{
			return _location;
		}
	}
	
	public Vector3 Offset
	{
		set
		{
			_offset = _targetOffset = value;
		}
		get
		{
			return _offset;
		}
	}
	
	public Vector3 Angles
	{
		set
		{
			_angles = _targetAngles = value;
		}
		get
		{
			return _angles;
		}
	}
	
	public float Distance
	{
		set
		{
			_distance = _targetDistance = value;
		}
		// Unlike the other getters this returns the target, so a value passed to SmoothToDistance
		// reads back at once, while the working distance is still moving.
		get
		{
			return _targetDistance;
		}
	}
	
	public float FOV
	{
		set
		{
			_fov = _targetFOV = value;
		}
		get
		{
			return _fov;
		}
	}

	/// <summary>
	/// Rotate runs first because Move places the camera using transform.rotation, so the position
	/// is built from this frame's rotation.
	/// </summary>
	void LateUpdate()
	{
		Rotate();
		if(OnRotated != null)
			OnRotated();

		Move();
		if(OnMoved != null)
			OnMoved();

		Zoom();
		if(OnZoomed != null)
			OnZoomed();
	}

	/// <summary>
	/// 移动相机到目标位置
	/// </summary>
	private void Move()
	{
		// Each axis works the same way: with a 0.001 dead band it steps by speed times deltaTime
		// toward the target, then clamps at the target so it cannot overshoot and oscillate.
		if(_location.x - _targetLocation.x > 0.001F)
		{
			_location.x -= Time.deltaTime * _locationSpeed.x;
			if(_location.x < _targetLocation.x)
				_location.x = _targetLocation.x;
		}
		else if(_location.x - _targetLocation.x < -0.001F)
		{
			_location.x += Time.deltaTime * _locationSpeed.x;
			if(_location.x > _targetLocation.x)
				_location.x = _targetLocation.x;
		}
		
		if(_location.y - _targetLocation.y > 0.001F)
		{
			_location.y -= Time.deltaTime * _locationSpeed.y;
			if(_location.y < _targetLocation.y)
				_location.y = _targetLocation.y;
		}
		else if(_location.y - _targetLocation.y < -0.001F)
		{
			_location.y += Time.deltaTime * _locationSpeed.y;
			if(_location.y > _targetLocation.y)
				_location.y = _targetLocation.y;
		}
		
		if(_location.z - _targetLocation.z > 0.001F)
		{
			_location.z -= Time.deltaTime * _locationSpeed.z;
			if(_location.z < _targetLocation.z)
				_location.z = _targetLocation.z;
		}
		else if(_location.z - _targetLocation.z < -0.001F)
		{
			_location.z += Time.deltaTime * _locationSpeed.z;
			if(_location.z > _targetLocation.z)
				_location.z = _targetLocation.z;
		}
		
		if(_offset.x - _targetOffset.x > 0.001F)
		{
			_offset.x -= Time.deltaTime * _offsetSpeed.x;
			if(_offset.x < _targetOffset.x)
				_offset.x = _targetOffset.x;
		}
		else if(_offset.x - _targetOffset.x < -0.001F)
		{
			_offset.x += Time.deltaTime * _offsetSpeed.x;
			if(_offset.x > _targetOffset.x)
				_offset.x = _targetOffset.x;
		}
		
		if(_offset.y - _targetOffset.y > 0.001F)
		{
			_offset.y -= Time.deltaTime * _offsetSpeed.y;
			if(_offset.y < _targetOffset.y)
				_offset.y = _targetOffset.y;
		}
		else if(_offset.y - _targetOffset.y < -0.001F)
		{
			_offset.y += Time.deltaTime * _offsetSpeed.y;
			if(_offset.y > _targetOffset.y)
				_offset.y = _targetOffset.y;
		}
		
		if(_offset.z - _targetOffset.z > 0.001F)
		{
			_offset.z -= Time.deltaTime * _offsetSpeed.z;
			if(_offset.z < _targetOffset.z)
				_offset.z = _targetOffset.z;
		}
		else if(_offset.z - _targetOffset.z < -0.001F)
		{
			_offset.z += Time.deltaTime * _offsetSpeed.z;
			if(_offset.z > _targetOffset.z)
				_offset.z = _targetOffset.z;
		}
		
		if(_distance - _targetDistance > 0.001F)
		{
			_distance -= Time.deltaTime * _distanceSpeed;
			if(_distance < _targetDistance)
				_distance = _targetDistance;
		}
		else if(_distance - _targetDistance < -0.001F)
		{
			_distance += Time.deltaTime * _distanceSpeed;
			if(_distance > _targetDistance)
				_distance = _targetDistance;
		}
		
		// The camera sits _distance units back along its own view direction from location plus
		// offset. With no rotation, distance 1, location (35,-60,0) and offset (0,0.5,0), the goal
		// is (35,-59.5,-1), which is reached with a 0.14 s smooth time.
		transform.position = Vector3.SmoothDamp(transform.position, transform.rotation * new Vector3(0F, 0F, -_distance) + (_location + _offset), ref _positionVelocity, 0.14F);
	}

	/// <summary>
	/// 改变摄像机的欧拉角旋转
	/// </summary>
	private void Rotate()
	{
		// The stepping is plain arithmetic with no wrap, so going from 350 to 10 walks the working
		// angle 340 degrees downward.
		if(_angles.x - _targetAngles.x > 0.001F)
		{
			_angles.x -= Time.deltaTime * _anglesSpeed.x;
			if(_angles.x < _targetAngles.x)
				_angles.x = _targetAngles.x;
		}
		else if(_angles.x - _targetAngles.x < -0.001F)
		{
			_angles.x += Time.deltaTime * _anglesSpeed.x;
			if(_angles.x > _targetAngles.x)
				_angles.x = _targetAngles.x;
		}
		
		if(_angles.y - _targetAngles.y > 0.001F)
		{
			_angles.y -= Time.deltaTime * _anglesSpeed.y;
			if(_angles.y < _targetAngles.y)
				_angles.y = _targetAngles.y;
		}
		else if(_angles.y - _targetAngles.y < -0.001F)
		{
			_angles.y += Time.deltaTime * _anglesSpeed.y;
			if(_angles.y > _targetAngles.y)
				_angles.y = _targetAngles.y;
		}
		
		// No z stepping is done, so _angles.z changes only through the Angles setter.
		Vector3 tempAngles = new Vector3();

		// SmoothDampAngle eases each actual Euler angle toward the working angle by the shorter
		// way around 360 degrees, with a 0.1 s smooth time.
		tempAngles.x = Mathf.SmoothDampAngle(transform.eulerAngles.x, _angles.x, ref _angleVelocity.x, 0.1F);
		tempAngles.y = Mathf.SmoothDampAngle(transform.eulerAngles.y, _angles.y, ref _angleVelocity.y, 0.1F);
		tempAngles.z = Mathf.SmoothDampAngle(transform.eulerAngles.z, _angles.z, ref _angleVelocity.z, 0.1F);
		
		transform.eulerAngles = tempAngles;
	}
	
	/// <summary>
	/// 改变相机的视野
	/// </summary>
	private void Zoom()
	{		
		// As in Move and Rotate, the FOV step stops at the target. For example, at speed 10 and
		// 0.02 s per frame, the step is 0.2.
		if(_fov - _targetFOV > 0.001F)
		{
			_fov -= Time.deltaTime * _fovSpeed;
			if(_fov < _targetFOV)
				_fov = _targetFOV;
		}
		else if(_fov - _targetFOV < -0.001F)
		{
			_fov += Time.deltaTime * _fovSpeed;
			if(_fov > _targetFOV)
				_fov = _targetFOV;
		}
		
		// The visible field of view eases toward the stepped value with a 0.4 s smooth time, the
		// slowest of the three stages.
		camera.fieldOfView = Mathf.SmoothDamp(camera.fieldOfView, _fov, ref _fovVelocity, 0.4F);
	}

	/// <summary>
	/// 平滑的移动到指定的位置
	/// </summary>
	/// <param name="location">位置</param>
	public void SmoothToLocation(Vector3 location)
	{
		// Keeps the speed last set, so a speed passed earlier to the two-argument overload still
		// applies.
		_targetLocation = location;
	}
	
	/// <summary>
	/// 平滑的移动到指定的位置
	/// </summary>
	/// <param name="location">位置</param>
	/// <param name="speed">移动速度</param>
	public void SmoothToLocation(Vector3 location, Vector3 speed)
	{
		// The new speed stays in effect for later one-argument calls as well.
		_targetLocation = location;
		_locationSpeed = speed;
	}
	
	/// <summary>
	/// 平滑的偏移到指定的偏移量
	/// </summary>
	/// <param name="offset">偏移量</param>
	public void SmoothToOffset(Vector3 offset)
	{
		_targetOffset = offset;
	}
	
	/// <summary>
	/// 平滑的偏移到指定的偏移量
	/// </summary>
	/// <param name="offset">偏移量</param>
	/// <param name="speed">偏移速度</param>
	public void SmoothToOffset(Vector3 offset, Vector3 speed)
	{
		// The speed is kept for later calls, as with SmoothToLocation.
		_targetOffset = offset;
		_offsetSpeed = speed;
	}
		
	/// <summary>
	/// 平滑的改变相机的欧拉角到指定的欧拉角
	/// </summary>
	/// <param name="angles">欧拉角</param>
	public void SmoothToAngles(Vector3 angles)
	{
		// Only the x and y of the target are stepped toward; a z given here is never reached,
		// since Rotate steps only x and y.
		_targetAngles = angles;
	}
	
	/// <summary>
	/// 平滑的改变相机的欧拉角到指定的欧拉角
	/// </summary>
	/// <param name="angles">欧拉角</param>
	/// <param name="speed">改变速度</param>
	public void SmoothToAngles(Vector3 angles, Vector3 speed)
	{
		_targetAngles = angles;
		_anglesSpeed = speed;
	}
	
	/// <summary>
	/// 平滑的改变相机位置和目标位置的距离到指定距离
	/// </summary>
	/// <param name="distance">距离</param>
	public void SmoothToDistance(float distance)
	{
		_targetDistance = distance;
	}
		
	/// <summary>
	/// 平滑的改变相机位置和目标位置的距离到指定距离
	/// </summary>
	/// <param name="distance">距离</param>
	/// <param name="speed">改变速度</param>
	public void SmoothToDistance(float distance, float speed)
	{
		// The speed stays in effect for later calls as well.
		_targetDistance = distance;
		_distanceSpeed = speed;
	}
}
