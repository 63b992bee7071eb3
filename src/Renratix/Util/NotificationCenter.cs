using System;
using System.Collections.Generic;

namespace Renratix.Util
{
	/// <summary>
	/// Delivers notifications by name to the handlers that observe them, at once and in the order they were added.
	/// </summary>
	public class NotificationCenter
	{
		public delegate void NotificationHandler(Notification note);

		private class Observer
		{
			public NotificationHandler Handler;
			public string Name;
			public object Sender;
		}

		private static NotificationCenter defaultCenter;

		private readonly List<Observer> observers = new List<Observer>();

		public static NotificationCenter DefaultCenter
		{
			get
			{
				if (defaultCenter == null)
				{
					defaultCenter = new NotificationCenter();
				}
				return defaultCenter;
			}
		}

		/// <summary>
		/// Calls handler for each notification called name; a null sender observes every sender.
		/// </summary>
		public void AddObserver(NotificationHandler handler, string name, object sender = null, bool unused = false)
		{
			lock (observers)
			{
				observers.Add(new Observer { Handler = handler, Name = name, Sender = sender });
			}
		}

		/// <summary>
		/// Removes the handlers of observer: the object their delegates are bound to, or the Type that declares
		/// static handlers. A null name or sender matches any.
		/// </summary>
		public void RemoveObserver(object observer, string name = null, object sender = null)
		{
			lock (observers)
			{
				observers.RemoveAll(o => IsObserver(o.Handler, observer)
					&& (name == null || o.Name == name)
					&& (sender == null || o.Sender == sender));
			}
		}

		private static bool IsObserver(NotificationHandler handler, object observer)
		{
			if (handler.Target != null)
			{
				return handler.Target == observer;
			}
			return observer is Type && handler.Method.DeclaringType == (Type)observer;
		}

		public void PostNotification(string name, object sender, Dictionary<string, object> userInfo = null)
		{
			PostNotification(new Notification(name, sender, userInfo));
		}

		public void PostNotification(Notification note)
		{
			Observer[] snapshot;
			lock (observers)
			{
				snapshot = observers.ToArray();
			}
			foreach (Observer o in snapshot)
			{
				if (o.Name == note.Name && (o.Sender == null || o.Sender == note.Sender))
				{
					o.Handler(note);
				}
			}
		}

		/// <summary>
		/// Posts at once on the main thread; from another thread the post is queued to it.
		/// </summary>
		public void PostNotificationOnMainThread(string name, object sender, Dictionary<string, object> userInfo = null)
		{
			ThreadingUtil.Instance.RunOnUnityMainThread(() => PostNotification(name, sender, userInfo));
		}
	}
}
