/*
 * Clan record whose constructor sets its ID and name and passes the session to the SessionObject
 * base; ClanData starts null.
 */
using System;
using Renratix.Util;

namespace Renratix.Sauron.TeamPlay {
    public class Clan : SessionObject
    {
		public Clan(TeamPlaySession session, ulong clanID, string name) : base(session) {
			ClanID = clanID;
			Name = name; }
		
		public ulong ClanID { get; set; }
		public String ClanData { get; set; }
		public String Name { get; set; }
    }
}
