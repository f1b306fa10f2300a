/*
 * Sets this renderer's main texture from a bundle named after its material. When the request calls
 * back, only this component is removed; the object and its renderer stay.
 */
using System.IO;
using UnityEngine;

public class LoadTexture : MonoBehaviour
{
    [SerializeField] private string _path = "Res/Texture/";
    [SerializeField] private float _distance = 20;
    [SerializeField] private int _priority = 1;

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
        // Materials read through renderer.material carry a " (Instance)" suffix, which is dropped,
        // so "Brick (Instance)" requests BasePath + "Res/Texture/Brick.unity3d".
        LoadController.Instance.Load(
            LoadController.BasePath + _path + renderer.material.name.Replace(" (Instance)", string.Empty) + ".unity3d",
            _priority
            , (o) =>
            {
                if (o != null)
                    renderer.material.mainTexture = o as Texture2D;
                Destroy(this);
            }, t =>
            {

            }, transform.position, _distance);
    }
}
