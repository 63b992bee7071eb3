/*
 * Static accessors over PlayerPrefs, one key per setting, each with its own default for a missing
 * key. Enums are stored as their int values. The setters do not call PlayerPrefs.Save, so writes
 * are persisted whenever Unity next saves preferences.
 */
using UnityEngine;

public static class Settings {
    private const string SoundEnabledPreferenceKey = "soundEnabled";
	private const string AvatarPreferenceKey = "avatar";
    private const string NamePreferenceKey = "playerName";
    private const string CountingPreferenceKey = "counting";
    private const string DifficultyPreferenceKey = "difficulty";
    private const string GameSpeedPreferenceKey = "gamespeed";
    private const string TapStylePreferenceKey = "tapstyle";
    private const string ThemePreferenceKey = "theme";
    private const string InitializedKey = "initialized";

    public static bool IsInitialized {
        // There is no default argument, so a missing key reads as 0 and the value is false until
        // it is set to true.
        get { return PlayerPrefs.GetInt(InitializedKey) == 1; }
        set { PlayerPrefs.SetInt(InitializedKey, value ? 1 : 0); }
    }

    public static bool SoundEnabled {
        // The default is 1, so sound is on when the key is absent.
        get { return PlayerPrefs.GetInt(SoundEnabledPreferenceKey, 1) == 1; }
        set { PlayerPrefs.SetInt(SoundEnabledPreferenceKey, value ? 1 : 0); }
    }

	public static int Avatar {
        get { return PlayerPrefs.GetInt(AvatarPreferenceKey, 0); }
		set { PlayerPrefs.SetInt(AvatarPreferenceKey, value); }
	}

    public static string PlayerName {
        // A player who never set a name reads as "You".
        get { return PlayerPrefs.GetString(NamePreferenceKey, "You"); }
        set { PlayerPrefs.SetString(NamePreferenceKey, value); }
    }

    public static CountDialog.CountingMode Counting {
        get { 
            // The stored int is cast straight back to CountingMode; the default is Auto.
            return (CountDialog.CountingMode)PlayerPrefs.GetInt(CountingPreferenceKey, (int)CountDialog.CountingMode.Auto); 
        }
        set { 
            PlayerPrefs.SetInt(CountingPreferenceKey, (int)value); 
        }
    }

    public static Intelligence Difficulty {
        // The default difficulty is Dimwit.
        get { return (Intelligence)PlayerPrefs.GetInt(DifficultyPreferenceKey, (int)Intelligence.Dimwit); }
        set { PlayerPrefs.SetInt(DifficultyPreferenceKey, (int)value); }
    }

    public static GameSpeed GameSpeed {
        // The three bool properties below each compare against this one stored value, so exactly
        // one of them is true for a valid stored speed.
        get { return (GameSpeed)PlayerPrefs.GetInt(GameSpeedPreferenceKey, (int)GameSpeed.Slow); }
        set { PlayerPrefs.SetInt(GameSpeedPreferenceKey, (int)value); }
    }

    public static bool SlowGameSpeed {
        get { return GameSpeed == GameSpeed.Slow; }
    }

    public static bool MediumGameSpeed {
        get { return GameSpeed == GameSpeed.Medium; }
    }

    public static bool FastGameSpeed {
        get { return GameSpeed == GameSpeed.Fast; }
    }

    public static float AnimationSpeedModifier {
        get {
            // Fast gives 0.5; Slow and Medium both give 1.0.
            if (FastGameSpeed)
                return 0.5f;

            return 1.0f;
        }
    }

    public static bool TapStyleIsDrag {
        // The encoding is inverted: 0 means drag, so an absent key means drag and setting false
        // writes 1.
        get { return PlayerPrefs.GetInt(TapStylePreferenceKey, 0) == 0; }
        set { PlayerPrefs.SetInt(TapStylePreferenceKey, (value ? 0 : 1)); }
    }

    public static int Theme {
        // A theme index whose default is 0.
        get { return PlayerPrefs.GetInt(ThemePreferenceKey, 0); }
        set { PlayerPrefs.SetInt(ThemePreferenceKey, value); }
    }
}
