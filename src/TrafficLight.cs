using UnityEngine;

/// <summary>
/// One traffic light; TrafficManager switches its lamps. Each lamp is the object holding its lit
/// parts (glow mesh, light).
/// </summary>
public class TrafficLight : MonoBehaviour
{
	public GameObject Red;
	public GameObject Yellow;
	public GameObject Green;

	public void SetGreen()
	{
		SetLights(false, false, true);
	}

	public void SetRed()
	{
		SetLights(true, false, false);
	}

	public void SetLights(bool red, bool yellow, bool green)
	{
		if (Red)
			Red.SetActive(red);
		if (Yellow)
			Yellow.SetActive(yellow);
		if (Green)
			Green.SetActive(green);
	}
}
