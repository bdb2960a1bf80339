/*
 * A read-only destination record built from a list [index, simple distance, reward, name]. Numeric
 * entries must be boxed longs, and an empty list leaves zeros and a null name.
 */
using UnityEngine;
using System.Collections;

public class JobDestination
{
	private int _idx;
	private int _simpledistance;
	private int _reward;
	private string _name;

	public JobDestination(IList data)
	{
		if (data.Count > 0) {
			this._idx = (int)(long)data[0];
			this._simpledistance = (int)(long)data[1];
			this._reward = (int)(long)data[2];
			this._name = data[3] as string;
		}
	}
	
	public int Idx {
		get {
			return _idx;
		}
	}
	
	public int Simpledistance {
		get {
			return _simpledistance;
		}
	}
	
	public int Reward {
		get {
			return _reward;
		}
	}
	
	public string Name {
		get {
			return _name;
		}
	}
}
