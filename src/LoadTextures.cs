/*
 * Sends one texture request per Renderer on this object and its children, keyed by each material's
 * name. The component removes itself once every request has called back.
 */
using System;
using System.IO;
using UnityEngine;

public class LoadTextures : MonoBehaviour
{
    [SerializeField] private string _path = "Res/Texture/";
    [SerializeField] private float _distance = 15;
    [SerializeField] private int _priority = 0;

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
        // Shared by all the callbacks. With 3 renderers, the component is destroyed on the third
        // callback, in whatever order they arrive. With no renderers, no request is made and the
        // component stays.
        int count = 0;
        Renderer[] renderers = transform.GetComponentsInChildren<Renderer>();
        foreach (Renderer currentRenderer in renderers)
        {
            LoadController.Instance.Load(LoadController.BasePath + _path + currentRenderer.material.name.Replace(" (Instance)", string.Empty) + ".unity3d", _priority, o =>
                {
                    if (o != null)
                        currentRenderer.material.mainTexture = o as Texture2D;
                    if (++count >= renderers.Length)
                        Destroy(this);
                }, t =>
                {

                }, currentRenderer.transform.position, _distance);
        }
    }
}
