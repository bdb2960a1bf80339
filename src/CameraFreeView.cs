/*
 * Drives a look-around camera on a car target. Touch drags in a central screen zone, and mouse
 * axes in gamepad mode, change goal yaw and pitch, which the camera approaches with damping in
 * LateUpdate. After two seconds without input, if AutoRotateBack is on, it eases toward a rest
 * pose that leans into the steering. Yawing far left with a two-child target blends it through a
 * TweenTransform to an outside pose and back.
 */
using UnityEngine;

public class CameraFreeView : MonoBehaviour {
    public float sensitivityH = 5;
    public float sensitivityV = 5;

    public float dampingH = 4f;
    public float dampingV = 4f;

    public float moveSpeed = 2f;
    public float moveDamping = 5f;

    public float minV = -30f;
    public float maxV = 50f;

    public float minH = -180f;
    public float maxH = 180f;

    public float FOV = 60;
    public float LookTurnDegrees = 10;

    public bool AutoRotateBack;
    private Vector3 m_Pos=Vector3.zero;

    private float m_rotH;
    private float m_rotV;

    private float _LookTime;
    private Transform _transf;

    /// <summary>
    /// -1 means no finger is steering the view; only one touch controls it at a time.
    /// </summary>
    private int _fingerId=-1;
    private float _sensitivity=768;
    private Vector2 _lastTouchPos;



    private Transform _target;
    private CarController _controller;
    /// <summary>
    /// A target with two or more children supplies the tween's start and end poses; this relies on
    /// _tt, which Awake fetches.
    /// </summary>
    public Transform Target {
        set {
            _target = value;
            if(_target.childCount>1)
            {
                _tt.from=_target.GetChild(0);
                _tt.to=_target.GetChild(1);
            }
        }
    }

    public CarController Controller
    {
        set
        {
            _controller = value;
        }
    }

    void Awake() {
        SetLocalEulerAngles(transform.localEulerAngles);
        _transf = transform;
        _tt=GetComponent<TweenTransform>();
        _tt.enabled=false;

        // This is the pixel width of the screen's middle three-fifths, using integer division:
        // width 1920 gives 1152, so a drag across that band turns 180 degrees.
        _sensitivity=(float)(Screen.width/5*4)-(Screen.width/5);
    }

    private float _restRotationX;
    private float _restRotationY;
    private float _defaultRotationX;
    private float _defaultRotationY;
    /// <summary>
    /// Reset reads _target and LateUpdate reads _controller, so both must be set before enabling.
    /// </summary>
    void OnEnable() {
        Reset();
    }

    private void SetLocalEulerAngles(Vector3 Angles) {
        m_rotH = Angles.y;
        m_rotV = Angles.x;

        _defaultRotationX = Angles.x;
        _defaultRotationY = Angles.y;
    }
    public void Reset() {
        SetLocalEulerAngles(_target.localEulerAngles);

        _transf.localPosition = _target.localPosition;
        GetComponent<Camera>().fieldOfView = FOV;
        float tempDampH = dampingH;
        float tempDampV = dampingV;
        float tempMove = moveDamping;
        // Damping of 1000 pushes the lerp factor to 1 on any normal frame, so this call snaps to
        // the target pose before the saved damping is restored.
        dampingH = 1000f;
        dampingV = 1000f;
        moveDamping = 1000f;
        LateUpdate();

        dampingH = tempDampH;
        dampingV = tempDampV;
        moveDamping = tempMove;
    }


    TweenTransform _tt;
    float _sample;
    bool _outside;
    void LateUpdate() {
        // With steering beyond 0.1, the rest yaw is a signed share of LookTurnDegrees: steer -0.5
        // with 10 degrees gives -5.
        if(Mathf.Abs(_controller.steerInput)>0.1f)
        {
            _restRotationY = Mathf.LerpAngle(0, LookTurnDegrees, Mathf.Abs(_controller.steerInput));
            if(_controller.steerInput < 0)
            _restRotationY = -_restRotationY;
        }
        else
        {
            _restRotationY = _defaultRotationY;
        }
        _restRotationX = _defaultRotationX;

        if ((GameManager.Instance() as IWGameManager).IsGamepad())
        {
            float h = Input.GetAxis("Mouse X") * sensitivityH;
            float v = Input.GetAxis("Mouse Y") * sensitivityV;
            if (h != 0f || v != 0f)
            {
                _LookTime = Time.time;

                m_rotH -= h;
                m_rotV -= v;
            }
        }

        if(Input.touchCount > 0)
        {
            
            // A touch is adopted only if none is tracked and it starts within the middle
            // three-fifths horizontally and 40% to 80% of the height.
            foreach(Touch touch in Input.touches) {
                if(touch.phase == TouchPhase.Began) {
                   
                    if(touch.position.x>Screen.width/5)
                    {
                        if(touch.position.x<Screen.width/5 *4)
                        {
                            if(touch.position.y > Mathf.RoundToInt(Screen.height * 0.4f))
                            {
                                if(touch.position.y<Screen.height/5*4)
                                {
                                    if(_fingerId==-1)
                                    {
                                        _fingerId= touch.fingerId;
                                        _LookTime = Time.time;
                                        _lastTouchPos=touch.position;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }else if(touch.phase == TouchPhase.Moved) {
                    if(touch.fingerId==_fingerId)
                    {
                        _LookTime=Time.time;
                        float h=(touch.position.x-_lastTouchPos.x)*180/_sensitivity;
                        float v=(touch.position.y-_lastTouchPos.y)*180/_sensitivity;
                        m_rotH += h;
                        m_rotV -= v;
                        _lastTouchPos=touch.position;
                    }
                }else if((touch.phase==TouchPhase.Ended||touch.phase==TouchPhase.Canceled)&&touch.fingerId==_fingerId)
                {
                    _fingerId=-1;
                }
            }
        }

        m_rotV = ClampAngle(m_rotV, minV, maxV);


        // On entering the outside view, the start pose is overwritten with the camera's current
        // world pose, so the blend begins where the camera is.
        if(m_rotH<-60&&_tt.to!=null) {
            if(!_outside) {
                _outside=true;

                Transform f=_tt.from;
                f.position=_transf.position;
                f.rotation=_transf.rotation;
                _tt.from=f;
                _sample=0;
            }

            m_rotH=ClampAngle(m_rotH, -160, maxH);

            // Yaw -60 maps to 0 and -160 to 1, so -110 gives 0.5; _sample chases it at 2 per
            // second.
            float sample=1f-(160f-Mathf.Abs(m_rotH))/(100f);

            _sample=Mathf.MoveTowards(_sample, sample, Time.deltaTime*2);
            _tt.Sample(_sample, false);
        }
        else {
            if(_outside) {
                _sample=Mathf.MoveTowards(_sample, 0, Time.deltaTime*4);
                _tt.Sample(_sample, false);

                // Once the blend back reaches 0, the goal angles are re-read from the restored
                // transform so input resumes from there.
                if(_sample==0)
                {
                    _outside=false;

                    _transf.localPosition=_target.localPosition;
                    _transf.rotation=_tt.from.rotation;

                    m_rotH=_transf.localEulerAngles.y;
                    m_rotV=_transf.localEulerAngles.x;

                }
            }
            else if(Time.time - _LookTime < 2f || !AutoRotateBack) {
                m_rotH = ClampAngle(m_rotH, minH, maxH);
                m_rotV = ClampAngle(m_rotV, minV, maxV);
                _transf.localEulerAngles =
                    new Vector3(Mathf.LerpAngle(_transf.localEulerAngles.x, m_rotV, dampingV * Time.deltaTime),
                        Mathf.LerpAngle(_transf.localEulerAngles.y, m_rotH, dampingH * Time.deltaTime),
                        _transf.localEulerAngles.z);
            }
            else {
                // The goal angles follow the transform during the return, so new input starts from
                // the current view.
                _transf.localEulerAngles =
                    new Vector3(Mathf.LerpAngle(_transf.localEulerAngles.x, _restRotationX, dampingV * Time.deltaTime),
                        Mathf.LerpAngle(_transf.localEulerAngles.y, _restRotationY, dampingH * Time.deltaTime),
                        _transf.localEulerAngles.z);

                m_rotH=_transf.localEulerAngles.y;
                m_rotV=_transf.localEulerAngles.x;
            }
        }
    }

    /// <summary>
    /// Wraps a into [min, max] by whole turns, or returns the nearer bound: with min -30 and max
    /// 50, 100 gives 50 and 200 gives -30.
    /// </summary>
    private float ClampAngle(float a, float min, float max) {
        while(max < min) {
            max+=360;
        }
        while(a > max) {
            a-=360;
        }
        while(a < min) {
            a+=360;
        }
        if(a <= max) {
            return a;
        }
        else if(a - (max + min) * 0.5f < 180) {
            return max;
        }
        else {
            return min;
        }
    }
}
