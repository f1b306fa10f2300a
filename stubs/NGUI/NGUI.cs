// Small working replacement of the NGUI 3 plug-in: the widgets, tools, events, tweens and the input
// state that the scripts use, in the global namespace as the plug-in has them.
using System.Collections.Generic;
using UnityEngine;

public class EventDelegate
{
    public delegate void Callback();

    private readonly Callback _callback;

    public EventDelegate(Callback call)
    {
        _callback = call;
    }

    public static void Execute(List<EventDelegate> list)
    {
        if (list == null)
            return;
        foreach (EventDelegate d in list.ToArray())
            d._callback();
    }
}

/// <summary>The input state of the UI: its camera and the touch being handled. The host sets it.</summary>
public class UICamera : MonoBehaviour
{
    public class MouseOrTouch
    {
        public Vector2 pos;
    }

    public static Camera currentCamera;
    public static MouseOrTouch currentTouch = new MouseOrTouch();
    public static int touchCount;
}

public class UITexture : MonoBehaviour
{
    public Texture mainTexture { get; set; }
    public Shader shader { get; set; }
    public int width { get; set; } = 100;
    public int height { get; set; } = 100;
    public int depth { get; set; }

    public Transform cachedTransform
    {
        get { return transform; }
    }

    public GameObject cachedGameObject
    {
        get { return gameObject; }
    }

    /// <summary>Sizes the widget to its texture.</summary>
    public void MakePixelPerfect()
    {
        if (mainTexture == null)
            return;
        width = mainTexture.width;
        height = mainTexture.height;
    }
}

/// <summary>Centres one child of its object; CenterOn is the host's way to finish a centring.</summary>
public class UICenterOnChild : MonoBehaviour
{
    public delegate void OnFinished();

    public OnFinished onFinished;

    public GameObject centeredObject { get; private set; }

    public void CenterOn(Transform target)
    {
        centeredObject = target.gameObject;
        if (onFinished != null)
            onFinished();
    }
}

public static class NGUITools
{
    /// <summary>A new child at the parent's origin, on the parent's layer.</summary>
    public static GameObject AddChild(GameObject parent)
    {
        GameObject go = new GameObject();
        go.transform.parent = parent.transform;
        go.transform.localPosition = Vector3.zero;
        go.transform.localRotation = Quaternion.identity;
        go.transform.localScale = Vector3.one;
        go.layer = parent.layer;
        return go;
    }

    public static T AddChild<T>(GameObject parent) where T : Component
    {
        GameObject go = AddChild(parent);
        go.name = typeof(T).Name;
        return go.AddComponent<T>();
    }

    public static T AddWidget<T>(GameObject go) where T : UITexture
    {
        return AddChild<T>(go);
    }

    /// <summary>A GameObject leaves its parent at once; the object goes at the end of the frame.</summary>
    public static void Destroy(Object obj)
    {
        GameObject go = obj as GameObject;
        if (go != null)
            go.transform.parent = null;
        Object.Destroy(obj);
    }
}

/// <summary>Eases a value of its object from where it is to a target over a duration, then runs onFinished.</summary>
public abstract class UITweener : MonoBehaviour
{
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    private Vector3 _from;
    private Vector3 _to;
    private float _duration;
    private float _elapsed;

    protected abstract Vector3 value { get; set; }

    /// <summary>One tween of a kind on an object: a running one is restarted toward the new target.</summary>
    protected static T Begin<T>(GameObject go, float duration, Vector3 to) where T : UITweener
    {
        T tween = go.GetComponent<T>() ?? go.AddComponent<T>();
        tween._from = tween.value;
        tween._to = to;
        tween._duration = duration;
        tween._elapsed = 0;
        tween.enabled = true;
        return tween;
    }

    private void Update()
    {
        _elapsed += Time.deltaTime;
        float factor = _duration > 0 ? Mathf.Min(_elapsed / _duration, 1) : 1;
        value = _from + (_to - _from) * factor;
        if (factor < 1)
            return;
        enabled = false;
        EventDelegate.Execute(onFinished);
    }
}

public class TweenScale : UITweener
{
    protected override Vector3 value
    {
        get { return transform.localScale; }
        set { transform.localScale = value; }
    }

    public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
    {
        return Begin<TweenScale>(go, duration, scale);
    }
}

/// <summary>Moves its object to a local position.</summary>
public class TweenPosition : UITweener
{
    protected override Vector3 value
    {
        get { return transform.localPosition; }
        set { transform.localPosition = value; }
    }

    public static TweenPosition Begin(GameObject go, float duration, Vector3 pos)
    {
        return Begin<TweenPosition>(go, duration, pos);
    }
}
