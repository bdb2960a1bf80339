/*
 * Tracks where particles from another object's particle system hit this object. Each collision
 * callback stores the number of hits and their average intersection point. Update lowers HitCount
 * by one each frame, so it falls back to zero once hits stop arriving.
 */
using UnityEngine;
using System.Collections.Generic;

public class WaterParticles : MonoBehaviour {

    private ParticleSystem _ParticleSystem;
    private List<ParticleCollisionEvent> _CollisionEvents = new List<ParticleCollisionEvent>();
    private Vector3 _averageHitLocation;
    private int _hitCount;

    public Vector3 HitLocation
    {
        get { return _averageHitLocation; }
    }
    public int HitCount
    {
        get { return _hitCount; }
    }

    void Update() {
        if (_hitCount > 0) _hitCount--;
    }

    void OnParticleCollision(GameObject other) {
        _ParticleSystem = other.GetComponent<ParticleSystem>();
        
        // The event list is reused between calls, and the count returned is the number of events
        // filled for this object.
        _hitCount = _ParticleSystem.GetCollisionEvents(gameObject, _CollisionEvents);

        Vector3 v = Vector3.zero;
        for (int i = 0; i < _hitCount; i++)
        {
            v += _CollisionEvents[i].intersection;
        }
        // For example, hits at (0,0,0) and (2,0,4) average to (1,0,2).
        _averageHitLocation = v / _hitCount;
    }

}
