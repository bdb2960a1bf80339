/*
 * Profile wraps a dictionary supplied by the caller, and reads and writes its fields straight
 * through it, so changes land in that same dictionary. Secure is the only property kept outside
 * it. The stats list is created on first access. AddStats appends a fresh dictionary and wraps it,
 * and GetNextStats wraps the last one.
 */
using System.Collections.Generic;
using System.Collections;

public class Profile
{
	private IDictionary _dict = null;
	
	public bool Secure { get; set; }
	
	public IDictionary Dict { get { return _dict; } }
	
	public int ID {
		get { return SSTools.GetDictInt( "id", _dict ); }
		set { _dict[ "id" ] = value; }
	}
	
	public string SaveKey {
		get { return _dict[ "savekey" ] as string; }
		set { _dict[ "savekey" ] = value; }
	}
	
	public string UniqueId {
		get { return _dict[ "uniqueid" ] as string; }
		set { _dict[ "uniqueid" ] = value; }
	}
	
	public bool Saved {
		// Saved is stored as 1 or 0, and any nonzero value reads as true.
		get { return SSTools.GetDictInt( "saved", _dict ) != 0; }
		set { _dict[ "saved" ] = value ? 1 : 0; }
	}
	
	public int StatSerial {
		get { return SSTools.GetDictInt( "statserial", _dict ); }
		set { _dict[ "statserial" ] = value; }
	}
	
	public string Name {
		get { return _dict[ "name" ] as string; }
		set { _dict[ "name" ] = value; }
	}
	
	public IList Stats {
		get {
			// Reading Stats adds an empty list when the key is missing, so even a read changes the
			// dictionary.
			if (_dict.Contains( "stats" ) == false) {
				_dict[ "stats" ] = new List<object>();
			}
			return _dict[ "stats" ] as IList;
		}
		set {
			_dict[ "stats" ] = value;
		}
	}
	
	public Profile(IDictionary dict) {
		_dict = dict;
	}
	
	public Stats AddStats() {
		var stats = new Dictionary<string, object>();
		Stats.Add( stats );
		return new Stats( stats );
	}
	
	public void RemoveStats(Stats s) {
		// The list is checked directly here so that removal never creates one. Removal matches by
		// dictionary reference.
		if (_dict.Contains("stats")) {
			(_dict[ "stats" ] as IList).Remove( s.Dict );
		}
	}
	
	public Stats GetNextStats() {
		var list = Stats;
		// An empty list gives null.
		if (list.Count > 0) {
			return new Stats( list[ list.Count - 1 ] as IDictionary );
		}
		return null;
	}
}
