/*
 * A toll gate whose barrier opens for traffic and which reports the player's vehicle to the car
 * game manager. Trigger entries are counted separately for player vehicles and traffic cars. The
 * first traffic car opens the gate and the last to leave closes it. For the player, a free gate
 * opens at once; otherwise the manager is told on the first entry and the last exit. Serialization
 * stores [Ferry, price, Active].
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IWTollGate : IWAsset
{
    public bool Ferry;
    public Transform Gate;
    public float PriceInAdValue = 0.1f;
    public Collider GateCollider;
    public bool Active = true;


    private TweenRotation _tw;
    /// <summary>
    /// These count trigger entries, not vehicles, so a vehicle with several colliders adds one per
    /// collider; the first entry and the last exit act as edges.
    /// </summary>
    private int _counter;
    private int _npccounter;


    protected void Start()
    {
        _tw = Gate.GetComponent<TweenRotation>();
    }


    void OnTriggerEnter(Collider other)
    {
        if (!Active)
            return;
        VehicleInputManager vim = other.attachedRigidbody.GetComponent<VehicleInputManager>();
        if (vim)
        {
            if (_counter == 0)
            {
                // Prices at or below 0.01 count as free and open the barrier directly. The default
                // of 0.1 is passed to the manager instead. A player leaving never calls Close
                // here.
                if (PriceInAdValue <= 0.01f)
                {
                    Open();
                }
                else
                {
                    (GameManager.Instance() as CarGameManager).OnTollGate(true, this);
                }
                
            }
            _counter++;
        }
        else
        {
            SimpleTraffic st = other.attachedRigidbody.GetComponent<SimpleTraffic>();
            if (st)
            {
                if (_npccounter == 0)
                {
                    Open();
                }
                _npccounter++;
            }
        }
    }


    void OnTriggerExit(Collider other)
    {
        if (!Active)
            return;
        VehicleInputManager vim = other.attachedRigidbody.GetComponent<VehicleInputManager>();
        if (vim)
        {
            _counter--;
            if (_counter == 0 && PriceInAdValue > 0.01f)
            {
                (GameManager.Instance() as CarGameManager).OnTollGate(false, this);
            }
        }
        else
        {
            SimpleTraffic st = other.attachedRigidbody.GetComponent<SimpleTraffic>();
            if (st)
            {
                _npccounter--;
                if (_npccounter == 0)
                {
                    Close();
                }
            }
        }
    }


    public void Open()
    {
        GateCollider.enabled = false;
        _tw.enabled = true;
        _tw.PlayForward();
    }


    public void Close()
    {
        GateCollider.enabled = true;
        _tw.enabled = true;
        _tw.PlayReverse();
    }


    /// <summary>
    /// Clears both counters and puts the barrier back to closed, unrotated and solid, so a
    /// re-enabled gate starts from rest.
    /// </summary>
    void OnDisable()
    {
        _counter = 0;
        _npccounter = 0;
        if (_tw)
        {
            _tw.ResetToBeginning();
            _tw.enabled = false;
        }
        Gate.localRotation = Quaternion.identity;
        GateCollider.enabled = true;
    }


    public override object SerializeCustom()
    {
        List<object> ret = new List<object>();
        ret.Add(Ferry);
        ret.Add(PriceInAdValue);
        ret.Add(Active);
        return ret;
    }


    public override void DeSerializeCustom(object custom)
    {
        IList recs = custom as IList;
        // A non-list value or one with fewer than three entries falls back to the defaults: paid
        // at 0.1, active, not a ferry.
        if (null != recs && recs.Count > 2)
        {
            this.Ferry = System.Convert.ToBoolean(recs[0]);
            this.PriceInAdValue = (float)System.Convert.ToDouble(recs[1]);
            this.Active = System.Convert.ToBoolean(recs[2]);
        }
        else
        {
            PriceInAdValue = 0.1f;
            Active = true;
            Ferry = false;
        }
    }
}
