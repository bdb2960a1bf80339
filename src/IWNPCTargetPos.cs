using UnityEngine;

/// <summary>
/// A pedestrian slot of a cell: where the pedestrian stands (cell-local), the walk point it heads
/// for, and the pedestrian while one is spawned there.
/// </summary>
public class IWNPCTargetPos
{
	private Vector3 _pos;
	private IWNPCTarget _target;
	private IWNPCMovement _npc;

	public IWNPCTargetPos(Vector3 pos, IWNPCTarget target)
	{
		_pos = pos;
		_target = target;
	}

	public Vector3 Pos { get { return _pos; } set { _pos = value; } }
	public IWNPCTarget Target { get { return _target; } set { _target = value; } }
	public IWNPCMovement NPC { get { return _npc; } set { _npc = value; } }
}
