/*
 * Trigger volume that reports its assigned Elf's target entering or leaving: entry calls Park with
 * this point and exit calls Back, each only when the Elf's Type is Target and this object's layer
 * is in its CullingMask.
 */
using UnityEngine;

public class StopPoint : MonoBehaviour
{
    [SerializeField]
    private Elf _targetElf;
    public Elf TargetElf
    {
        get { return _targetElf; }
        set { _targetElf = value; }
    }

    protected void OnTriggerEnter(Collider col)
    {
        if (_targetElf == null || _targetElf.Target == null)
        {
            return;
        }
        if (_targetElf.Type == Elf.FollowType.Target)
        {
            // Layer test: an object on layer 8 gives the bit 1 << 8 = 256, which must be set in
            // CullingMask.
            if (col.gameObject == _targetElf.Target.gameObject && ((1 << gameObject.layer) & _targetElf.CullingMask)!=0)
            {
                _targetElf.Park(this);
            }
        }
    }
    protected void OnTriggerExit(Collider col)
    {

        if (_targetElf == null || _targetElf.Target == null)
        {
            return;
        }
        if (col.gameObject == _targetElf.Target.gameObject)
        {
            if (_targetElf.Type == Elf.FollowType.Target&& ((1 << gameObject.layer) & _targetElf.CullingMask) != 0)
            {
                _targetElf.Back();
            }
        }
    }
}
