/*
 * Extends GameManager for driving scenes: it spawns one local vehicle at a spawn point dropped
 * onto the ground, and sets shadows and the camera far clip from the local quality settings.
 * Subclasses provide spawn points, waypoints and the low-quality far clip by overriding the
 * virtual methods. The base versions return null or a fixed 150.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public class CarGameManager : GameManager
{
    public Light DirectionalLight;
    public Camera MainCamera;

    protected GameObject _localVehicle;
    public GameObject LocalVehicle => _localVehicle;

    public int LocalTestVehicle = -1;

    protected override void Awake()
    {
        base.Awake();
    }

    protected virtual Transform GetSpawnPoint(int vehicleid)
    {
        return null;
    }

    protected virtual void SpawnLocalVehicle(int vehicleID)
    {
        try
        {
            // Only one local vehicle is spawned; later calls return at once.
            if (_localVehicle != null)
                return;

            // A subclass must return a non-null transform; otherwise the exception is logged and
            // no vehicle appears.
            var sp = GetSpawnPoint(vehicleID);
            var pos = sp.position;
            // Casts down at most 10 units, hitting only layer 12 (mask 4096). On a hit the point
            // moves to the ground and then 0.8 up. For example, a ground hit at y=3 spawns at
            // y=3.8.
            if (Physics.Raycast(pos, Vector3.down, out RaycastHit hit, 10, 1 << 12)) {
                sp.position = hit.point;
                sp.Translate(0.8f * Vector3.up);
            }

            _localVehicle = Instantiate(GameData.GetVehicle(vehicleID).Prefab, sp.position, sp.rotation);
            _localVehicle.SetActive(true);

            // Reset spawn position.
            sp.position = pos;

            // When the prefab wraps its parts, the listed objects are detached to the scene root
            // and the wrapper is destroyed. The main object becomes the tracked vehicle.
            var ext = _localVehicle.GetComponent<ExtractChildObjects>();
            if (ext != null) {
                _localVehicle = ext.MainObject;
                foreach (var go in ext.Objects)
                    go.transform.parent = null;
                DestroyImmediate(ext.gameObject);
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    public virtual TrafficWaypoint GetPlayerVehicleWaypoint()
    {
        return null;
    }


    bool PossibleCollision(Vector3 pos)
    {
        return false;
    }

    protected override void Start()
    {
        base.Start();

        // Shadows are soft when _local.IsShadows() is true and off otherwise.
        DirectionalLight.shadows = !_local.IsShadows() ? LightShadows.None : LightShadows.Soft;
    }

    protected override void Update()
    {
        base.Update();
    }


    public override void EnableCharacter(bool enable, bool input)
    {
    }

    public override void OnAutoLowQuality()
    {
        base.OnAutoLowQuality();
        MainCamera.farClipPlane = GetLowQualityCameraFarClip();
        DirectionalLight.shadows = !_local.IsShadows() ? LightShadows.None : LightShadows.Soft;
    }

    protected virtual float GetLowQualityCameraFarClip() { return 150.0f; }

    public virtual void OnFuelStation(bool enable)
    {
    }

    public virtual void OnTollGate(bool enable, IWTollGate gate)
    {
    }

}
