// The start: a console program doing the host's part. It registers the scenes, loads the first one,
// runs the frame loop and reads one typed command a line (README, "Start").
using System;
using System.Globalization;
using UnityEngine;

namespace Player
{
	public static class Program
	{
		public const float FrameTime = 1f / 30f;

		public static int Main(string[] args)
		{
			Scenes.Register();
			UnityEngine.SceneManagement.SceneManager.LoadScene(args.Length > 0 ? args[0] : "menu");
			EngineHost.Step(FrameTime);
			string line;
			while (!EngineHost.QuitRequested && (line = Console.ReadLine()) != null)
			{
				if (!Run(line.Trim()))
					break;
				EngineHost.Step(FrameTime);
			}
			return 0;
		}

		// Runs one command; false for quit.
		public static bool Run(string line)
		{
			string[] p = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (p.Length == 0)
				return true;
			switch (p[0])
			{
				case "quit":
					return false;
				case "send":
				{
					GameObject go = Find(p);
					if (go && p.Length > 3)
						go.SendMessage(p[2], string.Join(" ", p, 3, p.Length - 3), SendMessageOptions.RequireReceiver);
					else if (go && p.Length > 2)
						go.SendMessage(p[2], SendMessageOptions.RequireReceiver);
					break;
				}
				case "click":
				{
					GameObject go = Find(p);
					if (go)
						go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
					UnityEngine.UI.Button button = go ? go.GetComponent<UnityEngine.UI.Button>() : null;
					if (button)
						button.onClick.Invoke();
					break;
				}
				case "key":
				{
					KeyCode key;
					if (p.Length > 1 && Enum.TryParse(p[1], true, out key))
						Input.SetKeyDown(key);
					else
						Console.WriteLine("Unknown key: " + (p.Length > 1 ? p[1] : ""));
					break;
				}
				case "axis":
					Input.SetAxis(p[1], float.Parse(p[2], CultureInfo.InvariantCulture));
					break;
				case "wait":
				{
					int frames = (int)Math.Round(float.Parse(p[1], CultureInfo.InvariantCulture) / FrameTime);
					for (int i = 0; i < frames && !EngineHost.QuitRequested; i++)
						EngineHost.Step(FrameTime);
					break;
				}
				case "labels":
					PrintLabels();
					break;
				default:
					Console.WriteLine("Unknown command: " + p[0]);
					break;
			}
			return true;
		}

		static GameObject Find(string[] p)
		{
			GameObject go = p.Length > 1 ? GameObject.Find(p[1]) : null;
			if (!go)
				Console.WriteLine("No active object: " + (p.Length > 1 ? p[1] : ""));
			return go;
		}

		static void PrintLabels()
		{
			foreach (UILabel l in UnityEngine.Object.FindObjectsOfType<UILabel>())
				Console.WriteLine(Path(l.transform) + ": " + l.text);
			foreach (TMPro.TMP_Text t in UnityEngine.Object.FindObjectsOfType<TMPro.TMP_Text>())
				Console.WriteLine(Path(t.transform) + ": " + t.text);
			foreach (UnityEngine.UI.Text t in UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Text>())
				Console.WriteLine(Path(t.transform) + ": " + t.text);
		}

		static string Path(Transform t)
		{
			return t.parent ? Path(t.parent) + "/" + t.name : t.name;
		}
	}
}
