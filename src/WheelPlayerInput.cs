/*
 * Turns touches on an on-screen steering wheel and on two pedal buttons into throttle, brake and
 * steer values. The press handlers only set flags. Update eases each pedal value toward 1 or 0
 * and, while the wheel is not held, springs the wheel back to centre. The drag handler adds up
 * wheel rotation from the change in the touch's angle around the widget centre and keeps it within
 * ±MaxSteerAngle. GetInput reads these fields, so it only reflects state as of the last Update or
 * drag event. Start caches the wheel's transform and widget, which every later handler depends on.
 */
using UnityEngine;

public class WheelPlayerInput : PlayerInput {
    public GameObject WheelObject;

    public GameObject AccelObject;

    public GameObject BrakeObject;

    protected float _accelValue = 0.0f;

    protected float _brakeValue = 0.0f;

    protected bool _accelActive = false;

    protected bool _brakeActive = false;

    protected bool _wheelActive = false;

    protected float _prevTouchAngle = 0.0f;

    protected float _wheelAngle = .0f;

    protected Transform _wheelTransf;

    protected UIWidget _wheelWidget;

    /// <summary>
    /// Maximum wheel rotation in degrees each way; at 500, full steering needs more than one full
    /// turn of the wheel.
    /// </summary>
    public float MaxSteerAngle = 500.0f;

    protected override void Start() {
        base.Start();

        UIEventListener.Get(WheelObject).onDrag += OnWheelDrag;
        UIEventListener.Get(WheelObject).onPress += OnWheelPress;

        UIEventListener.Get(AccelObject).onPress += OnAccelPress;

        UIEventListener.Get(BrakeObject).onPress += OnBrakePress;

        _wheelTransf = WheelObject.transform;
        _wheelWidget = WheelObject.GetComponent<UIWidget>();
    }

    public override void GetInput(out float throttleInput, out float brakeInput,
        out float steerInput, out float handbrakeInput) {
        throttleInput = 0.0f;
        steerInput = 0.0f;
        brakeInput = 0.0f;
        handbrakeInput = 0.0f;

        brakeInput += _brakeValue;

        // Positive wheel angles steer negative. With Max 500, an angle of 250 gives Lerp(0,-1,0.5)
        // = -0.5 and -250 gives 0.5. Lerp clamps t, so the result stays within [-1,1]. Handbrake
        // is always 0.
        steerInput += _wheelAngle > 0.0f ? Mathf.Lerp(0.0f, -1.0f, _wheelAngle / MaxSteerAngle)
            : Mathf.Lerp(0.0f, 1.0f, _wheelAngle / -MaxSteerAngle);

        throttleInput += _accelValue;
    }

    protected override void Update() {
        base.Update();

        // The throttle rises at 2 per second (0 to 1 in 0.5 s) and falls twice as fast, at 4 per
        // second (1 to 0 in 0.25 s).
        if (!_accelActive) {
            _accelValue = Mathf.MoveTowards(_accelValue, 0.0f, Time.deltaTime * 4.0f);
        }
        else {
            _accelValue = Mathf.MoveTowards(_accelValue, 1.0f, Time.deltaTime * 2.0f);
        }

        // The brake rises at 1.25 per second (0 to 1 in 0.8 s) and falls at 2 per second (1 to 0
        // in 0.5 s).
        if (!_brakeActive) {
            _brakeValue = Mathf.MoveTowards(_brakeValue, 0.0f, Time.deltaTime * 2.0f);
        }
        else {
            _brakeValue = Mathf.MoveTowards(_brakeValue, 1.0f, Time.deltaTime * 1.25f);
        }

        // A released wheel returns toward 0 at 270 degrees per second and snaps to 0 rather than
        // overshooting; from 500 this takes about 1.85 s. While the wheel is held, only the drag
        // handler writes the rotation.
        if (!_wheelActive) {
            float _wheelRotRate = Time.deltaTime * 270;
            if (_wheelAngle > 0) {
                _wheelAngle -= _wheelRotRate;
                if (_wheelAngle < 0) {
                    _wheelAngle = 0;
                }
            }
            else {
                _wheelAngle += _wheelRotRate;
                if (_wheelAngle > 0) {
                    _wheelAngle = 0;
                }
            }

            _wheelTransf.rotation = Quaternion.Euler(new Vector3(0, 0, _wheelAngle));
        }
    }

    void OnAccelPress(GameObject go, bool state) {
        _accelActive = state;
    }

    void OnBrakePress(GameObject go, bool state) {
        _brakeActive = state;
    }

    void OnWheelPress(GameObject go, bool state) {
        _wheelActive = state;

        if (state) {
            UIWidget widget = _wheelWidget;
            RaycastHit hit = UICamera.lastHit;

            // Touches within 0.1 units of the centre (squared distance 0.01) give an unstable
            // direction, so they are ignored. The previous angle is then unknown (-1), and the
            // first drag away from the centre takes its angle without turning the wheel.
            if ((hit.point - widget.worldCenter).sqrMagnitude > 0.01f) {
                _prevTouchAngle = Vector3.Angle(Vector3.up, hit.point - widget.worldCenter);
            }
            else {
                _prevTouchAngle = -1;
            }
        }
    }

    void OnWheelDrag(GameObject go, Vector2 delta) {
        UIWidget widget = _wheelWidget;
        RaycastHit hit = UICamera.lastHit;

        // Uses the same 0.1-unit centre dead zone as OnWheelPress.
        if ((hit.point - widget.worldCenter).sqrMagnitude > 0.01f) {
            float touchAngle = Vector3.Angle(Vector3.up, hit.point - widget.worldCenter);
            // A -1 left by OnWheelPress makes the first usable sample only a reference, so its
            // delta is 0 and the wheel does not jump.
            if (_prevTouchAngle < 0) {
                _prevTouchAngle = touchAngle;
            }
            
            // Vector3.Angle is unsigned (0 to 180 from up), so it grows clockwise on the right
            // half and counter-clockwise on the left; flipping the sign by side makes the rotation
            // consistent. Example: on the right, a touch moving from 30 to 40 degrees subtracts 10
            // times the sensitivity.
            if (hit.point.x > widget.worldCenter.x) {
                _wheelAngle -= (touchAngle - _prevTouchAngle) * _local.SSensitivity;
            }
            else {
                _wheelAngle += (touchAngle - _prevTouchAngle) * _local.SSensitivity;
            }

            _prevTouchAngle = touchAngle;

            // Clamped after the delta is added, so dragging past the limit stops the wheel there
            // instead of storing extra turns.
            if (_wheelAngle > MaxSteerAngle) {
                _wheelAngle = MaxSteerAngle;
            }

            if (_wheelAngle < -MaxSteerAngle) {
                _wheelAngle = -MaxSteerAngle;
            }

            _wheelTransf.rotation = Quaternion.Euler(new Vector3(0, 0, _wheelAngle));
        }
    }


    /// <summary>
    /// When shown, the controls start centred with both pedals released; the drag reference becomes
    /// 0 rather than the -1 sentinel.
    /// </summary>
    public override void Show(bool show) {
        base.Show(show);

        if (show) {
            _wheelAngle = 0.0f;
            _prevTouchAngle = 0.0f;

            _brakeActive = false;
            _brakeValue = 0.0f;

            _accelActive = false;
            _accelValue = 0.0f;
        }
    }
}
