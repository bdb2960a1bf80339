using UnityEngine;

/// <summary>
/// The cab's instrument panel. Its needles are only shown in the first-person views.
/// </summary>
public class VehicleDashboard : MonoBehaviour
{
	public GameObject[] Needles = new GameObject[0];

	public void ShowNeedles(bool show)
	{
		foreach (GameObject go in Needles)
			if (go)
				go.SetActive(show);
	}
}
