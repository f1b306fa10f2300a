/*
 * Turns rocker, gyroscope and two-finger touch input into movement of a PersonController and into
 * the angles, field of view and position of a CameraController that follows it. Update runs the
 * person step, then the camera step, each gated by its own flag, and the camera step ends by
 * moving the camera to the person's position. SetType switches between a first person view, with
 * the person's meshes hidden and the camera almost at the person, and a third person view at
 * _thirdDistance. In the third person view, OcclusionDetection runs on each camera rotation, pulls
 * the camera in front of obstacles and hides the person when too close.
 */
using System;
using UnityEngine;

public class PersonManager : MonoBehaviour
{
    [SerializeField] bool _occlusionDetectionEnabled = false;//遮挡检测开关
    /// <summary>
    /// Remembers whether OcclusionDetection has hidden the person's renderers, so the renderer loop
    /// runs only when that state changes.
    /// </summary>
    [SerializeField] bool _meshHided = false;//模型隐藏开关

    [SerializeField] private PersonController _personController;//角色控制器
    [SerializeField] private CameraController _cameraController;//相机控制器
    [SerializeField] private ViewType _type;

    [SerializeField] private bool _personControllable = true;//角色控制开关
    [SerializeField] private bool _cameraControllable = true;//相机控制开关
    [SerializeField] private float _moveSpeed = 2;//移动速度
    [SerializeField] private float _jumpSpeed = 5;//跳跃速度
    [SerializeField] private float _angleSpeed = 5;//角度改变速度
    [SerializeField] private float _zoomSpeed = 30;//变焦速度
    [SerializeField] private float _rotateSpeed = 500;//角色转身速度
    [SerializeField] private float _minPicth = -60;//相机最小仰角
    [SerializeField] private float _maxPicth = 80;//相机最大仰角
    [SerializeField] private float _minFOV = 50;//视域的最小值
    [SerializeField] private float _maxFOV = 70;//视域的最大值
    [SerializeField] private float _minFlyHeight = 10;//飞行模式下飞行高度的最小值
    [SerializeField] private float _maxFlyHeight = 30;//飞行模式下飞行高度的最大值
    /// <summary>
    /// Camera distance below which OcclusionDetection hides the person; SetType also uses it as the
    /// starting distance when easing into third person.
    /// </summary>
    [SerializeField] private float _hideMeshDistance = 0.5f;//隐藏模型的临界值
    [SerializeField] private float _thirdDistance = 5;//第三人称的距离
    [SerializeField] private LayerMask _occlusionMask = 0;//遮挡层级


    private Gyroscope _gyro;//陀螺仪

    [SerializeField] private ControlMode _mode;//控制模式
    [SerializeField] private Rocker _personRocker;//人物摇杆
    [SerializeField] private Rocker _cameraRocker;//摄像头摇杆

    public bool PersonControllable
    {
        get { return _personControllable; }
        set { _personControllable = value; }
    }

    public bool CameraControllable
    {
        get { return _cameraControllable; }
        set { _cameraControllable = value; }
    }

    public float MoveSpeed
    {
        get { return _moveSpeed; }
        set { _moveSpeed = value; }
    }

    public float JumpSpeed
    {
        get { return _jumpSpeed; }
        set { _jumpSpeed = value; }
    }

    public float RotateSpeed
    {
        get { return _rotateSpeed; }
        set { _rotateSpeed = value; }
    }

    public float AngleSpeed
    {
        get { return _angleSpeed; }
        set { _angleSpeed = value; }
    }

    public float ZoomSpeed
    {
        get { return _zoomSpeed; }
        set { _zoomSpeed = value; }
    }


    public float MinPicth
    {
        get { return _minPicth; }
        set { _minPicth = value; }
    }

    public float MaxPicth
    {
        get { return _maxPicth; }
        set { _maxPicth = value; }
    }

    public float MinFOV
    {
        get { return _minFOV; }
        set { _minFOV = value; }
    }

    public float MaxFOV
    {
        get { return _maxFOV; }
        set { _maxFOV = value; }
    }

    public float MinFlyHeight
    {
        get { return _minFlyHeight; }
        set { _minFlyHeight = value; }
    }

    public float MaxFlyHeight
    {
        get { return _maxFlyHeight; }
        set { _maxFlyHeight = value; }
    }

    public PersonController TargetPerson
    {
        get { return _personController; }
        set { _personController = value; }
    }

    public CameraController TargetCamera
    {
        get { return _cameraController; }
        set { _cameraController = value; }
    }

    public ViewType Type
    {
        get { return _type; }
        set { _type = value; }
    }

    public LayerMask OcclusionMask
    {
        get { return _occlusionMask; }
        set { _occlusionMask = value; }
    }

    public float ThirdDistance
    {
        get { return _thirdDistance; }
        set { _thirdDistance = value; }
    }

    public float HideMeshDistance
    {
        get { return _hideMeshDistance; }
        set { _hideMeshDistance = value; }
    }



    public bool OcclusionDetectionEnabled
    {
        get { return _occlusionDetectionEnabled; }
        set { _occlusionDetectionEnabled = value; }
    }

    public ControlMode Mode
    {
        get { return _mode; }
        // Shows both rockers for Joystick and hides them for Gyroscope. A rocker that is not
        // assigned is skipped, since a missing Unity object converts to false.
        set
        {
            switch (value)
            {
                case ControlMode.Gyroscope:
                    if (_personRocker)
                        _personRocker.gameObject.SetActive(false);
                    if (_cameraRocker)
                        _cameraRocker.gameObject.SetActive(false);
                    break;
                case ControlMode.Joystick:
                    if (_personRocker)
                        _personRocker.gameObject.SetActive(true);
                    if (_cameraRocker)
                        _cameraRocker.gameObject.SetActive(true);
                    break;
            }
            _mode = value;
        }
    }

    public Rocker PersonRocker
    {
        get { return _personRocker; }
        set { _personRocker = value; }
    }

    public Rocker CameraRocker
    {
        get { return _cameraRocker; }
        set { _cameraRocker = value; }
    }




    private void Start()
    {
        // If either controller is missing, the component logs an error and disables itself, so
        // Update never runs and no rotation handler is added.
        if (_personController == null)
        {
            Debug.LogError("未指定人物控制器");
            enabled = false;
            return;
        }
        if (_cameraController == null)
        {
            Debug.LogError("未指定相机控制器");
            enabled = false;
            return;
        }
        // Forced, because _type already holds the serialized value and SetType would otherwise
        // return at once; immediately places the camera without easing.
        SetType(_type, true, true);
        // Occlusion is checked only when the camera reports a rotation, not every frame; OnDestroy
        // removes this handler.
        _cameraController.OnRotated += OcclusionDetection;

        _gyro = Input.gyro;
        // Without a gyroscope the field is set directly, bypassing the Mode setter.
        if (SystemInfo.supportsGyroscope)
        {
            _gyro.enabled = true;
            Input.compass.enabled = true;
        }
        else
            _mode = ControlMode.Joystick;
        // Both branches activate both rockers, so after Start they are shown in either mode until
        // the Mode setter changes them.
        switch (_mode)
        {
            case ControlMode.Gyroscope:
                if (_personRocker)
                    _personRocker.gameObject.SetActive(true);
                if (_cameraRocker)
                    _cameraRocker.gameObject.SetActive(true);
                break;
            case ControlMode.Joystick:
                if (_personRocker)
                    _personRocker.gameObject.SetActive(true);
                if (_cameraRocker)
                    _cameraRocker.gameObject.SetActive(true);
                break;
        }
    }

    private void OnDestroy()
    {
        if (_cameraController != null)
            _cameraController.OnRotated -= OcclusionDetection;
    }

    private void Update()
    {
        // Each step is skipped while its flag is off, as after Freeze.
        if (_personControllable)
            UpdatePerson();
        if (_cameraControllable)
            UpdateCamera();
    }

    /// <summary>
    /// Same as negating x and y, since q and -q describe one rotation; used to bring the gyroscope
    /// attitude into the camera's frame.
    /// </summary>
    private Quaternion ConvertRotation(Quaternion q)
    {
        return new Quaternion(q.x, q.y, -q.z, -q.w);
    }

    private void UpdateCamera()
    {
        // If the active mode has no input source (gyroscope disabled or no camera rocker), angles
        // stays (0,0,0) and is still written to the camera.
        Vector3 angles = new Vector3();
        switch (_mode)
        {
            case ControlMode.Gyroscope:
                if (_gyro.enabled)
                {
                    angles = ConvertRotation(Quaternion.Euler(-90, 0, 0) * _gyro.attitude).eulerAngles;
                    // eulerAngles gives pitch in [0, 360), which is folded to a signed angle
                    // before clamping: 100 becomes 80, 200 becomes -20, 300 becomes -60. With the
                    // defaults, the result is then clamped to [-60, 80].
                    if (angles.x > 90 && angles.x < 270)
                        angles.x = 180 - angles.x;
                    else if (angles.x >= 270)
                        angles.x -= 360;
                    angles.x = Mathf.Clamp(angles.x, _minPicth, _maxPicth);
                }
                break;
            case ControlMode.Joystick:
                if (_cameraRocker)
                {
                    angles = _cameraController.Angles;
                    // Rocker offsets apply per frame, without Time.deltaTime: Delta.y 0.5 with
                    // _angleSpeed 5 moves pitch by 2.5 degrees each frame. Yaw is not clamped.
                    angles.x -= _cameraRocker.Delta.y * _angleSpeed;
                    angles.x = Mathf.Clamp(angles.x, _minPicth, _maxPicth);
                    angles.y += _cameraRocker.Delta.x * _angleSpeed;
                }
                break;
        }
        _cameraController.Angles = angles;

        //双指缩放
        if (Input.touchCount >= 2 && UICamera.touchCount == 0)
        {
            Touch[] touches = Input.touches;
            // The zoom step is the pixels the fingers moved against each other times _zoomSpeed,
            // scaled by the frame time.
            float deltaDistance = (touches[1].deltaPosition - touches[0].deltaPosition).magnitude * Time.deltaTime;
            // Both are squared separations, compared only with each other. The second pushes each
            // finger one more deltaPosition step, so spreading the fingers makes it larger and
            // lowers FOV, while pinching raises FOV. Both results are clamped to [_minFOV,
            // _maxFOV].
            float nowDistance = (touches[0].position - touches[1].position).sqrMagnitude;
            float lastDistance = (touches[0].position + touches[0].deltaPosition - touches[1].position - touches[1].deltaPosition).sqrMagnitude;
            if (nowDistance < lastDistance)
                _cameraController.FOV = Mathf.Clamp(_cameraController.FOV - deltaDistance * _zoomSpeed, _minFOV, _maxFOV);
            else
                _cameraController.FOV = Mathf.Clamp(_cameraController.FOV + deltaDistance * _zoomSpeed, _minFOV, _maxFOV);
        }
        _cameraController.Location = _personController.transform.position;//更新相机位置
    }

    private void UpdatePerson()
    {
        Move();
    }

    private void Move()
    {
        Vector3 velocity = new Vector3();
        switch (_mode)
        {
            case ControlMode.Gyroscope:
                Debug.Log("ddktest");
                if (_personRocker)
                {
                    velocity.x = _personRocker.Delta.x * _moveSpeed;
                    velocity.z = _personRocker.Delta.y * _moveSpeed;
                }
                break;
            case ControlMode.Joystick:
                if (_personRocker)
                {
                    velocity.x = _personRocker.Delta.x * _moveSpeed;
                    velocity.z = _personRocker.Delta.y * _moveSpeed;
                }
                break;
        }

        // A yaw-only rotation makes rocker input relative to the camera's heading and keeps the
        // velocity horizontal.
        velocity = Quaternion.Euler(new Vector3(0, _cameraController.Angles.y, 0)) * velocity;
        // Turns from the person's current forward by at most _rotateSpeed degrees per second; 500
        // at 0.02 s per frame is 10 degrees. The 1000 magnitude allowance lets the result take the
        // rocker speed instead of forward's unit length.
        velocity = Vector3.RotateTowards(_personController.transform.forward, velocity, _rotateSpeed * Mathf.Deg2Rad * Time.deltaTime, 1000);
        _personController.Velocity = velocity;
    }

    /// <summary>
    /// Keyboard flying: the same camera-relative turning as Move, with Q climbing while the
    /// person's world y is below _maxFlyHeight and E sinking while above _minFlyHeight. Left Shift
    /// sets IsAccelerated.
    /// </summary>
    private void Fly()
    {
        float y = _personController.transform.position.y;
        Vector3 velocity = new Vector3();
        velocity.x = Input.GetAxis("Horizontal") * _moveSpeed;
        velocity.z = Input.GetAxis("Vertical") * _moveSpeed;
        velocity = Quaternion.Euler(new Vector3(0, _cameraController.Angles.y, 0)) * velocity;
        velocity = Vector3.RotateTowards(_personController.transform.forward, velocity, _rotateSpeed * Mathf.Deg2Rad * Time.deltaTime, 1000);

        // Q wins when both keys are held. Outside the height band, only movement back toward it is
        // allowed; otherwise vertical speed is zero.
        if (Input.GetKey(KeyCode.Q) && y < _maxFlyHeight)
            velocity.y = _moveSpeed;
        else if (Input.GetKey(KeyCode.E) && y > _minFlyHeight) velocity.y = -_moveSpeed;
        else velocity.y = 0;
        _personController.IsAccelerated = Input.GetKey(KeyCode.LeftShift);
        _personController.Velocity = velocity;
    }

    private void OcclusionDetection()
    {
        // Runs only when detection is on, the mask selects at least one layer and the view is
        // third person.
        if (!_occlusionDetectionEnabled || _occlusionMask == 0 || _type != ViewType.Third)
            return;
        RaycastHit hit;
        float distance = 0;
        // Casts from the follow point backwards along the camera's view, up to _thirdDistance. The
        // 0.2 margin keeps the camera in front of the surface: a wall at 3 gives 2.8, which is set
        // directly rather than eased.
        if (Physics.Raycast(_cameraController.Location, -_cameraController.transform.forward, out hit, _thirdDistance, _occlusionMask) && !hit.collider.isTrigger)
            distance = hit.distance - 0.2f;
        // If nothing, or only a trigger, was hit the camera eases back to the full third person
        // distance.
        if (distance > _thirdDistance || hit.collider == null || hit.collider.isTrigger)
            _cameraController.SmoothToDistance(_thirdDistance, 4f);
        else
            _cameraController.Distance = distance;

        // A wall 0.6 away gives 0.4, which is below the default 0.5, so the person is hidden once
        // and shown again only after the distance grows back.
        if (_cameraController.Distance < _hideMeshDistance)
        {
            if (!_meshHided)
            {
                foreach (Renderer currentRender in _personController.GetComponentsInChildren<Renderer>())
                    currentRender.enabled = false;
                _meshHided = true;
            }
        }
        else if (_meshHided)
        {
            foreach (Renderer currentRender in _personController.GetComponentsInChildren<Renderer>())
                currentRender.enabled = true;
            _meshHided = false;
        }
    }

    //设置视角模式
    public void SetType(ViewType type)
    {
        SetType(type, false, false);
    }

    public void SetType(ViewType type, bool immediately, bool force)
    {
        // Returns for the current type unless force is set. Both views turn gravity on, stop any
        // iTween on the person and call Thaw, so changing view also undoes Freeze. immediately
        // chooses between snapping the camera and the controller's Smooth methods.
        if (type == _type && !force)
            return;
        switch (type)
        {
            case ViewType.First:
                _personController.GravityEnabled = true;
                iTween.Stop(_personController.gameObject);
                Thaw();
                _personController.Velocity = new Vector3(0, -80, 0);
                foreach (Renderer currentRender in _personController.GetComponentsInChildren<Renderer>())
                    currentRender.enabled = false;
                if (immediately)
                {
                    _cameraController.Location = _personController.transform.position;
                    _cameraController.Offset = new Vector3(0, 0.5f, 0.01f);
                    _cameraController.Distance = 0.01f;
                }
                else
                {
                    _cameraController.SmoothToLocation(_personController.transform.position);
                    _cameraController.SmoothToOffset(new Vector3(0, 0.5f, 0.01f));
                    _cameraController.SmoothToDistance(0.01f);
                }
                break;
            case ViewType.Third:
                _personController.GravityEnabled = true;
                iTween.Stop(_personController.gameObject);
                Thaw();
                _personController.Velocity = new Vector3(0, -1000, 0);
                foreach (Renderer currentRender in _personController.GetComponentsInChildren<Renderer>())
                    currentRender.enabled = true;
                // Reset because every renderer was just enabled, keeping OcclusionDetection's
                // toggling in step.
                _meshHided = false;
                if (immediately)
                {
                    _cameraController.Location = _personController.transform.position;
                    _cameraController.Offset = new Vector3(0, 0.5f, 0);
                    _cameraController.Distance = _thirdDistance;
                }
                else
                {
                    _cameraController.SmoothToLocation(_personController.transform.position);
                    _cameraController.SmoothToOffset(new Vector3(0, 0.5f, 0));
                    // The eased zoom starts from _hideMeshDistance rather than the current
                    // distance; with the defaults it runs from 0.5 out to 5.
                    _cameraController.Distance = _hideMeshDistance;
                    _cameraController.SmoothToDistance(_thirdDistance);
                }
                break;
        }
        _type = type;
    }

    public void Freeze()
    {
        _cameraControllable = false;
        _personControllable = false;
        // Velocity is zeroed here because Update stops writing it while both flags are off.
        _personController.Velocity = Vector3.zero;
    }

    public void Thaw()
    {
        _cameraControllable = true;
        _personControllable = true;
    }

    public enum ControlMode
    {
        Gyroscope,
        Joystick,
    }

    public enum ViewType
    {
        First,
        Third,
    }
}
