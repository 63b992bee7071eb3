// Stand-in for the maker's team-play server (/teamPlay/<call>): players, one daily tournament schedule
// (yesterday's tournament completed, today's active, tomorrow's upcoming), joins, scores and rankings
// computed from the scores sent. Requests are checked against the client's SHA-1 signature.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ServerStandIn
{
	internal static class TeamPlayServer
	{
		// The salt as the client code names it (TeamPlaySession.SecretSalt).
		static readonly byte[] Salt = Encoding.UTF8.GetBytes("SECRET_SALT_PLACEHOLDER");
		const long ScheduleID = 1;
		const long DayMillis = 86400000L;
		const int MaxPlayers = 1000;
		const int ClansPerTournament = 2;
		// Reply object types, as TeamPlaySession reads them.
		const int ErrorObject = 1, HeadersObject = 2, ProfileObject = 3, SchedulesObject = 4;
		const int ClanRankingsObject = 5, OverallMVPObject = 6, ClanMVPObject = 7;

		// Request: 4 header bytes, SHA-1(gzip body + salt), gzip(u8 test database, UTF app id, UTF required
		// action, the call's fields). Reply: gzip of objects [type][u32 length][payload], ended by 0.
		public static ServerResponse Handle(ServerStore store, string api, byte[] postData)
		{
			long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
			string requiredAction = string.Empty;
			WireWriter objects = new WireWriter();
			string error;
			try
			{
				if (postData == null || postData.Length < 24)
					throw new EndOfStreamException();
				SHA1 sha1 = SHA1.Create();
				sha1.TransformBlock(postData, 24, postData.Length - 24, null, 0);
				sha1.TransformFinalBlock(Salt, 0, Salt.Length);
				bool signed = true;
				for (int i = 0; i < 20; i++)
					signed &= sha1.Hash[i] == postData[4 + i];
				if (!signed)
				{
					error = "Error parsing request: the signature does not match";
				}
				else
				{
					WireReader request = new WireReader(MakerServer.Gunzip(postData, 24), 0);
					request.ReadByte();
					request.ReadUTF();
					requiredAction = request.ReadUTF();
					error = Call(store, api, request, objects, now);
				}
			}
			catch (Exception e)
			{
				if (!(e is IOException || e is InvalidDataException))
					throw;
				error = "Data was truncated or malformed during processing";
			}

			WireWriter reply = new WireWriter();
			WireWriter headers = new WireWriter();
			headers.Bool(true);
			headers.Bool(true);
			headers.UTF(requiredAction);
			headers.Long(now);
			MakerServer.Record(reply, HeadersObject, headers.ToArray());
			if (error != null)
			{
				WireWriter text = new WireWriter();
				text.UTF(error);
				MakerServer.Record(reply, ErrorObject, text.ToArray());
			}
			else
			{
				reply.Bytes(objects.ToArray());
			}
			reply.Byte(0);
			return new ServerResponse(200, MakerServer.Gzip(reply.ToArray()), "application/octet-stream");
		}

		// Answers one call into objects; returns the error text (as the client maps it) or null.
		static string Call(ServerStore store, string api, WireReader request, WireWriter objects, long now)
		{
			string error = null;
			TeamPlayer player;
			switch (api)
			{
				case "checkRegistered":
				{
					player = FindByKey(store, request.ReadUTF());
					if (player == null)
						return "Player not found";
					player.LastOnline = now;
					Profile(store, objects, player, 0);
					Schedules(store, objects, player.ID, 0, now);
					break;
				}
				case "login":
				{
					player = Authenticate(store, request.ReadULong(), request.ReadUTF(), ref error);
					request.ReadLong();
					if (player == null)
						return error;
					player.LastOnline = now;
					Profile(store, objects, player, 0);
					Schedules(store, objects, player.ID, 0, now);
					break;
				}
				case "refresh":
				{
					ulong playerID = request.ReadULong();
					request.ReadLong();
					Schedules(store, objects, playerID, 0, now);
					break;
				}
				case "register":
				{
					player = new TeamPlayer();
					player.Key = request.ReadUTF();
					player.Name = request.ReadUTF();
					request.ReadLong();
					player.Image = request.ReadBool();
					player.Socials = ReadSocials(request);
					player.Profile = request.ReadUTF();
					player.UserID = request.ReadULong();
					player.Test = request.ReadBool();
					if (FindByKey(store, player.Key) != null)
						return "Player already exists";
					player.ID = ++store.LastPlayerID;
					player.LastOnline = now;
					store.Players[player.ID] = player;
					WireWriter id = new WireWriter();
					id.ULong(player.ID);
					MakerServer.Record(objects, ProfileObject, id.ToArray());
					break;
				}
				case "updateProfile":
				{
					player = Authenticate(store, request.ReadULong(), request.ReadUTF(), ref error);
					string name = request.ReadUTF();
					bool image = request.ReadBool();
					Dictionary<int, string> socials = ReadSocials(request);
					string profile = request.ReadUTF();
					ulong userID = request.ReadULong();
					if (player == null)
						return error;
					player.Name = name;
					player.Image = image;
					player.Socials = socials;
					player.Profile = profile;
					player.UserID = userID;
					player.LastOnline = now;
					Profile(store, objects, player, 0);
					break;
				}
				case "joinTournament":
				{
					player = Authenticate(store, request.ReadULong(), request.ReadUTF(), ref error);
					long tournamentID = request.ReadLong();
					ulong clanID = request.ReadULong();
					request.ReadLong();
					if (player == null)
						return error;
					if (!Exists(tournamentID, now))
						return "Tournament not found";
					if (tournamentID < Today(now))
						return "Tournament closed";
					if (Find(store, tournamentID, player.ID) != null)
						return "Player already in tournament";
					List<TournamentEntry> entries = EntriesOf(store, tournamentID);
					if (entries.Count >= MaxPlayers)
						return "Tournament is full";
					TournamentEntry entry = new TournamentEntry();
					entry.TournamentID = tournamentID;
					entry.PlayerID = player.ID;
					entry.ClanID = clanID != 0 ? clanID : SmallestClan(entries, tournamentID);
					store.Entries.Add(entry);
					Schedules(store, objects, player.ID, 0, now);
					break;
				}
				case "getTournaments":
				{
					ulong playerID = request.ReadULong();
					long scheduleID = request.ReadLong();
					long tournamentID = request.ReadLong();
					request.ReadLong();
					if (scheduleID != 0 && scheduleID != ScheduleID)
						return "Tournaments not found";
					if (tournamentID != 0 && !Exists(tournamentID, now))
						return "Tournament not found";
					Schedules(store, objects, playerID, tournamentID, now);
					break;
				}
				case "submitScore":
				{
					player = Authenticate(store, request.ReadULong(), request.ReadUTF(), ref error);
					long tournamentID = request.ReadLong();
					ulong scoreKey = request.ReadULong();
					long score = request.ReadLong();
					int passcode = request.ReadInt();
					string scoreData = request.ReadByte() == 1 ? request.ReadUTF() : null;
					string profile = request.ReadByte() == 1 ? request.ReadUTF() : null;
					request.ReadLong();
					if (player == null)
						return error;
					if (!Exists(tournamentID, now))
						return "Tournament not found";
					if (tournamentID != Today(now))
						return "Tournament closed";
					TournamentEntry entry = Find(store, tournamentID, player.ID);
					if (entry == null || passcode != Passcode(tournamentID, (long)scoreKey))
						return "Score not valid";
					entry.Scores[scoreKey] = score;
					if (scoreData != null)
						entry.ScoreData = scoreData;
					if (profile != null)
						player.Profile = profile;
					player.LastOnline = now;
					WireWriter single = new WireWriter();
					Tournament(store, single, tournamentID, player.ID, now);
					MakerServer.Record(objects, SchedulesObject, single.ToArray());
					break;
				}
				case "getRankings":
				{
					ulong playerID = request.ReadULong();
					ulong clanID = request.ReadULong();
					long scheduleID = request.ReadLong();
					long tournamentID = request.ReadLong();
					request.ReadLong();
					int types = request.ReadInt();
					request.ReadLong();
					if (scheduleID != 0 && scheduleID != ScheduleID)
						return "Tournaments not found";
					if (tournamentID > 0 && !Exists(tournamentID, now))
						return "Tournament not found";
					// The client ranks the first tournament of the schedule object when it names none.
					long ranked = tournamentID > 0 ? tournamentID : Listed(now)[0];
					Schedules(store, objects, playerID, tournamentID > 0 ? tournamentID : 0, now);
					List<TournamentEntry> entries = Ranked(EntriesOf(store, ranked));
					if ((types & 1) != 0)
						ClanRankings(objects, entries);
					if ((types & 2) != 0)
						MVPs(store, objects, OverallMVPObject, entries, 0);
					if ((types & 4) != 0 && clanID != 0)
						MVPs(store, objects, ClanMVPObject, entries, clanID);
					break;
				}
				case "getPlayerProfile":
				{
					ulong playerID = request.ReadULong();
					int network = request.ReadByte();
					string socialID = network != 0 ? request.ReadUTF() : null;
					request.ReadLong();
					long tournamentID = request.ReadLong();
					player = null;
					foreach (TeamPlayer p in store.Players.Values)
					{
						string id;
						if (network == 0 ? p.ID == playerID : p.Socials.TryGetValue(network, out id) && id == socialID)
							player = p;
					}
					if (player == null)
						return "Player not found";
					Profile(store, objects, player, tournamentID);
					break;
				}
				default:
					return "Error parsing request: unknown call " + api;
			}
			store.Save();
			return null;
		}

		static TeamPlayer FindByKey(ServerStore store, string key)
		{
			foreach (TeamPlayer player in store.Players.Values)
			{
				if (player.Key == key)
					return player;
			}
			return null;
		}

		static TeamPlayer Authenticate(ServerStore store, ulong playerID, string key, ref string error)
		{
			TeamPlayer player;
			if (!store.Players.TryGetValue(playerID, out player))
				error = "Player not found";
			else if (player.Key != key)
				error = "Invalid playerKey";
			return error == null ? player : null;
		}

		static Dictionary<int, string> ReadSocials(WireReader request)
		{
			Dictionary<int, string> socials = new Dictionary<int, string>();
			for (int network = request.ReadByte(); network != 0; network = request.ReadByte())
				socials[network] = request.ReadUTF();
			return socials;
		}

		static void WriteSocials(WireWriter output, TeamPlayer player)
		{
			foreach (KeyValuePair<int, string> social in player.Socials)
			{
				output.Byte(social.Key);
				output.UTF(social.Value);
				output.Bool(true);
			}
			output.Byte(0);
		}

		// The schedule's tournaments: one a day, its id the day number since 1970 (UTC).
		static long Today(long now)
		{
			return now / DayMillis;
		}

		static bool Exists(long tournamentID, long now)
		{
			return tournamentID > 0 && tournamentID <= Today(now) + 1;
		}

		// Completed first, then active, then upcoming.
		static long[] Listed(long now)
		{
			return new long[] { Today(now) - 1, Today(now), Today(now) + 1 };
		}

		static long Seed(long tournamentID)
		{
			return tournamentID * 1000003L + 7919L;
		}

		// The number-th value of java.util.Random seeded with the tournament's seed, as the client computes it.
		static int Passcode(long tournamentID, long number)
		{
			if (number <= 0 || number > 1000000)
				return 0;
			long seed = (Seed(tournamentID) ^ 0x5DEECE66DL) & ((1L << 48) - 1);
			int result = 0;
			for (long i = 0; i < number; i++)
			{
				seed = unchecked(seed * 0x5DEECE66DL + 0xBL) & ((1L << 48) - 1);
				result = unchecked((int)(seed >> 16));
			}
			return result;
		}

		static TournamentEntry Find(ServerStore store, long tournamentID, ulong playerID)
		{
			foreach (TournamentEntry entry in store.Entries)
			{
				if (entry.TournamentID == tournamentID && entry.PlayerID == playerID)
					return entry;
			}
			return null;
		}

		static List<TournamentEntry> EntriesOf(ServerStore store, long tournamentID)
		{
			List<TournamentEntry> entries = new List<TournamentEntry>();
			foreach (TournamentEntry entry in store.Entries)
			{
				if (entry.TournamentID == tournamentID)
					entries.Add(entry);
			}
			return entries;
		}

		static ulong SmallestClan(List<TournamentEntry> entries, long tournamentID)
		{
			ulong best = 0;
			int bestCount = int.MaxValue;
			for (int i = 1; i <= ClansPerTournament; i++)
			{
				ulong clanID = (ulong)tournamentID * 10 + (ulong)i;
				int count = entries.FindAll(e => e.ClanID == clanID).Count;
				if (count < bestCount)
				{
					best = clanID;
					bestCount = count;
				}
			}
			return best;
		}

		// Highest points first, ties by player id.
		static List<TournamentEntry> Ranked(List<TournamentEntry> entries)
		{
			entries.Sort((a, b) => a.Points != b.Points ? b.Points.CompareTo(a.Points) : a.PlayerID.CompareTo(b.PlayerID));
			return entries;
		}

		// Clans with their summed points, highest first, ties by clan id.
		static List<KeyValuePair<ulong, long>> Clans(List<TournamentEntry> entries)
		{
			Dictionary<ulong, long> points = new Dictionary<ulong, long>();
			foreach (TournamentEntry entry in entries)
			{
				long sum;
				points.TryGetValue(entry.ClanID, out sum);
				points[entry.ClanID] = sum + entry.Points;
			}
			List<KeyValuePair<ulong, long>> clans = new List<KeyValuePair<ulong, long>>(points);
			clans.Sort((a, b) => a.Value != b.Value ? b.Value.CompareTo(a.Value) : a.Key.CompareTo(b.Key));
			return clans;
		}

		// Object 3: id, clan, points, name, image flag, social ids, cheater type, profile, last online, trophy
		// counts (clan wins, overall MVP, clan MVP: none given) and tournaments played.
		static void Profile(ServerStore store, WireWriter objects, TeamPlayer player, long tournamentID)
		{
			TournamentEntry entry = Find(store, tournamentID, player.ID);
			long points = 0;
			int played = 0;
			foreach (TournamentEntry e in store.Entries)
			{
				if (e.PlayerID == player.ID)
				{
					points += e.Points;
					played++;
				}
			}
			WireWriter profile = new WireWriter();
			profile.ULong(player.ID);
			profile.ULong(entry == null ? 0 : entry.ClanID);
			profile.Long(entry == null ? points : entry.Points);
			profile.UTF(player.Name);
			profile.Bool(player.Image);
			WriteSocials(profile, player);
			profile.Long(0);
			profile.UTF(player.Profile);
			profile.Long(player.LastOnline);
			profile.Int(0);
			profile.Int(0);
			profile.Int(0);
			profile.Int(played);
			MakerServer.Record(objects, ProfileObject, profile.ToArray());
		}

		// Object 4: the schedule (id, type 1, JSON data) with its tournaments (or only the one asked for),
		// each list ended by 0.
		static void Schedules(ServerStore store, WireWriter objects, ulong playerID, long onlyTournamentID, long now)
		{
			WireWriter schedules = new WireWriter();
			schedules.Long(ScheduleID);
			schedules.Int(1);
			schedules.UTF("{\"name\":\"Daily tournament\"}");
			foreach (long tournamentID in onlyTournamentID != 0 ? new long[] { onlyTournamentID } : Listed(now))
				Tournament(store, schedules, tournamentID, playerID, now);
			schedules.Long(0);
			schedules.Long(0);
			MakerServer.Record(objects, SchedulesObject, schedules.ToArray());
		}

		// One tournament: id, start, end, max players, state (0 upcoming, 100 active, 200 completed), scoring
		// type 0 (total of the scores sent, one a score number), seed, JSON data, players, and the asking
		// player's block if joined.
		static void Tournament(ServerStore store, WireWriter output, long tournamentID, ulong playerID, long now)
		{
			List<TournamentEntry> entries = Ranked(EntriesOf(store, tournamentID));
			TournamentEntry mine = Find(store, tournamentID, playerID);
			output.Long(tournamentID);
			output.Long(tournamentID * DayMillis);
			output.Long((tournamentID + 1) * DayMillis);
			output.Int(MaxPlayers);
			output.Byte(tournamentID < Today(now) ? 200 : tournamentID == Today(now) ? 100 : 0);
			output.Byte(0);
			output.Long(Seed(tournamentID));
			output.UTF("{}");
			output.Int(entries.Count);
			output.Bool(mine != null);
			if (mine == null)
				return;
			List<TournamentEntry> clan = entries.FindAll(e => e.ClanID == mine.ClanID);
			List<KeyValuePair<ulong, long>> clans = Clans(entries);
			int clanRank = clans.FindIndex(c => c.Key == mine.ClanID);
			output.ULong(mine.ClanID);
			output.Long(clan.Count);
			output.Long(mine.Points);
			output.Long(clans[clanRank].Value);
			output.Int(clanRank + 1);
			output.Int(0);
			output.Int(clan.IndexOf(mine) + 1);
			output.Int(0);
			output.Int(entries.IndexOf(mine) + 1);
			output.Int(0);
			output.Byte(mine.ScoreData != null ? 1 : 0);
			if (mine.ScoreData != null)
				output.UTF(mine.ScoreData);
			output.Byte(0);
		}

		// Object 5: clan id, rank, points, rank change; ended by clan 0.
		static void ClanRankings(WireWriter objects, List<TournamentEntry> entries)
		{
			WireWriter list = new WireWriter();
			List<KeyValuePair<ulong, long>> clans = Clans(entries);
			for (int i = 0; i < clans.Count; i++)
			{
				list.ULong(clans[i].Key);
				list.Int(i + 1);
				list.Long(clans[i].Value);
				list.Int(0);
			}
			list.ULong(0);
			MakerServer.Record(objects, ClanRankingsObject, list.ToArray());
		}

		// Objects 6 (overall, with each player's clan) and 7 (one clan): player id, rank, name, [clan], image
		// flag, social ids, last online, points, rank change, score data; ended by player 0. Top 100.
		static void MVPs(ServerStore store, WireWriter objects, int type, List<TournamentEntry> entries, ulong clanID)
		{
			WireWriter list = new WireWriter();
			int rank = 0;
			foreach (TournamentEntry entry in entries)
			{
				if ((clanID != 0 && entry.ClanID != clanID) || rank == 100)
					continue;
				TeamPlayer player = store.Players[entry.PlayerID];
				list.ULong(entry.PlayerID);
				list.Int(++rank);
				list.UTF(player.Name);
				if (clanID == 0)
					list.ULong(entry.ClanID);
				list.Bool(player.Image);
				WriteSocials(list, player);
				list.Long(player.LastOnline);
				list.Long(entry.Points);
				list.Int(0);
				list.Byte(entry.ScoreData != null ? 1 : 0);
				if (entry.ScoreData != null)
					list.UTF(entry.ScoreData);
			}
			list.ULong(0);
			MakerServer.Record(objects, type, list.ToArray());
		}
	}
}
