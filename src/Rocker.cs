/*
 * A joystick: pressing moves the target knob to the touch point, dragging places it at the touch
 * offset clamped to a circle of radius Range, and releasing or enabling recenters it. Delta is
 * that offset divided by the radius.
 */
using UnityEngine;


public class Rocker : MonoBehaviour{

    [SerializeField]
    private GameObject _target;

	public GameObject Target
	{
		get{ return _target;}
		set{ _target = value;}
	}


	[SerializeField]
	private float _range = 0;

	public float Range
	{
		get{ return _range;}
		set{_range = value;}
	}



	/// <summary>
	/// 位移量
	/// </summary>
	public Vector2 Delta{
	get{
			// A zero radius returns zero rather than dividing by it.
			if (Mathf.Approximately(_range, 0)) {
				return Vector2.zero;
			}

		// With range 50 and the knob at (25, 0), Delta is (0.5, 0).
		return _target.transform.localPosition / _range;

		}
	}

	void Awake(){



		// Falls back to the first child; with none, the component is disabled.
		if (!_target) {
			_target = (transform.childCount > 0)? transform.GetChild (0).gameObject : null;

			if(!_target){
				enabled = false;
				Debug.LogError("摇杆目标不存在");
				return;
			}
		}

	}

	void OnEnable(){
		ResetRocker ();
	}



	void OnPress (bool isDown)
	{
		if (isDown) {
			_target.transform.position = UICamera.currentCamera.ScreenToWorldPoint(UICamera.currentTouch.pos);					 
		} else {
			ResetRocker();

		}
	}

	void OnDrag (Vector2 delta)
	{
		var currentPoint = transform.InverseTransformPoint (UICamera.currentCamera.ScreenToWorldPoint (UICamera.currentTouch.pos));

		// Squared lengths avoid a square root. With range 10, a touch at (30, 40) puts the knob at
		// (6, 8), on the rim.
		if (currentPoint.sqrMagnitude > _range * _range) {			
			_target.transform.localPosition = currentPoint.normalized * _range; 
		} else {
			_target.transform.localPosition = currentPoint; 	
		}

	}

	void ResetRocker(){
		_target.transform.localPosition = Vector3.zero;
	}
}
