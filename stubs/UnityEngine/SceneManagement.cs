// Stand-in for the Unity engine: SceneManager, running the builders the host registered for each scene name.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single = 0,
		Additive = 1
	}

	public struct Scene
	{
		internal int _handle;

		public string name => SceneManager.NameOf(_handle);
	}

	public static class SceneManager
	{
		private sealed class Load
		{
			public int BuildIndex;
			public LoadSceneMode Mode;
			public AsyncOperation Operation;
			public int Frame;
		}

		internal const int DontDestroyHandle = -1;
		private static readonly List<(string name, Action builder)> _registered = new List<(string, Action)>();
		private static readonly Dictionary<int, string> _names = new Dictionary<int, string>();
		private static readonly List<Load> _loads = new List<Load>();
		private static int _active, _loading = -2, _nextHandle;

		public static event Action<Scene, LoadSceneMode> sceneLoaded;

		// The scene new objects belong to: the one being built, else the active one.
		internal static int CurrentHandle => _loading != -2 ? _loading : _active;

		internal static void Register(string name, Action builder) => _registered.Add((name, builder));

		// Handle 0 is the empty scene before the first load.
		internal static string NameOf(int handle) => _names.TryGetValue(handle, out string name) ? name : "";

		internal static Scene SceneOf(int handle) => new Scene { _handle = handle };

		public static Scene GetActiveScene() => SceneOf(_active);

		public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => Queue(IndexOf(sceneName), mode, null);
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => Queue(IndexOf(sceneName), mode, new AsyncOperation());

		// Scene names match regardless of case.
		private static int IndexOf(string name) => _registered.FindIndex(r => string.Equals(r.name, name, StringComparison.OrdinalIgnoreCase));

		private static AsyncOperation Queue(int buildIndex, LoadSceneMode mode, AsyncOperation op)
		{
			if (buildIndex < 0 || buildIndex >= _registered.Count)
			{
				Debug.LogError("Scene couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
				return null;
			}
			_loads.Add(new Load { BuildIndex = buildIndex, Mode = mode, Operation = op, Frame = Time.frameCount });
			return op;
		}

		// End of frame: LoadScene requests load now; an async one loads on a later frame, held at 0.9 while activation is not allowed.
		internal static void ProcessLoads()
		{
			foreach (Load load in _loads.ToArray())
			{
				if (load.Operation != null)
				{
					if (load.Frame >= Time.frameCount)
						continue;
					load.Operation.progress = 0.9f;
					if (!load.Operation.allowSceneActivation)
						continue;
				}
				_loads.Remove(load);
				Perform(load.BuildIndex, load.Mode);
				load.Operation?.Complete();
			}
		}

		private static void Perform(int buildIndex, LoadSceneMode mode)
		{
			int handle = ++_nextHandle;
			_names[handle] = _registered[buildIndex].name;
			if (mode == LoadSceneMode.Single)
			{
				EngineHost.DestroyRoots(go => go._scene != DontDestroyHandle);
				_active = handle;
				Time.LevelLoaded();
			}
			int outer = _loading;
			_loading = handle;
			try
			{
				EngineHost.Build(_registered[buildIndex].builder);
			}
			finally
			{
				_loading = outer;
			}
			sceneLoaded?.Invoke(SceneOf(handle), mode);
		}

		internal static void Clear()
		{
			_registered.Clear();
			_names.Clear();
			_loads.Clear();
			_active = 0;
			_loading = -2;
			sceneLoaded = null;
		}
	}
}
