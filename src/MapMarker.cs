/*
 * Pins an icon to a world point on the map: the marker sits under a marker layer, at the owning
 * map's conversion of its world position, and shows its icon, if any, as a child texture. Apply
 * does the placement and runs at Start and each time a layer adds the marker, while setting Layer
 * moves the marker between layers' lists.
 */
using UnityEngine;

/// <summary>
/// 地图标注类
/// </summary>
[AddComponentMenu("3DVirtual/Core/MapMarker")]
public class MapMarker : MonoBehaviour
{
    [SerializeField]
    private Vector3 _worldPos;
    [SerializeField]
    private MarkerLayer _layer;
    UITexture _mTexture;

    [SerializeField]
    private Texture _ico;
    [SerializeField]
    private int _width;
    [SerializeField]
    private int _height;

    public Vector3 WorldPosition
    {
        get { return _worldPos; }
        set { _worldPos = value; }
    }
    /// <summary>
    /// Assigning null or the current layer skips the move; a null value then only clears the field.
    /// </summary>
    public MarkerLayer Layer
    {
        get { return _layer; }
        set
        {
            // Going through the new layer's AddMarker parents the marker and adds it to that
            // layer's list. The old layer lets it go first, and the new one is set before
            // AddMarker runs, so AddMarker does not set it again.
            if (value != null && value != _layer)
            {
                // Active and enabled flags are read before RemoveMarker deactivates the object.
                var active = this.gameObject.activeSelf;
                var enable = this.enabled;
                if (_layer != null)
                    _layer.RemoveMarker(this, false);
                _layer = value;
                value.AddMarker(this);
                //必须在父级确定之后才能设置活动状态
                if (active && enable)
                {
                    this.gameObject.SetActive(active);
                    this.enabled = enable;
                }
            }
            _layer = value;
        }
    }
    public Texture Ico
    {
        get { return _ico; }
        set { _ico = value; }
    }
    public int Height
    {
        get { return _height; }
        set { _height = value; }
    }
    public int Width
    {
        get { return _width; }
        set { _width = value; }
    }

    private void Start()
    {
        Apply();
    }
    /// <summary>
    /// 应用标注所属图层参数并显示
    /// </summary>
    public void Apply()
    {
        // A missing layer, or a layer with no owning map, logs an error and hides the marker.
        if (_layer == null)
        {
            Debug.LogError("未给标注绑定所属图层。");
            this.gameObject.SetActive(false);
            return;
        }
        if (_layer.Owner == null)
        {
            Debug.LogError("未给标注所属图层绑定地图。");
            this.gameObject.SetActive(false);
            return;
        }
        transform.parent = _layer.transform;
        // The position depends on the map's current level, so it has to be set again after a zoom,
        // which MarkerLayer.Refresh does.
        transform.localPosition = _layer.Owner.WorldToMapPoint(_worldPos);
        if (_ico != null)
        {
            // The texture child is created once and reused by later calls, taking the marker's
            // size and the layer's depth; with no icon none is made.
            _mTexture = _mTexture == null ? NGUITools.AddChild<UITexture>(this.gameObject) : _mTexture;
            _mTexture.mainTexture = _ico;
            _mTexture.width = _width;
            _mTexture.height = _height;
            _mTexture.depth = _layer.Depth;
        }
        this.gameObject.SetActive(true);
        this.enabled = true;
    }
}
