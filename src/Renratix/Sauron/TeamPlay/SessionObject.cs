/*
 * Base for objects bound to one TeamPlaySession, which subclasses fix at construction and cannot
 * change.
 */
using System;
namespace Renratix.Sauron.TeamPlay 
{
	public class SessionObject
	{
		protected SessionObject(TeamPlaySession session)
		{
			Session = session;
		}


		public TeamPlaySession Session
		{
			get;
			private set;
		}
		public DateTime LastUpdate
		{
			get;
			internal set;
		}
    }
}
