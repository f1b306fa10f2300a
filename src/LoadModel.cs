/*
 * Swaps this placeholder object for a model loaded through LoadController. On Start it requests a
 * bundle named after the object, and the callback creates the loaded object, if any, in place of
 * the placeholder.
 */
using System.IO;
using UnityEngine;

public class LoadModel : MonoBehaviour
{
    [SerializeField] private string _path = "Res/Model/";
    [SerializeField] private float _distance = 30;
    [SerializeField] private int _priority = 2;

    public string Path
    {
        get { return _path; }
        set { _path = value.TrimStart('/'); }
    }

    public float Distance
    {
        get { return _distance; }
        set { _distance = value; }
    }

    public int Priority
    {
        get { return _priority; }
        set { _priority = value; }
    }

    private void Start()
    {
        // Example: an instance named "Tree(Clone)" requests BasePath + "Res/Model/Tree.unity3d".
        LoadController.Instance.Load(
            LoadController.BasePath + _path + gameObject.name.Replace("(Clone)", string.Empty) + ".unity3d", _priority
            , (o) =>
            {
                if (o != null)
                    Instantiate(o);
                // Runs even when nothing was loaded, so the placeholder is always removed once the
                // callback fires.
                Destroy(gameObject);
            }, t =>
            {

            }, transform.position, _distance);
    }
}
