/*
 * Keeps a tournament schedule's tournaments in three slots (recent, current and upcoming) and
 * decides when to ask the session for fresh data. UpdateTournaments sorts an incoming batch into
 * these slots by each tournament's State. Slot changes go through SetTournaments, so the session's
 * TournamentFactory retains each tournament a slot takes and releases each one it drops. The Get
 * methods hand back the cached slot when it is fresh enough. Otherwise they issue a session
 * request and report the slot as it stands when that request's callback runs.
 */
using System;
using System.Collections.Generic;
using Renratix.Sauron;
using Renratix.Sauron.TeamPlay;
using Renratix.Util;

namespace Renratix.Sauron.TeamPlay
{
	public class TournamentSchedule : SessionObject
	{
		private string rawTournamentScheduleData;
		private Dictionary<string, object> parsedTournamentScheduleData;
		
		/// <summary>
		/// Response time of the last recent-tournament lookup that succeeded or found none. It
		/// counts as freshness even when RecentTournaments stays empty.
		/// </summary>
		private DateTime lastPreviousTournamentCheck = TeamPlaySession.NoTimeRequirement;
		
		/// <summary>
		/// Index 0 holds recent, 1 current and 2 upcoming tournaments; write to it only through
		/// SetTournaments.
		/// </summary>
		private Tournament[][] tournaments = new Tournament[3][];
		
		public TournamentSchedule(TeamPlaySession session, long scheduleID) : base(session)
		{
			TournamentScheduleID = scheduleID;
		}
		
		public long TournamentScheduleID
		{
			get;
			private set;
		}
		
		public string RawTournamentScheduleData
		{
			get
			{
				return rawTournamentScheduleData;
			}
			internal set
			{
				parsedTournamentScheduleData = null;
				rawTournamentScheduleData = value;
			}
		}
		
		public Dictionary<string, object> TournamentScheduleData
		{
			get
			{
				if(parsedTournamentScheduleData == null)
				{
					JSONObject json = JSONObject.Parse(RawTournamentScheduleData);
					if(json != null)
						parsedTournamentScheduleData = json.ToDictionary();
				}
				return parsedTournamentScheduleData;
			}
		}

		private Tournament[] RecentTournaments
		{
			get
			{
				return tournaments[0];
			}
			set
			{
				SetTournaments(0, value);
			}
		}

		private Tournament[] CurrentTournaments
		{
			get
			{
				return tournaments[1];
			}
			set
			{
				SetTournaments(1, value);
			}
		}

		private Tournament[] UpcomingTournaments
		{
			get
			{
				return tournaments[2];
			}
			set
			{
				SetTournaments(2, value);
			}
		}
		
		/// <summary>
		/// Releases old entries that are absent from the new array and retains new entries that are
		/// absent from the old, matching with Array.IndexOf. A tournament kept across updates is
		/// therefore neither released nor retained again. A null value releases every old entry.
		/// </summary>
		private void SetTournaments(int index, Tournament[] value)
		{
			Tournament[] oldValues = tournaments[index];
			if(oldValues != null)
			{
				if(value != null)
				{
					foreach(Tournament t in oldValues)
					{
						if(Array.IndexOf(value, t) == -1)
							Session.TournamentFactory.Release(t.TournamentID);
					}
				}
				else
				{
					foreach(Tournament t in oldValues)
						Session.TournamentFactory.Release(t.TournamentID);
				}
			}
			if(value != null)
			{
				if(oldValues != null)
				{
					foreach(Tournament t in value)
					{
						if(Array.IndexOf(oldValues, t) == -1)
							Session.TournamentFactory.Retain(t.TournamentID, t);
					}
				}
				else
				{
					foreach(Tournament t in value)
						Session.TournamentFactory.Retain(t.TournamentID, t);
				}
			}
			tournaments[index] = value;
		}
		
		public void GetRecentTournaments(TeamPlayCallback<Tournament[]> callback)
		{
			// Recent tournaments up to a week old are accepted. If a current or upcoming
			// tournament has already passed its EndDate, the data must instead be as new as now.
			DateTime now = TimeUtil.BestGuessCurrentDateTime;
			DateTime timeRequirement = now.AddDays(-7);
			if(TournamentEnded(now, CurrentTournaments) || TournamentEnded(now, UpcomingTournaments))
				timeRequirement = now;
			
			GetRecentTournaments(timeRequirement, callback);
		}
		
		private bool TournamentEnded(DateTime when, Tournament[] tournaments)
		{
			if(tournaments == null)
				return false;

			foreach(Tournament t in tournaments)
			{
				if(t.EndDate < when)
					return true;
			}
			return false;
		}
		
		private bool TournamentStarted(DateTime when, Tournament[] tournaments)
		{
			if(tournaments == null)
				return false;

			foreach(Tournament t in tournaments)
			{
				if(t.StartDate < when)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Returns the earliest LastUpdate among the tournaments, so a list is judged by its oldest
		/// member; null or empty input gives NoTimeRequirement.
		/// </summary>
		private DateTime GetLeastRecentUpdateTime(Tournament[] tournaments)
		{
			if(tournaments == null || tournaments.Length == 0)
				return TeamPlaySession.NoTimeRequirement;
			
			DateTime timeRequirement = tournaments[0].LastUpdate;
			foreach(Tournament t in tournaments)
			{
				if(t.LastUpdate < timeRequirement)
					timeRequirement = t.LastUpdate;
			}
			return timeRequirement;
		}
		
		public void GetRecentTournaments(DateTime timeRequirement, TeamPlayCallback<Tournament[]> callback)
		{
			DateTime mostRecentTournamentRequirement = GetLeastRecentUpdateTime(RecentTournaments);
			
			// Freshness is the later of the oldest recent tournament's update and the last
			// successful check. A request is made only when that is older than timeRequirement.
			if(lastPreviousTournamentCheck > mostRecentTournamentRequirement)
				mostRecentTournamentRequirement = lastPreviousTournamentCheck;
			
			if(mostRecentTournamentRequirement < timeRequirement)
			{
				Session.GetRankings(string.Empty, 0, TournamentScheduleID, LastUpdate, -1, 1, LeaderboardType.ClanRankings, delegate(Response<ScoreList[]> response, ScoreList[] scoreLists)
				{
					// TournamentsNotFound counts as a completed check, so an empty result is not
					// requested again until the requirement moves past it.
					if(response.Error == null || response.Error.Type == ErrorType.TournamentsNotFound)
						lastPreviousTournamentCheck = response.ResponseTime;
					
					if(callback != null)
					{
						callback(new Response<Tournament[]>(RecentTournaments, response.Headers, response.ResponseTime, response.Error), RecentTournaments);
					}
				});
			}
			else
			{
				if(callback != null)
					callback(null, RecentTournaments);
			}
		}

		public void GetCurrentTournaments(TeamPlayCallback<Tournament[]> callback = null)
		{
			// Defaults to accepting a schedule updated within the last hour.
			GetCurrentTournaments(TimeUtil.BestGuessCurrentDateTime.AddHours(-1), callback);
		}
		
		public void GetCurrentTournaments(DateTime timeRequirement, TeamPlayCallback<Tournament[]> callback = null)
		{
			DateTime now = TimeUtil.BestGuessCurrentDateTime;
			// Fetches when there are no current tournaments and the schedule is older than
			// timeRequirement. It also fetches when a current tournament's EndDate has passed or
			// an upcoming tournament's StartDate has passed, since either would move between
			// slots.
			if((((CurrentTournaments == null || CurrentTournaments.Length == 0) && LastUpdate < timeRequirement) || TournamentEnded(now, CurrentTournaments) || TournamentStarted(now, UpcomingTournaments)))
			{
				Session.GetTournaments(TournamentScheduleID, 0, LastUpdate, string.Empty, delegate(Response<TournamentSchedule, Tournament[]> response, TournamentSchedule me, Tournament[] tournaments)
				{
					if(callback != null)
					{
						Response<Tournament[]> myResult = new Response<Tournament[]>(CurrentTournaments, response.Headers, response.ResponseTime, response.Error);
						callback(myResult, CurrentTournaments);
					}
				});
			}
			else
			{
				if(callback != null)
					callback(null, CurrentTournaments);
			}
		}
		
		public void GetUpcomingTournaments(TeamPlayCallback<Tournament[]> callback)
		{
			// Defaults to accepting a schedule updated within the last four hours.
			GetUpcomingTournaments(TimeUtil.BestGuessCurrentDateTime.AddHours(-4), callback);
		}
		
		public void GetUpcomingTournaments(DateTime timeRequirement, TeamPlayCallback<Tournament[]> callback)
		{
			if((((UpcomingTournaments == null || UpcomingTournaments.Length == 0) && LastUpdate < timeRequirement) || TournamentStarted(TimeUtil.BestGuessCurrentDateTime, UpcomingTournaments)))
			{
				Session.GetTournaments(TournamentScheduleID, 0, LastUpdate, string.Empty, delegate(Response<TournamentSchedule, Tournament[]> response, TournamentSchedule me, Tournament[] tournaments)
				{
					if(callback != null)
					{
						Response<Tournament[]> myResult = new Response<Tournament[]>(UpcomingTournaments, response.Headers, response.ResponseTime, response.Error);
						callback(myResult, UpcomingTournaments);
					}
				});
			}
			else
			{
				if(callback != null)
					callback(null, UpcomingTournaments);
			}
		}
		
		/// <summary>
		/// tournaments must be non-null. Tournaments in the Completing state are placed in no slot.
		/// </summary>
		internal void UpdateTournaments(Tournament[] tournaments)
		{
			List<Tournament> recentTournaments = new List<Tournament>();
			List<Tournament> currentTournaments = new List<Tournament>();
			List<Tournament> upcomingTournaments = new List<Tournament>();
			foreach(Tournament t in tournaments)
			{
				switch(t.State)
				{
					case TournamentState.Completed:
						recentTournaments.Add(t);
						break;
					case TournamentState.Active:
						currentTournaments.Add(t);
						break;
					case TournamentState.NotStarted:
						upcomingTournaments.Add(t);
						break;
				}
			}
			
			// The recent slot is replaced only when the batch holds completed tournaments; a batch
			// without any leaves it unchanged.
			if(recentTournaments.Count > 0)
				RecentTournaments = recentTournaments.ToArray();
			
			DateTime now = TimeUtil.BestGuessCurrentDateTime;
			
			// Current tournaments missing from the batch are kept while their EndDate is still
			// ahead. For example, one ending tomorrow survives, while one that ended an hour ago
			// is dropped.
			if(CurrentTournaments != null)
			{
				foreach(Tournament t in CurrentTournaments)
				{
					if(!currentTournaments.Contains(t) && t.EndDate > now)
						currentTournaments.Add(t);
				}
			}
			
			CurrentTournaments = currentTournaments.ToArray();
			
			// Upcoming tournaments missing from the batch are kept only while their StartDate is
			// still ahead.
			if(UpcomingTournaments != null)
			{
				foreach(Tournament t in UpcomingTournaments)
				{
					if(!upcomingTournaments.Contains(t) && t.StartDate > now)
						upcomingTournaments.Add(t);
				}
			}
			
			UpcomingTournaments = upcomingTournaments.ToArray();
		}

		public void Refresh(string actionRequirement, TeamPlayCallback<TournamentSchedule> callback)
		{
			Session.GetTournaments(TournamentScheduleID, 0, LastUpdate, actionRequirement, delegate(Response<TournamentSchedule, Tournament[]> result, TournamentSchedule schedule, Tournament[] tournaments)
			{
				if(callback != null)
				{
					Response<TournamentSchedule> myResult = new Response<TournamentSchedule>(schedule, result.Headers, result.ResponseTime, result.Error);
					callback(myResult, schedule);
				}
			});
		}
	}
}
