/*
 * Displays a tiled, zoomable map inside an NGUI widget tree and converts between scene world
 * coordinates and map pixel coordinates. Three nodes carry the display: the anchor's local
 * position pans the map, the tile-layer node is scaled to 2^level to zoom the tiles, and the
 * marker-layer node holds markers whose positions are recomputed from their world points. NGUI
 * input messages drive dragging, scroll zoom, hover and click handling, and drag, pan and zoom
 * each end in Refresh, which forwards to each tracked tile and marker layer. The conversion
 * methods all read the current level, so the level must be updated before positions are derived
 * from it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Map : MonoBehaviour
{
    /// <summary>
    /// Callbacks raised by hover, clicks and finished zooms; each is checked for null before it is
    /// invoked, so any of them may be left unset.
    /// </summary>
    [HideInInspector]
    public Action EnterMap = null;
    [HideInInspector]
    public Action ExitMap = null;
    [HideInInspector]
    public Action MapLevelChanged = null;
    [HideInInspector]
    public Action<Vector3> MapClicked = null;
    [HideInInspector]
    public Action<Vector3> MapDoubleClicked = null;

    #region 属性
    public int TileSize
    {
        get { return _tileSize; }
        set { _tileSize = value; }
    }
    /// <summary>
    /// Changed only by Show and ZoomTo, and ZoomTo commits the new value only when its tween
    /// finishes.
    /// </summary>
    public int Level
    {
        get { return _level; }
    }
    public int MaxLevel
    {
        get { return _maxLevel; }
    }
    public int MinLevel
    {
        get { return _minLevel; }
    }
    /// <summary>
    /// View size in pixels; OnDrag uses half of each to bound how far the anchor may move.
    /// </summary>
    public float Width 
    {
        get { return _width; }
        set { _width = value; }
    }
    public float Height
    {
        get { return _height; }
        set{ _height = value;}
    }

    /// <summary>
    /// At level 1 a span of SceneSize world units maps to TileSize map pixels, and each level up
    /// doubles that.
    /// </summary>
    public float SceneSize
    {
        get { return _sceneSize; }
        set{ _sceneSize = value; }
    }
    public bool ZoomEnabled
    {
        get { return _zoomEnabled; }
        set { _zoomEnabled = value; }
    }
    public bool MoveEnabled
    {
        get { return _moveEnabled; }
        set { _moveEnabled = value; }
    }
    /// <summary>
    /// World point that maps to map point zero, the anchor's own origin.
    /// </summary>
    public Vector3 SceneCenterPosition
    {
        get { return _sceneCenterPosition; }
        set { _sceneCenterPosition = value; }
    }
    public GameObject MapAnchor
    {
        get { return _mapAnchor; }
        set { _mapAnchor = value; }
    }
    public GameObject TileLayersNode
    {
        get { return _tileLayersNode; }
        set { _tileLayersNode = value; }
    }
    public GameObject MarkerLayersNode
    {
        get{ return _markerLayersNode; }
        set{ _markerLayersNode = value; }
    }
    #endregion

    [SerializeField]
    private int _level;
    [SerializeField]
    private int _maxLevel;
    [SerializeField]
    private int _minLevel;
    [SerializeField]
    private float _width;
    [SerializeField]
    private float _height;
    [SerializeField]
    private float _sceneSize;
    /// <summary>
    /// Not serialized, so it starts at 256 on every load and only the TileSize setter changes it.
    /// </summary>
    private int _tileSize = 256;
    [SerializeField]
    private bool _zoomEnabled = true;
    [SerializeField]
    private bool _moveEnabled = true;
    [SerializeField]
    private Vector3 _sceneCenterPosition = Vector3.zero;

    /// <summary>
    /// Click state for OnClick: the time of the previous click and whether a single click is
    /// waiting for a possible second one.
    /// </summary>
    private float _lastClickTime;
    private bool _isMouseOnMap;
    private bool _isClicke;
    
    [SerializeField]
    private GameObject _mapAnchor;
    [SerializeField]
    private GameObject _tileLayersNode;
    [SerializeField]
    private GameObject _markerLayersNode;

    /// <summary>
    /// Only layers created by AddLayer as exactly TileLayer or MarkerLayer are tracked here;
    /// Refresh and Show reach no other layers.
    /// </summary>
    [SerializeField]
    private List<TileLayer> _tileLayerList = new List<TileLayer>();
    [SerializeField]
    private List<MarkerLayer> _markerLayerList = new List<MarkerLayer>();

    #region Manager Method
    /// <summary>
    /// Activating the map again, including after Hide, re-clamps the level and redraws through
    /// Show.
    /// </summary>
    private void OnEnable()
    {
        Show();
    }
    /// <summary>
    /// NGUI passes the drag delta in pixels; the anchor moves by it, clamped on each axis.
    /// </summary>
    private void OnDrag(Vector2 delta)
    {
        if (_moveEnabled && enabled)
        {
            //拖拽约束
            var outOfMapBounds = new Vector2(Mathf.Abs(_tileSize * Mathf.Pow(2, _level-1)-_width/2), Mathf.Abs(_tileSize * Mathf.Pow(2, _level-1) - _height / 2));
            // The bound per axis is |TileSize·2^(level−1) − view/2|: with TileSize 256, level 2
            // and Width 800 that is |512 − 400| = 112, so x is clamped to [−112, 112]; the
            // absolute value keeps the range valid when the map is smaller than the view.
            var outBoundsToDrag = _mapAnchor.transform.localPosition + (Vector3)delta;
            outBoundsToDrag.x = Mathf.Clamp(outBoundsToDrag.x, -outOfMapBounds.x, outOfMapBounds.x);
            outBoundsToDrag.y = Mathf.Clamp(outBoundsToDrag.y, -outOfMapBounds.y, outOfMapBounds.y);
            
            _mapAnchor.transform.localPosition = outBoundsToDrag;
            // Marker layers re-place their markers on refresh, so it follows every move.
            Refresh();
        }
    }
    /// <summary>
    /// Any positive scroll zooms in one level and zero or negative zooms out; ZoomTo clamps the
    /// level and ignores scrolls while a zoom tween runs.
    /// </summary>
    private void OnScroll(float delta)
    {
        if (delta > 0)
        {
            ZoomIn();
        }
        else
        {
            ZoomOut();
        }
    }
    /// <summary>
    /// _isMouseOnMap decides whether ZoomTo zooms around the cursor or around the anchor.
    /// </summary>
    private void OnHover(bool isOver)
    {
        if (isOver)
        {
            _isMouseOnMap = true;
            if (EnterMap != null)
                EnterMap();
        }
        else
        {
            _isMouseOnMap = false;
            if (ExitMap != null)
                ExitMap();
        }
    }
    /// <summary>
    /// Tells single from double clicks with a 0.35 s window: a first click schedules MapClicked
    /// after 0.35 s, and a second click inside the window cancels it and raises MapDoubleClicked
    /// instead.
    /// </summary>
    private void OnClick()
    {
        var clickTime = Time.realtimeSinceStartup;
        // Taken when the window has passed or no single click is pending; after a double click
        // _isClicke is false, so a third quick click starts a new single click.
        if (_lastClickTime + 0.35 < clickTime || !_isClicke)
        {
            if (MapClicked != null)
            {
                // The string form of StartCoroutine is what lets StopCoroutine by name cancel this
                // pending click; the world point is taken now, not when the delay ends.
                StartCoroutine("WaitToExcuteClick", ScreenToWorldPoint(UICamera.currentTouch.pos));
            }
            _isClicke = true;
        }
        else if (MapDoubleClicked != null)
        {
            // With no double-click handler this branch is skipped, so a second quick click does
            // nothing and the first click's callback still fires.
            StopCoroutine("WaitToExcuteClick");
            MapDoubleClicked(ScreenToWorldPoint(UICamera.currentTouch.pos));
            _isClicke = false;
        }
        // Updated on every click, so a run of quick clicks is always measured from the latest one.
        _lastClickTime = clickTime;
    }
    private IEnumerator WaitToExcuteClick(Vector3 v)
    {
        yield return new WaitForSeconds(0.35f);
        MapClicked(v);
    }
    #endregion
    /// <summary>
    /// 刷新
    /// </summary>
    public void Refresh()
    {
        foreach (var tl in _tileLayerList)
        {
            tl.Refresh();
        }
        foreach (var ml in _markerLayerList)
        {
            ml.Refresh();
        }
    }
    /// <summary>
    /// 显示
    /// </summary>
    public void Show()
    {
        // Re-shows at the clamped level around the world point now at the view center, found by
        // converting the negated anchor offset back to world space.
        _level = Mathf.Clamp(_level, _minLevel, _maxLevel);
        Show(
            MapToWorldPoint(-_mapAnchor.transform.localPosition),
            _level);
    }
    /// <summary>
    /// 显示
    /// </summary>
    /// <param name="center">地图中心</param>
    /// <param name="level">显示层级</param>
    public void Show(Vector3 center, int level)
    {
        // The tile node's scale is 2^level, e.g. 8 at level 3; the level is not clamped in this
        // overload.
        var scale = Mathf.Pow(2, level);
        _tileLayersNode.transform.localScale = new Vector3(scale, scale, 1.0f);

        // Must be set before WorldToMapPoint below, which reads _level for its scale.
        _level = level;

        // The anchor sits at the negated map point, as in PanTo, so center ends up at the view center.
        _mapAnchor.transform.localPosition = -WorldToMapPoint(center);

        // Layers are shown only after the anchor is placed, so marker layers place their markers
        // against the final offset and level.
        foreach (var tl in _tileLayerList)
        {
            tl.Show();
        }
        foreach (var ml in _markerLayerList)
        {
            ml.Show();
        }
    }
    /// <summary>
    /// 隐藏
    /// </summary>
    public void Hide()
    {
        // Deactivating the object; activating it again runs OnEnable and so Show.
        this.gameObject.SetActive(false);
    }

    #region 添加图层
    /// <summary>
    /// 添加图层
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    public T AddLayer<T>() where T : BaseLayer
    {
        // Matching is on the exact type, so a subclass of TileLayer or MarkerLayer falls through
        // to the last branch.
        if (typeof(T).Equals(typeof(TileLayer)))
        {
            // A missing parent node logs an error and returns null instead of a layer.
            if (_tileLayersNode == null)
            {
                Debug.LogError("切片图层根节点不存在。");
                return null;
            }
            var layer = NGUITools.AddChild<T>(_tileLayersNode);
            layer.name = "TileLayer" + _tileLayerList.Count;
            _tileLayerList.Add(layer as TileLayer);

            layer.Owner = this;
            return layer;
        }
        else if (typeof(T).Equals(typeof(MarkerLayer)))
        {
            if (_markerLayersNode == null)
            {
                Debug.LogError("标注图层根节点不存在。");
                return null;
            }
            var layer = NGUITools.AddChild<T>(_markerLayersNode);
            layer.name = "MarkerLayer" + _markerLayerList.Count;
            _markerLayerList.Add(layer as MarkerLayer);

            layer.Owner = this;
            return layer;
        }
        else
        {
            if (_mapAnchor == null)
            {
                Debug.LogError("地图锚点不存在。");
                return null;
            }

            // Other layer types go directly under the anchor, so they move with it but are in
            // neither list and get no Show or Refresh from this class.
            var layer = NGUITools.AddChild<T>(_mapAnchor);
            layer.name = typeof(T).ToString();

            layer.Owner = this;
            return layer;
        }
    }
    #endregion

    #region 删除图层
    /// <summary>
    /// 删除图层
    /// </summary>
    /// <param name="layer"></param>
    public void RemoveLayer(TileLayer layer)
    {
        // The layer's object is destroyed even if it was not in the list.
        _tileLayerList.Remove(layer);
        NGUITools.Destroy(layer.gameObject);
    }
    /// <summary>
    /// 删除图层
    /// </summary>
    /// <param name="layer"></param>
    public void RemoveLayer(MarkerLayer layer)
    {
        _markerLayerList.Remove(layer);
        NGUITools.Destroy(layer.gameObject);
    }
    #endregion

    #region 地图缩放
    public void ZoomIn()
    {
        ZoomTo(_level + 1);
    }
    public void ZoomOut()
    {
        ZoomTo(_level - 1);
    }
    /// <summary>
    /// Animates the tile node to the clamped level over 0.5 s; the level, anchor, markers and
    /// listeners are updated only in the tween's finish callback.
    /// </summary>
    public void ZoomTo(int level)
    {
        level = Mathf.Clamp(level, _minLevel, _maxLevel);
        // A TweenScale on the tile node, where the tweens below run, blocks the zoom while one is
        // in flight.
        if (_level == level || !_zoomEnabled|| _tileLayersNode.GetComponent<TweenScale>() != null || !enabled)
            return;

        // Target scale of the tile node, e.g. 16 for level 4.
        var scale = Mathf.Pow(2, level);
        if (_isMouseOnMap)
        {
            // To zoom around the cursor, tile layers are shifted by the node-to-cursor offset and
            // the node by its opposite, so the node's pivot sits under the cursor while the tiles
            // stay where they were on screen; the scale then grows about the cursor.
            var zoomCenter = UICamera.currentCamera.ScreenToWorldPoint(Input.mousePosition);
            var mouseToTileAnchorDir = _tileLayersNode.transform.position - zoomCenter;
            var mouseToAnchorDir = _mapAnchor.transform.position - zoomCenter;
            foreach (var tl in _tileLayerList)
            {
                tl.transform.position += mouseToTileAnchorDir;
            }
            _tileLayersNode.transform.position -= mouseToTileAnchorDir;
            // Markers are hidden during the tween, since they are not scaled with the tile node.
            _markerLayersNode.SetActive(false);

            var tweenOfTL = TweenScale.Begin(_tileLayersNode, 0.5f, new Vector3(scale, scale, 1));
            tweenOfTL.onFinished.Add(new EventDelegate(() =>
            {
                // _level still holds the old level here: going 3 to 4 gives a factor of 2, going 4
                // to 3 gives 0.5.
                var scaleFactor = Mathf.Pow(2, level - _level);
                foreach (var tl in _tileLayerList)
                {
                    tl.transform.localPosition = Vector3.zero;
                }
                // Undoes the pivot shift from before the tween; the anchor move below makes up for
                // it.
                _tileLayersNode.transform.localPosition = Vector3.zero;
                foreach (var marker in _markerLayersNode.GetComponentsInChildren<MapMarker>(true))
                {
                    marker.transform.localPosition *= scaleFactor;
                }
                _markerLayersNode.SetActive(true);
                // Keeps the map point under the cursor fixed: an anchor 10 units from the cursor
                // ends 20 units away when the factor is 2.
                _mapAnchor.transform.position += mouseToAnchorDir * (scaleFactor - 1);
            
                // Committed only now, so Refresh and MapLevelChanged listeners see the new level.
                _level = level;
                Refresh();

                if (MapLevelChanged != null)
                {
                    MapLevelChanged();
                }

                // Removing the finished tween is what lets the next ZoomTo pass its guard.
                NGUITools.Destroy(tweenOfTL);
            }));
        }
        else
        {
            // Without the cursor the tiles scale about the node's origin and the anchor offset is
            // scaled by the same factor, e.g. (100, 40) becomes (200, 80) for a factor of 2.
            var tweenOfTL = TweenScale.Begin(_tileLayersNode, 0.5f, new Vector3(scale, scale, 1));
            tweenOfTL.onFinished.Add(new EventDelegate(() =>
            {
                var scaleFactor = Mathf.Pow(2, level - _level);
                _mapAnchor.transform.localPosition *= scaleFactor;
                foreach (var marker in _markerLayersNode.GetComponentsInChildren<MapMarker>(true))
                {
                    marker.transform.localPosition *= scaleFactor;
                }
                _markerLayersNode.SetActive(true);
            
                _level = level;
                Refresh();

                if (MapLevelChanged != null)
                {
                    MapLevelChanged();
                }
                NGUITools.Destroy(tweenOfTL);
            }));
        }
    }
    #endregion 

    #region 平移
    public void PanTo(Vector3 position)
    {
        PanTo(position, false);
    }
    /// <summary>
    /// Puts the world point at the view center, either at once or over a 0.5 s tween; nothing
    /// happens while MoveEnabled is false.
    /// </summary>
    public void PanTo(Vector3 position, bool immediate)
    {
        if (!_moveEnabled)
        {
            return;
        }
        if (immediate)
        {
            _mapAnchor.transform.localPosition = -WorldToMapPoint(position);
            Refresh();
        }
        else
        {
            // The tween moves the anchor's local position to the same target.
            var tp = TweenPosition.Begin(_mapAnchor, 0.5f, -WorldToMapPoint(position));
            tp.onFinished.Add(new EventDelegate(() =>
            {
                // Refresh runs only once the tween ends, not during it.
                NGUITools.Destroy(tp);
                Refresh();
            }));
        }
    }
    #endregion

    #region 坐标映射
    /// <summary>
    /// The screen offset from the anchor is divided by pixels per unit,
    /// 2^(level−1)·TileSize/SceneSize, e.g. 0.5 for level 1, TileSize 256 and SceneSize 512; screen
    /// y becomes world z and the result lies at height 0.
    /// </summary>
    public Vector3 ScreenToWorldPoint(Vector2 screenPosition)
    {
        var pixelsPerUnit = Mathf.Pow(2, _level - 1) * _tileSize / _sceneSize;
        var toMapPoint = screenPosition - (Vector2)UICamera.currentCamera.WorldToScreenPoint(_mapAnchor.transform.position);

        var toWorldPoint = (Vector3)(toMapPoint) / pixelsPerUnit;
        toWorldPoint.x += _sceneCenterPosition.x;
        toWorldPoint.z = toWorldPoint.y + _sceneCenterPosition.z;
        toWorldPoint.y = 0;

        return toWorldPoint;
    }
    private Vector2 WorldToScreenPoint(Vector3 worldPosition)
    {
        var pixelsPerUnit = Mathf.Pow(2, _level) * _tileSize / _sceneSize;
        
        var mapOffset = new Vector2((worldPosition.x - _sceneCenterPosition.x) * pixelsPerUnit, (worldPosition.z - _sceneCenterPosition.y) * pixelsPerUnit);
        return (Vector2)UICamera.currentCamera.WorldToScreenPoint(_mapAnchor.transform.position) + mapOffset;
    }
    /// <summary>
    /// World x and z, relative to SceneCenterPosition and scaled, become map x and y, and world
    /// height is dropped; at level 3, TileSize 256 and SceneSize 1000 (1.024 px per unit) with a
    /// zero center, (100, 0, 50) maps to (102.4, 51.2, 0).
    /// </summary>
    public Vector3 WorldToMapPoint(Vector3 worldPosition)
    {
        var pixelsPerUnit = Mathf.Pow(2, _level - 1) * _tileSize / _sceneSize;
        var toMapPoint = pixelsPerUnit * (worldPosition - _sceneCenterPosition);
        toMapPoint.y = toMapPoint.z;
        toMapPoint.z = 0;
        return toMapPoint;
    }
    /// <summary>
    /// Inverse of WorldToMapPoint at the same level, except that the map z value, unscaled, becomes
    /// world height.
    /// </summary>
    public Vector3 MapToWorldPoint(Vector3 mapPosition)
    {
        var unitsPerPixel =  _sceneSize / (Mathf.Pow(2, _level - 1) * _tileSize);
        var toWorldPoint = unitsPerPixel * mapPosition;
        toWorldPoint.x += _sceneCenterPosition.x;
        toWorldPoint.z = toWorldPoint.y + _sceneCenterPosition.z;
        toWorldPoint.y = mapPosition.z;
        return toWorldPoint;
    }
    #endregion

    public delegate void voidDelegate();
}
