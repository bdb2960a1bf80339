/*
 * Runs the touch controls for fighting a fire: two virtual knobs in round dials, a water button
 * and a progress label. Each knob's offset is exposed as a signed, squared fraction of its dial
 * radius through AimX/AimY and MoveX/MoveY. Show resets the knobs and subscribes the drag
 * handlers; OnClose removes them, stops input and calls the close callback at most once per Show.
 * Update eases released knobs back to centre and treats a touch on a collider tagged Player as a
 * water press. Water presses, whether from the button or a touch, are throttled to one per half
 * second and forwarded to WaterCallback.
 */
using UnityEngine;

public class FireUI : MonoBehaviour
{
    public GameObject AimKnob; /* Level X (pitch) */
    public GameObject MoveKnob; /* Speed Y (roll) */
    public GameObject WaterBtn;
    public UIFollowTarget[] HealthTarget;
    public HUDText[] HealthText;
    public UILabel ProgressLbl;
    public GameObject CloseBtn;

    private bool _done;
    private SSTools.Callback _onCloseCallback;
    private SSTools.Callback _onWaterCallback;

    /// <summary>
    /// Half the width of the knob's parent widget, in its local units, set in Start. The squared
    /// value lets the range test skip a square root.
    /// </summary>
    private int _aimknobRadius;
    private int _aimknobRadiusSq;
    private Vector3 _defaultAimKnobPos;
    private Transform _aimknobTransf;

    private int _moveknobRadius;
    private int _moveknobRadiusSq;
    private Vector3 _defaultMoveKnobPos;
    private Transform _moveknobTransf;

    private bool _aimdrag;
    private bool _movedrag;
    private float _aimX;
    private float _aimY;
    private float _moveX;
    private float _moveY;
    /// <summary>
    /// True between Show and OnClose; Update does nothing otherwise.
    /// </summary>
    private bool _processInput;

    /// <summary>
    /// Earliest Time.time at which another water press is accepted.
    /// </summary>
    private float _waterBtnTime;

    public SSTools.Callback WaterCallback
    {
        set { _onWaterCallback = value; }
    }

    public float AimX
    {
        get { return _aimX; }
    }
    public float AimY
    {
        get { return _aimY; }
    }
    public float MoveX
    {
        get { return _moveX; }
    }
    public float MoveY
    {
        get { return _moveY; }
    }

    public bool DragAim
    {
        get { return _aimdrag; }
    }

    public bool DragMove
    {
        get { return _movedrag; }
    }

    private void Awake()
    {
        _aimknobTransf = AimKnob.transform;
        _moveknobTransf = MoveKnob.transform;
    }

    // Use this for initialization
    private void Start()
    {
        //Calcola i reggi delle due manopole
        UIWidget w = _aimknobTransf.parent.GetComponent<UIWidget>();
        // Integer division, so an odd width such as 101 gives a radius of 50.
        _aimknobRadius = w.width / 2;
        _aimknobRadiusSq = _aimknobRadius * _aimknobRadius;
        _defaultAimKnobPos = _aimknobTransf.localPosition;

        w = _moveknobTransf.parent.GetComponent<UIWidget>();
        _moveknobRadius = w.width / 2;
        _moveknobRadiusSq = _moveknobRadius * _moveknobRadius;
        _defaultMoveKnobPos = _moveknobTransf.localPosition;
    }

    public void SetProgress(float current, float max)
    {
        // Only an exact zero shows the localized "Extinguished!" text. Otherwise the label shows a
        // rounded percentage, e.g. current 30 and max 120 gives 25%.
        if (current == 0)
        {
            ProgressLbl.text = LocalizationManager.instance.localizationMap["Extinguished!"];
            ProgressLbl.color = SSTools.darkgreen;
        }
        else
        {
            ProgressLbl.color = Color.white;
            ProgressLbl.text = Mathf.RoundToInt((current / max) * 100f) + "%";
        }
    }

    public void Hide()
    {
        // Setting _done makes a later OnClose return without calling the close callback.
        _done = true;
        this.gameObject.SetActive(false);
    }

    public void OnClose()
    {
        if (_done)
            return;
        // Once closed, a second tap does not end the fight again.
        _done = true;

        //Disattiva l'input
        UIEventListener uie = UIEventListener.Get(AimKnob);
        uie.onDragStart -= OnDragStart;
        uie.onDragEnd -= OnDragEnd;
        uie.onDrag -= OnDrag;
        uie = UIEventListener.Get(MoveKnob);
        uie.onDragStart -= OnDragStart;
        uie.onDragEnd -= OnDragEnd;
        uie.onDrag -= OnDrag;
        _processInput = false;

        if (_onCloseCallback != null)
            _onCloseCallback();
    }

    /// <summary>
    /// Pairs with OnClose: each Show adds one subscription of each drag handler, and OnClose
    /// removes one.
    /// </summary>
    public void Show(SSTools.Callback closeCallback)
    {
        _done = false;
        _processInput = true;
        _onCloseCallback = closeCallback;
        base.gameObject.SetActive(true);
        _aimknobTransf.localPosition = _defaultAimKnobPos;
        _moveknobTransf.localPosition = _defaultMoveKnobPos;

        _aimdrag = false;
        _movedrag = false;
        CloseBtn.SetActive(false);
        SetWaterClosed();

        //Attiva l'input
        UIEventListener uie = UIEventListener.Get(AimKnob);
        uie.onDragStart += OnDragStart;
        uie.onDragEnd += OnDragEnd;
        uie.onDrag += OnDrag;
        uie = UIEventListener.Get(MoveKnob);
        uie.onDragStart += OnDragStart;
        uie.onDragEnd += OnDragEnd;
        uie.onDrag += OnDrag;
    }

    /// <summary>
    /// Both knobs share these handlers, and go tells which knob fired. The drag flags stop Update
    /// from pulling a held knob back to centre.
    /// </summary>
    private void OnDragStart(GameObject go)
    {
        if (go == AimKnob)
            _aimdrag = true;
        else if (go == MoveKnob)
            _movedrag = true;
    }

    private void OnDragEnd(GameObject go)
    {
        if (go == AimKnob)
            _aimdrag = false;
        else if (go == MoveKnob)
            _movedrag = false;
    }

    private void OnDrag(GameObject go, Vector2 delta)
    {
        if (go == AimKnob)
        {
            DoDrag(delta, _aimknobTransf, _defaultAimKnobPos, _aimknobRadius, _aimknobRadiusSq, out _aimX, out _aimY);
        }
        else if (go == MoveKnob)
        {
            DoDrag(delta, _moveknobTransf, _defaultMoveKnobPos, _moveknobRadius, _moveknobRadiusSq, out _moveX, out _moveY);
        }
    }

    /// <summary>
    /// Moves the knob by the drag delta, keeps it inside its dial, and writes the offset from the
    /// default position as a signed squared fraction. Example: radius 50, knob 25 right and 10
    /// below default gives X = 625/2500 = 0.25 and Y = -100/2500 = -0.04, so small offsets give
    /// much smaller values than large ones.
    /// </summary>
    private void DoDrag(Vector2 delta, Transform knobTransf, Vector3 defaultPos, int radius, int radiusSq, out float X, out float Y)
    {
        Vector3 pos;

        pos = knobTransf.localPosition;
        pos.x += delta.x;
        pos.y += delta.y;

        // When the new position falls outside the circle around the default position, the position
        // vector is rescaled to length radius and rounded to whole units.
        if ((defaultPos - pos).sqrMagnitude > radiusSq)
        {
            float factor = pos.magnitude;
            float newY = (radius * pos.y) / factor;
            float newX = (radius * pos.x) / factor;
            pos.x = Mathf.RoundToInt(newX);
            pos.y = Mathf.RoundToInt(newY);
        }

        knobTransf.localPosition = pos;
        X = pos.x - defaultPos.x;
        X *= X;
        X /= radiusSq;
        Y = pos.y - defaultPos.y;
        Y *= Y;
        Y /= radiusSq;
        // Squaring loses the sign, so it is restored from the side of the default position the
        // knob is on.
        if (pos.x < defaultPos.x)
            X = -X;
        if (pos.y < defaultPos.y)
            Y = -Y;
    }

    public void OnWater()
    {
        // Presses within half a second of the last accepted one are ignored.
        if (Time.time < _waterBtnTime)
            return;
        _waterBtnTime = Time.time + .5f; //Evita lasciate premuto

        if (_onWaterCallback != null)
            _onWaterCallback();
    }

    public void SetWaterOpen()
    {
        WidgetHelper wh = WaterBtn.GetComponent<WidgetHelper>();
        UISprite spr = wh.Widgets[0] as UISprite;
        spr.color = SSTools.bluecrayola;
    }

    public void SetWaterClosed()
    {
        WidgetHelper wh = WaterBtn.GetComponent<WidgetHelper>();
        UISprite spr = wh.Widgets[0] as UISprite;
        spr.color = Color.white;
    }

    public void SetWaterEmpty()
    {
        WidgetHelper wh = WaterBtn.GetComponent<WidgetHelper>();
        UISprite spr = wh.Widgets[0] as UISprite;
        spr.color = Color.red;
    }

    // Update is called once per frame
    private void Update()
    {
        if (!_processInput)
            return;

        // A released aim knob moves back at twice its radius per second, so it recentres from the
        // dial edge in half a second. The aim values are recomputed with the same formula as
        // DoDrag.
        if (!_aimdrag)
        {
            //Torna a 0 l'aim
            _aimknobTransf.localPosition = Vector3.MoveTowards(_aimknobTransf.localPosition, _defaultAimKnobPos, Time.deltaTime * _aimknobRadius * 2);
            Vector3 pos = _aimknobTransf.localPosition;
            _aimX = pos.x - _defaultAimKnobPos.x;
            _aimX *= _aimX;
            _aimX /= _aimknobRadiusSq;
            _aimY = pos.y - _defaultAimKnobPos.y;
            _aimY *= _aimY;
            _aimY /= _aimknobRadiusSq;
            if (pos.x < _defaultAimKnobPos.x)
                _aimX = -_aimX;
            if (pos.y < _defaultAimKnobPos.y)
                _aimY = -_aimY;
        }

        if (!_movedrag)
        {
            //Torna a 0 lo speed
            _moveknobTransf.localPosition = Vector3.MoveTowards(_moveknobTransf.localPosition, _defaultMoveKnobPos, Time.deltaTime * _moveknobRadius * 2);
        }

        // Touches are tested in order, and the first one used as a water press ends the loop.
        if (Input.touchCount > 0)
        {
            for (int kk = 0; kk < Input.touchCount; kk++)
            {
                var touch = Input.touches[kk];
                if (ProcessTouch(touch.position))
                {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Returns true only when the touch was used as a water press, and returns false while presses
    /// are throttled.
    /// </summary>
    private bool ProcessTouch(Vector2 pos)
    {
        if (Time.time < _waterBtnTime)
            return false;

        // The ray from the main camera excludes layer 10 and must hit a collider tagged Player
        // within 1 unit.
        Ray ray = Camera.main.ScreenPointToRay(new Vector3(pos.x, pos.y, 0));
        RaycastHit hit = new RaycastHit();

        //adesso con la maschera
        if (Physics.Raycast(ray, out hit, 1F, ~(1 << 10)) && hit.collider.tag == "Player")
        {
            OnWater();
            _waterBtnTime = Time.time + .5f; //Evita lasciate premuto
            return true;
        }
        return false;
    }
}
