/*
 * Drives the main menu. On start it subscribes to purchase notifications, resets the time scale
 * and shows either the Play button or the New/Resume pair, depending on whether a saved game
 * exists. It may then push the settings screen or pop up an ad or the inbox. Button handlers guard
 * against double taps with interactionDisabled, which each alert sets and its callback clears.
 * Starting a game pauses the music, slides the content away and loads the game scene
 * asynchronously. Sound state combines the saved setting with whether another app is playing
 * audio, and it is checked again when the app resumes.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using Renratix.Ui;
using Renratix.Util;

public class MainMenuController : MenuController
{
	public GameObject SettingsScreen;
	public GameObject HelpScreen, SoundOnButton, SoundOffButton, PlayButton, NewResumeButtons, RemoveAdsButton, AchievementsLeaderboardsSelection;
	public GameObject InboxPrefab;
	/// <summary>
	/// interactionDisabled blocks Play and Dismiss while an alert is open or a game load has begun;
	/// loading lets GotoGameScreen run its body at most once per menu instance.
	/// </summary>
	private bool interactionDisabled, loading;

	public Animator rightDecorAnimator, leftDecorAnimator;

	private GameObject ActiveInbox = null;

	public GameObject SmartAdPrefab;

	public void Awake () {
		// If we become the foreground app again, check for the "other app playing music" event so we can make sure the music doesn't play
		Aragog.Instance.OnResume += UpdateOtherAppPlayingAudio;
	}

	public void Start () {
		NotificationCenter.DefaultCenter.AddObserver(AdsRemoved, "InAppPurchaseAdsRemoved");
		NotificationCenter.DefaultCenter.AddObserver(AdsNotRemoved, "InAppPurchaseAdsNotRemoved");
		NotificationCenter.DefaultCenter.AddObserver(AdsRemoved, "InAppPurchaseAdsRemoved");
		
		if (Time.timeScale != 1)
			Time.timeScale = 1;

		OnScreen = true;
		setStartGameButton();

		// A first-time user is sent straight to settings without animation.
		// SettingsMenuController.Start sets IsInitialized, so this only repeats until that screen
		// has been opened once.
		if (!Settings.IsInitialized) {
			AnalyticsEvents.NewUserDirectedToOptions();
			GotoMenu(SettingsScreen, false);
		}

		UpdateOtherAppPlayingAudio();

		AnalyticsEvents.CribbageMainMenuShown();

		if (!InAppPurchases.Instance.CanRemoveAds)
			RemoveAdsButton.SetActive(false);

		// At most one pop-up opens here. The ad opens on exactly the second app launch if none has
		// been shown yet. Otherwise the inbox opens on tab 1 once three or more games have started
		// this session and the signup hasn't been seen. For example, on launch 2 with ShowedAd
		// false the ad wins even when the inbox conditions also hold.
		if (SmartAdPrefab != null && Stats.Instance.NumberOfAppLaunches == 2 && !SmartAdController.ShowedAd) {
			var ad = Instantiate(SmartAdPrefab);
			ad.transform.SetParent(transform);
		} else if (InboxPrefab != null && Stats.Instance.GamesStartedThisSession >= 3 && !Stats.Instance.HasSeenSocialSignup) {
			Inbox(1);
			Stats.Instance.SeenSocialSignup(true);
		}
	}

	private void setStartGameButton () {
		bool resume = PersistentData.HasSaveGame();

		NewResumeButtons.SetActive(resume);
		PlayButton.SetActive(!resume);
		
		foreach (NinePointButton button in NewResumeButtons.GetComponentsInChildren<NinePointButton>()) {
			button.InteractionEnabled = resume;
		}
		
		PlayButton.GetComponent<NinePointButton>().InteractionEnabled = !resume;
	}

	public override void Dismiss () {
		if (AchievementsLeaderboardsSelection.activeSelf) {
			AchievementsLeaderboardsSelection.SetActive(false);
			return;
		}
		
		if (interactionDisabled || SmartAdController.Displaying)
			return;

		interactionDisabled = true;
		Dialog.ShowAlert(gameObject, "Are you sure you want to leave?", "Leave Now?", "Yes", "No", delegate (bool yes) {
			interactionDisabled = false;
			if (yes)
				Exit();
		});
	}

	/// <summary>
	/// On confirmation it records a forfeit for analytics, deletes the save and calls Play.
	/// interactionDisabled is cleared first in the callback, otherwise Play would return early.
	/// </summary>
	public void NewGame () {
		interactionDisabled = true;
		Dialog.ShowAlert(gameObject, "Forfeit current game and start a new one?", "Forfeit?", "Yes", "No", delegate (bool yes) {
			interactionDisabled = false;
			if (yes) {
				AnalyticsEvents.CribbageGameCompleted(Stats.Instance.GamesPlayed, ((Difficulty)Settings.Difficulty).ToString(), "forfeit");
				PersistentData.DeleteSaveGame();
				Play();
			}
		});
	}

	/// <summary>
	/// The menu counts as off screen while an inbox is open, which stops GotoMenu and the Escape
	/// handling in the base Update. Writes still go to the base flag, so destroying the inbox
	/// restores the earlier state, because a destroyed Unity object compares equal to null.
	/// </summary>
	protected override bool OnScreen {
		get { return base.OnScreen && ActiveInbox == null; }
		set { base.OnScreen = value; }
	}

	private void Exit () {
		Application.Quit();
	}

	public void Play () {
		if (interactionDisabled)
			return;

		interactionDisabled = true;
		StartCoroutine(GotoGameScreen());
	}

	/// <summary>
	/// loading is never reset in this class, so a later call from Play or Resume does nothing. The
	/// content moves toward screen position (0, 1) while the scene loads, and the coroutine ends
	/// when the load completes.
	/// </summary>
	private IEnumerator GotoGameScreen () {
		if (!loading) {
			MusicPlayer.Instance.Pause();

			loading = true;
			IAction animation = MoveTo(0, 1, 0.35f).EaseOut();
			this.AddAction(animation);
			AsyncOperation async = SceneManager.LoadSceneAsync("GameScene");
			yield return async;
		}
	}

	public void Resume () {
		StartCoroutine(GotoGameScreen());
	}

	private void UpdateOtherAppPlayingAudio () {
		// If another app is playing audio, always turn off our volume and pause our audio source. Otherwise, match the settings.
		bool otherAppPlayingAudio = AudioUtil.OtherAppPlayingAudio || !Settings.SoundEnabled;
		setSoundButtons(!otherAppPlayingAudio);
	}
	
	/// <summary>
	/// Keeps the on and off buttons mutually exclusive and applies the state globally. Enabling
	/// sets AudioListener.volume to 1 and starts music only if it isn't already playing; disabling
	/// pauses the music and mutes everything. A missing button is logged and skipped, and a missing
	/// MusicPlayer skips only the audio part.
	/// </summary>
	private void setSoundButtons (bool soundEnabled) {

		if (SoundOnButton != null)
			SoundOnButton.SetActive(soundEnabled);
		else
			Debug.LogError("SoundOnButton was null when we expected it not to be - ignoring it...");

		if (SoundOffButton != null)
			SoundOffButton.SetActive(!soundEnabled);
		else
			Debug.LogError("SoundOffButton was null when we expected it not to be - ignoring it...");

		if (MusicPlayer.Instance == null)
			return;

		if (soundEnabled) {
			AudioListener.volume = 1;
			if (!MusicPlayer.Instance.isPlaying)
				MusicPlayer.Instance.Play();
		} else {
			MusicPlayer.Instance.Pause();
			AudioListener.volume = 0;
		}
	}


	/// <summary>
	/// The setting flips only when the on-button's visibility matches it; otherwise the tap just
	/// resyncs the buttons to the stored value. For example, with the setting true but the
	/// on-button hidden because another app is playing, the setting stays true and the on-button
	/// shows again with music playing.
	/// </summary>
	public void ToggleSound () {
		// Only toggle the setting if the last setting has "taken" - there was a problem in the past where this could be toggled by
		// In App Purchasing, so buy handling it like this, we make sure the button's state
		if (SoundOnButton != null && SoundOnButton.activeSelf == Settings.SoundEnabled)
			Settings.SoundEnabled = !Settings.SoundEnabled;
		setSoundButtons(Settings.SoundEnabled);
	}

	public void Help () {
		GotoMenu(HelpScreen, true);
	}

	public void MoreGames () {
		Application.OpenURL("http://www.games-studio.example/web/games/");
	}

	public void RemoveAds () {
		if (InAppPurchases.Instance.CanRemoveAds) {
			var button = RemoveAdsButton.GetComponent<NinePointButton>();
			if (button != null)
				button.Disabled = true;

			InAppPurchases.Instance.PurchaseRemoveAds();
		} else {
			ShowIAPErrorMessage("Sorry, removing ads is unavailable right now. Please try again later.");
		}
	}

	private void AdsNotRemoved(Notification note) {
		RemoveAdsButton.SetActive(true);
		
		var button = RemoveAdsButton.GetComponent<NinePointButton>();
		if (button != null)
			button.Disabled = false;
		
		ShowIAPErrorMessage("Unable to complete the purchase. ");
	}


	private void ShowIAPErrorMessage(string error) {
		interactionDisabled = true;
		Dialog.ShowAlert(gameObject, error, string.Empty, "OK", null, delegate (bool yes) {
			interactionDisabled = false;
		});
	}

	private void AdsRemoved(Notification note) {
		NotificationCenter.DefaultCenter.RemoveObserver(this, "InAppPurchaseAdsRemoved", null);
		RemoveAdsButton.SetActive(false);
	}

	/******** SETTINGS BUTTONS *********/
	public void GotoSettings () {
		rightDecorAnimator.SetTrigger ("FadeOut");
		GotoMenu(SettingsScreen, true);
	}

	public void GameService () {
		if (AchievementsLeaderboardsSelection == null)
			return; // Take no action if the scene doesn't have a reference to this object. (Test scene)

		if (!GameServices.IsAuthenticated()) {
			GameServices.RunOnAuthenticated(ShowAchievementsLeaderboards);
			GameServices.UserInitiatedAuthentication(gameObject);
		} else {
			ShowAchievementsLeaderboards();
		}

	}

	private void ShowAchievementsLeaderboards () {
		AchievementsLeaderboardsSelection.SetActive(true);
	}

	public void Achievements () {
		AchievementsLeaderboardsSelection.SetActive(false);
		AchievementsManager.ShowAchievements();
	}

	public void Leaderboards () {
		AchievementsLeaderboardsSelection.SetActive(false);
		LeaderboardsManager.ShowLeaderboards();
	}

	public void Facebook () {
		Application.OpenURL("http://www.facebook.com/GamesStudioPage");
	}

	public void Inbox () {
		Inbox(0);
	}
	
	public void Inbox (int activeTab) {
		if (ActiveInbox != null)
			Destroy(ActiveInbox);

		ActiveInbox = (GameObject) Instantiate(InboxPrefab);
		ActiveInbox.transform.parent = transform;
		AnalyticsEvents.InboxOpened("mainMenu");

		var controller = ActiveInbox.GetComponent<InboxTabController>();
		controller.TabPressed(activeTab);
	}

	public void Twitter () {
		Application.OpenURL("http://www.twitter.com/GamesStudioPage");
	}
	
	void OnDestroy()
	{
		NotificationCenter.DefaultCenter.RemoveObserver(this);
		Aragog.Instance.OnResume -= UpdateOtherAppPlayingAudio;
	}
}
