/*
 * Keeps the markers that belong to one layer, creating them as children and placing each at its
 * world point through the owning map. Markers enter and leave through AddMarker and RemoveMarker,
 * which work with MapMarker.Layer, and Refresh re-places them all after a pan or zoom.
 */
using UnityEngine;
using System.Collections.Generic;

public class MarkerLayer : BaseLayer
{
    private List<MapMarker> _markerList = new List<MapMarker>();

    #region 添加标注
    /// <summary>
    /// 添加标注
    /// </summary>
    /// <param name="worldPosition">世界坐标</param>
    /// <param name="ico"></param>
    /// <returns></returns>
    public MapMarker AddMarker(Vector3 worldPosition, Texture ico)
    {
        var marker = NGUITools.AddChild<MapMarker>(this.gameObject);

        // Names come from the count before adding, e.g. the third marker is Marker2; after
        // removals a name can repeat.
        marker.name = "Marker" + _markerList.Count;

        marker.WorldPosition = worldPosition;
        marker.Ico = ico;
        // The size is read from the icon, so ico must not be null here.
        marker.Width = ico.width;
        marker.Height = ico.height;

        AddMarker(marker);

        return marker;
    }
    public MapMarker AddMarker(Vector3 worldPosition, Texture ico, int width, int height)
    {
        var marker = NGUITools.AddChild<MapMarker>(this.gameObject);

        marker.name = "Marker" + _markerList.Count;

        marker.WorldPosition = worldPosition;
        marker.Ico = ico;
        marker.Width = width;
        marker.Height = height;

        AddMarker(marker);

        return marker;
    }
    /// <summary>
    /// A null marker is ignored.
    /// </summary>
    public void AddMarker(MapMarker marker)
    {
        if (marker != null)
        {
            // A marker on another layer moves here: its Layer setter removes it from that layer
            // (deactivated, not destroyed).
            if (marker.Layer != this)
            {
                marker.Layer = this;
            }
            // Setting Layer above calls back into this method, which already lists the marker, so
            // this check keeps it from being listed twice; Apply then runs in both calls.
            if (!_markerList.Contains(marker))
            {
                _markerList.Add(marker);
            }
            marker.Apply();
        }
    }
    public bool Contains(MapMarker marker)
    {
        return _markerList.Contains(marker);
    }
    #endregion

    #region 删除标注
    public void RemoveMarker(MapMarker marker)
    {
        RemoveMarker(marker, true);
    }
    /// <summary>
    /// Returns false and leaves the marker untouched if it is not in this list; otherwise the
    /// marker is destroyed or only deactivated.
    /// </summary>
    public bool RemoveMarker(MapMarker marker, bool destory)
    {
        if (_markerList.Remove(marker))
        {
            if (destory)
            {
                NGUITools.Destroy(marker.gameObject);
            }
            else
            {
                marker.gameObject.SetActive(false);
            }
            return true;
        }
        return false;
    }
    #endregion

    /// <summary>
    /// 设置显示
    /// </summary>
    public override void Show()
    {
        // Markers are placed after the base show.
        base.Show();
        Refresh();
    }

    /// <summary>
    /// 刷新
    /// </summary>
    public void Refresh()
    {
        // Each marker goes back to its world point at the map's current level.
        foreach (var marker in _markerList)
        {
            marker.transform.localPosition = Owner.WorldToMapPoint(marker.WorldPosition);
        }
    }
}
