/*
 * Runs text cheat commands typed by the player and opens the cheat prompt from a corner tap.
 * Commands are kept in two static tables: simple ones are matched by their whole text, and
 * variable ones are matched in the form "name=value" or "name:value". DoInitialization copies the
 * inspector sound into a static, registers the commands, and then restores the saved enabled
 * state. While cheats are enabled, a touch handler opens the cheat dialog. DoCheat tries the
 * variable form first and falls back to a simple lookup. Each command that runs goes through
 * CheatActivated, which plays the sound and may set the global Cheated flag.
 */
using System;
using System.Collections.Generic;
using Renratix.Ui;
using Renratix.Util;
using UnityEngine;

public class CheatCodes : MonoBehaviour {
    public AudioClip CheatActivatedSound;

    /// <summary>
    /// Static copy of the inspector clip, so the static CheatActivated can reach it; while it is
    /// null no sound plays.
    /// </summary>
    private static AudioClip cheatedSound;
    
    /// <summary>
    /// Backing field only; change it through CheatsEnabled so the touch subscription and the saved
    /// preference stay in step with it.
    /// </summary>
    private static bool cheatsEnabled = false;
    
    /// <summary>
    /// Keys are stored lowercased and lookups lowercase their input, so matching ignores case;
    /// registering a name again overwrites the earlier entry.
    /// </summary>
    private static Dictionary<string, Action> simpleCommands = new Dictionary<string, Action>();
    private static Dictionary<string, Action<string>> variableCommands = new Dictionary<string, Action<string>>();
    
    private void DoInitialization() {
        cheatedSound = CheatActivatedSound;

        SetupCheats();

        // GetInt returns 0 for a missing key, so cheats stay off unless 1 was saved. This runs
        // after cheatedSound is assigned because enabling plays the sound.
        if (PlayerPrefs.GetInt("CheatsEnabled") == 1) {
            CheatsEnabled = true;
        }
    }
    
    private static void SetupCheats() {
        // The false flag means these two commands play the sound but do not mark the game as
        // Cheated.
        AddSimpleCommand("resetGame", false, PersistentData.DeleteSaveGame);
        AddSimpleCommand("resetSettings", false, PlayerPrefs.DeleteAll);
        // The float lambda picks the float overload, and the value is turned into a delta: with
        // SecondsPlayed at 100, "timePlayed=3600" adds 3500, so the total becomes 3600.
        AddVariableCommand("timePlayed", true, (float val) => Stats.Instance.AddTimePlayed((float)(val - Stats.Instance.SecondsPlayed)));
    }

    public static bool CheatsEnabled {
        get { return cheatsEnabled; }
        set {
            // The equality guard keeps a repeated enable from subscribing CheckPromptForCheat a
            // second time and keeps a same-value set from writing PlayerPrefs again.
            if (cheatsEnabled != value) {
                PlayerPrefs.SetInt("CheatsEnabled", value ? 1 : 0);
                PlayerPrefs.Save();

                cheatsEnabled = value;
                if (cheatsEnabled) {
                    TouchDispatcher.TouchOccurred += CheckPromptForCheat;
                    // Plays the cheat sound as feedback without setting Cheated.
                    CheatActivated(false);
                } else
                    TouchDispatcher.TouchOccurred -= CheckPromptForCheat;
            }
        }
    }

    private static void CheckPromptForCheat(object sender, TouchDispatcher.TouchOccurredEventArgs args) {
        // Only the begin phase is checked, and only the first touch in the list is tested.
        if (args.TouchEvent.Phase == TouchPhase.Began) {
            ConcreteTouch t = args.Touches[0];
            Vector2 pos = t.RawPosition;
            // The hot corner is a square whose side is 5% of the screen height; on a
            // 1080-pixel-high screen it spans x 0..54 and y 1026..1080.
            float hotCornerSize = Screen.height * 0.05f;

            if (pos.x >= 0 && pos.y <= Screen.height && pos.x <= hotCornerSize && pos.y >= Screen.height - hotCornerSize) {
                CheatDialog.ShowCheatDialog();
                args.Handled = true;
            }
        }
    }

    /// <summary>
    /// Returns true as soon as a registered variable name matches, even if its value then fails to
    /// parse and nothing runs. Otherwise the whole string is tried as a simple command, so
    /// "resetGame=1" looks up "resetgame=1" and returns false.
    /// </summary>
    public static bool DoCheat(string cheat) {
        if (!ParseCommand(cheat))
            return ProcessSimpleCommand(cheat);

        return true;
    }

    private static bool ParseCommand(string command) {
        // Splits at the first '=' or ':'. A name before the separator and at least one character
        // after it are both required, so "=5" and "x=" are not treated as assignments. "timePlayed
        // = 60" gives the name "timePlayed" and the value "60".
        int splitIndex = command.IndexOfAny(new char[] { '=', ':' });
        if (splitIndex > 0 && command.Length > splitIndex + 1) {
            string variable = command.Substring(0, splitIndex).Trim();
            string value = command.Substring(splitIndex + 1).Trim();

            return PerformSet(variable, value);
        }

        return false;
    } 

    #region String Commands
    private static void AddSimpleCommand(string command, bool setsCheated, Action toRun) {
        // The wrapper runs the action first and then calls CheatActivated, so the sound plays only
        // after the action finishes without throwing.
        simpleCommands[command.ToLower()] = () => { 
            toRun();
            CheatActivated(setsCheated);
        };
    }

    private static void AssertCheatDoesntExist(string command) {
    }

    private static void AddVariableCommand(string command, bool setsCheated, Action<string> toRun) {
        AssertCheatDoesntExist(command);
        variableCommands[command.ToLower()] = (value) => { 
            toRun(value);
            CheatActivated(setsCheated);
        };
    }

    private static void AddVariableCommand(string command, bool setsCheated, Action<float> toRun) {
        AssertCheatDoesntExist(command);
        variableCommands[command.ToLower()] = (value) => {
            float toSet;
            // float.TryParse uses the current culture. When parsing fails, neither the action nor
            // CheatActivated runs.
            if (float.TryParse(value, out toSet)) {
                toRun(toSet);
                CheatActivated(setsCheated);
            }
        };
    }

    private static void AddVariableCommand(string command, bool setsCheated, Action<int> toRun) {
        AssertCheatDoesntExist(command);
        variableCommands[command.ToLower()] = (value) => {
            int toSet;
            // As with the float form, a value that does not parse as an int is ignored silently.
            if (int.TryParse(value, out toSet)) {
                toRun(toSet);
                CheatActivated(setsCheated);
            }
        };
    }

    private static void AddVariableCommand(string command, bool setsCheated, Action<bool> toRun) {
        AssertCheatDoesntExist(command);
        variableCommands[command.ToLower()] = (value) => { 
            // Only "true", "1", "on" and "yes" (any case) give true; any other text, including
            // "off" or a typo, passes false.
            toRun(GetBooleanValue(value));
            CheatActivated(setsCheated);
        };
    }

    private static void RemoveCommand(string command) {
        // The name is not lowercased here, so it must be given in lowercase to match the stored
        // keys.
        simpleCommands.Remove(command);
        variableCommands.Remove(command);
    }

    private static bool ProcessSimpleCommand(string cheat) {
        Action k;
        if (simpleCommands.TryGetValue(cheat.ToLower(), out k)) {
            k();
            return true;
        }
        return false;
    }

    private static bool PerformSet(string variable, string value) {
        Action<string> k;
        if (variableCommands.TryGetValue(variable.ToLower(), out k)) {
            k(value);
            return true;
        }
        return false;
    }

    private static bool GetBooleanValue(string value) {
        switch (value.ToLower()) {
            case "true":
            case "1":
            case "on":
            case "yes":
                return true;
            default:
                return false;
        }
    }
    #endregion

    /// <summary>
    /// Static and held only in memory by this class; it is set by commands registered with
    /// setsCheated true.
    /// </summary>
    public static bool Cheated { get; set; }

    private static void CheatActivated(bool setCheated) {
        if (setCheated)
            Cheated = true;

        if (cheatedSound != null) {
            // Plays the clip at the world origin through a temporary source.
            AudioSource.PlayClipAtPoint(cheatedSound, Vector3.zero);
        }
    }
}
