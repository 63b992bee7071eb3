using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Renratix.Util.DesignConsole
{
	/// <summary>
	/// The design console window: the top screen of a stack of screens, drawn with GUILayout under
	/// a title, a Back and a Close button, in a scroll view. Screens push and pop screens while they
	/// draw; those changes are applied at the end of the GUI pass.
	/// </summary>
	public class DesignConsoleDisplayer : MonoBehaviour
	{
		private const int WindowID = 500;

		private static Func<DesignConsoleScreen> createMainScreen = () => new DesignConsoleScreen();

		private List<DesignConsoleScreen> screens = new List<DesignConsoleScreen>();
		private List<Action> pendingChanges = new List<Action>();
		private Vector2 scrollPosition;
		private int rootScene;

		/// <summary>
		/// Sets the type of the root screen, which is built when the console is first shown, and afresh
		/// when it is opened again or returned to after the scene changed.
		/// </summary>
		public static void SetMainScreenType<T>() where T : DesignConsoleScreen, new()
		{
			createMainScreen = () => new T();
		}

		public Rect WindowRect { get; private set; }

		public void PushScreen(DesignConsoleScreen screen)
		{
			pendingChanges.Add(() => {
				if (screens.Count > 0)
				{
					screens[screens.Count - 1].OnDisappear();
				}
				screens.Add(screen);
				scrollPosition = Vector2.zero;
				screen.OnPush();
				screen.OnAppear();
			});
		}

		public void PopScreen()
		{
			pendingChanges.Add(() => {
				if (screens.Count == 0)
				{
					return;
				}
				DesignConsoleScreen screen = screens[screens.Count - 1];
				screens.RemoveAt(screens.Count - 1);
				scrollPosition = Vector2.zero;
				screen.OnDisappear();
				screen.OnPop();
				RefreshRootScreen();
				if (screens.Count > 0)
				{
					screens[screens.Count - 1].OnAppear();
				}
			});
		}

		void OnEnable()
		{
			RefreshRootScreen();
			if (screens.Count > 0)
			{
				screens[screens.Count - 1].OnShow();
			}
		}

		void OnDisable()
		{
			if (screens.Count > 0)
			{
				screens[screens.Count - 1].OnHide();
			}
		}

		void OnGUI()
		{
			// The root screen is built on the first pass, after the game has set its type.
			if (screens.Count == 0)
			{
				PushScreen(createMainScreen());
				ApplyPendingChanges();
				rootScene = SceneManager.GetActiveScene().handle;
			}
			DesignConsoleControl.InitializeStyles();
			WindowRect = new Rect(0, 0, Screen.width, Screen.height);
			GUILayout.Window(WindowID, WindowRect, DrawWindow, screens[screens.Count - 1].WindowTitle, DesignConsoleControl.WindowStyle);
			ApplyPendingChanges();
		}

		void DrawWindow(int id)
		{
			GUILayout.BeginHorizontal();
			if (screens.Count > 1 && DesignConsoleButtonControl.DisplayOnce("Back"))
			{
				PopScreen();
			}
			if (DesignConsoleButtonControl.DisplayOnce("Close"))
			{
				pendingChanges.Add(() => DesignConsoleToggler.DesignConsoleEnabled = false);
			}
			GUILayout.EndHorizontal();
			scrollPosition = GUILayout.BeginScrollView(scrollPosition);
			screens[screens.Count - 1].OnGUI(this);
			GUILayout.EndScrollView();
		}

		// The root screen reads the scene it is built in (a game's players), so on top in another scene it
		// is built again.
		void RefreshRootScreen()
		{
			if (screens.Count == 1 && rootScene != SceneManager.GetActiveScene().handle)
			{
				screens[0] = createMainScreen();
				rootScene = SceneManager.GetActiveScene().handle;
			}
		}

		void ApplyPendingChanges()
		{
			while (pendingChanges.Count > 0)
			{
				Action change = pendingChanges[0];
				pendingChanges.RemoveAt(0);
				change();
			}
		}
	}
}
