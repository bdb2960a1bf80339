/*
 * Runs a fire asset: it picks one level-of-detail set of fires from the saved fire data. Each
 * frame it lowers each fire's health by the water hitting its collider, while the health also
 * regrows, and it scales particle size, speed, lifetime and crackle volume by the health fraction.
 * StartFireFight hands control from the vehicle to the on-foot player and stores the vehicle's
 * hand brake and exterior object states. StopFireFight puts them back, so the two go as a pair.
 * While a fight runs, Update drains the vehicle's water, feeds the progress bar and keeps the
 * player near the spawn point.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class IWFire : IWAsset
{
    [System.Serializable]
    public class Fire
    {
        public float MinHealth;
        public float MaxHealth;
        public WaterParticles FireCollider;

        /// <summary>
        /// Current and maximum health; every Initialize rolls the maximum anew.
        /// </summary>
        float _activehp;
        float _activemaxhp;

        /// <summary>
        /// Original start size, speed and lifetime multipliers of each particle system, at the same
        /// index as Particles; all later scaling multiplies these, so scaling never compounds.
        /// </summary>
        ParticleSettings[] _settings;

        /// <summary>
        /// Health removed per second per water hit; set by SetWaterPower before a fight, and 0
        /// before that, so water then removes nothing.
        /// </summary>
        float _waterPower;
        HUDText _ht;
        AudioSource _fireAudio;

        public ParticleSystem[] Particles;

        public ParticleSettings[] PS
        {
            get { return _settings; }
            set { _settings = value; }
        }

        public float ActiveHealth
        {
            get
            {
                return _activehp;
            }
        }

        public float ActiveMaxHealth
        {
            get
            {
                return this._activemaxhp;
            }
        }

        public void SetWaterPower(float waterPower, HUDText ht)
        {
            _waterPower = waterPower;
            _ht = ht;
        }

        public void Initialize(FireObjectData fod)
        {
            // Max health is drawn from MinHealth to MaxHealth. An unburned fire starts at half of
            // it and a burned one at zero, and the zero keeps Update from regrowing it.
            _activemaxhp = Random.Range(MinHealth, MaxHealth);
            if (fod.Burned == false)
            {
                _activehp = _activemaxhp / 2;
            }
            else
            {
                _activehp = 0;
            }

            // The original multipliers are read only on the first Initialize; later calls reuse
            // them, because by then the systems hold already scaled values.
            if (PS == null)
            {
                PS = new ParticleSettings[Particles.Length];

                for (int i = 0; i < Particles.Length; i++)
                {
                    ParticleSystem ps = Particles[i];
                    ParticleSystem.MainModule main = ps.main;
                    PS[i] = new ParticleSettings();
                    PS[i]._sizemul = main.startSizeMultiplier;
                    PS[i]._speedmul = main.startSpeedMultiplier;
                    PS[i]._lifemul = main.startLifetimeMultiplier;
                    var psr = ps.GetComponent<Renderer>();
                    psr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                    psr.receiveShadows = false;
                }
            }

            // A burned fire gets size and speed zero. Lifetime is set halfway toward 1, so an
            // original of 3 gives 2, and a burned fire's lifetime is 0.5.
            float scale = fod.Burned == false ? 1f : 0f;
            for (int i = 0; i < Particles.Length; i++)
            {
                ParticleSystem ps = Particles[i];
                ParticleSystem.MainModule main = ps.main;
                ParticleSettings p = PS[i];
                main.startSizeMultiplier = p._sizemul * scale;
                main.startSpeedMultiplier = p._speedmul * scale;
                main.startLifetimeMultiplier = Mathf.Lerp(p._lifemul * scale, 1f, 0.5f);
            }

            // The audio source is looked up once on the collider and started almost silent; Update
            // raises it with health.
            if (_fireAudio == null)
            {
                _fireAudio = FireCollider.GetComponent<AudioSource>();
            }

            if (_fireAudio)
            {
                _fireAudio.volume = 0.01f;
                _fireAudio.Play();
            }
        }

        public void Update(float deltaTime)
        {
            float prehp = this._activehp;
            // Regrowth of 10 per second applies only to a fire that is alight and below its max,
            // so an extinguished fire stays out.
            if (this._activehp > 0 && this._activehp < this._activemaxhp)
            {
                this._activehp += (deltaTime * 10);
            }

            // Water damage scales with hits: with water power 4, 5 hits and a 0.02 s frame, water
            // removes 0.4 against 0.2 regrown, a net loss of 0.2.
            if (FireCollider.HitCount > 0 && this._activehp > 0)
            {
                this._activehp -= (deltaTime * FireCollider.HitCount * _waterPower);
            }

            // Dropping below zero clamps to zero, shows the extinguished text and returns. The
            // particles and audio are scaled to zero on the next call, when the fire takes neither
            // regrowth nor water.
            if (this._activehp < 0)
            {
                this._activehp = 0;
                _ht.Add(LocalizationManager.instance.localizationMap["Extinguished!"], SSTools.darkgreen, 1.0f);
                return;
            }
            else if (this._activehp > this._activemaxhp)
            {
                this._activehp = this._activemaxhp;
            }

            if (_ht)
            {
                // This frame's change is shown as floating text: red for growth or no change, blue
                // for loss.
                float dif = (this._activehp - prehp);
                _ht.Add(dif, dif >= 0 ? Color.red : Color.blue, 0.25f);
            }

            // Lerp clamps its factor to 0..1, so coef is the health fraction; 30 of 60 gives 0.5,
            // which halves size and speed.
            float coef = Mathf.Lerp(0, 1, this.ActiveHealth / this.ActiveMaxHealth);

            for (int i = 0; i < Particles.Length; i++)
            {
                ParticleSystem ps = Particles[i];
                ParticleSystem.MainModule main = ps.main;
                ParticleSettings p = PS[i];
                main.startSizeMultiplier = p._sizemul * coef;
                main.startSpeedMultiplier = p._speedmul * coef;
                main.startLifetimeMultiplier = Mathf.Lerp(p._lifemul * coef, 1f, 0.5f);
            }

            if (_fireAudio)
            {
                // Volume runs from 0 to 0.5 with the health fraction.
                _fireAudio.volume = 0.5f * coef;
            }
        }
    }

    [System.Serializable]
    public class FireLod
    {
        public GameObject LodObject;

        public float MaxFireHealth
        {
            get
            {
                float max = 0;
                foreach (IWFire.Fire f in Fires)
                {
                    max += f.ActiveMaxHealth;
                }
                return max;
            }
        }

        public float FireHealth
        {
            get
            {
                float h = 0;
                foreach (IWFire.Fire f in Fires)
                {
                    h += f.ActiveHealth;
                }
                return h;
            }
        }

        public Fire[] Fires;

        public void UpdateFires(float deltaTime)
        {
            foreach (IWFire.Fire f in Fires)
            {
                f.Update(deltaTime);
            }
        }

        public int WaterHitCount
        {
            get
            {
                int hits = 0;
                foreach (IWFire.Fire f in Fires)
                {
                    hits += f.FireCollider.HitCount;
                }
                return hits;
            }
        }

        public Vector3 WaterHitLocation
        {
            get
            {
                // Average of the hit locations of the fires that water is hitting; fires with no
                // hits are left out.
                Vector3 hit = new Vector3();
                int hits = 0;
                foreach (IWFire.Fire f in Fires)
                {
                    if (f.FireCollider.HitCount > 0)
                    {
                        hit += f.FireCollider.HitLocation;
                        hits++;
                    }
                }

                return hit / hits;
            }
        }

        public void Initialize(FireObjectData fod)
        {
            foreach (IWFire.Fire f in Fires)
            {
                f.Initialize(fod);
            }
        }

        public void SetWaterPower(float waterPower, FireUI ui)
        {
            // Fire i is wired to the UI's i-th health target and health text, so those arrays need
            // at least as many entries as Fires; each target follows the fire's first particle
            // system.
            for (int i = 0; i < Fires.Length; i++)
            {
                ui.HealthTarget[i].target = Fires[i].Particles[0].transform;
                Fires[i].SetWaterPower(waterPower, ui.HealthText[i]);
            }
        }
    }

    /// <summary>
    /// Holds a particle system's original start multipliers, so every rescale starts from them.
    /// </summary>
    public class ParticleSettings
    {
        public float _speedmul;
        public float _sizemul;
        public float _lifemul;
    }

    public int Number;
    public string Name;
    public IWDirection AccessFrom;

    public GameObject DefaultObject;

    public GameObject FireBasket;

    public FireCategory FireCat = FireCategory.eNormal;

    public ParticleSystem Steam;

    public FireLod[] Lods;

    /// <summary>
    /// The LOD chosen by Initialize; while it is null, Update only reads the steam emission.
    /// </summary>
    FireLod _activelod;

    public FireLod ActiveLod
    {
        get { return this._activelod; }
    }

    FireObjectData _fod;
    public FireObjectData FOD
    {
        get { return _fod; }
    }

    int _lodIdx;

    public int LodIdx
    {
        get { return this._lodIdx; }
    }

    public static IWFire current = null;

    IWGameManager _iwg;

    FireUI _ui;
    VehicleInputManager _vim;
    FPSMovement _fps;

    /// <summary>
    /// Trigger object among the children; it is shown while the fire can still be fought and no
    /// fight is running.
    /// </summary>
    FireTriggerHelper _firetrigger;

    /// <summary>
    /// True when every fire of the active LOD is at zero health; needs Initialize to have run.
    /// </summary>
    public bool Extinguished
    {
        get { return _activelod.FireHealth == 0; }
    }

    public bool EnableTrigger
    {
        set { _firetrigger.gameObject.SetActive(value); }
    }

    /// <summary>
    /// Finds the game manager, the child fire trigger and the steam's audio source once; Steam must
    /// be assigned.
    /// </summary>
    void Awake()
    {
        _iwg = GameManager.Instance() as IWGameManager;
        _firetrigger = GetComponentInChildren<FireTriggerHelper>();
        _waterAudio = Steam.GetComponent<AudioSource>();
    }

    /// <summary>
    /// Shows the LOD numbered by the fire data in place of the default object and starts its fires;
    /// with FireTime zero, both the trigger and this component, and so its Update, stay off.
    /// </summary>
    public void Initialize(FireObjectData fod)
    {
        _fod = fod;
        _lodIdx = fod.FireLod;
        _activelod = Lods[fod.FireLod];
        DefaultObject.SetActive(false);
        _activelod.LodObject.SetActive(true);
        _activelod.Initialize(fod);
        _firetrigger.gameObject.SetActive(fod.FireTime != 0);
        this.enabled = fod.FireTime != 0;
    }

    /// <summary>
    /// Puts back the default object, hides every LOD, clears the steam, hides the trigger and
    /// basket, and drops the vehicle, player and fire data references.
    /// </summary>
    public void Reset()
    {
        DefaultObject.SetActive(true);
        foreach (FireLod l in Lods)
        {
            l.LodObject.SetActive(false);
        }

        if (Steam)
        {
            Steam.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        }

        _firetrigger.gameObject.SetActive(false);

        this._vim = null;
        this._fod = null;
        this._fps = null;

        if (FireBasket != null)
        {
            FireBasket.SetActive(false);
        }
    }

    public int GetMaxLod()
    {
        // Highest valid index into Lods.
        return Lods.Length - 1;
    }

    bool _handBrakeState;

    Vector3 _spawnPos;

    /// <summary>
    /// Each vehicle exterior object's active state before a fight, read back by StopFireFight.
    /// </summary>
    Dictionary<GameObject, bool> _activeState = new Dictionary<GameObject, bool>();

    AudioSource  _waterAudio;

    public void StartFireFight(VehicleInputManager vim, FireUI ui, FPSMovement fps) {

        _ui = ui;
        _vim = vim;
        _fps = fps;

        // SetHandBrake's return value is kept and passed back to it in StopFireFight.
        _handBrakeState = _vim.SetHandBrake(true);

        _vim.EnableDriverInputs(false);
        _vim.CameraScript.gameObject.SetActive(false);

        // Cleared first because Add throws on a key still present from an earlier fight.
        _activeState.Clear();

        for (int i=0; i<_vim.ExteriorObjects.Length;i++){
            GameObject obj=_vim.ExteriorObjects[i];
            _activeState.Add(obj, obj.activeSelf);
            obj.SetActive(false);
        }

        // Water power is (1 + 2 × Suppressant) × PumpPower; Suppressant 0.5 and PumpPower 2 give 4
        // health per hit per second.
        _activelod.SetWaterPower((1f + vim.Suppressant * 2f) * vim.PumpPower, ui);

        for (int i = 0; i < ui.HealthTarget.Length; i++)
        {
            ui.HealthTarget[i].gameCamera = fps.Camera;
            ui.HealthTarget[i].enabled = true;
        }
        // The trigger is hidden during the fight; StopFireFight shows it again only if fire
        // remains.
        _firetrigger.gameObject.SetActive(false);

        if (_waterAudio)
        {
            _waterAudio.volume = 0f;
            _waterAudio.Play();
        }

        if (FireBasket == null)
        {
            Vector3 carPos = _vim.transform.position;
            // TransformDirection of Vector3.left gives the vehicle's left. The player stands 2 units
            // to whichever side is nearer the fire.
            Vector3 left = _vim.transform.TransformDirection(Vector3.left);

            Vector3 leftPos = left * 2f + carPos;
            Vector3 rightPos = left * -2f + carPos;
            Vector3 firePos = this.Transf.position;

            // Comparing squared distances picks the nearer side without square roots.
            if ((this.Transf.position - leftPos).sqrMagnitude < (this.Transf.position - rightPos).sqrMagnitude)
            {
                fps.transform.position = leftPos;
            }
            else
            {
                fps.transform.position = rightPos;
            }

            // Levelling the look target with the player keeps LookAt to a turn about the vertical
            // axis.
            firePos.y = fps.transform.position.y;

            fps.transform.LookAt(firePos);
        }
        else
        {
            FireBasket.SetActive(true);

            // With a basket, the player takes the position and rotation of its first child.
            Transform firepos=FireBasket.transform.GetChild(0);
            fps.transform.position = firepos.position;
            fps.transform.rotation = firepos.rotation;
        }

        // Kept for Update, which returns the player here past 30 units.
        _spawnPos = fps.transform.position;

        fps.gameObject.SetActive(true);
        fps.Initialize(ui);
    }

    public void StopFireFight()
    {
        // Undoes StartFireFight with the vehicle and player it stored, so it must follow a
        // StartFireFight.
        _vim.SetHandBrake(_handBrakeState);
        _vim.EnableDriverInputs(true);
        _vim.CameraScript.gameObject.SetActive(true);
      
        _fps.gameObject.SetActive(false);

        for (int i = 0; i < _vim.ExteriorObjects.Length; i++)
        {
            GameObject obj = _vim.ExteriorObjects[i];
            // StartFireFight stored each key, so the lookup finds it while ExteriorObjects is
            // unchanged.
            obj.SetActive(_activeState[obj]);
        }

        _vim = null;
        _ui = null;
        _fps = null;

        if (!this.Extinguished)
        {
            _firetrigger.gameObject.SetActive(true);
        }

        if (_waterAudio)
        {
            _waterAudio.Stop();
        }

        if (FireBasket != null)
        {
            FireBasket.SetActive(false);
        }
    }

    public override System.Object SerializeCustom()
    {
        // Saves the number and access direction as a two-item list, the layout DeSerializeCustom
        // reads back.
        List<System.Object> custom = new List<System.Object>();
        custom.Add(this.Number);
        custom.Add((int)this.AccessFrom);

        return custom;
    }

    public override void DeSerializeCustom(System.Object custom)
    {
        IList data = custom as IList;

        if (data != null)
        {
            // Convert.ToInt32 accepts any boxed numeric type; a one-item list leaves AccessFrom as
            // it was.
            this.Number = System.Convert.ToInt32(data[0]);

            if (data.Count > 1)
            {
                this.AccessFrom = (IWDirection)System.Convert.ToInt32(data[1]);
            }
        }

        // Loading ends in Reset; then the game manager, if found, is told this fire exists.
        this.Reset();

        if (_iwg != null)
        {
            _iwg.OnFireAssetLoaded(this);
        }
    }

    protected void Update()
    {
        // The emission module is a handle onto the steam system, so setting its rate below changes
        // the system itself.
        var emission = Steam.emission;

        if (this._activelod != null)
        {
            // A non-null UI means a fight is running.
            if (this._ui != null)
            {
                // Once all fires are out, the close button shows only while a 5-unit ray ahead of
                // the player's view hits a collider on layer 11.
                if (this._activelod.FireHealth == 0)
                {
                    if (Physics.Raycast(this._fps._view.position, this._fps._view.TransformDirection(Vector3.forward), 5.0f, 1 << 11))
                    {
                        this._ui.CloseBtn.SetActive(true);
                    }
                    else
                    {
                        this._ui.CloseBtn.SetActive(false);
                    }
                }

                this._ui.SetProgress(this._activelod.FireHealth, this._activelod.MaxFireHealth);

                if (this._vim != null)
                {
                    // Checking NoWater makes the out-of-water stop and notice happen once, not
                    // every frame.
                    if (this._vim.Water <= 0 && !_fps.NoWater)
                    {
                        _fps.StopWater();
                        _iwg.Notification.Add(LocalizationManager.instance.localizationMap["No more water!"], true);
                    }

                    // Water used this frame; it is also added to the fire data's total and to the
                    // water achievement.
                    float amount = _fps.WaterPower * this._vim.PumpPower * Time.deltaTime;
                    this._fod.WaterUsed += amount;
                    this._vim.Water -= amount;

                    AchievementManager.Instance.AddProgress("water", amount);
                    this._iwg.UpdateWaterAmount(this._vim.Water, this._vim.WaterCapacity, false);
                }
            }

            // Steam moves to the average hit point, emits one particle per hit at once plus hits /
            // 2 per second, and its hiss grows to 0.75 at 15 hits; 6 hits give rate 3 and volume
            // 0.3.
            if (this._activelod.WaterHitCount > 0)
            {
                Steam.transform.position = this._activelod.WaterHitLocation;
                this.Steam.Emit(this._activelod.WaterHitCount);
                emission.rateOverTimeMultiplier = this._activelod.WaterHitCount / 2f;
                if (_waterAudio) {
                    _waterAudio.volume = Mathf.Lerp(0, 0.75f, _activelod.WaterHitCount / 15f);
                }
            }
            else
            {
                emission.rateOverTimeMultiplier = 0;
                if (_waterAudio) {
                    _waterAudio.volume = 0f;
                }
            }

            // Fires burn and regrow every frame once initialized, whether or not a fight is
            // running.
            this._activelod.UpdateFires(Time.deltaTime);

            if (this._fps != null)
            {
                // 900 is 30 squared: a player more than 30 units from the spawn point is put back.
                if ((this._fps.transform.position - this._spawnPos).sqrMagnitude > 900)
                {
                    this._fps.transform.position = this._spawnPos;
                }
            }
        }
    }
}
