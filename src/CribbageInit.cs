/*
 * Runs the app's startup sequence in order: FB.Init, gameplay constants, the design console
 * screen, game-service sign-in and leaderboard handlers, analytics setup with a loading event, the
 * launch counter, and then InitializeEnhance.
 */
using Renratix.Ui;
using Renratix.Ui.Buttons;
using Renratix.Ui.Layouts;
using Renratix.Util.DesignConsole;
using UnityEngine;
using Facebook.Unity;

public class CribbageInit : MonoBehaviour {

    private void DoInitialization() {
        FB.Init(FB.ActivateApp, null);
        
        GameplayConfigurationConstants.Initialize();

        DesignConsoleDisplayer.SetMainScreenType<DesignConsoleCribbageScreen>();

        GameServices.StartupAuthentication();
        LeaderboardsManager.InitializeHandlers();

        // Requires a GoogleAnalyticsV4 component on this same GameObject.
        gameObject.GetComponent<GoogleAnalyticsV4>().bundleVersion = Application.version;
        AnalyticsEvents.CribbageLoadingScreenShown();
        Stats.Instance.IncrementNumberOfAppLaunches();

        Enhance.InitializeEnhance();
    }
}
