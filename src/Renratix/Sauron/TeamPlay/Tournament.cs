/*
 * Represents one team-play tournament as the session caches it: its dates, state, scoring type,
 * player and clan scores and JSON data, filled in through internal setters. Network work goes
 * through the TeamPlaySession passed to the constructor. Results come back through callbacks typed
 * on this tournament. Score submission turns the scoring type into a score slot number and
 * attaches a passcode drawn from a JavaRandom seeded with ScoreSeed. Leaderboards are addressed by
 * schedule ID, tournament ID and clan ID, so TournamentSchedule must be set before Refresh or any
 * score-list method is called.
 */
using System;
using System.Collections.Generic;
using Renratix.Sauron;
using Renratix.Sauron.TeamPlay;
using Renratix.Util;

namespace Renratix.Sauron.TeamPlay
{
	public class Tournament : SessionObject
	{
		public const string EndedNotification = "TeamPlayTournamentEndedNotification";
		
		private string rawTournamentData;
		private string rawPlayerTournamentData;
		/// <summary>
		/// Cache of the merged tournament and player JSON; either raw setter clears it so the next
		/// TournamentData read parses again.
		/// </summary>
		private Dictionary<string, object> parsedTournamentData;
		/// <summary>
		/// Generator plus the count of values drawn since it was last seeded; together they let
		/// CalculatePasscode continue the sequence instead of restarting it on every call.
		/// </summary>
		private JavaRandom random;
		private int randomNumbersCalculated;
		
		public Tournament(TeamPlaySession session, long tournamentID) : base(session)
		{
			TournamentID = tournamentID;
		}

		public long TournamentID
		{
			get;
			private set;
		}
		
		public DateTime StartDate
		{
			get;
			internal set;
		}
		
		public DateTime EndDate
		{
			get;
			internal set;
		}
		
		public int MaxPlayers
		{
			get;
			internal set;
		}
		
		public int RegisteredPlayers
		{
			get;
			internal set;
		}
		
		public byte RawState
		{
			get;
			internal set;
		}
		
		public TournamentState State
		{
			get
			{
				// Maps RawState by range: 0–79 NotStarted, 80–143 Active, 144–170 Completing,
				// 171–255 Completed. For example, a RawState of 150 reads as Completing.
				if(RawState < 80)
					return TournamentState.NotStarted;
				else if(RawState < 144)
					return TournamentState.Active;
				else if(RawState < 171)
					return TournamentState.Completing;
				else
					return TournamentState.Completed;
			}
		}
		
		public TournamentScoringType ScoreType
		{
			get;
			internal set;
		}
		
		internal long ScoreSeed
		{
			get;
			set;
		}
		
		public string RawTournamentData
		{
			get
			{
				return rawTournamentData;
			}
			internal set
			{
				parsedTournamentData = null;
				rawTournamentData = value;
			}
		}

		public string RawPlayerTournamentData
		{
			get
			{
				return rawPlayerTournamentData;
			}
			internal set
			{
				parsedTournamentData = null;
				rawPlayerTournamentData = value;
			}
		}
		
		/// <summary>
		/// Parses RawTournamentData and, when player data is present, merges it over the tournament
		/// object; if the merge returns null the unmerged object is kept. When the tournament JSON
		/// does not parse, the cache stays null and the next read tries again.
		/// </summary>
		public virtual Dictionary<string, object> TournamentData
		{
			get
			{
				if(parsedTournamentData == null)
				{
					JSONObject json = JSONObject.Parse(RawTournamentData);
					if(!string.IsNullOrEmpty(RawPlayerTournamentData))
					{
						JSONObject playerJSON = JSONObject.Parse(RawPlayerTournamentData);
						if(playerJSON != null && json != null)
							json = json.MergedObject(playerJSON) ?? json;
					}
					if(json != null)
						parsedTournamentData = json.ToDictionary();
				}
				return parsedTournamentData;
			}
		}
		
		public bool Registered
		{
			get;
			internal set;
		}
		
		public void Join(Clan clan, TeamPlayCallback<Tournament> callback)
		{
			Session.Join(this, clan, callback);
		}
		
		public ulong PlayerClanID
		{
			get;
			internal set;
		}
		
		public long PlayerClanNumberOfPlayers
		{
			get;
			internal set;
		}
		
		public PlayerScore PlayerScore
		{
			get;
			internal set;
		}
		
		public ClanScore ClanScore
		{
			get;
			internal set;
		}
		
		public TrophyType[] Trophies
		{
			get;
			internal set;
		}

		public TournamentSchedule TournamentSchedule
		{
			get;
			internal set;
		}
		
		public virtual void WillUpdate()
		{
		}
		
		public virtual void DidUpdate()
		{
		}

		public void SubmitScore(long score, int scoreNumber, TeamPlayCallback<Tournament> callback)
		{
			SubmitScore(score, scoreNumber, null, callback);
		}
		
		public void SubmitScore(long score, int scoreNumber, string scoreDataOrNull, TeamPlayCallback<Tournament> callback)
		{
			// num is the slot sent to the server. Only TotalScore uses the caller's scoreNumber on
			// purpose, and a scoring type not listed below also keeps it through this initial
			// value.
			ulong num = (ulong)scoreNumber;
			
			switch(ScoreType)
			{
				case TournamentScoringType.TotalScore:
					num = (ulong)scoreNumber;
					break;
				case TournamentScoringType.SessionBest:
					// SessionBest and OverallBest both submit every score to slot 1.
					num = 1;
					break;
				case TournamentScoringType.DailyBest:
					// DailyBest uses one slot per local calendar day. DayOfYear runs 1–366, so
					// DayOfYear + Year*366 never repeats; for example, day 10 of year 5 gives 10 +
					// 1830 = 1840.
					DateTime dayOfYear = TimeUtil.BestGuessCurrentDateTime.ToLocalTime();
					num = (ulong)(dayOfYear.DayOfYear + dayOfYear.Year * 366);
					break;
				case TournamentScoringType.OverallBest:
					num = 1;
					break;
			}
			// The passcode is derived from the caller's scoreNumber, not from the slot computed
			// above.
			Session.SubmitScore(this, score, num, CalculatePasscode(scoreNumber), scoreDataOrNull, callback);
		}
		
		/// <summary>
		/// Returns the number-th value, counting from 1, of the JavaRandom sequence seeded with
		/// ScoreSeed. Ascending calls reuse the generator: after number 3, a call for 5 draws only
		/// two more values. A number not above the count already drawn reseeds and starts over, so
		/// asking for 5 and then 2 reseeds and draws two. A number of 0 or less returns 0.
		/// </summary>
		private int CalculatePasscode(int number)
		{
			if(random == null)
				random = new JavaRandom(ScoreSeed);
			
			if(randomNumbersCalculated >= number)
			{
				random.SetSeed(ScoreSeed);
				randomNumbersCalculated = 0;
			}
			
			int result = 0;
			while(randomNumbersCalculated < number)
			{
				result = random.NextInt();
				randomNumbersCalculated++;
			}
			return result;
		}

		public void Refresh(string actionRequirement, TeamPlayCallback<Tournament> callback)
		{
			// Passing 0 as the schedule ID together with this TournamentID asks for just this
			// tournament. The callback receives the returned tournament whose ID matches, or null
			// if none does.
			Session.GetTournaments(0, TournamentID, TournamentSchedule.LastUpdate, actionRequirement, delegate(Response<TournamentSchedule, Tournament[]> response, TournamentSchedule schedule, Tournament[] tournaments)
			{
				if(callback != null)
				{
					Tournament myTournament = null;
					if(tournaments != null)
					{
						foreach(Tournament t in tournaments)
						{
							if(t.TournamentID == TournamentID)
							{
								myTournament = t;
								break;
							}
						}
					}
					Response<Tournament> myResult = new Response<Tournament>(myTournament, response.Headers, response.ResponseTime, response.Error);
					callback(myResult, myTournament);
				}
			});
		}
		
		/// <summary>
		/// Checks only the requested leaderboards, in the order clan rankings, overall MVPs, clan
		/// MVPs, and stops at the first cached list that is missing or older than timeRequirement.
		/// Clan MVPs are skipped when PlayerClanID is 0. If any list is stale, one GetRankings
		/// request covers all requested leaderboards. Otherwise the callback gets a null response
		/// and the factory's cached tournament, or this one.
		/// </summary>
		public void RefreshScores(DateTime timeRequirement, LeaderboardType leaderboardsToRefresh, TeamPlayCallback<Tournament> callback)
		{
			bool needsRefreshing = false;
			
			if((leaderboardsToRefresh & LeaderboardType.ClanRankings) == LeaderboardType.ClanRankings)
			{
				// Clan rankings and overall MVPs both use clan ID 0 but are held by separate
				// factories, so their identifiers do not collide.
				ScoreList<ClanScore> clanScoreList = Session.ClanScoreListFactory.GetCached(new ScoreListIdentifier(TournamentSchedule.TournamentScheduleID, TournamentID, 0UL));
				needsRefreshing = clanScoreList == null || clanScoreList.LastUpdate < timeRequirement;
			}
			
			if(!needsRefreshing && (leaderboardsToRefresh & LeaderboardType.OverallMVPs) == LeaderboardType.OverallMVPs)
			{
				ScoreList<PlayerScore> overallScoreList = Session.PlayerScoreListFactory.GetCached(new ScoreListIdentifier(TournamentSchedule.TournamentScheduleID, TournamentID, 0UL));
				needsRefreshing = overallScoreList == null || overallScoreList.LastUpdate < timeRequirement;
			}
			
			if(!needsRefreshing && (leaderboardsToRefresh & LeaderboardType.ClanMVPs) == LeaderboardType.ClanMVPs && PlayerClanID != 0)
			{
				ScoreList<PlayerScore> clanScoreList = Session.PlayerScoreListFactory.GetCached(new ScoreListIdentifier(TournamentSchedule.TournamentScheduleID, TournamentID, PlayerClanID));
				needsRefreshing = clanScoreList == null || clanScoreList.LastUpdate < timeRequirement;
			}
			
			if(needsRefreshing)
			{
				Session.GetRankings(string.Empty, PlayerClanID, TournamentSchedule.TournamentScheduleID, TournamentSchedule.LastUpdate, TournamentID, 1, leaderboardsToRefresh, delegate(Response<ScoreList[]> response, ScoreList[] scoreLists)
				{
					if(callback != null)
					{
						Tournament myTournament = null;
						if(scoreLists != null && scoreLists.Length > 0)
							myTournament = scoreLists[0].Tournament;
						Response<Tournament> myResponse = new Response<Tournament>(myTournament, response.Headers, response.ResponseTime, response.Error);
						callback(myResponse, myTournament);
					}
				});
			}
			else
			{
				if(callback != null)
					callback(null, Session.TournamentFactory.GetCached(TournamentID) ?? this);
			}
		}
		
		public void GetClanScores(TeamPlayCallback<Tournament, ScoreList<ClanScore>> callback)
		{
			// Accepts cached clan scores that are at most five minutes old.
			GetClanScores(TimeUtil.BestGuessCurrentDateTime.AddMinutes(-5), callback);
		}
		
		public void GetClanScores(DateTime timeRequirement, TeamPlayCallback<Tournament, ScoreList<ClanScore>> callback)
		{
			ScoreListIdentifier identifier = new ScoreListIdentifier(TournamentSchedule.TournamentScheduleID, TournamentID, 0UL);
			Session.ClanScoreListFactory.Get(identifier, timeRequirement, null, delegate(Response<ScoreList<ClanScore>> response, ScoreList<ClanScore> scoreList)
			{
				if(callback != null)
				{
					Tournament myTournament = scoreList == null ? null : scoreList.Tournament;
					Response<Tournament, ScoreList<ClanScore>> myResponse = null;
					// A null response from the factory is passed on as null. The tournament is
					// taken from the score list when there is one.
					if(response != null)
						myResponse = new Response<Tournament, ScoreList<ClanScore>>(myTournament, scoreList, response.Headers, response.ResponseTime, response.Error);
					
					callback(myResponse, myTournament, scoreList);
				}
			});
		}

		public void GetTopPlayersScores(TeamPlayCallback<Tournament, ScoreList<PlayerScore>> callback)
		{
			GetTopPlayersScores(TimeUtil.BestGuessCurrentDateTime.AddMinutes(-5), callback);
		}
		
		public void GetTopPlayersScores(DateTime timeRequirement, TeamPlayCallback<Tournament, ScoreList<PlayerScore>> callback)
		{
			ScoreListIdentifier identifier = new ScoreListIdentifier(TournamentSchedule.TournamentScheduleID, TournamentID, 0UL);
			Session.PlayerScoreListFactory.Get(identifier, timeRequirement, null, delegate(Response<ScoreList<PlayerScore>> response, ScoreList<PlayerScore> scoreList)
			{
				if(callback != null)
				{
					Tournament myTournament = scoreList == null ? null : scoreList.Tournament;
					Response<Tournament, ScoreList<PlayerScore>> myResponse = null;
					if(response != null)
					{
						myResponse = new Response<Tournament, ScoreList<PlayerScore>>(myTournament, scoreList, response.Headers, response.ResponseTime, response.Error);
					}
					callback(myResponse, myTournament, scoreList);
				}
			});
		}

		public void GetClanTopPlayerScores(Clan clan, TeamPlayCallback<Tournament, ScoreList<PlayerScore>> callback)
		{
			GetClanTopPlayerScores(clan, TimeUtil.BestGuessCurrentDateTime.AddMinutes(-5), callback);
		}
		
		public void GetClanTopPlayerScores(Clan clan, DateTime timeRequirement, TeamPlayCallback<Tournament, ScoreList<PlayerScore>> callback)
		{
			// clan must be non-null; its ClanID selects that clan's player leaderboard.
			ScoreListIdentifier identifier = new ScoreListIdentifier(TournamentSchedule.TournamentScheduleID, TournamentID, clan.ClanID);
			Session.PlayerScoreListFactory.Get(identifier, timeRequirement, null, delegate(Response<ScoreList<PlayerScore>> response, ScoreList<PlayerScore> scoreList)
			{
				if(callback != null)
				{
					Tournament myTournament = scoreList == null ? null : scoreList.Tournament;
					Response<Tournament, ScoreList<PlayerScore>> myResponse = null;
					if(response != null)
						myResponse = new Response<Tournament, ScoreList<PlayerScore>>(myTournament, scoreList, response.Headers, response.ResponseTime, response.Error);
					
					callback(myResponse, myTournament, scoreList);
				}
			});
		}
	}
}
