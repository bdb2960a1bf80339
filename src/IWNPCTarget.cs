using UnityEngine;

/// <summary>
/// A pedestrian walk point placed by the world map. The manager pools these and links them by
/// the map's ids.
/// </summary>
public class IWNPCTarget : NPCMovementTarget
{
	private int _id;
	private bool _used;
	private Transform _transf;

	public int Id { get { return _id; } set { _id = value; } }

	/// <summary>
	/// Set while a pedestrian of the cell starts at this point.
	/// </summary>
	public bool Used { get { return _used; } set { _used = value; } }

	public Transform Transf
	{
		get
		{
			if (_transf == null)
				_transf = transform;
			return _transf;
		}
	}

	/// <summary>
	/// Picks a random next point, but not the one the pedestrian just came from while another is
	/// linked, so walkers do not turn back at every point.
	/// </summary>
	public override NPCMovementTarget GetNextTarget(NPCMovement npc)
	{
		IWNPCMovement iwnpc = npc as IWNPCMovement;
		NPCMovementTarget next = base.GetNextTarget(npc);
		if (iwnpc != null)
		{
			if (next != null && next == iwnpc.PrevTarget && NextTargets.Length > 1)
			{
				int i = System.Array.IndexOf(NextTargets, next);
				next = NextTargets[(i + Random.Range(1, NextTargets.Length)) % NextTargets.Length];
			}
			iwnpc.PrevTarget = this;
		}
		return next;
	}
}
