/*
 * Lets a developer load one user's save data, either downloaded by key or serialized from the
 * running game, edit its currency and inventory balances, and then push it into the local game or
 * upload it. Both load paths end in LoadDataFromString, which parses the record and stores the
 * result in two static fields shared by every instance, so a reopened screen shows the same data.
 * Subclasses supply the save-game factory, extra edit controls and the browse screen. Balance
 * edits go through MakeUpdater closures that rewrite the earned and spent totals. Before upload,
 * the review screen diffs the edited game against one rebuilt from the loaded record.
 */
using System;
using System.Collections.Generic;
using Renratix.Config;
using Renratix.Saving;
using Renratix.Sauron;

namespace Renratix.Util.DesignConsole
{
    /**
         * A screen within the console that allows previewing user data on the client, which must be accessed through the user's key
         * to be loaded.
         * 
         * Currently supported:
         *   - Previewing Currency/Inventory balances/values
         *   - Uploading data to Sauron Server
         *   - Browsing All Data
         */
    public abstract class DesignConsoleDataRecoveryScreen<TMainData, TSaveGame, TGameData, TMergedTransactionData, TPromoCodeRedeemer> : DesignConsoleScreen
        where TMainData : MainDataBase<TGameData, TMergedTransactionData>
        where TSaveGame : SaveGameBase<TMainData, TGameData, TMergedTransactionData, TPromoCodeRedeemer>
        where TGameData : GameDataBase
        where TMergedTransactionData : MergedTransactionDataBase
        where TPromoCodeRedeemer : PromoCodeRedeemer, new()
    {
        /// <summary>
        /// Holds the key typed by the developer; LoadData reads its Text when the download button
        /// is pressed.
        /// </summary>
        private DesignConsoleTextFieldControl Key;
        /// <summary>
        /// Shows the result of the last load; it is rewritten by SetStatusForLoadedData and by both
        /// load paths on success or failure.
        /// </summary>
        private DesignConsoleTextControl Status;

        /// <summary>
        /// The game recovery data that this screen is currently displaying. Cached across instances of the screen for convenience don't worry about it.
        /// </summary>
        protected static TSaveGame LoadedGame;
        /// <summary>
        /// Parsed record behind LoadedGame. SetStatusForLoadedData reads its metadata and identity,
        /// and GotoReviewScreen rebuilds an unedited game from it. Both statics are replaced
        /// together on each successful load.
        /// </summary>
        protected static TMainData LoadedMainData;

        /**
             * Should create controls that take input from the developer to download and prepare recovery data.
             */
        protected abstract void AddRecoveryControls(List<DesignConsoleControl> controls);

        /**
             * Should return the URL format used to access user's data by the game in question. 
             */
        protected abstract string GetRecoveryURLScheme();

        /// <summary>
        /// Shortcut to the save manager singleton for this screen's type arguments; every load,
        /// save and version check goes through it.
        /// </summary>
        protected Renratix.Saving.SaveManager<TMainData, TSaveGame, TGameData, TMergedTransactionData, TPromoCodeRedeemer> SaveManagerInstance
        {
            get { return Renratix.Saving.SaveManager<TMainData, TSaveGame, TGameData, TMergedTransactionData, TPromoCodeRedeemer>.Instance; }
        }

        public DesignConsoleDataRecoveryScreen()
            : base( "Data Recovery" )
        {
            Key = new DesignConsoleTextFieldControl( "Key", string.Empty, null );
            AddControl( Key );

            AddButton( "Download data for above key", LoadData );

            AddButton( "Load data from local game", LoadDataFromGame );

            // Created before the check below because SetStatusForLoadedData writes into Status.
            // When an earlier instance already loaded data, the status for that data is restored
            // instead of showing the prompt.
            Status = new DesignConsoleTextControl( "Load data to begin.", false );
            if (LoadedMainData != null)
            {
                SetStatusForLoadedData();
            }
            AddControl( Status );

            List<DesignConsoleControl> controls = new List<DesignConsoleControl> {
                new DesignConsoleButtonControl("Browse All Data...", GotoBrowseAllDataScreenInternal),
                new DesignConsoleButtonControl("Load data into game", LoadDataIntoGame),
				
				new DesignConsoleButtonControl("Upload...", GotoReviewScreen),
            };

            List<DesignConsoleControl> recoveryControls = new List<DesignConsoleControl>();
            // Subclass controls are appended after the built-in buttons so that they all share one
            // group.
            AddRecoveryControls( recoveryControls );

            controls.AddRange( recoveryControls );

            // The condition is a lambda, so it reads the static LoadedGame each time it is
            // evaluated rather than at construction; the grouped controls all work on loaded data.
            AddGroup( () => LoadedGame != null, controls.ToArray() );
        }

        protected void AddDefaultCurrencyControls(List<DesignConsoleControl> recoveryControls)
        {
            recoveryControls.Add(new DesignConsoleTextControl("Currency data", false));
            foreach (CurrencyType currency in EnumUtil.GetValues<CurrencyType>(true))
            {
                // Copied into a per-iteration local so that each closure below keeps its own
                // currency; the getters and setters run long after the loop ends.
                CurrencyType capture = currency;
                // The field shows the current balance. Typed values go through MakeUpdater, so the
                // balance is changed by adjusting the earned or spent totals and is never set
                // directly.
                recoveryControls.Add(CreateIntTextField(
                    currency + " balance",
                    () => LoadedGame.Currency.GetCurrency(capture).Balance,
                    MakeUpdater(
                        () => LoadedGame.Currency.GetCurrency(capture).Balance,
                        () => LoadedGame.GameData.Currency.GetEarned(capture),
                        () => LoadedGame.GameData.Currency.GetSpent(capture),
                        (int earned) => LoadedGame.GameData.Currency.SetEarned(capture, earned),
                        (int spent) => LoadedGame.GameData.Currency.SetSpent(capture, spent))));
            }
        }

        protected void AddDefaultInventoryControls(List<DesignConsoleControl> recoveryControls)
        {
            recoveryControls.Add(new DesignConsoleTextControl("Inventory data", false));
            // Adds one field per configured inventory item, labelled "ID: Name" and keyed by ID.
            foreach (InventoryItem item in ConfigurationFile.Instance.Inventory.GetItems(typeof(InventoryItem)))
            {
                // The same per-iteration capture as in the currency loop, here of the item ID.
                string capture = item.ID;
                recoveryControls.Add(CreateIntTextField(
                    item.ID + ": " + item.Name,
                    () => LoadedGame.Inventory[capture],
                    MakeUpdater(
                        () => LoadedGame.Inventory[capture],
                        () => LoadedGame.GameData.Inventory.GetEarned(capture),
                        () => LoadedGame.GameData.Inventory.GetSpent(capture),
                        (int earned) => LoadedGame.GameData.Inventory.SetEarned(capture, earned),
                        (int spent) => LoadedGame.GameData.Inventory.SetSpent(capture, spent))));
            }
        }

        /// <summary>
        /// Returns a setter that edits the balance indirectly by adjusting earned or spent totals.
        /// The first call for each loaded game records the original earned and spent values; later calls restore them
        /// before applying, so repeated edits replace rather than accumulate. Example: earned 100,
        /// spent 40, balance 60; entering 50 sets spent to 50; then entering 80 restores spent to
        /// 40 and sets earned to 120.
        /// </summary>
        private Action<int> MakeUpdater(Func<int> getBalance, Func<int> getEarned, Func<int> getSpent, Action<int> setEarned, Action<int> setSpent)
        {
            // -1 marks that nothing has been recorded yet. These locals and firstGame live in the
            // closure, so each field remembers its own originals.
            int firstEarned = -1;
            int firstSpent = -1;
            object firstGame = null;
            return delegate( int newBalance )
            {
                // Re-records the originals when LoadedGame has been replaced by a new load, so
                // originals from an earlier game are never restored into a different one.
                if (firstEarned == -1 || !ReferenceEquals(firstGame, LoadedGame))
                {
                    firstGame = LoadedGame;
                    // don't actually save this as we promised... only when it's first entered.
                    firstEarned = getEarned();
                    firstSpent = getSpent();
                }
                else
                {
                    // Restoring first makes getBalance() below return the original balance, so the
                    // change is measured from the original rather than from the last edit.
                    setEarned(firstEarned);
                    setSpent(firstSpent);
                }

                // A lower target raises spent and a higher one raises earned; the other total
                // keeps its original value. An equal input takes the else branch and adds zero to
                // earned.
                if( getBalance() > newBalance )
                    setSpent( firstSpent + getBalance() - newBalance );
                else
                    setEarned( firstEarned + newBalance - getBalance() );
            };
        }

        /// <summary>
        /// Text that fails to parse or falls outside min..max is ignored without feedback, so the
        /// value stays as it was. The default bounds cover the full int range.
        /// </summary>
        protected DesignConsoleTextFieldControl CreateIntTextField(string label, Func<int> getValue, Action<int> setValue, int min = Int32.MinValue, int max = Int32.MaxValue)
        {
            // The current value is passed as a function, so the field takes its text from the
            // getter rather than from a string captured here.
            return new DesignConsoleTextFieldControl(label, () => getValue().ToString(), delegate( string text )
            {
                int value;
                if (Int32.TryParse(text, out value) && value >= min && value <= max)
                {
                    setValue(value);
                }
            });
        }

        private void SetStatusForLoadedData()
        {
            // AppVersion packs the version as major*10000 + minor*100 + build. For example, 20315
            // gives major 2, minor (20315-20000)/100 = 3, and build 15.
            int majorVersion = LoadedMainData.Metadata.AppVersion / 10000;
            int minorVersion = (LoadedMainData.Metadata.AppVersion - majorVersion * 10000) / 100;
            int buildVersion = LoadedMainData.Metadata.AppVersion - majorVersion * 10000 - minorVersion * 100;

            // Replaces any earlier status text, so callers that want a prefix must add it
            // afterwards.
            Status.Text = "Date Saved: " + LoadedMainData.Metadata.SaveDate.ToString( "g" ) +
                          "\nApp Version: " + majorVersion + "." + minorVersion + "." + buildVersion +
                          "\nDevice Name: " + LoadedMainData.Metadata.SavingDeviceName;

            // Warnings are appended: one when the saved version is below the manager's minimum,
            // and one when no identity provider is recorded.
            if( LoadedMainData.Metadata.AppVersion < SaveManagerInstance.MinAppVersion )
                Status.Text += "\n****IMPORTANT****:\n USER WILL BE REQUIRED TO UPGRADE UPON LOADING RECOVERY DATA.";

            if( String.IsNullOrEmpty( LoadedMainData.IdentityData.Provider ) )
                Status.Text += "\n****IMPORTANT****:\n USER IS NOT SIGNED IN TO FACEBOOK AND WILL BE UNABLE TO LOAD RECOVERY DATA.";
        }

        private void LoadData( DesignConsoleButtonControl.ButtonClickParameters parameters )
        {
            // The result arrives in a callback. Null data means failure: only the error detail is
            // shown, and any previously loaded data stays in place.
            GameDataTransfer.Instance.TransferFromServer( Key.Text, delegate( byte[] data, GameDataTransfer.Error error )
            {
                if( data != null )
                {
                    // Decoded as UTF-8, which matches how ActuallyUploadData encodes the record
                    // before uploading it.
                    string mainRecordValue = System.Text.Encoding.UTF8.GetString( data );
                    LoadDataFromString( parameters, mainRecordValue );
                }
                else
                {
                    Status.Text = "Error loading data: " + error.Detail;
                }
            } );
        }

        private void LoadDataFromString(DesignConsoleButtonControl.ButtonClickParameters parameters, string mainRecordValue)
        {
            TMainData mainData;
            // Shared end point of both load paths. On error the static data is left untouched and
            // only the status reports the error code.
            Renratix.Saving.Error error = SaveManagerInstance.LoadMainRecord(mainRecordValue, out mainData);
            if (error.Code == ErrorCode.NoError)
            {
                LoadedMainData = mainData;
                // The subclass builds the game from the parsed record; LoadedGame is set only when
                // parsing succeeded.
                LoadedGame = CreateSaveGame( mainData );

                SetStatusForLoadedData();
                // The prefix is added after SetStatusForLoadedData because that call overwrites
                // Status.Text.
                Status.Text = "Downloaded " + mainRecordValue.Length + " bytes. \n" + Status.Text;

                // A missing identity ID does not cancel the load; it only pushes an explanation
                // screen over this one.
                if( String.IsNullOrEmpty( LoadedMainData.IdentityData.ID ) )
                {
                    DesignConsoleScreen screen = new DesignConsoleScreen( "Not signed into Facebook." );
                    screen.AddText( "This user is not signed into Facebook. Users must be signed into Facebook in order to load recovery data. The user MUST sign into Facebook first and then resubmit their data recovery request (by sending a new message through the inbox.)", false );
                    parameters.Displayer.PushScreen( screen );
                }
            }
            else
            {
                Status.Text = "Downloaded data (" + mainRecordValue.Length + " bytes) has error: " + error.Code;
            }
        }

        protected abstract TSaveGame CreateSaveGame( TMainData mainData );

        private void LoadDataFromGame( DesignConsoleButtonControl.ButtonClickParameters parameters )
        {
            Renratix.Saving.SaveManager<TMainData, TSaveGame, TGameData, TMergedTransactionData, TPromoCodeRedeemer> saveInstance = SaveManagerInstance;
            // Serializes the running game with fresh metadata and feeds the text through
            // LoadDataFromString, so local data goes through the same parse and checks as
            // downloaded data.
            TSaveGame currentGame = saveInstance.CurrentSaveGame;
            Metadata metadata = new Metadata(saveInstance.CurrentAppVersion, saveInstance.MinAppVersion);
            // Written into the metadata; it later appears as the Device Name line of the status.
            metadata.SavingDeviceName = "Sample Studio Support";
            string mainRecordValue = saveInstance.SaveDataToString( currentGame, metadata );
            LoadDataFromString( parameters, mainRecordValue );
        }

        private void LoadDataIntoGame()
        {
            string mainRecordValue = LoadedGameDataToString();
            // Sends the edited LoadedGame, re-serialized, to the save manager as recovery data; a
            // failure is only logged.
            Renratix.Saving.Error error = SaveManagerInstance.LoadRecoveryData(mainRecordValue, true);
            if (error.Code != ErrorCode.NoError)
            {
                UnityEngine.Debug.LogError("Error loading data into game: " + error.Code);
            }
        }

        private string LoadedGameDataToString()
        {
            Renratix.Saving.SaveManager<TMainData, TSaveGame, TGameData, TMergedTransactionData, TPromoCodeRedeemer> saveInstance = SaveManagerInstance;
            // The metadata is rebuilt with this build's current and minimum versions rather than
            // taken from LoadedMainData.
            Metadata metadata = new Metadata(saveInstance.CurrentAppVersion, saveInstance.MinAppVersion);
            metadata.SavingDeviceName = "Sample Studio Support";
            return saveInstance.SaveDataToString(LoadedGame, metadata);
        }

		void GotoBrowseAllDataScreenInternal(DesignConsoleButtonControl.ButtonClickParameters parameters) {
			// Adapter that passes the static LoadedGame to the subclass hook when the button is
			// clicked.
			GotoBrowseAllDataScreen(parameters, LoadedGame);
		}

		protected abstract void GotoBrowseAllDataScreen(DesignConsoleButtonControl.ButtonClickParameters parameters, TSaveGame saveGame);

		void GotoReviewScreen(DesignConsoleButtonControl.ButtonClickParameters parameters) {
			DesignConsoleScreen screen = new DesignConsoleScreen("Review Changes");
			// Builds the diff baseline: after ClearDataForDiff, LoadedMainData is turned into a
			// fresh game, and LoadedGame, which holds the console edits, is compared against it.
			LoadedMainData.ClearDataForDiff();
			TSaveGame currentGame = CreateSaveGame(LoadedMainData);
			List<Difference> diffs = new List<Difference>();
			CollectDifferencesContext context = new CollectDifferencesContext();
			LoadedGame.CollectDifferences(currentGame, diffs, context);
			// Each difference is classified by which side is null. Both set means a change, a null
			// new value means a deletion (also when both are null), and anything else is an
			// addition.
			foreach(Difference diff in diffs) {
				string newValue = diff.NewValue;
				string oldValue = diff.OriginalValue;
				if(newValue != null && oldValue != null) {
					screen.AddText("CHANGED " + diff.Path, false);
					screen.AddText("Old Value: " + oldValue, false);
					screen.AddText("New Value: " + newValue, false);
				} else if(newValue == null) {
					screen.AddText("DELETED " + diff.Path, false);
					screen.AddText("Old Value: " + oldValue, false);
				} else {
					screen.AddText("ADDED " + diff.Path, false);
					screen.AddText("New Value: " + newValue, false);
				}
				screen.AddText(string.Empty, false);
			}
			// Upload is reachable only from this review screen, after the differences have been
			// listed.
			screen.AddButton("Upload Modified Data Now", ActuallyUploadData);
			parameters.Displayer.PushScreen(screen);
		}

		void ActuallyUploadData(DesignConsoleButtonControl.ButtonClickParameters parameters) {
			// Both an identity ID and a provider are required; otherwise an explanation screen is
			// pushed and nothing is sent.
			if(String.IsNullOrEmpty(LoadedMainData.IdentityData.ID) || String.IsNullOrEmpty(LoadedMainData.IdentityData.Provider)) {
				DesignConsoleScreen screen = new DesignConsoleScreen("Not signed into Facebook.");
				screen.AddText("Data without a Facebook sign in cannot be uploaded.", false);
				parameters.Displayer.PushScreen(screen);
				return;
			}
			// The review screen is popped before the status screen is pushed, so the status screen
			// takes its place.
			parameters.Displayer.PopScreen();
			DesignConsoleScreen secondScreen = new DesignConsoleScreen("Upload Game Data");
			DesignConsoleTextControl uploadStatus = new DesignConsoleTextControl("Uploading...", false);
			secondScreen.AddControl(uploadStatus);
			parameters.Displayer.PushScreen(secondScreen);
			byte[] buffer = System.Text.Encoding.UTF8.GetBytes(LoadedGameDataToString());
			// The callback shows "Upload Completed." on success; otherwise it shows the error
			// detail, or the error type name when no detail is given.
			GameDataTransfer.Instance.TransferToServer(buffer, true, true, true, delegate(GameDataTransfer.Error error) {
				if(error.ErrorType == GameDataTransfer.Error.Type.NoError) {
					uploadStatus.Text = "Upload Completed.";
				} else if(string.IsNullOrEmpty(error.Detail)) {
					uploadStatus.Text = error.ErrorType.ToString();
				} else {
					uploadStatus.Text = error.Detail;
				}
			});
		}
	}
}
