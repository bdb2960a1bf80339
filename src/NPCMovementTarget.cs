/*
 * Waypoint for NPCMovement: Begin and Finish track the NPCs using it. GetNextTarget picks a random
 * entry of NextTargets, or returns null when there are none, which makes this a final stop.
 */
using UnityEngine;
using System.Collections.Generic;

public class NPCMovementTarget : MonoBehaviour
{
  public float MinDistance = 0.5f;
  public NPCMovementTarget[] NextTargets;
  public bool ChangeParent = false;
  public Transform Parent;
  public bool SnapFinalTarget = false;
  protected List<NPCMovement> _npcs = new List<NPCMovement>();

  public virtual NPCMovementTarget GetNextTarget(NPCMovement npc)
  {
    if (NextTargets == null || NextTargets.Length == 0) {
      return null;
    }
    return NextTargets[Random.Range(0, NextTargets.Length)];
  }

	public virtual void Finish(NPCMovement npc)
	{
    _npcs.Remove(npc);
	}

  public virtual void Begin(NPCMovement npc)
  {
    _npcs.Add(npc);
  }

  public virtual void  Reset()
	{
	}
}
