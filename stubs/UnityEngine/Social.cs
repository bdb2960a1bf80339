// Stand-in for the Unity engine: the game-service sign-in (Social); the player is never signed in, so every request calls back false.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		bool authenticated { get; }
		void Authenticate(Action<bool> callback);
	}

	internal class LocalUser : ILocalUser
	{
		public bool authenticated => false;

		public void Authenticate(Action<bool> callback) => callback?.Invoke(false);
	}
}

namespace UnityEngine
{
	public static class Social
	{
		public static ILocalUser localUser { get; } = new LocalUser();
	}
}
