using System.Collections.Generic;

namespace Renratix.Util
{
	/// <summary>
	/// A named message posted through a NotificationCenter, with its sender and optional details.
	/// </summary>
	public class Notification
	{
		public Notification(string name, object sender, Dictionary<string, object> userInfo)
		{
			Name = name;
			Sender = sender;
			UserInfo = userInfo;
		}

		public string Name { get; private set; }

		public object Sender { get; private set; }

		public Dictionary<string, object> UserInfo { get; private set; }
	}
}
