// Stand-in host hooks for the device and third-party services (test device flag, store purchases marked by
// a test, signed-in player's achievements and scores); see ENGINE.md.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine.Purchasing;

namespace UnityEngine
{
	public static partial class Host
	{
		static bool isTestDevice = Environment.GetEnvironmentVariable("CRIBBAGE_TEST_DEVICE") == "1";

		/// <summary>What the device's test-device helper answers; from CRIBBAGE_TEST_DEVICE=1 unless set.</summary>
		public static bool IsTestDevice
		{
			get { return isTestDevice; }
			set { isTestDevice = value; }
		}

		/// <summary>Tests only: from now on a purchase of this product goes through as paid.</summary>
		public static void MarkProductBought(string productId)
		{
			UnityPurchasing.MarkBought(productId);
		}

		public static IDictionary<string, double> AchievementProgress
		{
			get { lock (Social.achievements) { return new ReadOnlyDictionary<string, double>(new Dictionary<string, double>(Social.achievements)); } }
		}

		public static IDictionary<string, long> LeaderboardScores
		{
			get { lock (Social.scores) { return new ReadOnlyDictionary<string, long>(new Dictionary<string, long>(Social.scores)); } }
		}

		/// <summary>The open native dialogs ("title / text [buttons]"), the last shown last.</summary>
		public static string[] NativeDialogs
		{
			get { return AndroidDevice.OpenDialogs(); }
		}

		/// <summary>Presses the button of that label on the topmost open native dialog that has it; its
		/// callback hears the button's index a frame later. False if no open dialog has the label.</summary>
		public static bool PressNativeDialogButton(string label)
		{
			return AndroidDevice.PressDialogButton(label);
		}

		/// <summary>Runs the action once, at the next Ticking (in the frame loop, after Update).</summary>
		internal static void NextFrame(Action action)
		{
			Action<float> tick = null;
			tick = delegate(float deltaTime)
			{
				Ticking -= tick;
				try
				{
					action();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			};
			Ticking += tick;
		}

		/// <summary>Called by Reset: signs the player out, forgets scores, purchases and the cached device id.</summary>
		internal static void ResetDevice()
		{
			isTestDevice = Environment.GetEnvironmentVariable("CRIBBAGE_TEST_DEVICE") == "1";
			Social.ResetSocial();
			UnityPurchasing.ResetStore();
			AndroidDevice.ResetDevice();
		}
	}
}
