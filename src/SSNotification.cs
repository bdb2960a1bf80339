using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One-line notices shown one after another on Label, each for DisplayTime seconds of real time.
/// Add with queue true waits its turn; with queue false the notice cuts the active one short and
/// shows at once.
/// </summary>
public class SSNotification : MonoBehaviour
{
	public UILabel Label;
	public float DisplayTime = 3f;

	private List<string> _pending = new List<string>();
	private float _hideTime = -1f;

	void Start()
	{
		if (_hideTime < 0f)
			ShowNext();
	}

	void Update()
	{
		if (_hideTime >= 0f && RealTime.time >= _hideTime)
			ShowNext();
	}

	public void Add(string text, bool queue)
	{
		if (queue)
		{
			_pending.Add(text);
			if (_hideTime < 0f)
				ShowNext();
		}
		else
		{
			_pending.Insert(0, text);
			ShowNext();
		}
	}

	public void CancelActiveMessage(bool clearQueue)
	{
		if (clearQueue)
			_pending.Clear();
		ShowNext();
	}

	void ShowNext()
	{
		if (_pending.Count == 0)
		{
			_hideTime = -1f;
			if (Label)
				Label.gameObject.SetActive(false);
			return;
		}

		Label.text = _pending[0];
		_pending.RemoveAt(0);
		Label.gameObject.SetActive(true);
		_hideTime = RealTime.time + DisplayTime;
	}
}
