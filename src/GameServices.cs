using UnityEngine;
using System;
using System.Collections.Generic;
using Renratix.Ui;
using Renratix.Util;

using GooglePlayGames;
using GooglePlayGames.BasicApi;

public static class GameServices {

	static bool activated;

	static List<System.Action> runOnAuthenticated;

	static void Authenticated(bool success) {
		// A failed sign-in keeps every queued action for a later attempt.
		if(success && runOnAuthenticated != null) {
			// The pending list is copied and replaced before any action runs, so an action that
			// queues another one lands in the new list and waits for the next successful sign-in
			// instead of changing the list being looped over.
			var listCopy = new List<System.Action>(runOnAuthenticated);
			runOnAuthenticated = new List<System.Action>();
			
			foreach(var action in listCopy) {
				action();
			}
		}
	}
	
	public static void StartupAuthentication () {
		if(!activated) {
			activated = true;
			// Platform setup happens only once per run; every call still asks for sign-in.
			PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder()
				.Build();
			PlayGamesPlatform.InitializeInstance(config);
			PlayGamesPlatform.DebugLogEnabled = true;
			PlayGamesPlatform.Activate();
		}
		
		Social.localUser.Authenticate(Authenticated);
	}
	
	public static void UserInitiatedAuthentication (GameObject owner) {
		Social.localUser.Authenticate(success => {
			Authenticated(success);
			// This checks the result once the answer arrives, so the error shows only when sign-in fails.
			if(!success) {
				// Authentication failed
				// Check if internet connection is the problem
				if (ApplicationUtils.InternetReachability == NetworkReachability.NotReachable) {
					ShowGameServicesErrorMessage("Connection Error. Please check your internet connection.", owner);
				}
				// Fallback - check if user is failing to login
				else {
					ShowGameServicesErrorMessage("Authentication Error. Make sure you're logged into Google Play and try again.", owner);
				}
			}
		});
	}

	private static void ShowGameServicesErrorMessage(string error, GameObject parent) {
		Dialog.ShowAlert(parent.gameObject, error, string.Empty, "OK", null, null);
	}

	public static bool IsAuthenticated () {
		return Social.localUser.authenticated;
	}

	public static void RunOnAuthenticated (System.Action action) {
		if (runOnAuthenticated == null) {
			runOnAuthenticated = new List<System.Action>();
		}
		
		// The action runs only after a successful sign-in that comes after this call, once, and is
		// then dropped.
		runOnAuthenticated.Add(action);
		// In case we haven't called this already, authenticate and callback as soon as we're authenticated
		Social.localUser.Authenticate(Authenticated);
	}
	
	public static void RemoveAction (System.Action action) {
		if (runOnAuthenticated != null) {
			runOnAuthenticated.Remove(action);
		}
	}
}
