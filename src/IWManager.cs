/*
 * Streams a grid of road cells around the player in a Unity scene and plans routes over that grid.
 * Map JSON loaded through Resources fills _cells with per-cell data keyed "x_y". GetCell turns
 * that data into pooled cell instances, choosing a prefab from a coordinate-hashed seed when a
 * cell has no data, and fills each cell with pooled assets and NPC targets; ReleaseCell returns
 * them all to the pools. Route methods search cell data and prefab traffic-waypoint graphs, and
 * UpdatePlayerCell re-plans and moves direction arrows as the player crosses cells. Awake must run
 * first, because it builds the prefab tables.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using Random = UnityEngine.Random;

/// <summary>
/// Awake stores this component in the static Instance and OnDestroy clears it, so a second manager
/// replaces the first one's Instance.
/// </summary>
public class IWManager : MonoBehaviour
{
    /// <summary>
    /// XORed into every per-cell seed by CalcRandomSeed, so the same value and coordinates give the
    /// same prefab and asset choices for generated cells on every run.
    /// </summary>
    public int RandomSeed;
    /// <summary>
    /// Start passes this to LoadWorld, which keeps only the text after the last slash or backslash
    /// and drops the extension before Resources.Load: the default gives _mapname "map.iw" and
    /// resource name "map".
    /// </summary>
    public string SavePath = @"Assets\IW\Maps\map.iw";

    /// <summary>
    /// Each entry must carry an IWCell. InitializeCellCache keys it by PrefabId and logs, then
    /// skips, a later prefab that repeats an id.
    /// </summary>
    public GameObject[] CellPrefabs;
    /// <summary>
    /// Each entry must carry an IWAsset. Awake groups them by Type for GetRandomCellAsset and maps
    /// PrefabId to prefab, where Dictionary.Add throws on a repeated id.
    /// </summary>
    public GameObject[] Assets;
    public GameObject[] DirectionPrefabs;
    /// <summary>
    /// Cloned by GetNPCTarget when its pool is empty; it needs an IWNPCTarget and a Renderer
    /// component.
    /// </summary>
    public GameObject NPCWaypoint;
    public GameObject[] NPCPrefabs;
    /// <summary>
    /// Remaining number of new NPC instances GetNPC may create. Each instantiation decrements it,
    /// and released NPCs are reused without changing it. GetCell skips NPC setup only when this is
    /// zero and the NPC pool is empty.
    /// </summary>
    public int NPCCap = 5;

    /// <summary>
    /// Cell key of the form "x_y", split at the first underscore, so "4_-2" gives x 4 and y -2.
    /// InitializeSpawn overwrites it, and LoadWorld spawns here only when no IWMinimap exists.
    /// </summary>
    public string SpawnCell;
    public bool LoadMap;

    /// <summary>
    /// Scanned by SetLevelMaterials; the first entry whose LevelName contains the loaded map's file
    /// name is applied.
    /// </summary>
    [SerializeField, HideInInspector]
    public IWLevelMaterial[] LevelMaterials;
    /// <summary>
    /// Replaced wholesale by LoadWorld from the map's SubLevels list; each sublevel's cells are
    /// merged into _cells under keys from IWSubLevel.GetKey.
    /// </summary>
    [SerializeField, HideInInspector]
    public IWSubLevel[] SubLevels;

    /// <summary>
    /// Each entry pairs a normal and a low asset. InitializeCellCache keys them by the normal
    /// PrefabId, so two entries with the same normal id make Dictionary.Add throw.
    /// </summary>
    public IWQualityData[] Quality;

    /// <summary>
    /// Grid coordinates of the cell treated as the world origin; SetWorldOrigin moves it and
    /// ClearWorld resets it to 0,0.
    /// </summary>
    private int _worldX;
    private int _worldY;
    /// <summary>
    /// Divisor passed to IWQuality.GetNextPrefabId: zero or less always yields the normal asset,
    /// and N yields the normal asset on every Nth spawn of that asset within a cell.
    /// </summary>
    private int _iwQuality;

    private Dictionary<int, GameObject> _prefabs = new Dictionary<int, GameObject>();
    private static IWManager _instance;

    /// <summary>
    /// Cell data keyed "x_y", or by IWSubLevel.GetKey for sublevels. An entry's cell field points
    /// at the live instance while the cell is spawned; ReleaseCell and ClearWorld set it back to
    /// null.
    /// </summary>
    private Dictionary<string, IWCellData> _cells = new Dictionary<string, IWCellData>();
    /// <summary>
    /// Inactive cell instances per prefab id. GetCell pops from the end and ReleaseCell pushes
    /// back, so instances are reused rather than destroyed.
    /// </summary>
    private Dictionary<int, List<IWCell>> _cellCache = new Dictionary<int, List<IWCell>>();
    private Dictionary<IWAssetType, List<GameObject>> _assetPrefabs = new Dictionary<IWAssetType, List<GameObject>>();
    /// <summary>
    /// Inactive asset instances per prefab id. The Get methods create entries lazily, and
    /// ReleaseCell relies on that when it adds an asset back under its PrefabId.
    /// </summary>
    private Dictionary<int, BetterList<IWAsset>> _assetCache = new Dictionary<int, BetterList<IWAsset>>();
    private Dictionary<int, GameObject> _asset2Prefab = new Dictionary<int, GameObject>();
	/// <summary>
	/// Lane count -&gt; side -&gt; ids of prefabs that have an exit on that side with that many
	/// entry waypoints. GetEntryCell reads it to pick a prefab for a cell with no map data.
	/// </summary>
	private Dictionary<int, Dictionary<IWDirection, List<int>>> _line2entry = 
        new Dictionary<int, Dictionary<IWDirection, List<int>>>();
    /// <summary>
    /// Pools of inactive NPC targets and NPCs. ReleaseNPCTarget and ReleaseNPC fill them;
    /// GetNPCTarget and GetNPC drain them.
    /// </summary>
    private BetterList<IWNPCTarget> _npcTargetCache = new BetterList<IWNPCTarget>();
    private BetterList<IWNPCMovement> _npcCache = new BetterList<IWNPCMovement>();

    /// <summary>
    /// Cells currently spawned. ReleaseCell removes from this list, which is why ClearWorld and
    /// ResetMap iterate over a copy.
    /// </summary>
    private BetterList<IWCell> _visibleCells = new BetterList<IWCell>();
    /// <summary>
    /// RandomSeed as unsigned, XORed with each coordinate hash in CalcRandomSeed.
    /// </summary>
    private uint _random;

    /// <summary>
    /// Normal prefab id -&gt; IWQuality holding the alternation counter; SpawnCellAssets resets
    /// every counter before each cell.
    /// </summary>
    private Dictionary<int, IWQuality> _assetQuality = new Dictionary<int, IWQuality>();
    /// <summary>
    /// Scratch map from NPC target id to instance. SpawnCellNPCs rebuilds it for each cell so that
    /// targets can refer to each other by id.
    /// </summary>
    private Dictionary<int, IWNPCTarget> _npctmap = new Dictionary<int, IWNPCTarget>();

    /// <summary>
    /// Hidden transform marking where the player starts. While it exists, InitializeSpawn does
    /// nothing; ClearWorld and ResetMap destroy it.
    /// </summary>
    private Transform _spawnPoint;
    /// <summary>
    /// Waypoint the spawn point was copied from; InitializePlayer and BuildRoute start from it.
    /// </summary>
    private TrafficWaypoint _spawnWaypoint;
    
    public Dictionary<int, GameObject> Prefabs
    {
        get
        {
            return _prefabs;
        }
    }

    public static IWManager Instance
    {
        get
        {
            return _instance;
        }
    }

    public int AssetQuality
    {
        get
        {
            return _iwQuality;
        }
        set
        {
            _iwQuality = value;
        }
    }

    public Transform SpawnPoint { get { return _spawnPoint; } }

    public Dictionary<string, IWCellData> Cells
    {
        get
        {
            return _cells;
        }
    }

    public Dictionary<int, GameObject> Asset2Prefab
    {
        get
        {
            return _asset2Prefab;
        }
    }

    /// <summary>
    /// Read from the map's optional "version" field; it keeps its previous value, initially 0, when
    /// the field is absent.
    /// </summary>
    private int _levelVersion;
    public int LevelVersion
    {
        get
        {
            return _levelVersion;
        }
    }
    public IWRouteData RouteTarget
    {
        get
        {
            return _routeTarget;
        }
    }

    /// <summary>
    /// File name of the loaded map including its extension; this is also the string
    /// SetLevelMaterials searches for.
    /// </summary>
    private string _mapname;
    public string MapName
    {
        get
        {
            return _mapname;
        }
    }

    /// <summary>
    /// Sets the singleton and builds the prefab tables. LoadWorld, run from Start when LoadMap is
    /// set, and every GetCell read these tables.
    /// </summary>
    void Awake()
    {
        _instance = this;
        InitializeCellCache();
        foreach(var go in Assets)
        {
            var asset = go.GetComponent<IWAsset>();
            if (!_assetPrefabs.ContainsKey(asset.Type))
            {
                _assetPrefabs.Add(asset.Type, new List<GameObject>());
            }
            _assetPrefabs[asset.Type].Add(go);
            _asset2Prefab.Add(asset.PrefabId, go);
        }
        _random = (uint)RandomSeed;
    }

    /// <summary>
    /// Rebuilds _prefabs, _line2entry and _assetQuality from the inspector arrays. For each side a
    /// prefab exits on, the number of entry waypoints on that side (from SSTools.GetArrayLength)
    /// becomes the lane key: a prefab with two north entries is listed under
    /// _line2entry[2][IWNorth]. The four side blocks differ only in the side and the waypoint array
    /// they read.
    /// </summary>
    void InitializeCellCache()
    {
        _line2entry.Clear();
        _prefabs.Clear();
        _assetQuality.Clear();
        foreach(var go in CellPrefabs)
        {
            IWCell cell = go.GetComponent<IWCell>();
            if(_prefabs.ContainsKey(cell.PrefabId))
            {
                Debug.LogError("Duplicate PrefabId: " + cell.name + " vs. " + _prefabs[cell.PrefabId].name);
            }
            else
            {
                _prefabs.Add(cell.PrefabId, go);
                if (cell.IsExit(IWDirection.IWNorth))
                {
                    // A new lane count gets lists for all four sides at once, so a later lookup by
                    // any side finds a list, possibly an empty one.
                    int lines = SSTools.GetArrayLength(cell.TrafficNorthEntries);
                    if (!_line2entry.ContainsKey(lines))
                    {
                        Dictionary<IWDirection, List<int>> d = new Dictionary<IWDirection, List<int>>();
                        d.Add(IWDirection.IWNorth, new List<int>());
                        d.Add(IWDirection.IWSouth, new List<int>());
                        d.Add(IWDirection.IWWest, new List<int>());
                        d.Add(IWDirection.IWEast, new List<int>());
                        _line2entry.Add(lines, d);
                    }
                    _line2entry[lines][IWDirection.IWNorth].Add(cell.PrefabId);
                }
                if (cell.IsExit(IWDirection.IWSouth))
                {
                    int lines = SSTools.GetArrayLength(cell.TrafficSouthEntries);
                    if (!_line2entry.ContainsKey(lines))
                    {
                        Dictionary<IWDirection, List<int>> d = new Dictionary<IWDirection, List<int>>();
                        d.Add(IWDirection.IWNorth, new List<int>());
                        d.Add(IWDirection.IWSouth, new List<int>());
                        d.Add(IWDirection.IWWest, new List<int>());
                        d.Add(IWDirection.IWEast, new List<int>());
                        _line2entry.Add(lines, d);
                    }
                    _line2entry[lines][IWDirection.IWSouth].Add(cell.PrefabId);
                }
                if (cell.IsExit(IWDirection.IWWest))
                {
                    int lines = SSTools.GetArrayLength(cell.TrafficWestEntries);
                    if (!_line2entry.ContainsKey(lines))
                    {
                        Dictionary<IWDirection, List<int>> d = new Dictionary<IWDirection, List<int>>();
                        d.Add(IWDirection.IWNorth, new List<int>());
                        d.Add(IWDirection.IWSouth, new List<int>());
                        d.Add(IWDirection.IWWest, new List<int>());
                        d.Add(IWDirection.IWEast, new List<int>());
                        _line2entry.Add(lines, d);
                    }
                    _line2entry[lines][IWDirection.IWWest].Add(cell.PrefabId);
                }
                if (cell.IsExit(IWDirection.IWEast))
                {
                    int lines = SSTools.GetArrayLength(cell.TrafficEastEntries);
                    if (!_line2entry.ContainsKey(lines))
                    {
                        Dictionary<IWDirection, List<int>> d = new Dictionary<IWDirection, List<int>>();
                        d.Add(IWDirection.IWNorth, new List<int>());
                        d.Add(IWDirection.IWSouth, new List<int>());
                        d.Add(IWDirection.IWWest, new List<int>());
                        d.Add(IWDirection.IWEast, new List<int>());
                        _line2entry.Add(lines, d);
                    }
                    _line2entry[lines][IWDirection.IWEast].Add(cell.PrefabId);
                }
            }
        }

        // Quality is optional; with no entries, GetCellAsset never substitutes a prefab.
        if(Quality != null && Quality.Length > 0)
        {
            foreach(var q in Quality)
            {
                _assetQuality.Add(q.Normal.PrefabId, new IWQuality(q.Normal.PrefabId, q.Low.PrefabId));
            }
        }
    }

    void Start()
    {
        if(LoadMap)
        {
            LoadWorld(SavePath);
        }
    }

    /// <summary>
    /// Loads the main map and any sublevels from Resources as JSON text and merges their cells into
    /// _cells, then applies level materials and, when there is no minimap, places the spawn.
    /// Entries already in _cells are updated in place, and keys absent from the new map remain
    /// unless ClearWorld ran first. The file part of name needs an extension: "Maps/city.iw" gives
    /// _mapname "city.iw" and resource "city".
    /// </summary>
    public void LoadWorld(string name)
    {
        string n = name.Substring(name.LastIndexOfAny(new char[] {'/', '\\'}) + 1);
        _mapname = n;
        n = n.Substring(0, n.LastIndexOf("."));
        TextAsset txt = Resources.Load(n) as TextAsset;
        var save = txt.text;
        _spawnPoint = null;
        _spawnWaypoint = null;
        // The top level must be a JSON object whose "Cells" object is keyed by cell key; "version"
        // and "SubLevels" are optional.
        var mainlvl = MiniJSONSS.Json.Deserialize(save) as IDictionary<string, object>;
        LoadCells(mainlvl["Cells"] as IDictionary);

        if(mainlvl.ContainsKey("version"))
        {
            _levelVersion = SSTools.GetDictInt("version", mainlvl as IDictionary);
        }

        if(mainlvl.ContainsKey("SubLevels"))
        {
            string rootdir = SavePath.Substring(0, SavePath.LastIndexOfAny(new char[] { '/', '\\' }) + 1);
            var sl = mainlvl["SubLevels"] as IList;
            List<IWSubLevel> ls = new List<IWSubLevel>();
            foreach(var l in sl)
            {
                var ld = l as IDictionary;
                var o = new IWSubLevel(ld);
                ls.Add(o);
                // A sublevel's resource name is its Name with the extension removed when there is
                // one. LoadCells receives the IWSubLevel, so keys are rewritten by GetKey and each
                // data entry points back to its sublevel.
                int extidx = o.Name.LastIndexOf(".");
                n = o.Name;
                if(extidx >= 0)
                {
                    n = o.Name.Substring(0, extidx);
                }
                txt = Resources.Load(n) as TextAsset;
                save = txt.text;
                mainlvl = MiniJSONSS.Json.Deserialize(save) as IDictionary<string, object>;
                o.LoadCells = true;
                o.LoadAssets = true;
                LoadCells(mainlvl["Cells"] as IDictionary, o);
            }
            SubLevels = ls.ToArray();
        }

        // Runs after every cell is loaded. Materials are chosen by file name, and the spawn is
        // placed only when there is no IWMinimap and SpawnCell is set.
        SetLevelMaterials(_mapname);
        if(IWMinimap.Instance == null && (string.IsNullOrEmpty(SpawnCell) == false))
        {
            InitializeSpawn(SpawnCell);
        }
    }

    /// <summary>
    /// Returns every visible cell to its pool, then destroys all pooled cells and assets and
    /// forgets all cell data and the spawn point. Releasing comes first because it moves visible
    /// cells and their assets into the caches that the destroy loops walk. Pooled NPCs and NPC
    /// targets are not destroyed.
    /// </summary>
    public void ClearWorld()
    {
        // A copy is iterated because ReleaseCell removes each cell from _visibleCells.
        BetterList<IWCell> releaseList = new BetterList<IWCell>();
        foreach (var cell in _visibleCells)
        {
            releaseList.Add(cell);
        }

        foreach (var cell in releaseList)
        {
            ReleaseCell(cell);
        }

        foreach (var cl in _cellCache.Values)
        {
            foreach(var c in cl)
            {
                Destroy(c.gameObject);
            }
            cl.Clear();
        }
        _cellCache.Clear();
        foreach(var ast in _assetCache.Values)
        {
            foreach(var a in ast)
            {
                Destroy(a.gameObject);
            }
            ast.Clear();
        }
        // Links are cleared before the dictionary is dropped, so IWCellData objects still held
        // elsewhere no longer point at destroyed cells.
        foreach(var cd in _cells.Values)
        {
            cd.cell = null;
        }
        _cells.Clear();
        _assetCache.Clear();
        _visibleCells.Clear();
        if(_spawnPoint != null)
        {
            Destroy(_spawnPoint.gameObject);
        }
        _spawnPoint = null;
        _spawnWaypoint = null;
        _worldX = 0;
        _worldY = 0;
    }

    /// <summary>
    /// Merges one JSON Cells object into _cells. A new key gets an IWCellData constructed with 0
    /// before Data is assigned. An existing key keeps its object, so references held by live cells
    /// stay valid, while its sublevel and Data are overwritten. A later sublevel whose cells map to
    /// the same key replaces the earlier data.
    /// </summary>
    void LoadCells(IDictionary cells, IWSubLevel sublvl = null)
    {
        foreach (string key in cells.Keys)
        {
            IDictionary cell = cells[key] as IDictionary;
            string cellKey = sublvl == null ? key : sublvl.GetKey(key);
            IWCellData ncell;
            if (_cells.ContainsKey(cellKey))
            {
                ncell = _cells[cellKey];
            }
            else
            {
                ncell = new IWCellData(0); 
                _cells.Add(cellKey, ncell);
            }
            ncell.sublevel = sublvl;
            ncell.Data = cell;
        }
    }

    /// <summary>
    /// Linear scan that compares the keys of the spawned cells.
    /// </summary>
    public bool IsCellVisible(string key)
    {
        for(int i = 0; i < _visibleCells.Count; i++)
        {
            if (key == _visibleCells[i].GetKey()) return true;
        }
        return false;
    }

    /// <summary>
    /// Removes the spawn point and returns every visible cell to its pool. Unlike ClearWorld, it
    /// keeps cell data, pools and the world origin, so the same map can be spawned again.
    /// DestroyImmediate removes the spawn point before this method returns, not at the end of the
    /// frame.
    /// </summary>
    public void ResetMap()
    {
        if(_spawnPoint)
        {
            DestroyImmediate(_spawnPoint.gameObject);
        }
        _spawnWaypoint = null;
        _spawnPoint = null;

        BetterList<IWCell> releaseList = new BetterList<IWCell>();
        foreach (var cell in _visibleCells)
        {
            releaseList.Add(cell);
        }

        foreach (var cell in releaseList)
        {
            ReleaseCell(cell);
        }
        _visibleCells.Clear();
    }

    /// <summary>
    /// Moves the origin to cell (x, y), re-places spawned cells through ResetOrigin, and returns
    /// how far world positions shift. Each cell is 108 units, with grid y on world x and grid x on
    /// world z: moving from origin (0,0) to (2,1) returns (-108, 0, -216). Returns zero and changes
    /// nothing when the origin is unchanged.
    /// </summary>
    public Vector3 SetWorldOrigin(int x, int y)
    {
        if (_worldX == x && _worldY == y) 
        {
            return Vector3.zero;
        }
        Vector3 pos = new Vector3((_worldY - y) * 108f, 0, (_worldX - x) * 108f);
        _worldX = x;
        _worldY = y;
        foreach (var c in _visibleCells)
        {
            c.ResetOrigin(_worldX, _worldY);
        }
        return pos;
    }
    /// <summary>
    /// Places the spawn point on a traffic entry of the named cell, spawning that cell and moving
    /// the world origin onto it; returns the origin shift. Runs only while no spawn point exists.
    /// The cell must already have data in _cells, so GetCell reuses it and never uses the lane and
    /// side arguments to pick a prefab. IWNone picks a random entry on any side; any other side
    /// takes its first non-null entry.
    /// </summary>
    public Vector3 InitializeSpawn(string cellkey, IWDirection entry = IWDirection.IWNone)
    {
        if (_spawnPoint != null) return Vector3.zero;
        _spawnPoint = new GameObject("iwspawnpoint") { hideFlags = HideFlags.HideInHierarchy }.transform;
        SpawnCell = cellkey;
        var data = _cells[cellkey];
        int idx = cellkey.IndexOf("_");
        int x = int.Parse(cellkey.Substring(0, idx));
        int y = int.Parse(cellkey.Substring(idx + 1));
        Vector3 np = SetWorldOrigin(x, y);
        IWCell cell = GetCell(x, y, data.altitude, -1, IWDirection.IWEast);
        TrafficWaypoint target = null;
        if (entry == IWDirection.IWNone)
        {
            cell.GetAllTrafficEntries(_roadData, _roadDataCache);
            target = _roadData[Random.Range(0, _roadData.Count)].waypoint;
        }
        else
        {
            TrafficWaypoint[] wps = null;
            if (entry == IWDirection.IWEast) wps = cell.TrafficEastEntries;
            else if (entry == IWDirection.IWNorth) wps = cell.TrafficNorthEntries;
            else if (entry == IWDirection.IWSouth) wps = cell.TrafficSouthEntries;
            else if (entry == IWDirection.IWWest) wps = cell.TrafficWestEntries;

            foreach (var wp in wps)
            {
                if (wp == null) continue;
                target = wp;
                break;
            }
        }

        // If the entry's first destination is not one of the cell's exit waypoints, the spawn
        // moves one waypoint on, to that destination. An entry whose next waypoint is already an
        // exit stays as the spawn.
        if (target.Destinations.Length > 0)
        {
            cell.GetAllTrafficExits(_roadData, _roadDataCache);

            //Make sure we spawn correctly.
            var nextrd = target.Destinations[0];
            bool found = false;
            foreach (var rd in _roadData)
            {
                if (rd.waypoint == nextrd)
                {
                    found = true;
                    break;
                }
            }
            if (!found) 
            {
                target = nextrd;
            }
        }

        _spawnPoint.position = target.Transf.position;
        _spawnPoint.rotation = target.Transf.rotation;
        _spawnWaypoint = target;

        return np;
    }
    /// <summary>
    /// Requires InitializeSpawn to have run. Hands the player the spawn cell and waypoint, then
    /// asks that cell to spawn its neighbours around the player's position.
    /// </summary>
    public void InitializePlayer(IWPlayer plr)
    {
        if (string.IsNullOrEmpty(SpawnCell)) return;
        if (_spawnWaypoint == null) return;
        var data = _cells[SpawnCell];
        plr.Initialize(data.cell, _spawnWaypoint);
        data.cell.SpawnNeighbours(plr.Transf.position);
    }

    /// <summary>
    /// Returns the live instance for cell (x, y), creating one when needed. A known cell keeps its
    /// stored prefab. An unknown cell gets a prefab picked by GetEntryCell from lines, entry and
    /// the coordinate seed, and that choice is stored so later visits repeat it. The instance comes
    /// from the prefab's pool or a new Instantiate, then receives assets, NPCs, a place in
    /// _visibleCells and, when a route is active, an arrow update. The altitude argument is
    /// replaced by the stored value.
    /// </summary>
    public IWCell GetCell(int x, int y, int altitude, int lines, 
        IWDirection entry, IWCell fromCell = null)
    {
        string key = x.ToString() + "_" + y.ToString();

        // Computed even for cells with stored data, because Initialize receives it too.
        uint rand = CalcRandomSeed(x, y);
        IWCellData cellData;
        if (_cells.ContainsKey(key))
        {
            cellData = _cells[key];
            if(cellData.cell != null)
            {
                return cellData.cell;
            }
        }
        else
        {
            cellData = new IWCellData(GetEntryCell(lines, entry, rand));
            _cells.Add(key, cellData);
        }
        int prefabid = _cells[key].prefabid;
        if(_cellCache.ContainsKey(prefabid) == false)
        {
            _cellCache.Add(prefabid, new List<IWCell>());
        }
        var cl = _cellCache[prefabid];
        // An empty pool gets one fresh instance parented under the manager, so the take from the
        // end below always finds one.
        if(cl.Count == 0)
        {
            var go = Instantiate(_prefabs[prefabid]);
            IWCell cell = go.GetComponent<IWCell>();
            cell.Transf.parent = this.transform;
            cl.Add(cell);
        }
        var c = cl[cl.Count - 1];
        altitude = cellData.altitude;
        c.Initialize(x, y, _worldX, _worldY, altitude, rand, cellData);
        c.name = key;
        c.EnableDestinations = cellData.destinations;
        c.gameObject.SetActive(true);
        cl.RemoveAt(cl.Count - 1);
        _cells[key].cell = c;
        SpawnCellAssets(c, cellData);
        // NPC setup runs while new NPCs may still be created or pooled ones remain; otherwise
        // pedestrian setup is skipped for this cell.
        if(NPCCap > 0 || _npcCache.Count > 0)
        {
            SpawnCellNPCs(c, cellData);
        }

        _visibleCells.Add(c);
        // A newly spawned cell may be the next step of the active route, so its arrow and the
        // next-target callback are refreshed.
        if (_routeTarget != null)
        {
            UpdateNextPathCell(_routeTarget.pathidx + 1, c);
        }
        return c;
    }

    /// <summary>
    /// Picks the id of a prefab with an exit of the given lane count on side entry, indexed by seed
    /// modulo the candidate count: seed 17 over three candidates takes index 2. lines must be a
    /// count registered by InitializeCellCache and the list must be non-empty; otherwise the lookup
    /// or the modulo throws.
    /// </summary>
    private int GetEntryCell(int lines, IWDirection entry, uint seed)
    {
        var d = _line2entry[lines];
        List<int> le = d[entry];
        return le[(int)(seed % le.Count)];
    }

    /// <summary>
    /// Spawns every stored asset of a cell, then binds destination slots to assets. Quality
    /// counters are reset first, so the normal/low pattern depends only on the cell's own asset
    /// order and repeats each time the cell appears. destassets[i] is the asset index for
    /// Destinations[i]; a negative value means no asset, and entries beyond the prefab's
    /// destinations are ignored.
    /// </summary>
    public void SpawnCellAssets(IWCell cell, IWCellData iwcd)
    {
        foreach(var q in _assetQuality.Values)
        {
            q.Reset();
        }
        foreach (var ad in iwcd.assets)
        {
            SpawnAsset(cell, ad);
        }

        if (iwcd.destinations && iwcd.destassets != null)
        {
            // set destination assets
            for (int i = 0; i < iwcd.destassets.Count; i++)
            {
                if (cell.Destinations.Length > i)
                {
                    int idx = iwcd.destassets[i];
                    if (idx < 0) continue;
                    cell.Destinations[i].Asset = cell.GetAsset(idx);
                }
                else
                    break;
            }
        }
    }

    /// <summary>
    /// Takes a pooled instance, after quality substitution, parents it to the cell and applies the
    /// stored local transform. The stored fields map out of order: pos0 to x, pos1 to z, pos2 to y;
    /// rot to y, rot1 to x, rot2 to z. An unknown prefab id yields null, and that asset is skipped.
    /// </summary>
    public void SpawnAsset(IWCell cell, IWAssetData ad)
    {
        var ld = GetCellAsset(ad.prefabid);
        if (ld)
        {
            ld.Idx = ad.idx;
            ld.Transf.parent = cell.Transf;
            var l = ld.Transf.localPosition;
            l.x = ad.pos0;
            l.z = ad.pos1;
            l.y = ad.pos2;
            ld.Transf.localPosition = l;
            l = ld.Transf.localEulerAngles;
            l.y = ad.rot;
            l.x = ad.rot1;
            l.z = ad.rot2;
            ld.Transf.localEulerAngles = l;
            ld.DeSerializeCustom(ad.custom);
            ld.Show(true);
            cell.AddAsset(ld);
        }
    }

    /// <summary>
    /// Builds the cell's NPC target graph and, in play mode, reserves NPC start positions. Targets
    /// are positioned in a first pass and linked by id in a second, so a target may point to one
    /// listed after it. Ids must be unique within the cell and every referenced id must be present,
    /// because the map is filled with Add and read with the indexer.
    /// </summary>
    private void SpawnCellNPCs(IWCell cell, IWCellData iwcd)
    {
        if (iwcd.maxnpcs == 0) return;

        cell.Pedestrians = true;
        cell.MaxPedestrians = iwcd.maxnpcs;
        cell.MinPedestrians = iwcd.minnpcs;
        _npctmap.Clear();
        foreach(var n in iwcd.npctargets)
        {
            IWNPCTarget npct = GetNPCTarget();
            npct.Id = n.id;
            Vector3 pos = npct.Transf.localPosition;
            pos.x = n.posx;
            pos.y = n.posy;
            pos.z = n.posz;
            npct.Transf.parent = cell.Transf;
            npct.Transf.localPosition = pos;
            _npctmap.Add(npct.Id, npct);
        }

        foreach(var n in iwcd.npctargets)
        {
            IWNPCTarget npct = _npctmap[n.id];
            // The NextTargets array is reused when its length already fits, so a pooled target
            // keeps its array from cell to cell.
            if(npct.NextTargets.Length != n.targets.Count)
            {
                npct.NextTargets = new NPCMovementTarget[n.targets.Count];
            }
            int i = 0;
            foreach(var id in n.targets)
            {
                npct.NextTargets[i] = _npctmap[id];
                i++;
            }
            cell.NPCTargets.Add(npct);
            npct.gameObject.SetActive(false);
        }

        if(Application.isPlaying)
        {
            // Random.Range with ints excludes the upper bound, hence the +1: with minimum 2 and
            // maximum 4, the count is 2, 3 or 4.
            int numpeds = Random.Range(cell.MinPedestrians, cell.MaxPedestrians + 1);
            for (int i = 0; i < numpeds; i++)
            {
                int count = 0;
                IWNPCTarget npct;
                // Draws random targets until one is unused. Once five draws have all hit used
                // targets, the method returns and no more pedestrians are placed in this cell.
                do
                {
                    npct = cell.NPCTargets[Random.Range(0, cell.NPCTargets.Count)];
                    count++;
                    if (count > 5) return;
                } while (npct.Used);

                npct.Used = true;

                Vector3 pos = npct.Transf.localPosition;
                // The start position is 0.25 above the target, in the cell's local space.
                pos.y += 0.25f;
                cell.NPCTPs.Add(new IWNPCTargetPos(pos, npct));
            }
        }
    }

    /// <summary>
    /// Marks the target free and pools it; the caller detaches it from the cell.
    /// </summary>
    public void ReleaseNPCTarget(IWNPCTarget t)
    {
        t.Used = false;
        _npcTargetCache.Add(t);
    }

    /// <summary>
    /// Clears the NPC's previous target, pools it, detaches it and deactivates it; GetNPC
    /// reactivates it.
    /// </summary>
    public void ReleaseNPC(IWNPCMovement t)
    {
        t.PrevTarget = null;
        _npcCache.Add(t);
        t.Transf.parent = null;
        t.gameObject.SetActive(false);
    }

    /// <summary>
    /// Reuses a pooled target or clones NPCWaypoint. A fresh clone's renderer is enabled only when
    /// the application is not playing.
    /// </summary>
    public IWNPCTarget GetNPCTarget()
    {
        IWNPCTarget target;
        if(_npcTargetCache.Count > 0)
        {
            target = _npcTargetCache.Pop();
        }
        else
        {
            target = Instantiate(NPCWaypoint).GetComponent<IWNPCTarget>();
            target.GetComponent<Renderer>().enabled = !Application.isPlaying;
        }
        return target;
    }

    /// <summary>
    /// Returns a pooled NPC, otherwise a new random NPCPrefabs entry while NPCCap allows, otherwise
    /// null. Any NPC returned is active and has had SetDead(false) applied.
    /// </summary>
    public IWNPCMovement GetNPC()
    {
        IWNPCMovement target = null;
        if(_npcCache.Count > 0)
        {
            target = _npcCache.Pop();
            target.gameObject.SetActive(true);
        }
        else if(NPCCap > 0)
        {
            target = Instantiate(NPCPrefabs[Random.Range(0, NPCPrefabs.Length)]).GetComponent<IWNPCMovement>();
            target.gameObject.SetActive(true);
            NPCCap--;
        }

        if (target) 
        {
            target.SetDead(false);
        }
        return target;
    }

    /// <summary>
    /// Chooses a prefab of the given type by seed modulo that type's prefab count and returns an
    /// active instance from its pool, creating one when the pool is empty. Returns null when no
    /// prefab has that type. Unlike GetCellAsset, no quality substitution happens here.
    /// </summary>
    public IWAsset GetRandomCellAsset(IWAssetType type, uint seed)
    {
        if(_assetPrefabs.ContainsKey(type))
        {
            var l = _assetPrefabs[type];
            var go = l[(int)(seed % l.Count)];
            var asset = go.GetComponent<IWAsset>();
            if(_assetCache.ContainsKey(asset.PrefabId) == false)
            {
                _assetCache.Add(asset.PrefabId, new BetterList<IWAsset>());
            }
            BetterList<IWAsset> al = _assetCache[asset.PrefabId];
            if(al.Count == 0)
            {
                al.Add(Instantiate(go).GetComponent<IWAsset>());
            }
            IWAsset a = al.Pop();
            a.gameObject.SetActive(true);
            return a;
        }
        return null;
    }

    /// <summary>
    /// Returns an active pooled instance of the prefab, after letting a quality entry swap a normal
    /// id for its low id. With AssetQuality 2, successive requests for the same normal id within
    /// one cell give low, normal, low, normal. Returns null for an id that is not in Assets,
    /// although an empty pool entry is still created for it.
    /// </summary>
    public IWAsset GetCellAsset(int prefabId)
    {
        if(_assetQuality.ContainsKey(prefabId))
        {
            prefabId = _assetQuality[prefabId].GetNextPrefabId(_iwQuality);
        }

        if(_assetCache.ContainsKey(prefabId) == false)
        {
            _assetCache.Add(prefabId, new BetterList<IWAsset>());
        }
        BetterList<IWAsset> al = _assetCache[prefabId];
        if(al.Count == 0)
        {
            if(_asset2Prefab.ContainsKey(prefabId) == false)
            {
                return null;
            }
            GameObject go = _asset2Prefab[prefabId];
            al.Add(Instantiate(go).GetComponent<IWAsset>());
        }
        IWAsset a = al.Pop();
        a.gameObject.SetActive(true);
        return a;
    }

    /// <summary>
    /// Returns a cell and everything it holds to the pools. Assets go back under their PrefabId,
    /// the traffic system is asked to release the cell's transform, and NPC targets and NPCs are
    /// released. Then the cell is reset and pushed onto its prefab's pool. The cell's data entry
    /// must still exist, because it is read both to clear the link and to find the prefab pool.
    /// </summary>
    public void ReleaseCell(IWCell cell)
    {
        string key = cell.GetKey();
        cell.gameObject.SetActive(false);
        cell.name = "_cached_";
        _cells[key].cell = null;
        foreach(var a in cell.Assets)
        {
            a.Transf.parent = null;
            a.gameObject.SetActive(false);
            // The pool entry exists because the asset was taken through GetCellAsset or
            // GetRandomCellAsset, which create it.
            _assetCache[a.PrefabId].Add(a);
        }
        if(TrafficSystem.Instance() != null)
        {
            TrafficSystem.Instance().ReleaseCell(cell.Transf);
        }

        if(cell.Pedestrians)
        {
            foreach(var nt in cell.NPCTargets)
            {
                nt.Transf.parent = null;
                ReleaseNPCTarget(nt);
            }
            cell.NPCTargets.Clear();
            cell.Pedestrians = false;
        }

        if(cell.NPCTPs != null && cell.NPCTPs.Count > 0)
        {
            foreach(var npc in cell.NPCTPs)
            {
                if(npc.NPC)
                {
                    ReleaseNPC(npc.NPC);
                }
            }
            cell.NPCTPs.Clear();
        }

        cell.Reset();
        _cellCache[_cells[key].prefabid].Add(cell);

        _visibleCells.Remove(cell);
    }

    /// <summary>
    /// Deterministic seed for a cell: each byte from SSTools.GetMD5 of "x_y" goes through
    /// SSTools.RotateLeft with a shift of 8 times its index, the results are summed, and the sum is
    /// XORed with the map seed. The same coordinates and RandomSeed always give the same value,
    /// which makes generated cells repeat across visits and runs.
    /// </summary>
    private uint CalcRandomSeed(int x, int y)
    {
        byte[] h = SSTools.GetMD5(x.ToString() + "_" + y.ToString());
        uint rot = 0;
        for (uint i = 0; i < h.Length; i++)
        {
            rot += SSTools.RotateLeft(h[i], (int)i * 8);
        }

        return _random ^ rot;
    }

    /// <summary>
    /// Squared distances of 100 and 70 units.
    /// </summary>
    public static float MediumDrawDistanceSq = 10000;
    public static float NearDrawDistanceSq = 4900;

    // Quality and definition related methods

    public void SetLevelMaterials(string name)
    {
        // Applies the material swaps of the first entry whose LevelName contains name and passes
        // those swaps to IWClimate when one exists. Matching is a substring test: "map.iw" matches
        // both "map.iw" and "old_map.iw", so entry order decides overlaps. With no match,
        // materials are left unchanged.
        foreach(var ml in LevelMaterials)
        {
            if(ml.LevelName.IndexOf(name) >= 0)
            {
                foreach(IWMaterialSwap ms in ml.Swap)
                {
                    SSTools.CopyMaterial(ms.Base, ms.Override);
                }
                var clima = IWClimate.Instance;
                if (clima != null)
                {
                    clima.UpdateMaterials(ml.Swap);
                }

                break;
            }
        }
    }

    public void HideDirectionArrows()
    {
        foreach(var vc in _visibleCells)
        {
            vc.HideDirectionArrow();
        }
    }

    /// <summary>
    /// Optional handlers, each taking an object[]. The target callbacks receive destination, route
    /// data, route index and route count; OnCellChanged receives the cell and waypoint;
    /// OnPathUpdated receives the route data.
    /// </summary>
    private SSTools.CallbackArg _onTargetReached;
    private SSTools.CallbackArg _onCellChanged;
    private SSTools.CallbackArg _onPathUpdated;
    private SSTools.CallbackArg _onNextTarget;

    public SSTools.CallbackArg OnTargetReached
    {
        get
        {
            return _onTargetReached;
        }
        set
        {
            _onTargetReached = value;
        }
    }
    public SSTools.CallbackArg OnNextTarget
    {
        get
        {
            return _onNextTarget;
        }
        set
        {
            _onNextTarget = value;
        }
    }
    public SSTools.CallbackArg OnPathUpdated
    {
        get
        {
            return _onPathUpdated;
        }
        set
        {
            _onPathUpdated = value;
        }
    }
    public SSTools.CallbackArg OnCellChanged
    {
        get
        {
            return _onCellChanged;
        }
        set
        {
            _onCellChanged = value;
        }
    }

    /// <summary>
    /// One route goal or leg: the target cell, the sides it may be entered from, the destination
    /// type, and the cell path leading there, with pathidx marking the player's current step. entry
    /// can hold several IWDirection flags, as FindDestinationRoute sets all four. BuildRoute uses
    /// visitcount to prefer cells entered less often.
    /// </summary>
    [Serializable]
    public class IWRouteData
    {
        public string key;
        public int x;
        public int y;
        public int visitcount;
        public IWDirection exit;
        public IWDirection entry;
        public IWDestinationType type;
        public IWCellData celldata;
        public BetterList<IWPathData> path;
        public int pathidx;

        public IWRouteData() { }
        public IWRouteData(int xx, int yy, IWDirection ent)
        {
            entry = ent; x = xx; y = yy; key = xx.ToString() + "_" + yy.ToString();
        }

        public string ToString()
        {
            return "Target:" + getpathstring() + " [" + key + 
                " IN (" + entry.ToString() + ") -> OUT (" + exit.ToString() + ")";
        }
        private string getpathstring()
        {
            string s = string.Empty;
            if (path == null) return s;
            foreach(var p in path)
            {
                if (s.Length > 0) s += ", ";
                s += p.ToString();
            }
            return s;
        }

        /// <summary>
        /// Cell key plus entry name, for example "3_4_IWSouth". GetRouteData builds the same
        /// format, so BuildRoute finds visited routes by it.
        /// </summary>
        public string RouteKey
        {
            get
            {
                return key + "_" + entry.ToString();
            }
        }
    }

    /// <summary>
    /// Makes entry idx of the current route the target. Returns false and changes nothing when the
    /// route is empty or idx is past its end.
    /// </summary>
    public bool SetRouteTarget(int idx)
    {
        if (_route.Count == 0) return false;
        if (_route.Count <= idx) return false;
        _routeIdx = idx;
        _routeTarget = _route[idx];
        return true;
    }

    public void ClearRoute()
    {
        if (_route != null)
            _route.Clear();
        _routeTarget = null;
        _routeIdx = 0;
    }

    /// <summary>
    /// One step of a path: a cell, the side it is entered from and the side it is left by. prev
    /// links back toward the search start, and distance is the search's sort key. exit is filled in
    /// only when a path is traced back or the next cell is chosen.
    /// </summary>
    [Serializable]
    public class IWPathData
    {
        public int X;
        public int Y;
        public int distance;
        public string key;
        public IWCellData cd;
        public IWPathData prev;
        public IWDirection entry;
        public IWDirection exit;

        public IWPathData(int x, int y, IWDirection ent, IWCellData c = null)
        {
            X = x; Y = y; entry = ent; key = x.ToString() + "_" + y.ToString(); cd = c;
        }

        public string ToString()
        {
            return key + "_" + formatDirection(entry.ToString()) + "->" + formatDirection(exit.ToString());
        }

        /// <summary>
        /// Compares coordinates only, so two steps through the same cell from different sides are
        /// equal.
        /// </summary>
        public bool Equals(object obj)
        {
            IWPathData pd = obj as IWPathData;
            return (pd != null) && (this == pd || (X == pd.X && Y == pd.Y));
        }

        /// <summary>
        /// Drops the first two characters of a direction name, so "IWNorth" prints as "North"; a
        /// name of two characters or fewer prints as " ? ".
        /// </summary>
        private string formatDirection(string s)
        {
            if (s.Length > 2)
            {
                return s.Substring(2);
            }
            return " ? ";
        }
    }

    /// <summary>
    /// Called as the player enters cell c at waypoint wp. After OnCellChanged, it checks whether c
    /// is the route target entered from an allowed side; if so it reports the path as finished and
    /// the matching destination as reached, or drops the target when there is no OnTargetReached
    /// handler. Otherwise it finds the player's step in the path by cell and entry side, re-plans
    /// from here when the step is missing, and shows the arrows for this cell and the next.
    /// </summary>
    public void UpdatePlayerCell(IWCell c, TrafficWaypoint wp)
    {
        if (c == null) return;
        if (wp == null) return;

        if (OnCellChanged != null)
        {
            OnCellChanged(new object[] { c, wp });
        }

        if (_route == null) return;
        if (_route.Count == 0) return;
        if (_routeTarget == null) return;
        // The search state is shared by every path method, so it is cleared before this update
        // uses it.
        _pathVisited.Clear();
        _pathPool.Clear();

        if (_routeTarget.x == c.X && _routeTarget.y == c.Y)
        {
            IWDirection entry;
            // entry is tested as a flag against the allowed sides, so a target accepting several
            // sides matches any of them.
            if (GetCellEntry(c, wp, out entry) && (entry & _routeTarget.entry) > 0)
            {
                if (OnPathUpdated != null)
                {
                    // pathidx is moved to the last step so listeners see the path as completed.
                    _routeTarget.pathidx = _routeTarget.path.Count - 1;
                    OnPathUpdated(_routeTarget);
                }
                if (OnTargetReached != null)
                {
                    foreach (var d in c.Destinations)
                    {
                        if ((d.AccessFrom & _routeTarget.entry) > 0 && d.Type == _routeTarget.type)
                        {
                            OnTargetReached(new object[] { d, _routeTarget, _routeIdx, _route.Count });
                            break;
                        }
                    }
                }
                else
                {
                    _routeTarget = null;
                }
            }
        }

        if (_routeTarget == null) return;
        // On the target cell entered from a side the target does not accept, and after a reached
        // target, the method stops here without re-planning.
        if (c.GetKey() == _routeTarget.key) return;

        Debug.Log("Path From: " + c.GetKey() + ", To: " + _routeTarget.key);
        // hide all arrows
        foreach (var cc in _visibleCells)
        {
            cc.HideDirectionArrow();
        }
            

        // The entry side comes from walking the cell's traffic graph from each entry to wp, not
        // from the coordinates.
        IWDirection wpdirection = GetCellEntryFromWaypoint(wp, c);
        // is cell still in path?
        int pathIdx = 0;
        for (; pathIdx < _routeTarget.path.Count; pathIdx++)
        {
            var pd = _routeTarget.path[pathIdx];
            if (pd.key == c.GetKey() && (wpdirection == pd.entry))
            {
                break;
            }
        }
        // Off the path: re-plan from this cell. The search is seeded only with neighbours
        // reachable from the entry side, and the result is prefixed with this cell, whose exit
        // faces the first step. When no path exists, the path stays empty and no arrow is shown.
        if (pathIdx == _routeTarget.path.Count)
        {
            // path not found -> update
            PreparePathPool(wp, c);
            _routeTarget.pathidx = 0;
            _routeTarget.path.Clear();
            _pathVisited.Add(c.GetKey(), true);

            var tp = FindPathToTarget();
            if (tp != null)
            {
                IWPathData pd = new IWPathData(c.X, c.Y, wpdirection, _cells[c.GetKey()]);
                pd.exit = GetOppositeDirection(tp[0].entry);
                _routeTarget.path.Add(pd);
                foreach (var p in tp)
                {
                    _routeTarget.path.Add(p);
                }
            }
            pathIdx = 0;
        }

        // pathidx records the player's step so that UpdateNextPathCell and GetCell can look ahead
        // from it.
        if (pathIdx >= 0 && _routeTarget.path.Count > 0)
        {
            _routeTarget.pathidx = pathIdx;
            var pd = _routeTarget.path[pathIdx];
            c.ShowDirectionArrow(wpdirection, pd.exit);
            UpdateNextPathCell(pathIdx + 1, null);
        }

        if (OnPathUpdated != null)
        {
            OnPathUpdated(_routeTarget);
        }
    }

    /// <summary>
    /// Walks path steps from pathIdx on, looking for a spawned cell; with c null it searches the
    /// visible cells, otherwise it tests only c. An arrow is redrawn only when the match is the
    /// step at pathIdx itself and that step's exit is known, so at most the immediate next cell
    /// gets one. When the matched step is the route target, OnNextTarget is raised for the first
    /// destination open from an allowed side with the route's type.
    /// </summary>
    private void UpdateNextPathCell(int pathIdx, IWCell c)
    {
        if (_routeTarget == null) return;
        if (_routeTarget.path == null) return;
        IWCell nextc = null;
        for (int i = pathIdx; i < _routeTarget.path.Count; i++)
        {
            var pd = _routeTarget.path[i];
            if (c == null)
            {
                foreach (var cell in _visibleCells)
                {
                    if (pd.cd.cell == cell)
                    {
                        nextc = cell;
                        break;
                    }
                }
            }
            else
            {
                nextc = c;
            }
            if (nextc != null && (nextc == pd.cd.cell))
            {
                if(i == pathIdx && pd.exit != IWDirection.IWNone)
                {
                    nextc.HideDirectionArrow();
                    nextc.ShowDirectionArrow(pd.entry, pd.exit);
                }
                if (OnNextTarget != null && pd.key == _routeTarget.key
                        && pd.key == nextc.GetKey())
                {
                    foreach (var d in nextc.Destinations)
                    {
                        if ((d.AccessFrom & _routeTarget.entry) > 0 && d.Type == _routeTarget.type)
                        {
                            OnNextTarget(new object[] { d, _routeTarget, _routeIdx, _route.Count });
                            break;
                        }
                    }
                }
                nextc = null;
            }
        }
    }

    /// <summary>
    /// Visited set for waypoint walks, shared by GetCellEntryFromWaypoint and IsExitAvailable. It
    /// stops cyclic traffic graphs from looping and is cleared at the start of each walk.
    /// </summary>
    private Dictionary<TrafficWaypoint, bool> _exitAvailableHelper = new Dictionary<TrafficWaypoint, bool>(32); 

    /// <summary>
    /// Returns the side whose entry waypoint leads, inside the cell, to wp, or IWNone when none
    /// does. Entries without destinations are skipped. The visited set is cleared once for the
    /// whole call, so a waypoint reached from an earlier entry is not walked again from a later
    /// one; the first entry from GetAllTrafficEntries that reaches wp wins.
    /// </summary>
    public IWDirection GetCellEntryFromWaypoint(TrafficWaypoint wp, IWCell c)
    {
        c.GetAllTrafficEntries(_roadData, _roadDataCache);
        _exitAvailableHelper.Clear();
        foreach (var rd in _roadData)
        {
            if (rd.waypoint == null) continue;
            TrafficWaypoint w = rd.waypoint;
            if (w.Destinations == null || w.Destinations.Length <= 0) continue;
            if (_FindCellWaypoint(w, wp, c.Transf))
            {
                return rd.direction;
            }
        }
        return IWDirection.IWNone;
    }

    /// <summary>
    /// Follows single-destination chains in a loop and recurses only where a waypoint branches. A
    /// walk ends with false at a waypoint already visited, at one that SSTools.IsParentTransform
    /// rejects for the cell's transform, or at one without destinations.
    /// </summary>
    private bool _FindCellWaypoint(TrafficWaypoint w, TrafficWaypoint wp, Transform parent)
    {
        while(w != null)
        {
            if (w == wp) return true;
            if (_exitAvailableHelper.ContainsKey(w)) return false;
            _exitAvailableHelper.Add(w, true);
            if (!SSTools.IsParentTransform(w.Transf, parent)) return false;
            if (w.Destinations == null) return false;
            if (w.Destinations.Length > 1)
            {
                foreach (var dw in w.Destinations)
                {
                    if (_FindCellWaypoint(dw, wp, parent)) return true;
                }
                return false;
            }
            if (w.Destinations.Length <= 0) return false;
            w = w.Destinations[0];
        }
        return false;
    }

    /// <summary>
    /// Maps one side to its opposite; IWNone or a combination of flags gives IWNone.
    /// </summary>
    public static IWDirection GetOppositeDirection(IWDirection exit)
    {
        if (exit == IWDirection.IWNorth) return IWDirection.IWSouth;
        else if (exit == IWDirection.IWSouth) return IWDirection.IWNorth;
        else if (exit == IWDirection.IWEast) return IWDirection.IWWest;
        else if (exit == IWDirection.IWWest) return IWDirection.IWEast;
        return IWDirection.IWNone;
    }

    /// <summary>
    /// Side to leave by when heading from one cell to another. +y is north and +x is west, matching
    /// the neighbour offsets in the path search. y is checked first, so (0,0) to (1,1) gives
    /// IWNorth, and (2,3) to (3,3) gives IWWest.
    /// </summary>
    public static IWDirection GetExitDirection(int fromX, int fromY, int toX, int toY)
    {
        IWDirection exit = IWDirection.IWNone;
        if (toY > fromY)
        {
            exit = IWDirection.IWNorth;
        }
        else if (toY < fromY)
        {
            exit = IWDirection.IWSouth;
        }
        else if (toX > fromX)
        {
            exit = IWDirection.IWWest;
        }
        else if (toX < fromX)
        {
            exit = IWDirection.IWEast;
        }
        return exit;
    }

    /// <summary>
    /// Seeds the open list with the neighbours of c that are reachable from the side wp entered by,
    /// never leaving back through that side. Each seed has no prev, holds its neighbour's cell data
    /// and uses its Manhattan distance to the route target as sort key: target (5,2) and neighbour
    /// (3,4) give 4. _routeTarget must be set, and every such neighbour must have data in _cells.
    /// </summary>
    private void PreparePathPool(TrafficWaypoint wp, IWCell c)
    {
        IWDirection entry = GetCellEntryFromWaypoint(wp, c);
        TrafficWaypoint[] wps = null;
        if (entry == IWDirection.IWEast) wps = c.TrafficEastEntries;
        else if (entry == IWDirection.IWNorth) wps = c.TrafficNorthEntries;
        else if (entry == IWDirection.IWSouth) wps = c.TrafficSouthEntries;
        else if (entry == IWDirection.IWWest) wps = c.TrafficWestEntries;

        if (c.IsExit(IWDirection.IWNorth) && entry != IWDirection.IWNorth
            && IsExitAvailable(wps, c.TrafficNorthExits, c.Transf))
        {
            IWPathData pd = new IWPathData(c.X, c.Y + 1, IWDirection.IWSouth);
            pd.prev = null;
            pd.cd = _cells[pd.key];
            pd.distance = Math.Abs(_routeTarget.x - pd.X) + Math.Abs(_routeTarget.y - pd.Y);
            _pathPool.Add(pd);
            AddVisitedPath(pd);
        }
        if (c.IsExit(IWDirection.IWSouth) && entry != IWDirection.IWSouth
            && IsExitAvailable(wps, c.TrafficSouthExits, c.Transf))
        {
            IWPathData pd = new IWPathData(c.X, c.Y - 1, IWDirection.IWNorth);
            pd.prev = null;
            pd.cd = _cells[pd.key];
            pd.distance = Math.Abs(_routeTarget.x - pd.X) + Math.Abs(_routeTarget.y - pd.Y);
            _pathPool.Add(pd);
            AddVisitedPath(pd);
        }
        if (c.IsExit(IWDirection.IWWest) && entry != IWDirection.IWWest 
            && IsExitAvailable(wps, c.TrafficWestExits, c.Transf))
        {
            IWPathData pd = new IWPathData(c.X + 1, c.Y, IWDirection.IWEast);
            pd.prev = null;
            pd.cd = _cells[pd.key];
            pd.distance = Math.Abs(_routeTarget.x - pd.X) + Math.Abs(_routeTarget.y - pd.Y);
            _pathPool.Add(pd);
            AddVisitedPath(pd);
        }
        if (c.IsExit(IWDirection.IWEast) && entry != IWDirection.IWEast 
            && IsExitAvailable(wps, c.TrafficEastExits, c.Transf))
        {
            IWPathData pd = new IWPathData(c.X - 1, c.Y, IWDirection.IWWest);
            pd.prev = null;
            pd.cd = _cells[pd.key];
            pd.distance = Math.Abs(_routeTarget.x - pd.X) + Math.Abs(_routeTarget.y - pd.Y);
            _pathPool.Add(pd);
            AddVisitedPath(pd);
        }
    }

    /// <summary>
    /// True when some non-null entry waypoint reaches some non-null exit waypoint inside parent.
    /// The visited set is cleared for each pair, so one pair's walk does not block another.
    /// </summary>
    public bool IsExitAvailable(TrafficWaypoint[] wps, TrafficWaypoint[] exits, Transform parent)
    {
        foreach(var w in wps)
        {
            if (w == null) continue;
            foreach(var e in exits)
            {
                if (e == null) continue;
                _exitAvailableHelper.Clear();
                if (_IsExitAvailable(w, e, parent)) return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Visited keys combine cell and entry side, as in "3_4_IWSouth", so during one search a cell
    /// can be entered once from each side.
    /// </summary>
    private void AddVisitedPath(IWPathData pd)
    {
        string key = pd.key + "_" + pd.entry.ToString();
        _pathVisited.Add(key, true);
    }

    private bool IsPathVisited(string key, IWDirection entry)
    {
        return _pathVisited.ContainsKey(key + "_" + entry.ToString());
    }

    /// <summary>
    /// Depth-first walk from wp toward exit. Within a destination list, a null destination or one
    /// outside parent ends the loop with false, so destinations after it are not tried.
    /// </summary>
    private bool _IsExitAvailable(TrafficWaypoint wp, TrafficWaypoint exit, Transform parent)
    {
        if (exit == wp) return true;
        if (_exitAvailableHelper.ContainsKey(wp) == true) return false;

        _exitAvailableHelper.Add(wp, true);

        if (wp.Destinations != null)
        {
            foreach (var ww in wp.Destinations)
            {
                if (exit == ww) return true;
                if (ww == null) return false;
                if (!SSTools.IsParentTransform(ww.Transf, parent)) return false;
                if (_IsExitAvailable(ww, exit, parent)) return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Greedy best-first search. The open list is sorted descending by Manhattan distance, so the
    /// last item, the one nearest the target, is taken next. Reaching the target coordinates traces
    /// prev links back, setting each predecessor's exit opposite to its successor's entry, and
    /// returns the steps from the first seeded neighbour to the target. Returns null when the open
    /// list runs dry. Distance already travelled is not counted, so the path found need not be the
    /// shortest.
    /// </summary>
    private List<IWPathData> FindPathToTarget()
    {
        while (_pathPool.size > 0)
        {
            _pathPool.Sort(delegate (IWPathData left, IWPathData right)
            {
                 return right.distance - left.distance;
            });

            var pd = _pathPool[_pathPool.size - 1];
            _pathPool.RemoveAt(_pathPool.size - 1);

            if (pd.X == _routeTarget.x && pd.Y == _routeTarget.y)
            {
                List<IWPathData> lp = new List<IWPathData>();
                string s = string.Empty;
                while (pd != null)
                {
                    if (s.Length > 0) s += ", ";
                    s += pd.key;

                    lp.Add(pd);

                    if(pd.prev != null)
                    {
                        pd.prev.exit = GetOppositeDirection(pd.entry);
                    }
                    pd = pd.prev;
                }
                lp.Reverse();
                return lp;
            }

            Expand(pd);
        }

        return null;
    }

    /// <summary>
    /// Adds the unvisited neighbours reachable from parent's entry side. Exits and waypoints are
    /// read from the prefab rather than a live instance, so cells that are not spawned can be
    /// searched. A neighbour that is the route target is added only when the target accepts entry
    /// from that side.
    /// </summary>
    private void Expand(IWPathData parent)
    {
        GameObject go = _prefabs[parent.cd.prefabid];
        IWCell cell = go.GetComponent<IWCell>();
        TrafficWaypoint[] wps = null;
        if (parent.entry == IWDirection.IWEast) wps = cell.TrafficEastEntries;
        else if (parent.entry == IWDirection.IWNorth) wps = cell.TrafficNorthEntries;
        else if (parent.entry == IWDirection.IWSouth) wps = cell.TrafficSouthEntries;
        else if (parent.entry == IWDirection.IWWest) wps = cell.TrafficWestEntries;

        if (cell.IsExit(IWDirection.IWNorth) && parent.entry != IWDirection.IWNorth
            && IsExitAvailable(wps, cell.TrafficNorthExits, cell.Transf))
        {
            string key = parent.X.ToString() + "_" + (parent.Y + 1).ToString();
            if (IsPathVisited(key, IWDirection.IWSouth) == false)
            {
                if (key == _routeTarget.key)
                {
                    if ((_routeTarget.entry & IWDirection.IWSouth) > 0)
                    {
                        AddNewPathData(parent, parent.X, parent.Y + 1, IWDirection.IWSouth);
                    }
                }
                else
                {
                    AddNewPathData(parent, parent.X, parent.Y + 1, IWDirection.IWSouth);
                }
            }
        }
        if (cell.IsExit(IWDirection.IWSouth) && parent.entry != IWDirection.IWSouth
            && IsExitAvailable(wps, cell.TrafficSouthExits, cell.Transf))
        {
            string key = parent.X.ToString() + "_" + (parent.Y - 1).ToString();
            if (IsPathVisited(key, IWDirection.IWNorth) == false)
            {
                if (key == _routeTarget.key)
                {
                    if ((_routeTarget.entry & IWDirection.IWNorth) > 0)
                    {
                        AddNewPathData(parent, parent.X, parent.Y - 1, IWDirection.IWNorth);
                    }
                }
                else
                {
                    AddNewPathData(parent, parent.X, parent.Y - 1, IWDirection.IWNorth);
                }
            }
        }
        if (cell.IsExit(IWDirection.IWWest) && parent.entry != IWDirection.IWWest
            && IsExitAvailable(wps, cell.TrafficWestExits, cell.Transf))
        {
            string key = (parent.X + 1).ToString() + "_" + parent.Y.ToString();
            if (IsPathVisited(key, IWDirection.IWEast) == false)
            {
                if (key == _routeTarget.key)
                {
                    if ((_routeTarget.entry & IWDirection.IWEast) > 0)
                    {
                        AddNewPathData(parent, parent.X + 1, parent.Y, IWDirection.IWEast);
                    }
                }
                else
                {
                    AddNewPathData(parent, parent.X + 1, parent.Y, IWDirection.IWEast);
                }
            }
        }
        if (cell.IsExit(IWDirection.IWEast) && parent.entry != IWDirection.IWEast
            && IsExitAvailable(wps, cell.TrafficEastExits, cell.Transf))
        {
            string key = (parent.X - 1).ToString() + "_" + parent.Y.ToString();
            if (IsPathVisited(key, IWDirection.IWWest) == false)
            {
                if (key == _routeTarget.key)
                {
                    if ((_routeTarget.entry & IWDirection.IWWest) > 0)
                    {
                        AddNewPathData(parent, parent.X - 1, parent.Y, IWDirection.IWWest);
                    }
                }
                else
                {
                    AddNewPathData(parent, parent.X - 1, parent.Y, IWDirection.IWWest);
                }
            }
        }
    }

    /// <summary>
    /// Appends a neighbour linked to parent and marks its cell and side as visited; its key must
    /// exist in _cells.
    /// </summary>
    private void AddNewPathData(IWPathData parent, int x, int y, IWDirection entry)
    {
        IWPathData pd = new IWPathData(x, y, entry);
        pd.prev = parent;
        pd.cd = _cells[pd.key];
        pd.distance = Math.Abs(_routeTarget.x - pd.X) + Math.Abs(_routeTarget.y - pd.Y);
        _pathPool.Add(pd);
        AddVisitedPath(pd);
    }

    /// <summary>
    /// Reports the first side, in the order north, south, east, west, that is an exit and has wp
    /// among its entries.
    /// </summary>
    public static bool GetCellEntry(IWCell cell, TrafficWaypoint wp, out IWDirection exit)
    {
        if (cell.IsExit(IWDirection.IWNorth) && cell.IsNorthEntry(wp))
        {
            exit = IWDirection.IWNorth;
            return true;
        }
        else if (cell.IsExit(IWDirection.IWSouth) && cell.IsSouthEntry(wp))
        {
            exit = IWDirection.IWSouth;
            return true;
        }
        else if (cell.IsExit(IWDirection.IWEast) && cell.IsEastEntry(wp))
        {
            exit = IWDirection.IWEast;
            return true;
        }
        else if (cell.IsExit(IWDirection.IWWest) && cell.IsWestEntry(wp))
        {
            exit = IWDirection.IWWest;
            return true;
        }
        exit = IWDirection.IWNone;
        return false;
    }

    /// <summary>
    /// Lists the neighbours reachable from the side w entered c by, each at distance 1. The route
    /// target is swapped for c itself only so that PreparePathPool can compute distances, then
    /// restored. The returned list is the shared open list, so the next path search clears or
    /// reorders it.
    /// </summary>
    public BetterList<IWPathData> GetAdjacentCells(IWCell c, TrafficWaypoint w)
    {
        var pt = _routeTarget;
        _routeTarget = new IWRouteData(c.X, c.Y, GetCellEntryFromWaypoint(w, c));
        _pathVisited.Clear();
        _pathPool.Clear();
        PreparePathPool(w, c);
        _routeTarget = pt;
        return _pathPool;
    }

    private void OnDestroy()
    {
        _instance = null;
    }

    /// <summary>
    /// Goal currently followed; null means no route guidance.
    /// </summary>
    private IWRouteData _routeTarget;
    private int _routeIdx;
    /// <summary>
    /// Ordered goals. BuildRoute fills several; FindRouteToTarget and an activating FindRouteToCell
    /// replace the list with a single goal.
    /// </summary>
    private List<IWRouteData> _route;
    /// <summary>
    /// Routes keyed by RouteKey during BuildRoute, so returning to a cell from the same side reuses
    /// the object and its visitcount; cleared when BuildRoute ends.
    /// </summary>
    private Dictionary<string, IWRouteData> _routeVisited = new Dictionary<string, IWRouteData>();
    /// <summary>
    /// Open list and closed set shared by all path searches.
    /// </summary>
    private BetterList<IWPathData> _pathPool = new BetterList<IWPathData>();
    private Dictionary<string, bool> _pathVisited = new Dictionary<string, bool>();
    /// <summary>
    /// Scratch list filled by the cells' GetAllTrafficEntries and GetAllTrafficExits.
    /// </summary>
    private BetterList<IWRoadData> _roadData = new BetterList<IWRoadData>();
    private BetterList<IWRoadData> _roadDataCache = new BetterList<IWRoadData>();

    /// <summary>
    /// Replaces the route without choosing a target; SetRouteTarget picks one.
    /// </summary>
    public void SetRoute(List<IWRouteData> route)
    {
        _route = route;
        _routeIdx = 0;
    }

    public void SetRoute(IWRouteData route)
    {
        _route = new List<IWRouteData>();
        _route.Add(route);
        _routeIdx = 0;
        SetRouteTarget(0);
    }

    /// <summary>
    /// Plans a route from c to cell (tx, ty), makes it the only route and the target, and returns
    /// it. Unlike FindRouteToCell, it seeds the search with every neighbour c has an exit toward,
    /// regardless of how the player entered. Returns null and clears the target when c is the
    /// target or the target has no data. When no path exists, the route is still set, with an empty
    /// path.
    /// </summary>
    public IWRouteData FindRouteToTarget(int tx, int ty, IWDirection targetentry, 
                IWDestinationType desttype, IWCell c)
    {
        if (c.X == tx && c.Y == ty)
        {
            _routeTarget = null;
            return null;
        }
        IWRouteData t = new IWRouteData(tx, ty, targetentry);
        if (!_cells.ContainsKey(t.key))
        {
            _routeTarget = null;
            return null;
        }
        t.celldata = _cells[t.key];
        t.exit = IWDirection.IWNone;
        t.pathidx = 0;
        t.type = desttype;
        t.path = new BetterList<IWPathData>();

        _routeTarget = t;
        _pathPool.Clear();
        _pathVisited.Clear();
        _pathVisited.Add(c.GetKey(), true);

        if (c.IsExit(IWDirection.IWEast))
        {
            IWPathData pathData = new IWPathData(c.X - 1, c.Y, IWDirection.IWWest);
            pathData.prev = null;
            pathData.cd = _cells[pathData.key];
            pathData.distance = Math.Abs(_routeTarget.x - pathData.X) + Math.Abs(_routeTarget.y - pathData.Y);
            _pathPool.Add(pathData);
            AddVisitedPath(pathData);
        }
        if (c.IsExit(IWDirection.IWNorth))
        {
            IWPathData pathData = new IWPathData(c.X, c.Y + 1, IWDirection.IWSouth);
            pathData.prev = null;
            pathData.cd = _cells[pathData.key];
            pathData.distance = Math.Abs(_routeTarget.x - pathData.X) + Math.Abs(_routeTarget.y - pathData.Y);
            _pathPool.Add(pathData);
            AddVisitedPath(pathData);
        }
        if (c.IsExit(IWDirection.IWSouth))
        {
            IWPathData pathData = new IWPathData(c.X, c.Y - 1, IWDirection.IWNorth);
            pathData.prev = null;
            pathData.cd = _cells[pathData.key];
            pathData.distance = Math.Abs(_routeTarget.x - pathData.X) + Math.Abs(_routeTarget.y - pathData.Y);
            _pathPool.Add(pathData);
            AddVisitedPath(pathData);
        }
        if (c.IsExit(IWDirection.IWWest))
        {
            IWPathData pathData = new IWPathData(c.X + 1, c.Y, IWDirection.IWEast);
            pathData.prev = null;
            pathData.cd = _cells[pathData.key];
            pathData.distance = Math.Abs(_routeTarget.x - pathData.X) + Math.Abs(_routeTarget.y - pathData.Y);
            _pathPool.Add(pathData);
            AddVisitedPath(pathData);
        }

        var tp = FindPathToTarget();
        if (tp != null)
        {
            // The first step is the start cell, with unknown entry and an exit toward the first
            // neighbour on the path.
            IWPathData pd = new IWPathData(c.X, c.Y, IWDirection.IWNone, _cells[c.GetKey()]);
            pd.exit = GetOppositeDirection(tp[0].entry);
            t.path.Add(pd);
            foreach (var p in tp)
            {
                t.path.Add(p);
            }
        }
        _route = new List<IWRouteData>();
        _route.Add(t);

        return t;
    }

    /// <summary>
    /// Plans from the cell containing source toward (tx, ty), seeding only neighbours reachable
    /// from source's entry side. With activate, the result becomes the only route and the target.
    /// Without it, the previous target is restored and _route is left alone, so the result can be
    /// inspected without changing guidance. The target cell must have data.
    /// </summary>
    public IWRouteData FindRouteToCell(int tx, int ty, 
        IWDirection targetentry, TrafficWaypoint source, IWDestinationType desttype = IWDestinationType.IWDestination1, bool activate = true)
    {
        IWCell c = source.GetComponentInParent<IWCell>();
        if (c.X == tx && c.Y == ty)
        {
            _routeTarget = null;
            return null;
        }
        var oldt = _routeTarget;
        IWRouteData t = new IWRouteData(tx, ty, targetentry);
        t.celldata = _cells[t.key];
        t.exit = IWDirection.IWNone;
        t.pathidx = 0;
        t.type = desttype;
        t.path = new BetterList<IWPathData>();

        _routeTarget = t;
        _pathPool.Clear();
        _pathVisited.Clear();
        _pathVisited.Add(c.GetKey(), true);

        PreparePathPool(source, c);

        var tp = FindPathToTarget();
        if (tp != null)
        {
            IWPathData pd = new IWPathData(c.X, c.Y, GetCellEntryFromWaypoint(source, c), _cells[c.GetKey()]);
            pd.exit = GetOppositeDirection(tp[0].entry);
            t.path.Add(pd);
            foreach (var p in tp)
            {
                t.path.Add(p);
            }
        }
        if (activate)
        {
            _route = new List<IWRouteData>();
            _route.Add(t);
        }
        else
        {
            _routeTarget = oldt;
        }

        return t;
    }

    /// <summary>
    /// Finds up to count routes to the nearest destinations of type desttype, measured in cell
    /// steps. With wp, the search starts in srccell itself at distance 0 from wp's entry side, so
    /// srccell's own destinations count; without wp, the neighbours behind each exit start at
    /// distance 1. At most one route ends in any cell, and a cell that ends a route is not
    /// expanded. customCheck receives the asset data whose idx matches the destination slot, or
    /// null when none matches.
    /// </summary>
    public IWRouteData[] FindDestinationRoute(IWCell srccell, TrafficWaypoint wp, IWDestinationType desttype,
        int count, SSTools.IsCallbackArg customCheck = null)
    {
        int x = srccell.X;
        int y = srccell.Y;

        _pathPool.Clear();
        _pathVisited.Clear();
        _pathVisited.Add(srccell.GetKey(), true);

        IWPathData pd = null;
        if (wp != null)
        {
            pd = new IWPathData(srccell.X, srccell.Y, GetCellEntryFromWaypoint(wp, srccell), _cells[srccell.GetKey()]);
            pd.distance = 0;
            pd.prev = null;

            _pathPool.Add(pd);
        }
        else
        {
            if (srccell.IsExit(IWDirection.IWEast))
            {
                pd = new IWPathData(srccell.X - 1, srccell.Y, IWDirection.IWWest);
                pd.prev = null;
                pd.cd = _cells[pd.key];
                pd.distance = 1;
                _pathPool.Add(pd);
                AddVisitedPath(pd);
            }
            if (srccell.IsExit(IWDirection.IWNorth))
            {
                pd = new IWPathData(srccell.X, srccell.Y + 1, IWDirection.IWSouth);
                pd.prev = null;
                pd.cd = _cells[pd.key];
                pd.distance = 1;
                _pathPool.Add(pd);
                AddVisitedPath(pd);
            }
            if (srccell.IsExit(IWDirection.IWSouth))
            {
                pd = new IWPathData(srccell.X, srccell.Y - 1, IWDirection.IWNorth);
                pd.prev = null;
                pd.cd = _cells[pd.key];
                pd.distance = 1;
                _pathPool.Add(pd);
                AddVisitedPath(pd);
            }
            if (srccell.IsExit(IWDirection.IWWest))
            {
                pd = new IWPathData(srccell.X + 1, srccell.Y, IWDirection.IWEast);
                pd.prev = null;
                pd.cd = _cells[pd.key];
                pd.distance = 1;
                _pathPool.Add(pd);
                AddVisitedPath(pd);
            }
        }

        // The far-away sentinel target means no cell key ever matches it. Expand therefore never
        // restricts entry sides during this search. Expand still reads _routeTarget, so it must
        // not be null here; the route target followed until now comes back on both exits.
        IWRouteData oldt = _routeTarget;
        _routeTarget = new IWRouteData(1000000, 1000000, IWDirection.IWNone);

        List<IWRouteData> lr = new List<IWRouteData>();
        while (_pathPool.Count > 0)
        {
            _pathPool.Sort(delegate (IWPathData left, IWPathData right)
            {
                return right.distance - left.distance;
            });

            pd = _pathPool[_pathPool.size - 1];
            _pathPool.RemoveAt(_pathPool.size - 1);

            var curcell = pd.cd;

            bool routeEndsInCell = false;
            // A cell that already ends a found route is neither checked again nor expanded.
            foreach (var lp in lr)
            {
                if (lp.celldata == curcell)
                {
                    routeEndsInCell = true;
                    break;
                }
            }

            if (!routeEndsInCell)
            {
                if (curcell.destinations)
                {
                    var go = _prefabs[curcell.prefabid];
                    IWCell cell = go.GetComponent<IWCell>();
                    for (int i = 0; i < curcell.destassets.Count; i++)
                    {
                        if (curcell.destassets[i] >= 0)
                        {
                            if (cell.Destinations.Length <= i) break;
                            var dest = cell.Destinations[i];
                            if ((dest.AccessFrom & pd.entry) > 0 && dest.Type == desttype)
                            {
                                if (customCheck != null)
                                {
                                    IWAssetData assetdata=null;
                                    foreach(var ad in curcell.assets)
                                    {
                                        if(ad.idx == curcell.destassets[i])
                                        {
                                            assetdata = ad;
                                            break;
                                        }
                                    }
                                    if (!customCheck(assetdata))
                                    {
                                        continue;
                                    }
                                }

                                // A found route accepts entry from every side, so UpdatePlayerCell
                                // treats arrival from any direction as reaching it.
                                var rd = new IWRouteData(pd.X, pd.Y, (IWDirection.IWNorth | IWDirection.IWSouth | IWDirection.IWWest | IWDirection.IWEast));
                                rd.celldata = curcell;
                                rd.type = desttype;
                                rd.visitcount = 0;
                                List<IWPathData> lp = new List<IWPathData>();
                                var bt = pd;
                                while (bt != null)
                                {
                                    lp.Add(bt);
                                    var lpd = bt;
                                    bt = bt.prev;
                                    if (bt != null)
                                    {
                                        bt.exit = GetOppositeDirection(lpd.entry);
                                    }
                                }
                                lp.Reverse();
                                rd.path = new BetterList<IWPathData>();
                                foreach (var p in lp)
                                {
                                    rd.path.Add(p);
                                }
                                lr.Add(rd);
                                if (lr.Count == count)
                                {
                                    _routeTarget = oldt;
                                    return lr.ToArray();
                                }
                            }
                        }
                    }
                }

                // Expand scores children by distance to the far sentinel. The children sit at the
                // end of the open list, so walking back while prev is pd rewrites each one to a
                // single step more than pd: a cell at distance 2 gives its children distance 3.
                Expand(pd);
                for (int bi = _pathPool.Count - 1; bi >= 0; bi--)
                {
                    var bp = _pathPool[bi];
                    if (bp.prev != pd) break;
                    bp.distance = pd.distance + 1;
                }
            }
        }
        // The sentinel does not stay in place as a live route target.
        _routeTarget = oldt;
        return lr.ToArray();
    }
    /// <summary>
    /// Builds a random tour from the spawn that reaches destinationCount destinations of the given
    /// type, and stores it as the route with one leg per destination. The walk begins in the
    /// neighbour the spawn waypoint exits toward and moves cell by cell through GetNextRouteCell,
    /// favouring cells entered least often. A cell's destinations count only once minDestDistance
    /// steps have passed since the spawn or the previous destination. InitializeSpawn must have run
    /// first.
    /// </summary>
    public void BuildRoute(int destinationCount, 
        IWDestinationType type = IWDestinationType.IWDestination1,
        int minDestDistance = 0)
    {
        _routeIdx = 0;
        _routeTarget = null;
        var entry = _spawnWaypoint;
        int idx = SpawnCell.IndexOf("_");
        int x = int.Parse(SpawnCell.Substring(0, idx));
        int y = int.Parse(SpawnCell.Substring(idx + 1));
        int dc = destinationCount;
        List<IWRouteData> lrd = new List<IWRouteData>();
        var celldata = _cells[SpawnCell];
        IWRouteData origin = new IWRouteData();
        origin.celldata = celldata;
        origin.x = x;
        origin.y = y;
        origin.key = SpawnCell;
        var rd = FindCellExit(entry, celldata.cell);
        // origin moves to the neighbour behind the exit the spawn waypoint leads to, entered from
        // the opposite side.
        if (rd.direction == IWDirection.IWEast)
        {
            origin = new IWRouteData(x - 1, y, IWDirection.IWWest);
        }
        else if (rd.direction == IWDirection.IWNorth)
        {
            origin = new IWRouteData(x, y + 1, IWDirection.IWSouth);
        }
        else if (rd.direction == IWDirection.IWSouth)
        {
            origin = new IWRouteData(x, y - 1, IWDirection.IWNorth);
        }
        else if (rd.direction == IWDirection.IWWest)
        {
            origin = new IWRouteData(x + 1, y, IWDirection.IWEast);
        }
        BetterList<IWPathData> _path = new BetterList<IWPathData>();
        origin.visitcount = 1;
        origin.celldata = _cells[origin.key];
        IWPathData pd2 = new IWPathData(origin.x, origin.y, origin.entry, origin.celldata);
        // The first leg starts with the spawn cell, entered from the waypoint's side and left
        // toward origin.
        _path.Add(new IWPathData(x, y, GetCellEntryFromWaypoint(entry, celldata.cell), celldata)
        { exit = GetOppositeDirection(pd2.entry)});
        _path.Add(pd2);

        // With minDestDistance 3, the counter is 2 in the first cell past the spawn and reaches 0
        // two steps later, three steps from the spawn. After each destination it resets to 3 and
        // drops by one per step, so every later leg is also at least three steps long.
        int ddist = minDestDistance;
        if(minDestDistance > 0) minDestDistance--;

        // Registered before the walk, so GetNextRouteCell reuses it if the walk comes back to this
        // cell from the same side.
        _routeVisited.Add(origin.RouteKey, origin);
        while (dc > 0)
        {
            var celld = origin.celldata;
            GameObject go = _prefabs[celld.prefabid];
            IWCell cell = go.GetComponent<IWCell>();
            if (celld.destinations && minDestDistance == 0)
            {
                for (int i = 0; i < celld.destassets.Count; i++)
                {
                    if (celld.destassets[i] >= 0)
                    {
                        // Slots are read from the prefab by index; a slot counts only when it is
                        // open from the side the walk entered by and has the requested type.
                        var dest = cell.Destinations[i];
                        if ((dest.AccessFrom & origin.entry) > 0 && dest.Type == type)
                        {
                            origin.type = dest.Type;
                            dc--;
                            origin.path = _path;
                            // pd2, the destination cell's step, both ends this leg and starts the
                            // next. Because it is one object, the exit set on it at the next move
                            // appears in both paths.
                            _path = new BetterList<IWPathData>();
                            _path.Add(pd2);
                            lrd.Add(origin);
                            minDestDistance = ddist;
                            break;
                        }
                    }
                }

                if (dc == 0)
                {
                    // reached target
                    break;
                }
            }

            var newrd = GetNextRouteCell(origin, cell);
            pd2.exit = GetOppositeDirection(newrd.entry);
            pd2 = new IWPathData(newrd.x, newrd.y, newrd.entry);
            pd2.cd = newrd.celldata;
            _path.Add(pd2);
            origin = newrd;
            if (minDestDistance > 0) minDestDistance--;
        }

        // Cleared so the next BuildRoute starts with fresh visit counts.
        _routeVisited.Clear();
        _route = lrd;
        string s = string.Empty;
        foreach (var r in _route)
        {
            if (s.Length > 0) s += ",\n";
            s += r.ToString();
        }
        Debug.Log(s);
    }

    /// <summary>
    /// Chooses the next cell of a BuildRoute walk among the neighbours reachable inside c from rd's
    /// entry side, excluding that side. Candidates are sorted by visitcount, and one is drawn with
    /// UnityEngine.Random from those tied at the lowest count: counts 0, 0, 2 give lastmin 2, so
    /// one of the first two is drawn. The chosen cell sets rd's exit, gains a visit and is
    /// registered for reuse.
    /// </summary>
    private IWRouteData GetNextRouteCell(IWRouteData rd, IWCell c)
    {
        BetterList<IWRouteData> lrd = new BetterList<IWRouteData>();
        
        TrafficWaypoint[] wps = null;
        if (rd.entry == IWDirection.IWEast) wps = c.TrafficEastEntries;
        else if (rd.entry == IWDirection.IWNorth) wps = c.TrafficNorthEntries;
        else if (rd.entry == IWDirection.IWSouth) wps = c.TrafficSouthEntries;
        else if (rd.entry == IWDirection.IWWest) wps = c.TrafficWestEntries;

        if (c.IsExit(IWDirection.IWNorth) && rd.entry != IWDirection.IWNorth
            && IsExitAvailable(wps, c.TrafficNorthExits, c.Transf))
        {
            lrd.Add(GetRouteData(rd.x, rd.y + 1, IWDirection.IWSouth));
        }
        if (c.IsExit(IWDirection.IWSouth) && rd.entry != IWDirection.IWSouth
            && IsExitAvailable(wps, c.TrafficSouthExits, c.Transf))
        {
            lrd.Add(GetRouteData(rd.x, rd.y - 1, IWDirection.IWNorth));
        }
        if (c.IsExit(IWDirection.IWWest) && rd.entry != IWDirection.IWWest
            && IsExitAvailable(wps, c.TrafficWestExits, c.Transf))
        {
            lrd.Add(GetRouteData(rd.x + 1, rd.y, IWDirection.IWEast));
        }
        if (c.IsExit(IWDirection.IWEast) && rd.entry != IWDirection.IWEast
            && IsExitAvailable(wps, c.TrafficEastExits, c.Transf))
        {
            lrd.Add(GetRouteData(rd.x - 1, rd.y, IWDirection.IWWest));
        }

        lrd.Sort(delegate (IWRouteData x, IWRouteData y)
        {
            return x.visitcount - y.visitcount;
        });

        int minv = lrd[0].visitcount;
        int lastmin = 1;
        for (int j = 1; j < lrd.Count; j++)
        {
            if (lrd[j].visitcount > minv) break;
            lastmin = j + 1;
        }

        IWRouteData nrd = lrd[Random.Range(0, lastmin)];
        if (nrd.entry == IWDirection.IWEast)
        {
            rd.exit = IWDirection.IWWest;
        }
        else if (nrd.entry == IWDirection.IWNorth)
        {
            rd.exit = IWDirection.IWSouth;
        }
        else if (nrd.entry == IWDirection.IWSouth)
        {
            rd.exit = IWDirection.IWNorth;
        }
        else if (nrd.entry == IWDirection.IWWest)
        {
            rd.exit = IWDirection.IWEast;
        }

        nrd.visitcount++;
        if (!_routeVisited.ContainsKey(nrd.RouteKey))
        {
            _routeVisited.Add(nrd.RouteKey, nrd);
        }
        nrd.celldata = _cells[nrd.key];

        return nrd;
    }

    /// <summary>
    /// Reuses the route already seen for this cell and side so visit counts accumulate; the key
    /// uses the RouteKey format.
    /// </summary>
    private IWRouteData GetRouteData(int x, int y, IWDirection ent)
    {
        string key = x.ToString() + "_" + y.ToString() + "_" + ent.ToString();
        if (_routeVisited.ContainsKey(key))
        {
            return _routeVisited[key];
        }
        return new IWRouteData(x, y, ent);
    }

    /// <summary>
    /// Lists the cell's exit waypoints, then follows destinations from wp depth-first until one of
    /// them is reached; returns that exit's road data, or null when none is reached.
    /// </summary>
    private IWRoadData FindCellExit(TrafficWaypoint wp, IWCell cell)
    {
        cell.GetAllTrafficExits(_roadData, _roadDataCache);
        return _FindCellExit(wp);
    }

    private IWRoadData _FindCellExit(TrafficWaypoint wp)
    {
        foreach (var cwp in _roadData)
        {
            if (cwp.waypoint == wp)
            {
                return cwp;
            }
        }
        foreach (var dwp in wp.Destinations)
        {
            IWRoadData t = _FindCellExit(dwp);
            if (t != null) return t;
        }
        return null;
    }

    /// <summary>
    /// Ready unless an IWMinimap exists and reports that it is not ready.
    /// </summary>
    public bool IsReady()
    {
        bool minimapReady = true;
        if(IWMinimap.Instance != null)
        {
            minimapReady = IWMinimap.Instance.IsReady();
        }
        return minimapReady;
    }
}
