// The start: a console program doing the host's part. It registers the scenes, loads the first one,
// runs the frame loop and reads one typed command a line (README, "Start").
using System;
using System.Globalization;
using UnityEngine;

namespace Player
{
	public static class Program
	{
		// A test may set it: the frame rate the game measures follows it.
		public static float FrameTime = 1f / 30f;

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
					GameObject go = Touched(p);
					if (go)
						go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
					UnityEngine.UI.Button button = go ? go.GetComponent<UnityEngine.UI.Button>() : null;
					if (button)
						button.onClick.Invoke();
					break;
				}
				case "press":
				{
					// A touch held on the object (NGUI's OnPress), at an offset from its centre when given.
					GameObject go = Touched(p);
					if (go)
					{
						UICamera.lastHit = new RaycastHit { point = go.transform.position + Offset(p) };
						go.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
					}
					break;
				}
				case "drag":
				{
					// The held touch moves to the offset from the object's centre (NGUI's OnDragStart, then OnDrag).
					GameObject go = Touched(p);
					if (go)
					{
						Vector3 from = UICamera.lastHit.point;
						UICamera.lastHit = new RaycastHit { point = go.transform.position + Offset(p) };
						if (_dragged != go)
							go.SendMessage("OnDragStart", SendMessageOptions.DontRequireReceiver);
						_dragged = go;
						Vector3 delta = UICamera.lastHit.point - from;
						go.SendMessage("OnDrag", new Vector2(delta.x, delta.y), SendMessageOptions.DontRequireReceiver);
					}
					break;
				}
				case "release":
				{
					GameObject go = Find(p);
					if (go)
					{
						if (_dragged == go)
							go.SendMessage("OnDragEnd", SendMessageOptions.DontRequireReceiver);
						_dragged = null;
						go.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
					}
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
				case "gamepad":
					Input.ConnectJoystick("Gamepad");
					break;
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

		static GameObject _dragged;

		static Vector3 Offset(string[] p)
		{
			return p.Length > 3 ? new Vector3(float.Parse(p[2], CultureInfo.InvariantCulture), float.Parse(p[3], CultureInfo.InvariantCulture), 0f) : Vector3.zero;
		}

		static GameObject Find(string[] p)
		{
			GameObject go = p.Length > 1 ? GameObject.Find(p[1]) : null;
			if (!go)
				Console.WriteLine("No active object: " + (p.Length > 1 ? p[1] : ""));
			return go;
		}

		// A touch reaches no object whose collider is switched off (one without a collider is reached as it is).
		static GameObject Touched(string[] p)
		{
			GameObject go = Find(p);
			Collider collider = go ? go.GetComponent<Collider>() : null;
			if (collider && !collider.enabled)
			{
				Console.WriteLine("Switched off: " + p[1]);
				return null;
			}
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
