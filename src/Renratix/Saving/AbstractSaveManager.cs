/*
 * Declares the contract for save managers: a shared instance, the current save game, saving with
 * optional synchronization reported through a SyncResult callback, a save backing, and loading or
 * exporting save data as strings.
 */
using System;

namespace Renratix.Saving {
	public abstract class AbstractSaveManager
	{
		/// <summary>
		/// Never assigned in this class, so AbstractInstance returns null until a subclass sets it.
		/// </summary>
		protected static AbstractSaveManager abstractInstance;
		
		protected AbstractSaveManager()
		{
		}

		public static AbstractSaveManager AbstractInstance
		{
			get
			{
				return abstractInstance;
			}
		}

		public abstract ISaveGameBase CurrentSaveGameBase {get;}
		
		public enum SaveResult
		{
			Success,
			Error,
			NotRequired, // For example mid-game (in progress) saving without forcing
		}
		public abstract SaveResult SaveData(
			bool synchronize = true,
			bool force = false,
			bool wait = false,
			Action<SyncResult> syncListener = null);
		
		public enum SyncResult
		{
			Success,
			Conflict,
			Failed,
			Error,
		}
		
		public abstract SaveBacking Backing {get; protected set;}
		public abstract Error LoadRecoveryData(string data, bool forSupport);
		public abstract string SaveCurrentDataToString();
	}
}
