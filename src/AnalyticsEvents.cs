using System.Collections.Generic;
using Renratix.Analytics;

public static class AnalyticsEvents
{
  // Event Name: Inbox Opened
  // Parameters: Source - string
  public static void InboxOpened (string source)
  {
    DoLog("Inbox Opened", new Dictionary<string, object> { { "source", source } });
  }
  
  // Event Name: New User Directed To Options
  // Parameters: none
  public static void NewUserDirectedToOptions ()
  {
    DoLog("New User Directed To Options");
  }
  
  // Event Name: Tutorial Prompted
  // Parameters: ViewRules - how to play implementation was selected
  public static void TutorialPrompted (string viewRules)
  {
    DoLog("Tutorial Prompted", new Dictionary<string, object> { { "viewRules", viewRules } });
  }
  
  // Event Name: New Game Started
  // Parameters:
  //   GamesPlayed - int - number of games played
  //   Difficulty - string - easy, medium, hard
  //   Theme - Cribbage Board Type
  public static void NewGameStarted (int gamesPlayed, string difficulty, string theme)
  {
    DoLog("New Game Started", new Dictionary<string, object> {
      { "gamesPlayed", gamesPlayed },
      { "difficulty", difficulty },
      { "theme", theme }
    });
  }
  
  // Event Name: Stats Viewed
  // Parameters: none
  public static void StatsViewed ()
  {
    DoLog("Stats Viewed");
  }

  // Event Name: Cribbage Game Completed
  // Parameters:
  //   GamesPlayed - int - number of games played
  //   Difficulty - string - easy, medium, hard
  //   GameStatus - string - win, lose
  public static void CribbageGameCompleted (int gamesPlayed, string difficulty, string gameStatus)
  {
    DoLog("Cribbage Game Completed", new Dictionary<string, object> {
      { "gamesPlayed", gamesPlayed },
      { "difficulty", difficulty },
      { "gameStatus", gameStatus }
    });
  }
  
  // Event Name: Splash Screen Shown
  // Parameters: none
  public static void SplashScreenShown ()
  {
    DoLog("Splash Screen Shown");
  }
  
  // Event Name: Cribbage Loading Screen Shown
  // Parameters: none
  public static void CribbageLoadingScreenShown ()
  {
    DoLog("Cribbage Loading Screen Shown");
  }
  
  // Event Name: Cribbage Main Menu Shown
  // Parameters: none
  public static void CribbageMainMenuShown ()
  {
    DoLog("Cribbage Main Menu Shown");
  }
  
  // Event Name: Cribbage Tutorial Flow Completed
  // Parameters: none
  public static void CribbageTutorialFlowCompleted ()
  {
    DoLog("Cribbage Tutorial Flow Completed");
  }
  
  // Event Name: CribbageTutorialStepShown
  // Parameters ~
  // tutorialName: string - name of tutorial step
  public static void CribbageTutorialStepShown (string tutorialName)
  {
    DoLog("Cribbage Tutorial Step Shown", new Dictionary<string, object> { { "tutorialName", tutorialName } });
  }

  // PRIVATE
  static void DoLog(string eventName, Dictionary<string, object> parameters = null)
  {
    var unityFacebook = new EventParameters(AnalyticsTarget.UnityFacebook, eventName);
    unityFacebook.Parameters = parameters;
    AnalyticsManager.LogEvent(unityFacebook);

    // Google always gets the fixed event name "Uncategorized", and the real event name goes in the
    // action. It gets its own parameters object, since a queued event is kept by reference.
    var google = new EventParameters(AnalyticsTarget.Google, "Uncategorized");
    google.Parameters = parameters;
    google.Action = eventName;

    if (parameters != null) {
      foreach (var param in parameters)
      {
        // Only the first int parameter found becomes the label and amount, and the early return
        // sends just one Google event. String parameters never reach Google. For NewGameStarted
        // the label is "gamesPlayed" and the amount is the games played.
        if (param.Value is int)
        {
          google.Label = param.Key;
          google.Amount = (int)param.Value;
          AnalyticsManager.AnalyticsInstance.LogEvent(google);
          return;
        }
      }
    }

    // With no parameters, or none of type int, the Google event goes out with no label or amount.
    AnalyticsManager.AnalyticsInstance.LogEvent(google);
  }
}
