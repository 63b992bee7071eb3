/*
 * Shows a dialog through a Java plugin class on Unity's main thread and reports which button was
 * pressed through a one-shot callback registered with Aragog. ButtonIndex stays -1 until that
 * callback sets it. The static Show overloads build an instance and reduce the result to a button
 * index or a plain Action.
 */
using System;
using System.Collections.Generic;

namespace Renratix.Util
{
	public class NativeDialog
	{
		public NativeDialog()
		{
			Buttons = new string[] {"OK"};
			ButtonIndex = -1;
		}
		
		public NativeDialog(string title, string message, params string[] buttons)
		{
			Title = title;
			Message = message;
			Buttons = buttons;
			ButtonIndex = -1;
		}
		
		public string Title { get; set; }
		public string Message { get; set; }
		public string[] Buttons { get; set; }
		public int ButtonIndex { get; set; }
		
		public void Show(Action<NativeDialog> callback = null)
		{
			ThreadingUtil.Instance.RunOnUnityMainThread(
				delegate
				{
					using ( var pluginClass = new UnityEngine.AndroidJavaClass( "com.valdarel.unityjavabridge.NativeDialog" ) )
					{
						// The callback is registered inside the main-thread delegate, just before
						// the Java call, and the string returned by registration is passed to
						// "show".
						pluginClass.CallStatic("show", Title, Message, Buttons, RegisterDialogCallback(callback));
					}
				},
				0f
			);
		}
		
		private string RegisterDialogCallback(Action<NativeDialog> callback)
		{
			return Aragog.Instance.RegisterOneShotCallback(
				delegate(Dictionary<string, object> dictionary)
				{
					// Falls back to -1 when the reply has no "button" entry.
					ButtonIndex = dictionary.Get("button", -1);
					if (callback != null)
					{
						callback(this);
					}
				}
			);
		}
		
		/// <summary>
		/// The button index is ignored; callback runs whichever way the dialog closed.
		/// </summary>
		public static void Show(string title, string message, string button, Action callback = null)
		{
			Show(title, message, new string[] {button},
				delegate(int i)
				{
					if (callback != null)
					{
						callback();
					}
				}
			);
		}
		
		public static void Show(string title, string message, string[] buttons, Action<int> callback)
		{
			new NativeDialog(title, message, buttons).Show(
				delegate(NativeDialog d)
				{
					if (callback != null)
					{
						callback(d.ButtonIndex);
					}
				}
			);
		}
	}
}
