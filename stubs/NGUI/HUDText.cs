// Stand-in for the HUD Text add-on of the NGUI toolkit: floating text that rises and fades, and UI that follows a world object.
using System.Collections.Generic;
using UnityEngine;

public class HUDText : MonoBehaviour
{
	public int fontSize = 20;
	// Seconds a line takes to fade once its stay is over, and how fast lines rise.
	public float fadeDuration = 1f;
	public float riseSpeed = 40f;

	class Entry
	{
		public UILabel label;
		public float start;
		public float stay;
		public bool numeric;
		public float number;
	}

	readonly List<Entry> _entries = new List<Entry>();

	/// <summary>
	/// Shows text, or a signed number; a number joins the newest number of the same sign that
	/// has not started fading.
	/// </summary>
	public void Add(object obj, Color c, float stayDuration)
	{
		if (!isActiveAndEnabled || obj == null)
			return;
		float now = RealTime.time;
		bool numeric = obj is float || obj is int || obj is double || obj is long;
		float number = numeric ? System.Convert.ToSingle(obj) : 0f;

		if (numeric)
		{
			if (number == 0f)
				return;
			for (int i = _entries.Count - 1; i >= 0; --i)
			{
				Entry e = _entries[i];
				if (e.numeric && now < e.start + e.stay && (e.number < 0f) == (number < 0f))
				{
					e.number += number;
					e.start = now;
					e.stay = stayDuration;
					e.label.color = c;
					e.label.text = Format(e.number);
					return;
				}
			}
		}

		GameObject go = new GameObject("HUDText Line");
		go.layer = gameObject.layer;
		go.transform.SetParent(transform, false);
		UILabel label = go.AddComponent<UILabel>();
		label.fontSize = fontSize;
		label.color = c;
		label.text = numeric ? Format(number) : obj.ToString();
		_entries.Add(new Entry { label = label, start = now, stay = stayDuration, numeric = numeric, number = number });
	}

	static string Format(float number)
	{
		return (number < 0f ? "-" : "+") + Mathf.Abs(Mathf.RoundToInt(number));
	}

	void Update()
	{
		float now = RealTime.time;
		for (int i = _entries.Count - 1; i >= 0; --i)
		{
			Entry e = _entries[i];
			float fading = now - e.start - e.stay;
			if (fading >= fadeDuration || e.label == null)
			{
				if (e.label != null)
					Destroy(e.label.gameObject);
				_entries.RemoveAt(i);
				continue;
			}
			e.label.alpha = fading > 0f ? 1f - fading / fadeDuration : 1f;
			e.label.cachedTransform.localPosition = new Vector3(0f, (now - e.start) * riseSpeed, 0f);
		}
	}

	void OnDisable()
	{
		foreach (Entry e in _entries)
			if (e.label != null)
				Destroy(e.label.gameObject);
		_entries.Clear();
	}
}

/// <summary>
/// Keeps this UI object over the target as the game camera sees it; with disableIfInvisible its
/// children are hidden while the target is off screen.
/// </summary>
public class UIFollowTarget : MonoBehaviour
{
	public Transform target;
	public Camera gameCamera;
	public Camera uiCamera;
	public bool disableIfInvisible = true;

	void Start()
	{
		if (target != null && gameCamera == null)
			gameCamera = NGUITools.FindCameraForLayer(target.gameObject.layer);
		if (uiCamera == null)
			uiCamera = NGUITools.FindCameraForLayer(gameObject.layer);
	}

	void Update()
	{
		if (target == null || gameCamera == null)
			return;
		Vector3 pos = gameCamera.WorldToViewportPoint(target.position);
		bool visible = pos.z > 0f && pos.x > 0f && pos.x < 1f && pos.y > 0f && pos.y < 1f;
		if (disableIfInvisible)
		{
			for (int i = 0; i < transform.childCount; ++i)
				transform.GetChild(i).gameObject.SetActive(visible);
		}
		if (visible && uiCamera != null)
		{
			pos = uiCamera.ViewportToWorldPoint(pos);
			if (transform.parent != null)
				pos = transform.parent.InverseTransformPoint(pos);
			pos.z = 0f;
			transform.localPosition = pos;
		}
	}
}
