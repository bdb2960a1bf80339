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

	[System.NonSerialized] public VoidDelegate onClick;
	[System.NonSerialized] public BoolDelegate onPress;
	[System.NonSerialized] public VectorDelegate onDrag;
	[System.NonSerialized] public VoidDelegate onDragStart;
	[System.NonSerialized] public VoidDelegate onDragEnd;

	void OnClick() { if (onClick != null) onClick(gameObject); }
	void OnPress(bool isPressed) { if (onPress != null) onPress(gameObject, isPressed); }
	void OnDrag(Vector2 delta) { if (onDrag != null) onDrag(gameObject, delta); }
	void OnDragStart() { if (onDragStart != null) onDragStart(gameObject); }
	void OnDragEnd() { if (onDragEnd != null) onDragEnd(gameObject); }

	public static UIEventListener Get(GameObject go)
	{
		UIEventListener listener = go.GetComponent<UIEventListener>();
		if (listener == null)
			listener = go.AddComponent<UIEventListener>();
		return listener;
	}
}

/// <summary>
/// An object that follows drags and, on release, is handed the object under the last hit.
/// </summary>
public class UIDragDropItem : MonoBehaviour
{
	Transform _parent;
	Vector3 _position;
	bool _dragging;

	protected virtual void OnDragStart()
	{
		_dragging = true;
		_parent = transform.parent;
		_position = transform.localPosition;
	}

	protected virtual void OnDrag(Vector2 delta)
	{
		if (_dragging)
			transform.localPosition += new Vector3(delta.x, delta.y, 0f);
	}

	protected virtual void OnDragEnd()
	{
		if (!_dragging)
			return;
		_dragging = false;
		Collider hit = UICamera.lastHit.collider;
		OnDragDropRelease(hit != null ? hit.gameObject : null);
	}

	/// <summary>
	/// Dropped where nothing takes it: the item goes back where the drag started.
	/// </summary>
	protected virtual void OnDragDropRelease(GameObject surface)
	{
		transform.SetParent(_parent, false);
		transform.localPosition = _position;
	}
}
