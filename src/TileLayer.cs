/*
 * Shows one zoom level of a tiled map as NGUI texture widgets, creating only the tiles that cover
 * the owner's viewport and loading their images through LoadController. Awake sets the shader, the
 * full tile path and one grid slot per level. Show and Refresh then read Owner's level, tile size,
 * size and anchor offset to pick the visible rows and columns. Each new tile stays disabled until
 * its image arrives, and Refresh uses that enabled flag to decide when tiles of the neighbouring
 * coarser or finer level may be destroyed and their images freed. The two delegates report each
 * tile's load progress and completion.
 */
using System;
using UnityEngine;

/// <summary>
/// 瓦片地图的地图层
/// </summary>
public class TileLayer : BaseLayer
{
    /// <summary>
    /// 标记开始渲染的委托
    /// </summary>
    public Action<GameObject, float> OnTileLoading;

    /// <summary>
    /// 标记结束渲染的委托
    /// </summary>
    public Action<GameObject> OnTileLoaded;

    #region 字段
    /// <summary>
    /// Grid width and height of the current level, 2 to the power of the level; reset on each
    /// Refresh.
    /// </summary>
    private int _rowCount;

    [SerializeField]
    private string _tilePath;

    /// <summary>
    /// One square grid per zoom level, indexed [level][row, col]; a level's grid is created on the
    /// first Refresh at that level and kept afterwards.
    /// </summary>
    private UITexture[][,] _tiles;

    [SerializeField]
    private Shader _tileShader;
    #endregion

    #region 公开属性
    public string TilePath
    {
        get { return _tilePath; }
        set { _tilePath = value; }
    }

    public Shader TileShader
    {
        get { return _tileShader; }
        set { _tileShader = value; }
    }
    #endregion

    /// <summary>
    /// 初始化数据
    /// </summary>
    private void Awake()
    {
        if (!_tileShader)
            _tileShader = Shader.Find("Unlit/Premultiplied Colored");
        // Runs once, so a path assigned through TilePath later is used without the base path
        // prefix.
        _tilePath = LoadController.BasePath + _tilePath;
        // Levels run from 0 to MaxLevel inclusive, hence the extra slot.
        _tiles = new UITexture[Owner.MaxLevel + 1][,];
    }

    /// <summary>
    /// 加载瓦片
    /// </summary>
    /// <param name="level">当前层数</param>
    /// <param name="i">第i行</param>
    /// <param name="j">第j列</param>
    private void LoadTile(int level, int i, int j)
    {
        // The file name is the tile's index in row-major order: at level 2, row 1, column 3 loads
        // 2/7.png (1*4+3).
        LoadController.Instance
            .Load(_tilePath + level + "/" + (i * Mathf.Pow(2, level) + j) + ".png",
            o =>
            {
                if (o != null)
                {
                    // The slot may have been destroyed by Refresh while the load was pending; then
                    // the image is not applied.
                    if (_tiles[level][i, j] != null)
                    {
                        _tiles[level][i, j].mainTexture = o as Texture;
                        _tiles[level][i, j].MakePixelPerfect();
                        _tiles[level][i, j].mainTexture.wrapMode = TextureWrapMode.Clamp;
                        // Enabling marks the tile as loaded, which Refresh checks before removing
                        // the tile it replaces.
                        _tiles[level][i, j].enabled = true;
                        if (OnTileLoaded != null)
                            OnTileLoaded(_tiles[level][i, j].cachedGameObject);
                    }
                }
                else
                {
                    // A failed load removes the placeholder widget, and listeners get null instead
                    // of a tile.
                    if (_tiles[level][i, j] != null)
                        NGUITools.Destroy(_tiles[level][i, j].gameObject);
                    if (OnTileLoaded != null)
                        OnTileLoaded(null);
                }
            }, progress =>
            {
                if (OnTileLoading != null && _tiles[level][i, j] != null)
                    OnTileLoading(_tiles[level][i, j].cachedGameObject, progress);
            });
    }

    /// <summary>
    /// 设置显示
    /// </summary>
    public override void Show()
    {
        base.Show();
        Refresh();
    }

    /// <summary>
    /// 刷新地图
    /// </summary>
    public void Refresh()
    {
        // Nothing is built while the layer is inactive or disabled, or before Awake has created
        // the grids.
        if (Owner == null || !this.gameObject.activeInHierarchy || !enabled || _tiles == null)
            return;
        GameObject layer = null;
        int level = Owner.Level;
        float perSize = Owner.TileSize;
        _rowCount = (int)Mathf.Pow(2, level);
        Vector3 mapPos = -Owner.MapAnchor.transform.localPosition;
        // Rows use the Y offset and columns use X, shifted by half the grid so index 0 is the
        // edge. The lower bound takes one extra tile and both are clamped to the grid. For
        // example, at level 2 (4 rows) with perSize 256, mapPos.y 0 and Height 512, rows run 0 to
        // 3.
        int minRow = Mathf.Max(Mathf.FloorToInt((mapPos.y - Owner.Height / 2f) / perSize + _rowCount / 2) - 1, 0);
        int maxRow = Mathf.Min(Mathf.CeilToInt((mapPos.y + Owner.Height / 2f) / perSize + _rowCount / 2), _rowCount - 1);
        int minCol = Mathf.Max(Mathf.FloorToInt((mapPos.x - Owner.Width / 2f) / perSize + _rowCount / 2) - 1, 0);
        int maxCol = Mathf.Min(Mathf.CeilToInt((mapPos.x + Owner.Width / 2f) / perSize + _rowCount / 2), _rowCount - 1);
        // The first visit to a level creates its grid and a child object named after the level,
        // scaled by 2^-level so every level spans the same perSize-wide area; later visits find
        // that child by name.
        if (_tiles[level] == null)
        {
            _tiles[level] = new UITexture[_rowCount, _rowCount];
            float scale = Mathf.Pow(2, -level);
            layer = NGUITools.AddChild(this.gameObject);
            layer.name = level.ToString();
            layer.transform.localScale = new Vector3(scale, scale, 1);
        }
        else
            layer = transform.FindChild(level.ToString()).gameObject;

        for (int i = minRow; i <= maxRow; i++)
        {
            for (int j = minCol; j <= maxCol; j++)
            {
                // A slot whose widget was destroyed compares equal to null under Unity's object
                // equality, so the tile is created again when it returns to view.
                if (_tiles[level][i, j] == null)
                {
                    _tiles[level][i, j] = NGUITools.AddWidget<UITexture>(layer);
                    _tiles[level][i, j].shader = _tileShader;
                    _tiles[level][i, j].name = string.Format("({0},{1})", i, j);
                    _tiles[level][i, j].cachedTransform.localScale = new Vector3(perSize, perSize, 1);
                    // Centres the grid on the layer origin: at level 1 with perSize 256, tile
                    // (0,0) sits at (-128,-128) before the layer's scale.
                    _tiles[level][i, j].cachedTransform.localPosition =
                        new Vector3((j + .5f) * perSize - perSize * _rowCount / 2, perSize * (i + .5f) - perSize / 2 * _rowCount);
                    _tiles[level][i, j].depth = Depth;
                    // Hidden until LoadTile applies its image.
                    _tiles[level][i, j].enabled = false;
                    LoadTile(level, i, j);
                }
            }
        }
        // Sweeps tiles of all levels; the level comes from the parent object's name, and row and
        // column are parsed back from the "(i,j)" widget name set above.
        UITexture[] tiles = transform.GetComponentsInChildren<UITexture>();
        foreach (UITexture t in tiles)
        {
            int tileLevel = Convert.ToInt32(t.transform.parent.name);
            string[] pos = t.name.Split(',');
            int row = Convert.ToInt32(pos[0].Substring(1));
            int col = Convert.ToInt32(pos[1].Substring(0, pos[1].Length - 1));
            // Tiles more than one level away from the current one are dropped at once, and their
            // images freed.
            if (tileLevel + 1 < level || tileLevel - 1 > level)
            {
                NGUITools.Destroy(t.gameObject);
                LoadController.Instance.Free(_tilePath + tileLevel + "/" + (row * Mathf.Pow(2, tileLevel) + col) + ".png");
                continue;
            }

            // Same-level tiles are kept only inside the visible row and column window.
            if (tileLevel == level)
            {
                if (row > maxRow || row < minRow || col > maxCol || col < minCol)
                {
                    NGUITools.Destroy(t.gameObject);
                    LoadController.Instance.Free(_tilePath + tileLevel + "/" + (row * Mathf.Pow(2, tileLevel) + col) + ".png");
                }
                continue;
            }

            // Tiles one level coarser than the current one; each covers a 2x2 block of current
            // tiles.
            if (tileLevel + 1 == level)
            {
                // A coarser tile stays until every visible child among (2row..2row+1,
                // 2col..2col+1) has loaded, so no gap shows while they are loading.
                if (row * 2 <= maxRow && row * 2 >= minRow && col * 2 <= maxCol && col * 2 >= minCol
                    && (_tiles[level][row * 2, col * 2] == null || !_tiles[level][row * 2, col * 2].enabled))
                    continue;
                if (row * 2 <= maxRow && row * 2 >= minRow && col * 2 + 1 <= maxCol && col * 2 + 1 >= minCol
                    && (_tiles[level][row * 2, col * 2 + 1] == null || !_tiles[level][row * 2, col * 2 + 1].enabled))
                    continue;
                if (row * 2 + 1 <= maxRow && row * 2 + 1 >= minRow && col * 2 <= maxCol && col * 2 >= minCol
                    && (_tiles[level][row * 2 + 1, col * 2] == null || !_tiles[level][row * 2 + 1, col * 2].enabled))
                    continue;
                if (row * 2 + 1 <= maxRow && row * 2 + 1 >= minRow && col * 2 + 1 <= maxCol && col * 2 + 1 >= minCol
                    && (_tiles[level][row * 2 + 1, col * 2 + 1] == null || !_tiles[level][row * 2 + 1, col * 2 + 1].enabled))
                    continue;
                NGUITools.Destroy(t.gameObject);
                LoadController.Instance.Free(_tilePath + tileLevel + "/" + (row * Mathf.Pow(2, tileLevel) + col) + ".png");
            }
            else
            {
                // Otherwise the tile is one level finer; it stays while its coarser parent is in
                // view but not yet loaded.
                int parentRow = row / 2;
                int parentCol = col / 2;
                if (parentRow <= maxRow && parentRow >= minRow && parentCol <= maxCol && parentCol >= minCol
                    && (_tiles[level][parentRow, parentCol] == null || !_tiles[level][parentRow, parentCol].enabled))
                    continue;
                NGUITools.Destroy(t.gameObject);
                LoadController.Instance.Free(_tilePath + tileLevel + "/" + (row * Mathf.Pow(2, tileLevel) + col) + ".png");
            }
        }
    }
}
