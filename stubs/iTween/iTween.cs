// Small working replacement of the iTween plug-in: MoveTo tweens over Engine frames, LookUpdate steps,
// and stopping tweens by object, or by object and name.
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

public class iTween : MonoBehaviour
{
    /// <summary>
    /// Only these two of iTween's many ease curves exist here; any other value is applied as
    /// linear.
    /// </summary>
    public enum EaseType
    {
        linear,
        easeOutQuad,
    }

    private string _name;
    private Vector3 _from;
    private Vector3 _to;
    private float _time;
    private float _elapsed;
    private bool _orientToPath;
    private EaseType _easeType;
    private string _onComplete;
    private object _onCompleteParams;

    /// <summary>Name, value, name, value, ...</summary>
    public static Hashtable Hash(params object[] args)
    {
        Hashtable hash = new Hashtable();
        for (int i = 0; i + 1 < args.Length; i += 2)
            hash[args[i]] = args[i + 1];
        return hash;
    }

    /// <summary>Moves the object to "position" in "time" seconds, then sends "oncomplete" to it.</summary>
    public static void MoveTo(GameObject target, Hashtable args)
    {
        iTween tween = target.AddComponent<iTween>();
        tween._name = (string)args["name"];
        tween._from = target.transform.position;
        // Only "position" sets the goal; iTween's "x", "y", "z", "path", "delay", "speed" and
        // "islocal" keys are ignored here.
        tween._to = (Vector3)args["position"];
        tween._time = args.ContainsKey("time") ? Convert.ToSingle(args["time"]) : 1;
        tween._orientToPath = args.ContainsKey("orienttopath") && (bool)args["orienttopath"];
        tween._easeType = args.ContainsKey("easetype") ? (EaseType)args["easetype"] : EaseType.linear;
        tween._onComplete = (string)args["oncomplete"];
        tween._onCompleteParams = args["oncompleteparams"];
    }

    private void Update()
    {
        _elapsed += Time.deltaTime;
        float t = _time > 0 ? Mathf.Min(_elapsed / _time, 1) : 1;
        if (_easeType == EaseType.easeOutQuad)
            t = t * (2 - t);
        Vector3 next = _from + (_to - _from) * t;
        if (_orientToPath && (next - transform.position).sqrMagnitude > 0)
            transform.rotation = Quaternion.LookRotation(next - transform.position);
        transform.position = next;
        if (_elapsed < _time)
            return;
        Halt();
        if (_onComplete != null)
            gameObject.SendMessage(_onComplete, _onCompleteParams);
    }

    private void Halt()
    {
        enabled = false;
        Destroy(this);
    }

    /// <summary>One step toward facing "looktarget", a 1 / "time" share of the turn a second;
    /// with "axis" "y" it turns about y only.</summary>
    public static void LookUpdate(GameObject target, Hashtable args)
    {
        Transform t = target.transform;
        object look = args["looktarget"];
        Vector3 direction = (look is Transform ? ((Transform)look).position : (Vector3)look) - t.position;
        if ((string)args["axis"] == "y")
            direction.y = 0;
        if (direction.sqrMagnitude == 0)
            return;
        float step = Mathf.Min(Time.deltaTime / (args.ContainsKey("time") ? Convert.ToSingle(args["time"]) : 1), 1);
        Vector3 now = t.eulerAngles, goal = Quaternion.LookRotation(direction).eulerAngles;
        if ((string)args["axis"] == "y")
            goal = new Vector3(now.x, goal.y, now.z);
        t.eulerAngles = new Vector3(now.x + Mathf.DeltaAngle(now.x, goal.x) * step,
            now.y + Mathf.DeltaAngle(now.y, goal.y) * step, now.z + Mathf.DeltaAngle(now.z, goal.z) * step);
    }

    public static void StopByName(GameObject target, string name)
    {
        foreach (iTween tween in target.components.OfType<iTween>().Where(tw => tw._name == name && tw.enabled).ToArray())
            tween.Halt();
    }

    public static void Stop(GameObject target)
    {
        foreach (iTween tween in target.components.OfType<iTween>().ToArray())
            tween.Halt();
    }
}
