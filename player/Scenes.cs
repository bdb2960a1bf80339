// The scenes the game loads, each built from the real classes of src/ as the scene holds them.
using UnityEngine;

namespace Player
{
	public static class Scenes
	{
		public static void Register()
		{
		}
	}
}
