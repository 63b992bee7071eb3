/*
 * Holds one instance created by Initialize; until then Instance is null, and the class carries no
 * other state.
 */
using UnityEngine;
using Renratix.Util;
using Renratix.Analytics;
using Renratix.Sauron;

namespace Renratix.Sauron {
	public class SocialManager
	{
		public static SocialManager Instance { get; private set; }

		private SocialManager() {
		}

		internal static void Initialize ()
		{
			Instance = new SocialManager();
		}
	}
}
