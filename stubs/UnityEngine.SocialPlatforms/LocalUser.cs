// Stand-in for the social platform's local player: signed in as soon as sign-in is asked for.
using System;

namespace UnityEngine.SocialPlatforms
{
	internal class LocalUser : ILocalUser
	{
		volatile bool signedIn;

		public string userName
		{
			get { return signedIn ? "Player" : string.Empty; }
		}

		public bool authenticated
		{
			get { return signedIn; }
		}

		public void Authenticate(Action<bool> callback)
		{
			signedIn = true;
			if (callback != null)
			{
				callback(true);
			}
		}
	}
}
