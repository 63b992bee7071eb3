// Stand-in for the maker's server: a team-play player as the server keeps it.
using System.Collections.Generic;

namespace ServerStandIn
{
	internal class TeamPlayer
	{
		public ulong ID;
		public string Key;
		public string Name;
		public bool Image;
		public Dictionary<int, string> Socials = new Dictionary<int, string>();
		public string Profile;
		public ulong UserID;
		public bool Test;
		public long LastOnline;
	}
}
