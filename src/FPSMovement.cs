/*
 * Moves a first-person character from a FireUI's aim and drag input and runs a hose whose water
 * pressure ramps between zero and WaterMaxPower. The UI's water button calls OnWater, which flips
 * the open flag and the animator's "Open" bool. The public OnWaterOpening, OnWaterOpened,
 * OnWaterClosing and OnWaterClosed methods mark transitions; while one is flagged, Update ramps
 * pressure and toggles are ignored. StopWater latches a no-water state that only Initialize
 * clears.
 */
using UnityEngine;

public class FPSMovement : MonoBehaviour {

	public float WaterChangeSpeed = 10.0f;
	public float WaterMaxPower = 20.0f;
	public Animator _animator;
	public FireUI FUI;
	public Transform _view;
	public ParticleSystem[] WaterSystems;
	public ParticleSystem HoseMuzzle;
	public AudioSource WaterAudio;

	CharacterController _controller;
	FireUI _ui;
	bool _noWater = false;
	float _waterPower = 0.0f;
	bool _waterOpen = false;
	bool _waterOpening = false;
	bool _waterClosing = false;

	public bool NoWater {
		get { return _noWater; }
	}
	public float WaterPower {
		// Normalized to 0..1; for example 5 of a maximum of 20 gives 0.25.
		get { return _waterPower/WaterMaxPower; }
	}
	public Camera Camera {
		get { return _view.GetComponent<Camera>(); }
	}

	/// <summary>
	/// Update does nothing until this has set _ui; it also rebinds the UI's water callback and
	/// returns the hose to closed and dry.
	/// </summary>
	public void Initialize( FireUI ui ) {
		_ui = ui;
		_ui.WaterCallback = OnWater;
		_waterPower = 0.0f;
		_animator.SetBool("Open",false);
		_waterOpen = false;
		_waterClosing = false;
		_waterOpening = false;
		_noWater = false;
		UpdateWaterParticles();
	}

	void Start() {
		_controller = GetComponent<CharacterController>();
		if( FUI!=null ) {
			FUI.Show(delegate{});
			Initialize(FUI);
		}
	}

	/// <summary>
	/// Pressure doubles as particle start speed, and the muzzle emits only above 10. Volume runs
	/// from 0 to 0.6 with the pressure fraction, so 10 of 20 gives 0.3 times the effects volume;
	/// audio starts or stops only when volume crosses zero.
	/// </summary>
	void UpdateWaterParticles() {
		foreach( ParticleSystem p in WaterSystems ) {
			ParticleSystem.MainModule m = p.main;
			m.startSpeed = _waterPower;
			ParticleSystem.EmissionModule e = p.emission;
			e.enabled = _waterPower>0;
		}
		ParticleSystem.EmissionModule en = HoseMuzzle.emission;
		en.enabled = _waterPower>10.0f;
		WaterAudio.volume = Mathf.Lerp(0,0.6f,(_waterPower/WaterMaxPower))*LocalPlayer.Instance().SoundFxVolume;
		if( WaterAudio.isPlaying ) {
			if( WaterAudio.volume==0 ) WaterAudio.Stop();
		}
		else {
			if( WaterAudio.volume>0 ) WaterAudio.Play();
		}
	}

	void Update() {
		if( _ui==null ) return;
		Vector3 angle = _view.localEulerAngles;
		// Full input turns 70 degrees per second, with pitch held within ±70; yaw below turns at
		// the same rate.
		angle.x = SSTools.ClampAngle(angle.x+_ui.AimY*Time.deltaTime*-70.0f,-70.0f,70.0f);
		transform.Rotate(Vector3.up,_ui.AimX*Time.deltaTime*70);
		_view.localEulerAngles = angle;

		if( _ui.DragMove ) {
			Vector3 forward = transform.TransformDirection(Vector3.forward)*_ui.MoveY;
			Vector3 sideway = transform.TransformDirection(Vector3.left)*_ui.MoveX;
			// Forward minus left is forward plus right, at 4 units per second.
			_controller.SimpleMove((forward-sideway)*4);
		}

		if( _noWater ) return;
		if( _waterOpening ) {
			// MoveTowards steps WaterChangeSpeed per second, so the defaults of 10 and 20 take two
			// seconds from zero to full.
			_waterPower = Mathf.MoveTowards(_waterPower,WaterMaxPower,WaterChangeSpeed*Time.deltaTime);
			UpdateWaterParticles();
		}
		if( _waterClosing ) {
			_waterPower = Mathf.MoveTowards(_waterPower,0,WaterChangeSpeed*Time.deltaTime);
			UpdateWaterParticles();
		}

		// Outside a transition, pressure keeps drifting toward the level the open flag calls for.
		if( _waterOpen && !_waterClosing && !_waterOpening && _waterPower<WaterMaxPower ) {
			_waterPower = Mathf.MoveTowards(_waterPower,WaterMaxPower,WaterChangeSpeed*Time.deltaTime);
			UpdateWaterParticles();
		}
		if( !_waterOpen && !_waterClosing && !_waterOpening && _waterPower>0 ) {
			_waterPower = Mathf.MoveTowards(_waterPower,0,WaterChangeSpeed*Time.deltaTime);
			UpdateWaterParticles();
		}
	}

	void OnWater() {
		// The flag cannot flip while a transition is flagged.
		if( _waterOpening || _waterClosing ) return;
		_waterOpen = !_waterOpen;
		_animator.SetBool("Open",_waterOpen);
	}

	public void StopWater() {
		if( _noWater ) return;
		_waterPower = 0;
		_noWater = true;
		_ui.SetWaterEmpty();
		UpdateWaterParticles();
	}

	public void OnWaterOpening() {
		_waterOpening = true;
		_waterClosing = false;
		_ui.SetWaterOpen();
	}

	public void OnWaterOpened() {
		_waterOpening = false;
		_waterClosing = false;
	}

	public void OnWaterClosing() {
		_waterClosing = true;
		_waterOpening = false;
		_ui.SetWaterClosed();
	}

	public void OnWaterClosed() {
		_waterClosing = false;
		_waterOpening = false;
	}
}
