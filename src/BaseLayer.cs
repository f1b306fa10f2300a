using UnityEngine;

/// <summary>
/// 地图图层基类
/// </summary>
public class BaseLayer : MonoBehaviour
{
    [SerializeField]
    private int _depth;

    private Map _owner;

    /// <summary>
    /// 所属地图。Map.AddLayer sets it after Awake has run, so until then it is the Map among the
    /// layer's parents.
    /// </summary>
    public Map Owner
    {
        get
        {
            for (Transform t = transform.parent; _owner == null && t != null; t = t.parent)
                _owner = t.GetComponent<Map>();
            return _owner;
        }
        set { _owner = value; }
    }

    /// <summary>
    /// 图层深度
    /// </summary>
    public int Depth
    {
        get { return _depth; }
    }

    /// <summary>
    /// 显示图层
    /// </summary>
    public virtual void Show()
    {
        gameObject.SetActive(true);
    }
}
