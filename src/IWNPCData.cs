using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// One pedestrian walk point of a cell in the world map. Its map record is the list
/// [id, x, y, z, [ids of the next points]]; the position is cell-local and ids are unique within
/// the cell.
/// </summary>
public class IWNPCData
{
	public int id;
	public float posx;
	public float posy;
	public float posz;
	public List<int> targets = new List<int>();

	public IList Data
	{
		get
		{
			return new List<object>() { id, posx, posy, posz, new List<int>(targets) };
		}
		set
		{
			id = Convert.ToInt32(value[0]);
			posx = Convert.ToSingle(value[1]);
			posy = Convert.ToSingle(value[2]);
			posz = Convert.ToSingle(value[3]);
			targets.Clear();
			foreach (object o in (IList)value[4])
			{
				targets.Add(Convert.ToInt32(o));
			}
		}
	}
}
