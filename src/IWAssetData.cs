using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// One asset placed in a cell of the world map. Its map record is the list
/// [prefabid, idx, x, z, y, yaw, pitch, roll, custom]: the position is cell-local and the angles
/// are local Euler degrees. Trailing entries may be left out; they read as 0 and null.
/// </summary>
public class IWAssetData
{
	public int prefabid;
	public int idx;
	public float pos0;
	public float pos1;
	public float pos2;
	public float rot;
	public float rot1;
	public float rot2;
	public object custom;

	public IList Data
	{
		get
		{
			return new List<object>() { prefabid, idx, pos0, pos1, pos2, rot, rot1, rot2, custom };
		}
		set
		{
			prefabid = Convert.ToInt32(value[0]);
			idx = Convert.ToInt32(value[1]);
			pos0 = GetFloat(value, 2);
			pos1 = GetFloat(value, 3);
			pos2 = GetFloat(value, 4);
			rot = GetFloat(value, 5);
			rot1 = GetFloat(value, 6);
			rot2 = GetFloat(value, 7);
			custom = value.Count > 8 ? value[8] : null;
		}
	}

	private static float GetFloat(IList l, int i)
	{
		return i < l.Count ? Convert.ToSingle(l[i]) : 0f;
	}
}
