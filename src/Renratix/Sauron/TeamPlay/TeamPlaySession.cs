/*
 * Runs a client session for a tournament service. Each operation builds its request fields in a
 * lambda and passes it, along with a response-parsing lambda, to APICall. APICall schedules a
 * coroutine that frames, gzips and SHA-1 signs the request, posts it, decompresses the reply and
 * hands the bytes to the parser before calling back. The parsers write into shared cached objects
 * held by the factories and into LocalPlayer, so every reply changes state that other code reads.
 * CheckRegistered, Login or Register must make LocalPlayer an ExistingPlayer before UpdateProfile,
 * Join or SubmitScore, which throw otherwise.
 */
namespace Renratix.Sauron.TeamPlay {
    using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using ICSharpCode.SharpZipLib.GZip;

public class TeamPlaySession {
        /// <summary>
        /// Type codes of the typed objects inside a decoded response. Type 1, the error object, is
        /// matched by its literal value in HandleStandardObjects. Codes 2 and 10 are consumed there
        /// too, and the rest are handled by each call's own parser.
        /// </summary>
        const byte ResponseHeaders = 2;
        const byte ResponsePlayerProfile = 3;
        const byte TournamentSchedules = 4;
        const byte ClanRankings = 5;
        const byte OverallMVPRankings = 6;
        const byte ClanMVPRankings = 7;
        const byte ResponseSessionControllerName = 10;

        /// <summary>
        /// Callers may pass this as the actionRequirement of GetTournaments, GetRankings or
        /// GetPlayerProfile. APICall writes whatever string it gets as the third field of every
        /// request body.
        /// </summary>
        public const string NoActionRequirement = "";
        /// <summary>
        /// The DateTime for zero milliseconds since 1970, so it converts back to 0 when a timestamp
        /// is written as milliseconds.
        /// </summary>
        public static readonly System.DateTime NoTimeRequirement = Renratix.Util.TimeUtil.ConvertMillisecondsSince1970ToDateTime (0L);

        /// <summary>
        /// Optional and null by default. It is passed unchanged to every SauronRequest this session
        /// creates.
        /// </summary>
        Renratix.Sauron.Util.TestServer _testServer;

        /// <summary>
        /// Rejects a null or empty appID before anything else, because the ID is written into every
        /// request and, on the normal host, forms part of the base URL. Each factory is handed this
        /// session. ClanFactory is not assigned here, so it must be set before clan rankings are
        /// parsed. A PlayerPrefs value "UseSauronTestHost" greater than 0 sends all calls to
        /// Sauron.HostName instead of the per-app host.
        /// </summary>
        public TeamPlaySession (string appID, Renratix.Sauron.Util.TestServer server = null) {
            if (string.IsNullOrEmpty (appID)) {
                throw new System.ArgumentException ("appID must be non-empty");
            }

            AppID = appID;
            _testServer = server;
            TournamentScheduleFactory = new TournamentScheduleFactory(this);
            TournamentFactory = new TournamentFactory(this);
            PlayerFactory = new PlayerFactory(this);
            PlayerScoreListFactory = new ScoreListFactory<PlayerScore>(this);
            ClanScoreListFactory = new ScoreListFactory<ClanScore>(this);

            if (UnityEngine.PlayerPrefs.GetInt("UseSauronTestHost", 0) > 0) {
                TeamPlayURLBase = "https://" + Sauron.HostName + "/teamPlay/";
            } else {
                TeamPlayURLBase = "https://" + appID + ".teamplay.gamestudio.example/teamPlay/";
            }
        }

        /// <summary>
        /// Always ends in a slash, because APICall appends the bare API name to it.
        /// </summary>
        string TeamPlayURLBase {
            get;
            set;
        }

        public string AppID {
            get;
            private set;
        }

        bool _useTestDatabase;
        /// <summary>
        /// Written as the first byte of every request body. A real change discards the local
        /// player, and the factory's copy is reset as well, so the next LocalPlayer read creates a
        /// fresh one with ID 0. Setting the value it already has does nothing.
        /// </summary>
        public bool UseTestDatabase {
            get {
                return _useTestDatabase;
            }
            set {
                if (_useTestDatabase != value) {
                    _useTestDatabase = value;
                    _LocalPlayer = null;
                    PlayerFactory.ResetLocalPlayer ();
                }
            }
        }

        /// <summary>
        /// Static, so it applies to every session at once. While true, each APICall skips the
        /// network and reports ErrorType.Disabled through the callback.
        /// </summary>
        static bool TeamPlayDisabled = false;
        public static bool Disabled {
            get {
                return TeamPlaySession.TeamPlayDisabled;
            }
            set {
                TeamPlaySession.TeamPlayDisabled = value;
            }
        }

        /// <summary>
        /// A playerID of 0 means no known ID, so only the key is sent to checkRegistered. Otherwise
        /// the cached local player for that ID is installed and given the key before "login" is
        /// sent with the notification key's timestamp. Either way the callback receives
        /// LocalPlayer.
        /// </summary>
        public void Login (
            string playerKey,
            ulong playerID,
            TournamentNotificationKey notificationKey,
            TeamPlayCallback<LocalPlayer> callback
            ) {
            if (playerID == 0) {
                CheckRegistered (playerKey, callback);
            } else {
                LocalPlayer = PlayerFactory.GetCachedOrCreateNewLocalPlayer (playerID);
                LocalPlayer.PlayerKey = playerKey;
                Login (playerID, playerKey, notificationKey.Timestamp, callback);
            }
        }

        LocalPlayer _LocalPlayer;
        public LocalPlayer LocalPlayer {
            get {
                // Lazily created with ID 0 from the factory, so reading this property never
                // returns null.
                if (_LocalPlayer == null) {
                    LocalPlayer = PlayerFactory.GetCachedOrCreateNewLocalPlayer (0);
                }

                return _LocalPlayer;
            }
            private set {
                _LocalPlayer = value;
            }
        }

        /// <summary>
        /// Takes the earliest LastUpdate across all cached schedules. Example: schedules last
        /// updated at 10:00 and 09:30 give a key of 09:30. With no cached schedules the key is
        /// DateTime.MaxValue.
        /// </summary>
        public TournamentNotificationKey TournamentNotificationKey {
            get {
                var firstUpdateTime = System.DateTime.MaxValue;
                foreach (var schedule in TournamentScheduleFactory.AllTournamentSchedules) {
                    var lastUpdate = schedule.LastUpdate;
                    firstUpdateTime = (firstUpdateTime < lastUpdate ? firstUpdateTime : lastUpdate);
                }
                return new TournamentNotificationKey (firstUpdateTime);
            }
        }

        /// <summary>
        /// Passes a null callback to each schedule, so the results only land in the caches.
        /// </summary>
        public void RefreshAllTournaments () {
            foreach (var schedule in TournamentScheduleFactory.AllTournamentSchedules) {
                schedule.GetCurrentTournaments ((TeamPlayCallback<Tournament[]>)null);
            }
        }

        public IClanFactory ClanFactory { get; set; }
        public IPlayerFactory PlayerFactory { get; set; }
        public ITournamentFactory TournamentFactory { get; set; }
        public ITournamentScheduleFactory TournamentScheduleFactory { get; set; }
        internal ScoreListFactory<PlayerScore> PlayerScoreListFactory { get; set; }
        internal ScoreListFactory<ClanScore> ClanScoreListFactory { get; set; }

        /// <summary>
        /// Sends only the player key. HandleStandardObjects runs first so that any error and the
        /// headers are on the response before the typed objects are parsed. A PlayerNotFound error
        /// marks the local player NewPlayer, which is the state Register expects to follow. The
        /// callback's value is LocalPlayer even when an error came back.
        /// </summary>
        internal void CheckRegistered (string playerKey, TeamPlayCallback<LocalPlayer> callback) {
            APICall ("checkRegistered",
            string.Empty,
            CallbackAdapter<LocalPlayer> (callback),
            s => s.WriteUTF (playerKey),
            data => {
                var result = new Response<LocalPlayer> ();
                HandleStandardObjects (result, data);

                foreach (var obj in Renratix.Sauron.Util.ResponseObject.ReadResponseObjects (data)) {
                    switch (obj.Type) {
                    case ResponsePlayerProfile:
                        // With initializeLocalPlayer true this may replace LocalPlayer with
                        // another instance, so the key is set only afterwards.
                        ParsePlayerProfile (obj, result, 0, true);

                        LocalPlayer.PlayerKey = playerKey;

                        // MinValue pulls every cached tournament's LastUpdate back to the earliest
                        // possible time, which marks them all as stale.
                        ResetTournamentUpdateTime (System.DateTime.MinValue);
                        break;
                    case TournamentSchedules:
                        ParseTournamentSchedules (obj, result);
                        break;
                    default:
                        break;
                    }
                }
                result.Value = LocalPlayer;
                if (result.Error != null && result.Error.Type == ErrorType.PlayerNotFound) {
                    LocalPlayer.RegistrationState = LocalPlayerRegistrationState.NewPlayer;
                }
                return result;
            }
            );

        }

        /// <summary>
        /// Only ever moves a time back. Example: with a timestamp of 11:00, a tournament updated at
        /// 12:00 becomes 11:00 and one updated at 10:00 stays as it is.
        /// </summary>
        private void ResetTournamentUpdateTime (System.DateTime tournamentNotificationTimestamp) {
            foreach (var tournament in TournamentFactory.CachedTournaments) {
                if (tournament.LastUpdate > tournamentNotificationTimestamp) {
                    tournament.LastUpdate = tournamentNotificationTimestamp;
                }
            }
        }

        /// <summary>
        /// Sends the ID, the key and the timestamp as whole milliseconds since 1970. On
        /// PlayerNotFound the local player is marked NewPlayer and its ID is cleared to 0, so the
        /// next public Login takes the checkRegistered path.
        /// </summary>
        private void Login (
            ulong playerID,
            string playerKey,
            System.DateTime tournamentNotificationTimestamp,
            TeamPlayCallback<LocalPlayer> callback
            ) {
            APICall ("login",
                string.Empty,
                CallbackAdapter<LocalPlayer> (callback),
            stream => {
                stream.WriteUnsignedLong (playerID);
                stream.WriteUTF (playerKey);
                // The cast truncates. Example: 1.5007 seconds becomes 1500 ms.
                stream.WriteLong ((long)(Renratix.Util.TimeUtil.ToSecondsSince1970 (tournamentNotificationTimestamp) * 1000d));
            },
            data => {
                var result = new Response<LocalPlayer> ();
                HandleStandardObjects (result, data);

                result.Value = LocalPlayer;
                foreach (var obj in Renratix.Sauron.Util.ResponseObject.ReadResponseObjects (data)) {
                    switch (obj.Type) {
                    case ResponsePlayerProfile:
                        ParsePlayerProfile (obj, result, 0, true);
                        // After the profile is installed, cached tournaments newer than the
                        // notification timestamp are pulled back to it.
                        ResetTournamentUpdateTime (tournamentNotificationTimestamp);
                        break;
                    case TournamentSchedules:
                        ParseTournamentSchedules (obj, result);
                        break;
                    default:
                        break;
                    }
                }
                if (result.Error != null && result.Error.Type == ErrorType.PlayerNotFound) {
                    LocalPlayer.RegistrationState = LocalPlayerRegistrationState.NewPlayer;
                    LocalPlayer.PlayerID = 0;
                }
                return result;
            }
            );
        }

        /// <summary>
        /// Reads only schedule objects from the reply. It reads the _LocalPlayer field directly
        /// rather than the lazy property.
        /// </summary>
        private void Refresh (
            System.DateTime timestamp,
            TeamPlayCallback callback
            ) {
            // Captured when the call is made; the stream lambda below runs later, inside the
            // coroutine.
            var playerID = _LocalPlayer.PlayerID;
            APICall ("refresh",
                string.Empty,
                callback,
            stream => {
                stream.WriteUnsignedLong (playerID);
                stream.WriteLong ((long)(Renratix.Util.TimeUtil.ToSecondsSince1970 (timestamp) * 1000d));
            },
            data => {
                var result = new Response ();
                HandleStandardObjects (result, data);

                foreach (var obj in Renratix.Sauron.Util.ResponseObject.ReadResponseObjects (data)) {
                    switch (obj.Type) {
                    case TournamentSchedules:
                        ParseTournamentSchedules (obj, result);
                        break;
                    default:
                        break;
                    }
                }
                return result;
            }
            );
        }

        /// <summary>
        /// Request fields, in order: key, name, a long 1, the social-image flag byte, the
        /// zero-terminated social network list, profile data, RequestParameters' UserID, and the
        /// test-player byte. The reply's profile object carries only the new player ID. That ID,
        /// the key and ExistingPlayer state are set on the current LocalPlayer.
        /// </summary>
        internal void Register (string playerKey, TeamPlayCallback<LocalPlayer> callback) {
            APICall ("register",
                string.Empty,
                CallbackAdapter<LocalPlayer> (callback),
            stream => {
                stream.WriteUTF (playerKey);
                stream.WriteUTF (LocalPlayer.Name);
                stream.WriteLong (1);
                stream.WriteByte ((byte)(LocalPlayer.DisplaySocialImage ? 1 : 0));
                WriteSocialNetworks (stream, LocalPlayer);
                stream.WriteUTF (LocalPlayer.ProfileData);
                stream.WriteUnsignedLong (RequestParameters.Instance.UserID);
                stream.WriteByte ((byte)(LocalPlayer.TestPlayer ? 1 : 0));
            },
            data => {
                var result = new Response<LocalPlayer> ();
                HandleStandardObjects (result, data);

                foreach (var obj in Renratix.Sauron.Util.ResponseObject.ReadResponseObjects (data)) {
                    switch (obj.Type) {
                    case ResponsePlayerProfile:
                        LocalPlayer.PlayerKey = playerKey;
                        // Read with a stream of its own instead of ParsePlayerProfile, because
                        // this profile object holds nothing but the ID.
                        using (var stream = obj.OpenStream()) {
                            LocalPlayer.PlayerID = stream.ReadUnsignedLong ();
                        }

                        LocalPlayer.RegistrationState = LocalPlayerRegistrationState.ExistingPlayer;
                        result.Value = LocalPlayer;
                        break;
                    default:
                        break;
                    }
                }
                return result;
            }
            );
        }

        /// <summary>
        /// The state check throws at once on the caller's stack, before any request is queued. The
        /// reply profile is parsed with initializeLocalPlayer false. If the cache returns the local
        /// player, its profile data is then compared against the server's copy rather than
        /// overwritten.
        /// </summary>
        internal void UpdateProfile (TeamPlayCallback<LocalPlayer> callback) {
            if (LocalPlayer.RegistrationState != LocalPlayerRegistrationState.ExistingPlayer) {
                throw new System.InvalidOperationException ("Local player must be logged in before you can update their profile.");
            }

            APICall ("updateProfile",
                string.Empty,
                CallbackAdapter<LocalPlayer> (callback),
            stream => {
                stream.WriteUnsignedLong (LocalPlayer.PlayerID);
                stream.WriteUTF (LocalPlayer.PlayerKey);
                stream.WriteUTF (LocalPlayer.Name);
                stream.WriteByte ((byte)(LocalPlayer.DisplaySocialImage ? 1 : 0));
                WriteSocialNetworks (stream, LocalPlayer);
                stream.WriteUTF (LocalPlayer.ProfileData);

                stream.WriteUnsignedLong (RequestParameters.Instance.UserID);
            },
            data => {
                var result = new Response<LocalPlayer> ();
                HandleStandardObjects (result, data);

                foreach (var obj in Renratix.Sauron.Util.ResponseObject.ReadResponseObjects (data)) {
                    switch (obj.Type) {
                    case ResponsePlayerProfile:
                        ParsePlayerProfile (obj, result, 0, false);
                        result.Value = LocalPlayer;
                        break;
                    default:
                        break;
                    }
                }
                return result;
            }
            );
        }

        /// <summary>
        /// A null clan is sent as clan ID 0. The schedule's LastUpdate is converted to UTC before
        /// being turned into milliseconds. The callback's value is the tournament object that was
        /// passed in; it is a cached instance, so parsing updates it in place if the server
        /// includes it.
        /// </summary>
        internal void Join (Tournament tournament, Clan clan, TeamPlayCallback<Tournament> callback) {
            if (LocalPlayer.RegistrationState != LocalPlayerRegistrationState.ExistingPlayer) {
                throw new System.InvalidOperationException ("Local player must be logged in before you can join tournaments.");
            }

            APICall ("joinTournament",
                string.Empty,
                CallbackAdapter<Tournament> (callback),
            stream => {
                stream.WriteUnsignedLong (LocalPlayer.PlayerID);
                stream.WriteUTF (LocalPlayer.PlayerKey);
                stream.WriteLong (tournament.TournamentID);
                stream.WriteUnsignedLong (clan == null ? 0 : clan.ClanID);
                stream.WriteLong ((long)(Renratix.Util.TimeUtil.ToSecondsSince1970 (tournament.TournamentSchedule.LastUpdate.ToUniversalTime ()) * 1000d));
            },
            data => {
                var result = new Response<Tournament> ();
                HandleStandardObjects (result, data);

                foreach (var obj in Renratix.Sauron.Util.ResponseObject.ReadResponseObjects (data)) {
                    switch (obj.Type) {
                    case TournamentSchedules:
                        ParseTournamentSchedules (obj, result);
                        result.Value = tournament;
                        break;
                    default:
                        break;
                    }
                }
                return result;
            }
            );
        }

        /// <summary>
        /// Value2 holds the tournaments of the schedules object; if there are several such objects,
        /// the last one parsed wins. Value is looked up in the cache only after the loop, so a
        /// schedule the parse just created is found there.
        /// </summary>
        internal void GetTournaments (
            long tournamentScheduleID,
            long tournamentID,
            System.DateTime lastTournamentScheduleRefresh,
            string actionRequirement,
            TeamPlayCallback<TournamentSchedule, Tournament[]> callback
        ) {
            APICall ("getTournaments",
                actionRequirement,
                CallbackAdapter<TournamentSchedule, Tournament[]> (callback),
            stream => {
                stream.WriteUnsignedLong (LocalPlayer.PlayerID);
                stream.WriteLong (tournamentScheduleID);
                stream.WriteLong (tournamentID);
                stream.WriteLong ((long)(Renratix.Util.TimeUtil.ToSecondsSince1970 (lastTournamentScheduleRefresh) * 1000d));
            },
            data => {
                var result = new Response<TournamentSchedule, Tournament[]> ();
                HandleStandardObjects (result, data);

                foreach (var obj in Renratix.Sauron.Util.ResponseObject.ReadResponseObjects (data)) {
                    switch (obj.Type) {
                    case TournamentSchedules:
                        result.Value2 = ParseTournamentSchedules (obj, result);
                        break;
                    default:
                        break;
                    }
                }
                result.Value = TournamentScheduleFactory.GetCached (tournamentScheduleID);
                return result;
            }
            );
        }

        /// <summary>
        /// The dirty flag and the profile data are captured when the call is made, not when the
        /// request runs. After a reply with no error, the flag is cleared only if the profile still
        /// equals what was sent. Example: "A" is submitted, the app sets "B" during the request,
        /// the comparison fails and the flag stays set for the next submission.
        /// </summary>
        internal void SubmitScore (
            Tournament tournament,
            long score,
            ulong scoreKey,
            int scorePasscode,
            string scoreDataOrNull,
            TeamPlayCallback<Tournament> callback
            ) {
            if (LocalPlayer.RegistrationState != LocalPlayerRegistrationState.ExistingPlayer) {
                throw new System.InvalidOperationException ("Local player must be logged in before you can submit scores.");
            }

            var submitProfile = LocalPlayer.ProfileDataDirty;
            var submittedProfile = LocalPlayer.ProfileData;
            APICall ("submitScore",
                string.Empty,
                CallbackAdapter<Tournament> (callback),
            stream => {
                stream.WriteUnsignedLong (LocalPlayer.PlayerID);
                stream.WriteUTF (LocalPlayer.PlayerKey);
                stream.WriteLong (tournament.TournamentID);
                stream.WriteUnsignedLong (scoreKey);
                stream.WriteLong (score);
                stream.WriteInt (scorePasscode);
                // Optional fields are a presence byte, 0 or 1, followed by the string only when
                // the byte is 1.
                stream.WriteByte ((byte)(scoreDataOrNull == null ? 0 : 1));
                if (scoreDataOrNull != null) {
                    stream.WriteUTF (scoreDataOrNull);
                }
                stream.WriteByte ((byte)(submitProfile ? 1 : 0));
                if (submitProfile) {
                    stream.WriteUTF (submittedProfile);
                }

                stream.WriteLong ((long)(Renratix.Util.TimeUtil.ToSecondsSince1970 (tournament.TournamentSchedule.LastUpdate) * 1000d));
            },
            data => {
                var result = new Response<Tournament> ();
                HandleStandardObjects (result, data);

                foreach (var obj in Renratix.Sauron.Util.ResponseObject.ReadResponseObjects (data)) {
                    switch (obj.Type) {
                    case TournamentSchedules:
                        // Passing the schedule ID puts ParseTournamentSchedules in single mode. It
                        // reads exactly one tournament record with no schedule prefix. Value is
                        // the tournament whose ID matches, or stays null if none does.
                        var tournaments = ParseTournamentSchedules (obj, result, tournament.TournamentSchedule.TournamentScheduleID);
                        foreach (var t in tournaments) {
                            if (t.TournamentID == tournament.TournamentID) {
                                result.Value = t;
                                break;
                            }
                        }
                        break;
                    default:
                        break;
                    }
                }

                if (result.Error == null && submittedProfile == LocalPlayer.ProfileData) {
                    LocalPlayer.ProfileDataDirty = false;
                }

                return result;
            }
            );
        }

        internal void GetRankings (
            string actionRequirement,
            ulong clanID,
            long scheduleID,
            System.DateTime scheduleUpdatedDate,
            long tournamentID,
            long leagueID,
            LeaderboardType leaderboardTypes,
            TeamPlayCallback<ScoreList[]> callback) {

            // An unregistered local player is sent as player ID 0. The schedules object has to
            // come before the ranking objects, because the rankings are attached to the tournament
            // chosen from it. Each ranking object adds one ScoreList, in the order received.
            APICall ("getRankings",
                actionRequirement,
                CallbackAdapter<ScoreList[]> (callback),
            stream => {
                var playerID = LocalPlayer.PlayerID;
                if (LocalPlayer.RegistrationState != LocalPlayerRegistrationState.ExistingPlayer) {
                    playerID = 0;
                }

                stream.WriteUnsignedLong (playerID);
                stream.WriteUnsignedLong (clanID);
                stream.WriteLong (scheduleID);
                stream.WriteLong (tournamentID);
                stream.WriteLong (leagueID);
                stream.WriteInt ((int)leaderboardTypes);
                stream.WriteLong ((long)(Renratix.Util.TimeUtil.ToSecondsSince1970 (scheduleUpdatedDate) * 1000d));
                UnityEngine.Debug.Log ($"getRankings(playerID = {playerID}; clanID = {clanID}; " +
                    $"scheduleID = {scheduleID}; tournamentID = {tournamentID}; " +
                    $"leagueID = {leagueID}; leaderboardTypes = {(int)leaderboardTypes}; " +
                    $"lastUpdateTimestamp = {(long) (Renratix.Util.TimeUtil.ToSecondsSince1970(scheduleUpdatedDate) * 1000d)})");
            },
            data => {
                var response = new Response<ScoreList[]> ();
                Tournament tournament = null;
                var scoreLists = new System.Collections.Generic.List<ScoreList> ();

                HandleStandardObjects (response, data);

                foreach (var obj in Renratix.Sauron.Util.ResponseObject.ReadResponseObjects (data)) {
                    switch (obj.Type) {
                    case TournamentSchedules:
                        var tournaments = ParseTournamentSchedules (obj, response);
                        foreach (var t in tournaments) {
                            // A tournamentID of 0 or less picks the first parsed tournament; 42
                            // picks the one with ID 42. If nothing matches, tournament stays null.
                            if (t.TournamentID == tournamentID || tournamentID <= 0) {
                                tournament = t;
                                break;
                            }
                        }
                        break;
                    case ClanRankings: {
                        var scores = ParseClanRankings (obj, response, scheduleID, tournament);
                        scoreLists.Add (scores);
                        break;
                    }
                    case OverallMVPRankings: {
                        var scores = ParseMVPRankings (obj, response, scheduleID, tournament, 0);
                        scoreLists.Add (scores);
                        break;
                    }
                    case ClanMVPRankings: {
                        // Clan MVP lists are keyed and filtered by clanID; the overall list above
                        // uses 0.
                        var scores = ParseMVPRankings (obj, response, scheduleID, tournament, clanID);
                        scoreLists.Add (scores);
                        break;
                    }
                    default:
                        break;
                    }
                }

                UnityEngine.Debug.Log ($"get rankings response:{response}");

                response.Value = scoreLists.ToArray ();
                return response;
            }
            );
        }

        internal void GetPlayerProfile (
            ulong playerID,
            SocialNetwork? socialNetwork,
            string socialNetworkID,
            long scheduleID,
            long tournamentID,
            string actionRequirement,
            TeamPlayCallback<Player> callback
            ) {
            // Passes tournamentID so ParsePlayerProfile can record the player's clan for that
            // tournament, and does not touch LocalPlayer.
            APICall ("getPlayerProfile",
                actionRequirement,
                CallbackAdapter<Player> (callback),
            stream => {
                // A social network plus a non-empty ID selects lookup by network: player ID 0, the
                // network byte, then the ID string. Otherwise playerID is written followed by a
                // network byte of 0.
                if (socialNetwork.HasValue && !string.IsNullOrEmpty (socialNetworkID)) {
                    stream.WriteLong (0);
                    stream.WriteByte ((byte)socialNetwork.Value);
                    stream.WriteUTF (socialNetworkID);
                } else {
                    stream.Write (playerID);
                    stream.WriteByte (0);
                }
                stream.Write (scheduleID);
                stream.Write (tournamentID);
            },
            data => {
                var response = new Response<Player>();
                HandleStandardObjects (response, data);

                foreach (var obj in Renratix.Sauron.Util.ResponseObject.ReadResponseObjects (data)) {
                    switch (obj.Type) {
                    case ResponsePlayerProfile:
                        response.Value = ParsePlayerProfile (obj, response, tournamentID, false);
                        break;
                    default:
                        break;
                    }
                }
                return response;
            }
            );
        }

        /// <summary>
        /// Turns a typed callback into the untyped one APICall takes. The cast requires the
        /// response processor to build a Response&lt;T&gt; of the same T. A null callback still
        /// yields a non-null delegate that does nothing, so APICall's null checks never skip it.
        /// </summary>
        TeamPlayCallback CallbackAdapter<T> (TeamPlayCallback<T> callback) {
            return r => {
                if (callback != null) {
                    var derived = (Response<T>)r;
                    callback (derived, derived.Value);
                }
            };
        }

        /// <summary>
        /// The two-value version: the response must be a Response&lt;T1, T2&gt;, and its Value and
        /// Value2 are passed on.
        /// </summary>
        TeamPlayCallback CallbackAdapter<T1, T2> (TeamPlayCallback<T1, T2> callback) {
            return r => {
                if (callback != null) {
                    var derived = (Response<T1, T2>)r;
                    callback (derived, derived.Value, derived.Value2);
                }
            };
        }

#region Call Framework
        /// <summary>
        /// Returns at once. The coroutine is flattened and scheduled with zero delay, so the
        /// request lambda, the response parser and the callback all run later, not on the caller's
        /// stack.
        /// </summary>
        void APICall (string api, string requiredActionID, TeamPlayCallback callback, System.Action<Renratix.Util.ExtendedDataOutputStream> writeSpecificRequestContent, System.Func<byte[], Response> responseProcessor) {
            var coroutine = APICallCoroutine (api, requiredActionID, callback, writeSpecificRequestContent, responseProcessor);
            Renratix.Util.ThreadingUtil.Instance.RunLater (Renratix.Util.ThreadingUtil.FlattenCoroutine (coroutine), 0f);
        }

        System.Collections.IEnumerator APICallCoroutine (string api, string requiredActionID, TeamPlayCallback callback, System.Action<Renratix.Util.ExtendedDataOutputStream> writeSpecificRequestContent, System.Func<byte[], Response> responseProcessor) {
            Response response = null;

            // The processor is called with null data to get an empty response of the right type,
            // which is then marked Disabled.
            if (Disabled) {
                response = responseProcessor (null);
                response.Error = new Error (ErrorType.Disabled, "Team Play is disabled");
                callback(response);
                yield break;
            }

            // Frame layout: the Sauron header, then a 20-byte slot for the SHA-1 digest, then the
            // gzip body. Example: a 12-byte header puts the digest at bytes 12–31 and the gzip
            // data from byte 32.
            var baseOutput = new System.IO.MemoryStream ();
            Sauron.WriteSauronHeader (baseOutput);
            var sha1Start = (int)baseOutput.Length;
            var sha1End = sha1Start + 20;
            // SetLength fills the slot with zeros, and Seek places the compressed output after it.
            baseOutput.SetLength (sha1End);
            baseOutput.Seek (sha1End, System.IO.SeekOrigin.Begin);

            var zipStream = new GZipOutputStream (baseOutput);
            var output = new Renratix.Util.ExtendedDataOutputStream (zipStream);

            // The fields every request starts with, before the call's own: the test-database byte,
            // AppID, and the action ID, with null sent as "".
            output.WriteByte ((byte)(UseTestDatabase ? 1 : 0));
            output.WriteUTF (AppID);
            output.WriteUTF (requiredActionID ?? "");
            writeSpecificRequestContent (output);

            output.Close ();

            // Finish writes the remaining compressed data and the gzip trailer into baseOutput, so
            // ToArray below gets the complete body.
            zipStream.Finish ();
            var sha1 = System.Security.Cryptography.SHA1.Create ();

            var requestData = baseOutput.ToArray ();
            // The digest covers only the compressed bytes from sha1End to the end, followed by the
            // salt; the header and the slot are excluded. The output buffer is the input itself,
            // so TransformBlock leaves the bytes unchanged.
            sha1.TransformBlock (requestData, sha1End, requestData.Length - sha1End, requestData, sha1End);
            sha1.TransformFinalBlock (SecretSalt, 0, SecretSalt.Length);

            var hash = sha1.Hash;
            System.Array.Copy (hash, 0, requestData, sha1Start, hash.Length);

            using (var request = new Renratix.Sauron.Util.SauronRequest (_testServer, TeamPlayURLBase + api, requestData, null)) {
                yield return request.MakeRequest (false, 15f);
                // Any non-empty error string counts as a failure. One starting with "500" is
                // reported as ServerError, and anything else as NetworkError.
                if (!string.IsNullOrEmpty (request.Error)) {
                    var error = "Failed to make \"" + api + "\" call: " + request.Error;
                    UnityEngine.Debug.LogError (error);

                    if (callback != null) {
                        response = responseProcessor (null);

                        if (request.Error.StartsWith("500")) {
                            response.Error = new Error (ErrorType.ServerError, error);
                        } else {
                            response.Error = new Error (ErrorType.NetworkError, error);
                        }
                        callback (response);
                    }
                    yield break;
                }

                var compressedBytes = request.Bytes;

                // Only the parser runs inside the try. If it throws, the error is logged and
                // replaced by an empty typed response marked BadResponse carrying the exception.
                var decompressed = GZipUtil.Decompress (compressedBytes);
                try {
                    response = responseProcessor (decompressed);
                } catch (System.Exception e) {
                    UnityEngine.Debug.LogError ("Exception processing response: " + e);
                    response = responseProcessor (null);
                    response.Error = new Error (ErrorType.BadResponse, e);
                }
            }

            if (callback != null) {
                callback (response);
            }
        }

        /// <summary>
        /// Scans every object in the reply. Each call's parser scans the same data again for its
        /// own types, so both loops must tolerate each other's objects. If the reply carries more
        /// than one error object, the last one is kept. Headers are two booleans, the session type
        /// string and a response time in milliseconds since 1970.
        /// </summary>
        void HandleStandardObjects (Response response, byte[] data) {
            foreach (var obj in Renratix.Sauron.Util.ResponseObject.ReadResponseObjects (data)) {
                switch (obj.Type) {
                case 1:
                    response.Error = new Error (obj.PayloadAsString);
                    break;
                case ResponseHeaders:
                    using (var stream = obj.OpenStream()) {
                        var debugLog = stream.ReadBoolean ();
                        var sendCrashReport = stream.ReadBoolean ();
                        var sessionType = stream.ReadUTF ();
                        var responseTime = Renratix.Util.TimeUtil.ConvertMillisecondsSince1970ToDateTime (stream.ReadLong ());

                        response.Headers = new Headers (debugLog, sendCrashReport, sessionType, responseTime);
                    }
                    break;
                case ResponseSessionControllerName:
                    using (var stream = obj.OpenStream()) {
                        response.SessionControllerName = stream.ReadUTF ();
                    }
                    break;
                }
            }
        }
#endregion

#region parsing
        /// <summary>
        /// Writes the main network first, then every other entry except the main one, then a 0 byte
        /// that ends the list. Example: main network M with others A and B is written as M, A, B,
        /// 0. Because 0 ends the list, a network whose value is 0 can't be written.
        /// </summary>
        void WriteSocialNetworks (Renratix.Util.ExtendedDataOutputStream stream, Player player) {
            if (player.MainSocialNetwork.HasValue) {
                stream.WriteByte ((byte)player.MainSocialNetwork.Value);
                stream.WriteUTF (player.GetSocialNetworkID (player.MainSocialNetwork.Value));
            }
            foreach (var kvp in player.GetSocialNetworkIDs()) {
                if (kvp.Key == player.MainSocialNetwork && player.MainSocialNetwork.HasValue)
                    continue;
                stream.WriteByte ((byte)kvp.Key);
                stream.WriteUTF (kvp.Value);
            }
            stream.WriteByte (0);
        }

        /// <summary>
        /// Reads entries until a 0 network byte. The response format adds a clan-visible boolean
        /// after each ID string, which the request format in WriteSocialNetworks does not have.
        /// </summary>
        void ReadSocialNetworks (Renratix.Util.ExtendedDataInputStream stream, System.Action<SocialNetwork, string, bool> callback) {
            for (;;) {
                var network = stream.ReadByte ();
                if (network == 0) {
                    break;
                } else {
                    var idOrSocialID = stream.ReadUTF ();
                    var clanVisible = stream.ReadBoolean ();
                    callback ((SocialNetwork)network, idOrSocialID, clanVisible);
                }
            }
        }

        /// <summary>
        /// Fields in order: player ID, clan ID, schedule points, name, social-image flag, social
        /// networks, cheater type, profile data, last online time, four trophy and participation
        /// counts. With initializeLocalPlayer, the factory's local player is retained, installed as
        /// LocalPlayer and marked ExistingPlayer. Otherwise a cached or new player is used.
        /// </summary>
        Player ParsePlayerProfile (Renratix.Sauron.Util.ResponseObject obj, Response response, long tournamentID, bool initializeLocalPlayer) {
            using (var stream = obj.OpenStream()) {
                var playerID = stream.ReadUnsignedLong ();

                Player player;
                if (initializeLocalPlayer) {
                    player = PlayerFactory.GetCachedOrCreateNewLocalPlayer (playerID);
                    PlayerFactory.Retain (playerID, player);
                    LocalPlayer = (LocalPlayer)player;
                } else {
                    player = PlayerFactory.GetCachedOrCreateNew (playerID);
                }

                if (initializeLocalPlayer) { 
                    player.PlayerID = playerID;
                    LocalPlayer.RegistrationState = LocalPlayerRegistrationState.ExistingPlayer;
                }

                var clanID = stream.ReadUnsignedLong ();
                // The clan is recorded per tournament ID, so a player can belong to different
                // clans in different tournaments.
                player.SetClanID(tournamentID, clanID);

                var schedulePoints = stream.ReadLong ();
                var name = stream.ReadUTF ();
                player.Name = name;
                player.DisplaySocialImage = stream.ReadBoolean ();
                ReadSocialNetworks (stream, player.SetSocialNetworkID);
                player.CheaterType = stream.ReadLong ();
                var profileData = stream.ReadUTF();
                // Server profile data overwrites local data except when this is a non-initializing
                // parse that returned the local player. In that case local edits are kept, and the
                // dirty flag is set when the two differ.
                if (initializeLocalPlayer || !(player is LocalPlayer)) {
                    player.RawProfileData = profileData;
                } else {
                    ((LocalPlayer)player).ProfileDataDirty = player.RawProfileData != profileData;
                }
                player.LastOnlineDate = Renratix.Util.TimeUtil.ConvertMillisecondsSince1970ToDateTime (stream.ReadLong ());

                player.ClanWinTrophies = stream.ReadInt ();
                player.OverallMVPTrophies = stream.ReadInt ();
                player.ClanMVPTrophies = stream.ReadInt ();
                player.TournamentsParticipated = stream.ReadInt ();
                player.LastUpdate = response.ResponseTime;

                return player;
            }
        }

        /// <summary>
        /// In normal mode the stream repeats: schedule ID (0 ends it), type int, schedule data,
        /// then tournament records ended by tournament ID 0. When singleTournamentScheduleID is
        /// non-zero, that ID is used, no schedule prefix is read, and exactly one record is read
        /// with no terminating zeros. Cached schedules and tournaments are updated in place.
        /// </summary>
        Tournament[] ParseTournamentSchedules (Renratix.Sauron.Util.ResponseObject obj, Response response, long singleTournamentScheduleID = 0) {
            var result = new System.Collections.Generic.List<Tournament> ();

            using (var stream = obj.OpenStream()) {
                while (true) {
                    long tournamentScheduleID;
                    if (singleTournamentScheduleID == 0) {
                        tournamentScheduleID = stream.ReadInt64 ();
                    } else {
                        tournamentScheduleID = singleTournamentScheduleID;
                    }

                    if (tournamentScheduleID == 0) {
                        break;
                    }

                    var tournamentSchedule = TournamentScheduleFactory.GetCachedOrCreateNew (tournamentScheduleID);
                    if (singleTournamentScheduleID == 0) {
                        var type = stream.ReadInt ();
                        // A type other than 1 is only logged; the data string is still read, so
                        // the stream stays aligned.
                        if (type != 1) {
                            UnityEngine.Debug.LogWarning ("Unknown tournament type: " + type);
                        }
                        tournamentSchedule.RawTournamentScheduleData = stream.ReadUTF ();
                    }
                    tournamentSchedule.LastUpdate = response.ResponseTime;

                    // Marks where this schedule's tournaments start in the shared list. Example:
                    // schedule A adds three (indices 0–2) and schedule B adds two, so B is given
                    // GetRange(3, 2).
                    var startIndex = result.Count;
                    while (true) {
                        long tournamentID = stream.ReadInt64 ();
                        if (tournamentID == 0) {
                            break;
                        }

                        var tournament = TournamentFactory.GetCachedOrCreateNew (tournamentID);
                        result.Add (tournament);
                        // WillUpdate and DidUpdate wrap every field change to the tournament,
                        // including LastUpdate.
                        tournament.WillUpdate ();
                        tournament.TournamentSchedule = tournamentSchedule;
                        tournament.StartDate = Renratix.Util.TimeUtil.ConvertMillisecondsSince1970ToDateTime (stream.ReadInt64 ());
                        tournament.EndDate = Renratix.Util.TimeUtil.ConvertMillisecondsSince1970ToDateTime (stream.ReadInt64 ());
                        tournament.MaxPlayers = stream.ReadInt32 ();
                        tournament.RawState = stream.ReadByte ();
                        tournament.ScoreType = (TournamentScoringType)stream.ReadByte ();
                        tournament.ScoreSeed = stream.ReadInt64 ();
                        tournament.RawTournamentData = stream.ReadUTF ();
                        tournament.RegisteredPlayers = stream.ReadInt32 ();
                        tournament.Registered = stream.ReadBoolean ();
                        if (tournament.Registered) {
                            var clanID = stream.ReadUInt64 ();
                            // Uses the _LocalPlayer field directly; the registered data describes
                            // the local player's entry.
                            _LocalPlayer.SetClanID(tournamentID, clanID);
                            tournament.PlayerClanID = clanID;
                            tournament.PlayerClanNumberOfPlayers = stream.ReadInt64 ();

                            var points = stream.ReadInt64 ();
                            var clanPoints = stream.ReadInt64 ();
                            var clanRank = stream.ReadInt32 ();
                            var clanRankChange = stream.ReadInt32 ();
                            var rank = stream.ReadInt32 ();
                            var rankChange = stream.ReadInt32 ();
                            var overallRank = stream.ReadInt32 ();
                            var overallRankChange = stream.ReadInt32 ();

                            var playerScore = new PlayerScore (this);
                            playerScore.ClanID = clanID;
                            playerScore.LastUpdate = response.ResponseTime;
                            playerScore.PlayerID = _LocalPlayer.PlayerID;
                            playerScore.Name = _LocalPlayer.Name;
                            playerScore.Tournament = tournament;
                            playerScore.Value = points;
                            foreach (var kvp in _LocalPlayer.GetSocialNetworkIDs()) {
                                // An entry is flagged as main only when it equals
                                // MainSocialNetwork; when that is null, the key is compared with
                                // -1 cast to SocialNetwork.
                                playerScore.SetSocialNetworkID (kvp.Key, kvp.Value, kvp.Key == (_LocalPlayer.MainSocialNetwork ?? (SocialNetwork)(-1)));
                            }

                            // The player's own rank goes to ClanRank, while clanRank and
                            // clanRankChange belong to the clan and go into the ClanScore below.
                            playerScore.ClanRank = rank;
                            playerScore.ClanRankChange = rankChange;
                            playerScore.OverallRank = overallRank;
                            playerScore.OverallRankChange = overallRankChange;

                            var haveScoreDatum = stream.ReadByte ();
                            if (haveScoreDatum == 1) {
                                playerScore.ScoreData = stream.ReadUTF ();
                            }

                            byte trophy;
                            System.Collections.Generic.List<TrophyType> trophies = new System.Collections.Generic.List<TrophyType>();
                            // Trophy bytes end with a 0. Example: bytes 3, 1, 0 give two trophies,
                            // 3 and 1. Only registered tournaments have their Trophies replaced.
                            do {
                                trophy = stream.ReadByte();
                                if (trophy != 0) {
                                    trophies.Add((TrophyType)trophy);
                                }
                            } while (trophy != 0);
                            tournament.Trophies = trophies.ToArray();

                            tournament.PlayerScore = playerScore;

                            // A clan ID of 0 creates no ClanScore, so tournament.ClanScore keeps
                            // whatever value it had.
                            if (clanID != 0) {
                                var clanScore = new ClanScore (this);
                                clanScore.LastUpdate = response.ResponseTime;
                                clanScore.Value = clanPoints;
                                clanScore.Tournament = tournament;
                                clanScore.Rank = clanRank;
                                clanScore.RankChange = clanRankChange;

                                tournament.ClanScore = clanScore;
                            }
                        }
                        tournament.LastUpdate = response.ResponseTime;
                        tournament.DidUpdate ();
                        if (singleTournamentScheduleID != 0) {
                            break;
                        }
                    }
                    // Hands the schedule only the tournaments read for it during this pass.
                    tournamentSchedule.UpdateTournaments (result.GetRange (startIndex, result.Count - startIndex).ToArray ());
                    if (singleTournamentScheduleID != 0) {
                        break;
                    }
                }
            }

            var tournaments = result.ToArray ();

            // Posted on every parse, so a completed tournament the player joined produces the
            // notification each time a reply includes it.
            foreach (var t in tournaments) {
                if (t.Registered && t.State == TournamentState.Completed) {
                    Renratix.Util.NotificationCenter.DefaultCenter.PostNotification ("TeamPlayTournamentEndedNotification", t);
                }
            }

            return tournaments;
        }

        /// <summary>
        /// The list is cached under the key (schedule, tournament, clan 0) and its Scores are
        /// replaced wholesale. Each record is a clan ID (0 ends the list), then rank, points and
        /// rank change. Names come from ClanFactory's cache; a clan not found there is shown as
        /// "(unknown team N)". PlayerScore is set to the tournament's ClanScore.
        /// </summary>
        ScoreList<ClanScore> ParseClanRankings (Renratix.Sauron.Util.ResponseObject obj, Response response, long scheduleID, Tournament tournament) {
            using (var stream = obj.OpenStream()) {
                var list = ClanScoreListFactory.GetCachedOrCreateNew (new ScoreListIdentifier(scheduleID, tournament.TournamentID, 0));
                var scores = new System.Collections.Generic.List<ClanScore> ();
                list.Tournament = tournament;
                list.PlayerScore = tournament.ClanScore;

                for (;;) {
                    var clanID = stream.ReadUnsignedLong ();
                    if (clanID == 0)
                        break;
                    var rank = stream.ReadInt ();
                    var points = stream.ReadLong ();
                    var rankChange = stream.ReadInt ();
                    var score = new ClanScore (this);
                    score.LastUpdate = response.ResponseTime;
                    score.Rank = rank;
                    score.Value = points;
                    score.RankChange = rankChange;
                    score.ClanID = clanID;
                    var clan = ClanFactory.GetCached (clanID);
                    if (clan == null) {
                        score.Name = "(unknown team " + clanID + ")";
                    } else {
                        score.Name = clan.Name;
                    }
                    score.Tournament = tournament;
                    scores.Add (score);
                }
                list.LastUpdate = response.ResponseTime;
                list.Scores = scores.ToArray ();
                return list;
            }
        }

        /// <summary>
        /// A clanID of 0 builds the overall list, where ranks go to the Overall fields and each
        /// record carries its own clan ID. Any other clanID builds that clan's list: ranks go to
        /// the Clan fields, no clan ID is read, and every score gets clanID. The local score is
        /// attached only for the overall list or the local player's own clan.
        /// </summary>
        ScoreList<PlayerScore> ParseMVPRankings (Renratix.Sauron.Util.ResponseObject obj, Response response, long scheduleID, Tournament tournament, ulong clanID) {
            using (var stream = obj.OpenStream()) {
                var list = PlayerScoreListFactory.GetCachedOrCreateNew (new ScoreListIdentifier(scheduleID, tournament.TournamentID, clanID));
                var scores = new System.Collections.Generic.List<PlayerScore> ();
                list.Tournament = tournament;
                if (clanID == 0 || clanID == tournament.PlayerClanID) {
                    list.PlayerScore = tournament.PlayerScore;
                }

                // Record order: player ID (0 ends it), rank, name, clan ID (overall list only),
                // social-image flag, social networks, last online time, value, rank change, then
                // optional score data.
                for (;;) {
                    var playerID = stream.ReadUnsignedLong ();
                    if (playerID == 0)
                        break;
                    var score = new PlayerScore (this);
                    score.PlayerID = playerID;
                    score.Tournament = tournament;
                    var rank = stream.ReadInt ();
                    if (clanID == 0) {
                        score.OverallRank = rank;
                    } else {
                        score.ClanRank = rank;
                    }
                    score.Name = stream.ReadUTF ();
                    var scoreClanID = clanID;
                    if (clanID == 0) {
                        scoreClanID = stream.ReadUnsignedLong ();
                    }
                    score.ClanID = scoreClanID;
                    score.DisplaySocialImage = stream.ReadBoolean ();
                    ReadSocialNetworks (stream, score.SetSocialNetworkID);
                    score.LastOnlineDate = Renratix.Util.TimeUtil.ConvertMillisecondsSince1970ToDateTime (stream.ReadInt64 ());
                    score.Value = stream.ReadLong ();

                    var rankChange = stream.ReadInt ();
                    if (clanID == 0) {
                        score.OverallRankChange = rankChange;
                    } else {
                        score.ClanRankChange = rankChange;
                    }
                    byte haveScoreDatum = stream.ReadByte ();
                    if (haveScoreDatum == 1) {
                        score.ScoreData = stream.ReadUTF ();
                    }
                    scores.Add (score);
                }
                list.LastUpdate = response.ResponseTime;
                list.Scores = scores.ToArray ();
                list.ClanID = clanID;
                return list;
            }
        }
#endregion

        /// <summary>
        /// Hashed after the compressed body when signing each request, so whoever checks the digest
        /// needs the same bytes.
        /// </summary>
        static readonly byte[] SecretSalt = System.Text.Encoding.UTF8.GetBytes ("SECRET_SALT_PLACEHOLDER");
    }
}
