using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Renratix.Util;

namespace Renratix.Saving
{
	/// <summary>
	/// Keeps the current save game and writes it to, and reads it from, its backing. A record is
	/// one JSON object holding the four parts of the main data as JSON text. The game supplies the
	/// concrete types through the Create methods.
	/// </summary>
	public abstract class SaveManager<TMainData, TSaveGame, TGameData, TMergedTransactionData, TPromoCodeRedeemer> : AbstractSaveManager
		where TMainData : MainDataBase<TGameData, TMergedTransactionData>
		where TSaveGame : SaveGameBase<TMainData, TGameData, TMergedTransactionData, TPromoCodeRedeemer>
		where TGameData : GameDataBase
		where TMergedTransactionData : MergedTransactionDataBase
		where TPromoCodeRedeemer : PromoCodeRedeemer, new()
	{
		const string MetaKey = "Meta";
		const string IdentityKey = "Identity";
		const string GameKey = "Game";
		const string TransactionsKey = "Transactions";

		public static SaveManager<TMainData, TSaveGame, TGameData, TMergedTransactionData, TPromoCodeRedeemer> Instance { get; private set; }

		public TSaveGame CurrentSaveGame { get; private set; }

		public override ISaveGameBase CurrentSaveGameBase
		{
			get { return CurrentSaveGame; }
		}

		public override SaveBacking Backing { get; protected set; }

		protected SaveManager(SaveBacking backing)
		{
			Backing = backing;
			Backing.ConflictHandler = ResolveConflict;
			Instance = this;
			abstractInstance = this;
		}

		/// <summary>
		/// The app version packed as major * 10000 + minor * 100 + build, so 1.2.3 is 10203.
		/// </summary>
		public int CurrentAppVersion
		{
			get
			{
				string[] parts = Application.version.Split('.');
				int version = 0;
				for (int i = 0; i < 3; i++)
				{
					version = version * 100 + (i < parts.Length ? int.Parse(parts[i]) : 0);
				}
				return version;
			}
		}

		/// <summary>
		/// The oldest app version that may read what this version writes.
		/// </summary>
		public virtual int MinAppVersion
		{
			get { return CurrentAppVersion; }
		}

		protected abstract TMainData CreateMainData(IdentityData identity, Metadata metadata, TGameData gameData, TMergedTransactionData transactions);
		protected abstract TMainData CreateMainData(byte[] identity, byte[] metadata, byte[] game, byte[] transactions);
		protected abstract TSaveGame CreateSaveGame(TMainData mainData);
		protected abstract TSaveGame CreateNewSaveGame();

		/// <summary>
		/// Reads the backing and makes its save current, or a new save when there is none. On any
		/// other error the current save stays as it is.
		/// </summary>
		public Error Load()
		{
			TMainData mainData;
			Error error = LoadMainRecord(Backing.GetData(), out mainData);
			if (error.Code == ErrorCode.NoData)
			{
				SetCurrentSaveGame(CreateNewSaveGame(), null);
			}
			else if (error.Code == ErrorCode.NoError)
			{
				SetCurrentSaveGame(CreateSaveGame(mainData), mainData);
			}
			return error;
		}

		protected void SetCurrentSaveGame(TSaveGame game, TMainData savedAs)
		{
			if (CurrentSaveGame != null)
			{
				CurrentSaveGame.ResignCurrentGameBase();
			}
			CurrentSaveGame = game;
			game.LastSaveData = savedAs;
			game.BecomeCurrentGameBase();
		}

		public Error LoadMainRecord(string record, out TMainData mainData)
		{
			mainData = null;
			if (string.IsNullOrEmpty(record))
			{
				return new Error(ErrorCode.NoData);
			}
			JSONObject json = JSONObject.Parse(record);
			Dictionary<string, object> parts = json == null ? null : json.ToDictionary();
			if (parts == null || !parts.ContainsKey(MetaKey) || !parts.ContainsKey(IdentityKey) || !parts.ContainsKey(GameKey) || !parts.ContainsKey(TransactionsKey))
			{
				return new Error(ErrorCode.IncomprehensibleData);
			}
			TMainData data = CreateMainData(PartBytes(parts, IdentityKey), PartBytes(parts, MetaKey), PartBytes(parts, GameKey), PartBytes(parts, TransactionsKey));
			try
			{
				data.DeserializeAll();
			}
			catch (Exception e)
			{
				return new Error(ErrorCode.DeserializationError, e);
			}
			if (data.Metadata.MinAppVersion > CurrentAppVersion)
			{
				return new Error(ErrorCode.IncompatibleData, new Dictionary<string, object> {
					{ Error.RecordVersionKey, data.Metadata.AppVersion },
					{ Error.AppVersionKey, CurrentAppVersion },
				});
			}
			if (!data.GameData.Validate() || !data.TransactionData.Validate())
			{
				return new Error(ErrorCode.ValidationError);
			}
			mainData = data;
			return new Error(ErrorCode.NoError);
		}

		static byte[] PartBytes(Dictionary<string, object> parts, string key)
		{
			return Encoding.UTF8.GetBytes(parts[key].ToString());
		}

		public string SaveDataToString(TSaveGame game, Metadata metadata)
		{
			return RecordToString(CreateMainData(game.Identity, metadata, game.GameData, game.Transactions));
		}

		string RecordToString(TMainData mainData)
		{
			return JsonExtensions.ToJson(new Dictionary<string, object> {
				{ MetaKey, Encoding.UTF8.GetString(mainData.MetaBytes) },
				{ IdentityKey, Encoding.UTF8.GetString(mainData.IdentityBytes) },
				{ GameKey, Encoding.UTF8.GetString(mainData.GameBytes) },
				{ TransactionsKey, Encoding.UTF8.GetString(mainData.TransactionBytes) },
			});
		}

		public override string SaveCurrentDataToString()
		{
			return SaveDataToString(CurrentSaveGame, new Metadata(CurrentAppVersion, MinAppVersion));
		}

		/// <summary>
		/// Writes the current save unless it matches what was last written (force writes anyway),
		/// then synchronizes if asked and the backing can.
		/// </summary>
		public override SaveResult SaveData(bool synchronize = true, bool force = false, bool wait = false, Action<SyncResult> syncListener = null)
		{
			TSaveGame game = CurrentSaveGame;
			if (game == null)
			{
				return SaveResult.Error;
			}
			if (!game.Validate())
			{
				Debug.LogError("Not saving invalid data: " + ReflectionSerializable.ValidationLog);
				ReflectionSerializable.ClearValidationLog();
				return SaveResult.Error;
			}
			TMainData mainData = CreateMainData(game.Identity, new Metadata(CurrentAppVersion, MinAppVersion), game.GameData, game.Transactions);
			if (!force && mainData.DataIdenticalExceptMetadata(game.LastSaveData))
			{
				return SaveResult.NotRequired;
			}
			Backing.PutData(RecordToString(mainData));
			mainData.ClearDataForDiff();
			game.LastSaveData = mainData;
			if (synchronize && Backing.CanSync)
			{
				if (syncListener != null)
				{
					EventHandler<SyncSucceededEventArgs> succeeded = null;
					EventHandler<SyncFailedEventArgs> failed = null;
					succeeded = (sender, args) => { Backing.SyncSucceeded -= succeeded; Backing.SyncFailed -= failed; syncListener(SyncResult.Success); };
					failed = (sender, args) => { Backing.SyncSucceeded -= succeeded; Backing.SyncFailed -= failed; syncListener(SyncResult.Failed); };
					Backing.SyncSucceeded += succeeded;
					Backing.SyncFailed += failed;
				}
				Backing.Synchronize(wait);
			}
			return SaveResult.Success;
		}

		/// <summary>
		/// Loads data for recovery. For support the record replaces the current save; otherwise it
		/// must belong to the signed-in identity (if it has one) and its transactions are merged
		/// into the current save.
		/// </summary>
		public override Error LoadRecoveryData(string data, bool forSupport)
		{
			TMainData mainData;
			Error error = LoadMainRecord(data, out mainData);
			if (error.Code != ErrorCode.NoError)
			{
				return error;
			}
			if (forSupport || CurrentSaveGame == null)
			{
				SetCurrentSaveGame(CreateSaveGame(mainData), null);
			}
			else
			{
				string requiredID = mainData.IdentityData.ID;
				if (!string.IsNullOrEmpty(requiredID) && !string.IsNullOrEmpty(CurrentSaveGame.Identity.ID) && requiredID != CurrentSaveGame.Identity.ID)
				{
					return new Error(ErrorCode.InvalidUser, new Dictionary<string, object> {
						{ Error.RequiredUserKey, mainData.IdentityData.IdentityName ?? requiredID },
					});
				}
				CurrentSaveGame.Merge(mainData);
			}
			SaveData(false, true);
			return new Error(ErrorCode.NoError);
		}

		/// <summary>
		/// Settles a save conflict by merging: the remote save's identity (if the local has none)
		/// and transactions go into the local save. Unreadable data on one side keeps the other.
		/// </summary>
		protected virtual ConflictResolution ResolveConflict(string localData, string remoteData)
		{
			TMainData local;
			TMainData remote;
			if (LoadMainRecord(remoteData, out remote).Code != ErrorCode.NoError)
			{
				return ConflictResolution.LocalResolution;
			}
			if (LoadMainRecord(localData, out local).Code != ErrorCode.NoError)
			{
				return ConflictResolution.RemoteResolution;
			}
			TSaveGame merged = CreateSaveGame(local);
			merged.Merge(remote);
			return ConflictResolution.ResolutionWithValue(SaveDataToString(merged, new Metadata(CurrentAppVersion, MinAppVersion)));
		}
	}
}
