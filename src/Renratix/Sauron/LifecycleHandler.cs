using Renratix.Util;
using UnityEngine;

namespace Renratix.Sauron
{
	/// <summary>
	/// The base LifecycleHandler class.
	/// </summary>
	public abstract class LifecycleHandler
	{
		protected LifecycleHandler ()
		{
		}

		/// <summary>
		/// Subclasses hook platform pause, resume and shutdown events in InitInternal.
		/// </summary>
		public void Init()
		{
			InitInternal();
		}
		
		protected abstract void InitInternal();
		
		/// <summary>
		/// Gets the current app instance to be sent to the server on the start session call.
		/// </summary>
		/// <returns>
		/// The current app instance.
		/// </returns>
		public abstract AppInstance GetCurrentAppInstance();

		#region Handle Pause, Resume and Shutdown events

		/// <summary>
		/// These forward app lifecycle events to Sauron so session state follows the app state.
		/// </summary>
		protected void AppPaused()
		{
			Sauron.Instance.Pause();
		}
		
		protected void AppResumed()
		{
			Sauron.Instance.Resume();
		}
		
		protected void AppDestroyed()
		{
			Sauron.Instance.Shutdown();
		}

		#endregion
	}
}
