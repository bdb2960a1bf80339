/*
 * Passes renderer visibility changes to the parent SimpleTraffic, which spins wheels only while
 * visible.
 */
using UnityEngine;

public class SimpleTrafficHelper : MonoBehaviour 
{
	private SimpleTraffic _traffic;

	private void Awake()
	{
		_traffic = GetComponentInParent<SimpleTraffic>();
	}
	
	private void OnBecameVisible()
	{
		_traffic.SetVisible(true);
	}
	
	private void OnBecameInvisible()
	{
		_traffic.SetVisible(false);
	}
}
