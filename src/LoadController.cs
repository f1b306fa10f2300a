using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 资源加载控制器: loads files and asset bundles with WWW, one load per path, and keeps what it
/// loaded until Free. A request with a position waits until the main camera is within its distance.
/// </summary>
public class LoadController : MonoBehaviour
{
    private class Request
    {
        public string Path;
        public int Priority;
        public Action<UnityEngine.Object> OnLoaded;
        public Action<float> OnProgress;
        public Vector3 Position;
        public float Distance;
    }

    /// <summary>
    /// 资源根路径，默认为StreamingAssets
    /// </summary>
    public static string BasePath = "file://" + Application.streamingAssetsPath + "/";

    private static LoadController _instance;

    private readonly Dictionary<string, UnityEngine.Object> _cache = new Dictionary<string, UnityEngine.Object>();
    private readonly Dictionary<string, AssetBundle> _bundles = new Dictionary<string, AssetBundle>();
    private readonly Dictionary<string, List<Request>> _loading = new Dictionary<string, List<Request>>();
    private readonly List<Request> _waiting = new List<Request>();

    public static LoadController Instance
    {
        get
        {
            if (_instance == null)
                _instance = new GameObject("LoadController").AddComponent<LoadController>();
            return _instance;
        }
    }

    /// <summary>
    /// 按距离和优先级加载
    /// </summary>
    public void Load(string path, int priority, Action<UnityEngine.Object> onLoaded, Action<float> onProgress, Vector3 position, float distance)
    {
        _waiting.Add(new Request { Path = path, Priority = priority, OnLoaded = onLoaded, OnProgress = onProgress, Position = position, Distance = distance });
    }

    /// <summary>
    /// 立即加载
    /// </summary>
    public void Load(string path, Action<UnityEngine.Object> onLoaded, Action<float> onProgress)
    {
        Begin(new Request { Path = path, OnLoaded = onLoaded, OnProgress = onProgress });
    }

    /// <summary>
    /// 释放资源，并取消尚未回调的请求
    /// </summary>
    public void Free(string path)
    {
        AssetBundle bundle;
        if (_bundles.TryGetValue(path, out bundle))
            bundle.Unload(false);
        _bundles.Remove(path);
        _cache.Remove(path);
        _loading.Remove(path);
        _waiting.RemoveAll(r => r.Path == path);
    }

    /// <summary>
    /// Of the waiting requests that the main camera is within reach of, the one with the highest
    /// priority starts, one a frame.
    /// </summary>
    private void Update()
    {
        Camera camera = Camera.main;
        if (camera == null)
            return;
        Request next = null;
        foreach (Request r in _waiting)
        {
            if ((r.Position - camera.transform.position).sqrMagnitude <= r.Distance * r.Distance && (next == null || r.Priority > next.Priority))
                next = r;
        }
        if (next == null)
            return;
        _waiting.Remove(next);
        Begin(next);
    }

    private void Begin(Request request)
    {
        UnityEngine.Object asset;
        List<Request> requests;
        if (_cache.TryGetValue(request.Path, out asset))
            request.OnLoaded(asset);
        else if (_loading.TryGetValue(request.Path, out requests))
            requests.Add(request);
        else
        {
            _loading[request.Path] = new List<Request> { request };
            StartCoroutine(LoadAsset(request.Path));
        }
    }

    private IEnumerator LoadAsset(string path)
    {
        WWW www = new WWW(path);
        List<Request> requests;
        while (!www.isDone)
        {
            if (_loading.TryGetValue(path, out requests))
                foreach (Request r in requests.ToArray())
                    r.OnProgress(www.progress);
            yield return null;
        }
        // A freed path has no requests left to answer.
        if (!_loading.TryGetValue(path, out requests))
            yield break;
        _loading.Remove(path);

        UnityEngine.Object asset = null;
        if (string.IsNullOrEmpty(www.error))
        {
            if (path.EndsWith(".unity3d"))
            {
                _bundles[path] = www.assetBundle;
                asset = www.assetBundle.mainAsset;
            }
            else
                asset = www.texture;
            _cache[path] = asset;
        }
        foreach (Request r in requests)
            r.OnLoaded(asset);
    }
}
