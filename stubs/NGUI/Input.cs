// Stand-in for the NGUI toolkit: the input side (the event camera's last hit, per-object event listeners, drag and drop).
using UnityEngine;

public class UICamera : MonoBehaviour
{
	// Where the last touch or click was, set by whatever feeds the UI input.
	public static Vector2 lastEventPosition;
	public static Vector3 lastWorldPosition;
	public static RaycastHit lastHit;
}

public class UIEventListener : MonoBehaviour
{
	public delegate void VoidDelegate(GameObject go);
	public delegate void BoolDelegate(GameObject go, bool state);
	public delegate void VectorDelegate(GameObject go, Vector2 delta);

	[System.NonSerialized] public BoolDelegate onPress;
	[System.NonSerialized] public VectorDelegate onDrag;
	[System.NonSerialized] public VoidDelegate onDragStart;
	[System.NonSerialized] public VoidDelegate onDragEnd;

	void OnPress(bool isPressed) { if (onPress != null) onPress(gameObject, isPressed); }
	void OnDrag(Vector2 delta) { if (onDrag != null) onDrag(gameObject, delta); }
	void OnDragStart() { if (onDragStart != null) onDragStart(gameObject); }
	void OnDragEnd() { if (onDragEnd != null) onDragEnd(gameObject); }

	public static UIEventListener Get(GameObject go)
	{
		return NGUITools.AddMissingComponent<UIEventListener>(go);
	}
}

/// <summary>
/// An object that, when a drag of it ends, is handed the object under the last hit.
/// </summary>
public class UIDragDropItem : MonoBehaviour
{
	void OnDragEnd()
	{
		Collider hit = UICamera.lastHit.collider;
		OnDragDropRelease(hit != null ? hit.gameObject : null);
	}

	// Dropped where nothing takes it: the item stays.
	protected virtual void OnDragDropRelease(GameObject surface)
	{
	}
}
