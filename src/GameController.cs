/*
 * Connects a CribbageGame to the scene: it creates or loads the game and its two players, chooses
 * the theme, and reacts to game notifications by updating the phase indicator, saving progress and
 * recording stats. Start registers the observers. NewGame or LoadGame then sets Game, Human and
 * Computer and posts GameInitializedNotification. StartGame continues a loaded game, begins a new
 * one, or first asks about a refresher. Progress is saved on phase changes once a dealer is set,
 * on the starter card and on each played card, and the save is deleted when the game ends.
 */
using System;
using UnityEngine;
using Renratix.Util;
using Renratix.Ui;

public class GameController : MonoBehaviour {
    public HelpButtonController HelpButtonController;
    
    public Theme Theme
    {
        get;
        private set;
    }

    public CribbageGame Game
    {
        get;
        private set;
    }

    public HumanPlayer Human
    {
        get;
        private set;
    }

    public ComputerPlayer Computer
    {
        get;
        private set;
    }

    public GameObject DialogParent;

    public Animator PhaseIndicator;

    /// <summary>
    /// Compared with the phase text from notifications; the strings follow the Outer+Inner form
    /// .NET uses for nested type names.
    /// </summary>
    public const string PhaseCut = "CribbageGame+CutPhase";
    public const string PhasePlay = "CribbageGame+PlayPhase";
    
    public const string PhaseCount = "CribbageGame+CountPhase";
    public const string PhaseCountCrib = "CribbageGame+CountPhaseCrib";

    public const string PhaseDeal = "CribbageGame+DealPhase";
    public const string PhaseDiscard = "CribbageGame+DiscardPhase";

    public string CurrentPhase;

    public string[] ThemeResourceNames;

    void Start()
    {
        NotificationCenter.DefaultCenter.AddObserver(GamePhaseChange, "CribbageGamePhasedChange");
        NotificationCenter.DefaultCenter.AddObserver(GamePhaseLoad, "CribbageGamePhasedLoaded");
        NotificationCenter.DefaultCenter.AddObserver(GamePlayStarted, "ChooseDealerPhaseDeterminedDealer");
        NotificationCenter.DefaultCenter.AddObserver(StarterCardChosen, "CribbageGameStarterCardDetermined");
        NotificationCenter.DefaultCenter.AddObserver(CardPlayed, "AfterPlayCard");
        NotificationCenter.DefaultCenter.AddObserver(GameFinished, "CribbageGameOver");
        NotificationCenter.DefaultCenter.AddObserver(PlayerStartsCounting, "PlayerStartsCountingNotification");

        // Load the theme
        string theResource = "classic_theme";    // Default
        // Falls back to the default resource when the setting is out of range or its slot is
        // empty.
        if(Settings.Theme >= 0 && Settings.Theme < ThemeResourceNames.Length &&  // Range check
            ! string.IsNullOrEmpty(ThemeResourceNames[Settings.Theme]))          // Make sure there's a resource there
        {
            theResource = ThemeResourceNames[Settings.Theme];
        }

        Theme = PrefabLoader.GetPrefabComponent<Theme>(theResource);

        // Any theme index other than 0 unlocks an achievement.
        if (Settings.Theme != 0)
        {
            AchievementsManager.UnlockAchievement("YOUR_ACHIEVEMENT_ID");
        }

        // Posted after Theme is set, so listeners can read it.
        NotificationCenter.DefaultCenter.PostNotification(ThemeInitializedNotification, this);
    }

    void OnDestroy()
    {
        NotificationCenter.DefaultCenter.RemoveObserver(this);
    }

    public void SetHumanPegType(int humanPegIndex)
    {
        Human.PegType = humanPegIndex;
        // (index + 1) & 1 gives the computer the other of two peg types: 0 becomes 1, and 1
        // becomes 0.
        Computer.PegType = (humanPegIndex + 1) & 1;
    }

    /// <summary>
    /// Handles the answer to the refresher dialog. YES (confirmed) marks the tutorial as not
    /// completed. Either answer marks the help dialog as seen, saves stats and starts the game.
    /// </summary>
    void RefresherResponse(bool confirmed)
    {
        AnalyticsEvents.TutorialPrompted(confirmed ? "true" : "false");
        Stats.Instance.SetHasCompletedTutorial(!confirmed);
        Stats.Instance.SeenHelpDialog(true);
        PersistentData.SaveStats(Stats.Instance);
        BeginGame();
    }

    public void BeginGame()
    {
        Game.BeginGame(new Player[] { Human, Computer });
    }

    public void NewGame()
    {
        // Cleared so StartGame begins this new game instead of continuing a loaded one.
        gameLoaded = false;
        Game = new CribbageGame(gameObject.GetActionRunner());
        Human = new HumanPlayer(Game);
        Computer = new ComputerPlayer(Game, Settings.Difficulty);
        AnalyticsEvents.NewGameStarted(Stats.Instance.GamesPlayed,
                                       ((Difficulty)Settings.Difficulty).ToString(),
                                       ThemeResourceNames[Mathf.Clamp(Settings.Theme, 0, ThemeResourceNames.Length - 1)]);
        NotificationCenter.DefaultCenter.PostNotification(GameInitializedNotification, this);
    }

    public bool LoadGame()
    {
        HumanPlayer human;
        ComputerPlayer computer;
        // Returns null when no save exists or it cannot be read; human and computer stay null
        // unless the saved game holds at least two players.
        Game = PersistentData.LoadGame(out human, out computer);
        if (Game != null)
        {
            Human = human;
            Computer = computer;

            // Attaches the loaded game to this object's action runner, as NewGame does for a new
            // game.
            Game.ActionQueue = gameObject.GetActionRunner();
            gameLoaded = true;

            // GameLoadedNotification goes out before GameInitializedNotification, so listeners can
            // tell a resumed game from a new one.
            NotificationCenter.DefaultCenter.PostNotification(GameLoadedNotification, this);
            NotificationCenter.DefaultCenter.PostNotification(GameInitializedNotification, this);
            return true;
        }

        return false;
    }

    #region NSNotifications
    public const string ThemeInitializedNotification = "GameControllerThemeInitialized";
    public const string GameLoadedNotification       = "GameControllerGameLoaded";
    public const string GameInitializedNotification  = "GameControllerGameInitialized";
    #endregion

    bool gameLoaded;

    /// <summary>
    /// Takes one of three paths: continue a loaded game, begin directly if the help dialog has been
    /// seen, or ask about a refresher and begin from RefresherResponse.
    /// </summary>
    private void StartGame()
    {
        if (gameLoaded)
        {
            Game.ContinueGame();
        }
        else if (Stats.Instance.HasSeenHelpDialog)
        {
            // We've already seen the help dialog
            Game.BeginGame(new Player[] { Human, Computer });
        }
        else
        {
            // Tutorial
            Dialog.ShowAlert(DialogParent, "Need a refresher?", string.Empty, "YES", "NO", RefresherResponse);
        }
    }

    private void SaveGame()
    {
        PersistentData.SaveGame(Game);
        PersistentData.SaveStats(Stats.Instance);
    }

    private void GamePhaseChange(Notification note)
    {
        CurrentPhase = note.UserInfo["phase"].ToString();
        SetPhaseIndicator(CurrentPhase);
        // Saves only once dealerIndex is 0 or more, so phase changes before then are not written.
        if(Game.dealerIndex >= 0)
        {
            SaveGame();
        }
    }

    private void GamePhaseLoad(Notification note)
    {
        // Restores the indicator for a loaded phase without saving again.
        SetPhaseIndicator(note.UserInfo["phase"].ToString());
    }

    public void SetPhaseIndicator(string phase)
    {
        // Each animation state names the step from the previous phase to this one; an unknown
        // phase leaves the indicator as it is.
        switch( phase )
        {
            case PhaseCut:
                PhaseIndicator.Play("phaseindicator_discard-cut");
                break;
            case PhaseCount:
                PhaseIndicator.Play("phaseindicator_play-counthand");
                break;
            case PhaseDeal:
                PhaseIndicator.Play("phaseindicator_inactive");
                break;
            case PhaseDiscard:
                PhaseIndicator.Play("phaseindicator_inactive-discard");
                break;
            case PhasePlay:
                PhaseIndicator.Play("phaseindicator_cut-play");
                break;

            case PhaseCountCrib:
                PhaseIndicator.Play("phaseindicator_counthand-countcrib");
                break;
            default:
                break;
        }
    }

    void GamePlayStarted(Notification note)
    {
        Stats.Instance.RecordStatsForGameStarted();
    }

    void StarterCardChosen(Notification note)
    {
        SaveGame();
    }

    void CardPlayed(Notification note)
    {
        SaveGame();
    }

    void GameFinished(Notification note)
    {
        // Removing the save makes HasSaveGame false, so LoadGame will not resume a finished game.
        PersistentData.DeleteSaveGame();
    }

    private void Update()
    {
        if( Input.GetKeyUp(KeyCode.Escape) )
        {
            // LeaveGame goes to the components on this GameObject, and stats are saved right
            // after.
            SendMessage("LeaveGame");
            PersistentData.SaveStats(Stats.Instance);
        }

        // Adds each frame's time, so play time accumulates while this object updates.
        Stats.Instance.AddTimePlayed(Time.deltaTime);
    }


    void PlayerStartsCounting(Notification note)
    {
        // Only crib counting changes the indicator here; hand counting is shown through the
        // PhaseCount phase change.
        if( (bool)note.UserInfo["IsCribKey"] )
        {
            SetPhaseIndicator( PhaseCountCrib );
        }
    }
}
