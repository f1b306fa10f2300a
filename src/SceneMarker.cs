/*
 * Holds the settings of a marker placed in the 3D scene: title and text, texture, audio and model
 * paths, the model's offset, angle and scale, and a content mask. Each frame it applies its rotate
 * type, spinning about its own Y axis or turning to face a target. A Collider is required on the
 * same object.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 场景标注类
/// </summary>
[RequireComponent(typeof(Collider))]
[AddComponentMenu("3DVirtual/Core/SceneMarker")]
public class SceneMarker : MonoBehaviour
{
    #region 属性
    public string TextTitle
    { get { return _textTitle; } set { _textTitle = value; } }
    public string TextContent
    { get { return _textContent; } set { _textContent = value; } }
    public List<string> TexturePaths
    { get { return _texturePaths; } set { _texturePaths = value; } }
    public string AudioPath
    { get { return _audioPath; } set { _audioPath = value; } }
    public string ModelPath
    { get { return _modelPath; } set { _modelPath = value; } }
    public Vector3 ModelOffset
    { get { return _modelOffset; } set { _modelOffset = value; } }
    public Vector3 ModelAngle
    { get { return _modelAngle; } set { _modelAngle = value; } }
    public Vector3 ModelScale
    { get { return _modelScale; } set { _modelScale = value; } }
    /// <summary>
    /// A combination of ContentFlags bits; this class stores it but never reads it.
    /// </summary>
    public int ContentMask
    { get { return _contentMask; } set { _contentMask = value; } }
    public MarkerRotateType RotateType
    { get { return _rotateType; } set { _rotateType = value; } }
    public float RotateSpeed
    { get { return _rotateSpeed; } set { _rotateSpeed = value; } }
    public Transform LookAtTarget
    { get { return _lookAtTarget; } set { _lookAtTarget = value; } }
    #endregion

    #region 可绑定参数
    /// <summary>
    /// 内容掩码
    /// </summary>
    [SerializeField]
    private int _contentMask;
    /// <summary>
    /// 变换类型
    /// </summary>
    [SerializeField]
    private MarkerRotateType _rotateType;
    /// <summary>
    /// 变换速度（根据变换类型）
    /// </summary>
    [SerializeField]
    private float _rotateSpeed;
    /// <summary>
    /// 凝视变换目标（根据变换类型）
    /// </summary>
    [SerializeField]
    private Transform _lookAtTarget;

    [SerializeField]
    private string _textTitle = string.Empty;
    [SerializeField]
    private string _textContent = string.Empty;
    [SerializeField]
    private List<string> _texturePaths = new List<string>();
    [SerializeField]
    private string _modelPath = string.Empty;
    [SerializeField]
    private Vector3 _modelOffset = Vector3.zero;
    [SerializeField]
    private Vector3 _modelAngle = Vector3.zero;
    [SerializeField]
    private Vector3 _modelScale = Vector3.one;
    [SerializeField]
    private string _audioPath = string.Empty;
    #endregion

    #region 标注变换类型
    public enum MarkerRotateType
    {
        /// <summary>
        /// 不变换
        /// </summary>
        None = 0,
        /// <summary>
        /// 永久旋转
        /// </summary>
        Rotate = 1,
        /// <summary>
        /// 始终凝视某目标
        /// </summary>
        LookAt = 2,
    }
    #endregion
    #region 标注内容掩码
    /// <summary>
    /// Powers of two so they combine: Text | Model is 17, and a mask includes a kind when (mask
    /// &amp; flag) != 0.
    /// </summary>
    public enum ContentFlags
    {
        Text = 1,
        Texture = 2,
        Video = 4,
        Audio = 8,
        Model = 16,
    }
    #endregion

    void Update()
    {
        // None, and any other value, leave the transform alone.
        switch (_rotateType)
        {
            case MarkerRotateType.Rotate:
                // RotateSpeed is in degrees per second, scaled by frame time; a negative speed
                // spins the other way.
                this.transform.Rotate(0, _rotateSpeed * Time.deltaTime, 0);
                break;
            case MarkerRotateType.LookAt:
                // Unity's bool test also skips a target that has been destroyed.
                if (_lookAtTarget)
                {
                    this.transform.LookAt(_lookAtTarget);
                }
                break;
        }
    }
}
