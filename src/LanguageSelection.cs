using UnityEngine;

/// <summary>
/// This NGUI example shows how to fill the popup list with a list of languages, refreshing the list
/// </summary>

[RequireComponent(typeof(UIPopupList))]
[AddComponentMenu("NGUI/Interaction/Language Selection")]
public class LanguageSelection : MonoBehaviour
{
	UIPopupList mList;
	/// <summary>
	/// OnEnable runs before Start, so this flag stops a refresh before Start has run.
	/// </summary>
	bool mStarted = false;

	void Awake() { mList = GetComponent<UIPopupList>(); }

	void Start ()
	{
		mStarted = true;
		Refresh();

		// Writes the picked entry back as the active language.
		EventDelegate.Add(mList.onChange, delegate()
		{
			Localization.language = UIPopupList.current.value;
		});
	}

	void OnEnable () { if (mStarted) Refresh(); }

	/// <summary>
	/// Localize the popup list.
	/// </summary>

	public void Refresh ()
	{
		if (mList != null && Localization.knownLanguages != null)
		{
			mList.Clear();

			for (int i = 0, imax = Localization.knownLanguages.Length; i < imax; ++i)
				mList.items.Add(Localization.knownLanguages[i]);

			mList.value = Localization.language;
		}
	}

	/// <summary>
	/// Localize the list after it has been localized.
	/// </summary>

	void OnLocalize () { Refresh(); }
}
