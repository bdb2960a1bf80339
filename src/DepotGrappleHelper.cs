/*
 * Receives grapple animation events and swaps the loaded and empty grapple models, playing sounds
 * as it does. The Animator's layer 0 state name, "Load" or "Return", decides what each event does.
 */
using UnityEngine;

public class DepotGrappleHelper : MonoBehaviour {
	
	public AudioSource GrabAudio;
	public AudioSource MovingAudio;
	public GameObject LoadedGrapple;
	public GameObject EmptyGrapple;
	
	private Animator _grapple;
	
	// Use this for initialization
	void Start () {
		_grapple = GetComponent<Animator>();
	}
	
	void OnLoad()
	{
		if(_grapple.GetCurrentAnimatorStateInfo(0).IsName("Load"))
		{
			LoadedGrapple.SetActive(true);
			EmptyGrapple.SetActive(false);
			GrabAudio.Play();
		}
	}
	
	void OnUnload()
	{
		// The unload swap also runs only while the state is "Load".
		if(_grapple.GetCurrentAnimatorStateInfo(0).IsName("Load"))
		{
			LoadedGrapple.SetActive(false);
			EmptyGrapple.SetActive(true);
			GrabAudio.Play();
		}
	}
	
	/// <summary>
	/// On move, the moving sound starts during "Load" and stops during "Return". OnStop below does
	/// the reverse.
	/// </summary>
	void OnMove()
	{
		AnimatorStateInfo info = _grapple.GetCurrentAnimatorStateInfo(0);
		if(info.IsName("Load"))
		{
			MovingAudio.Play();
		}
		else if(info.IsName("Return"))
		{
			MovingAudio.Stop();
		}
	}
	
	void OnStop()
	{
		AnimatorStateInfo info = _grapple.GetCurrentAnimatorStateInfo(0);
		if(info.IsName("Load"))
		{
			MovingAudio.Stop();
		}
		else if(info.IsName("Return"))
		{
			MovingAudio.Play();
		}
	}
}
