/*
 * Wraps Unity's Social API for achievements. The string constants are the IDs callers pass in.
 * Unlocking and progress both go through Social.ReportProgress as a percentage, and
 * ShowAchievements opens the platform's own achievements screen.
 */
using UnityEngine;

public class AchievementsManager
{
    public const string Victor = "YOUR_ACHIEVEMENT_ID_VICTOR";
    public const string Enthusiast = "YOUR_ACHIEVEMENT_ID_ENTHUSIAST";
    public const string Addict = "YOUR_ACHIEVEMENT_ID_ADDICT";

    public const string Manic = "YOUR_ACHIEVEMENT_ID_MANIC";

    public const string AsGoodAsItGets = "YOUR_ACHIEVEMENT_ID_AS_GOOD_AS_IT_GETS";

    public const string Skunk = "YOUR_ACHIEVEMENT_ID_SKUNK";
    public const string DoubleSkunk = "YOUR_ACHIEVEMENT_ID_DOUBLE_SKUNK";

    public const string Bravo = "YOUR_ACHIEVEMENT_ID_BRAVO";

    public const string Efficiency = "YOUR_ACHIEVEMENT_ID_EFFICIENCY";

    public const string Sprinter = "YOUR_ACHIEVEMENT_ID_SPRINTER";
    public const string MadRush = "YOUR_ACHIEVEMENT_ID_MAD_RUSH";

    public const string StinkHole = "YOUR_ACHIEVEMENT_ID_STINK_HOLE";

    public const string LeftInTheStinkHole = "YOUR_ACHIEVEMENT_ID_LEFT_IN_THE_STINK_HOLE";

    public const string Pro = "YOUR_ACHIEVEMENT_ID_PRO";

    public const string Marathoner = "YOUR_ACHIEVEMENT_ID_MARATHONER";

    public const string PimpMyGame = "YOUR_ACHIEVEMENT_ID_PIMP_MY_GAME";

    public const string Jackinthebox = "YOUR_ACHIEVEMENT_ID_JACK_IN_THE_BOX";

    public const string ThanksForPlaying = "YOUR_ACHIEVEMENT_ID_THANKS_FOR_PLAYING";

    public const string HappyHour = "YOUR_ACHIEVEMENT_ID_HAPPY_HOUR";

    public const string Commitment = "YOUR_ACHIEVEMENT_ID_COMMITMENT";

    public const string LegendaryHand = "YOUR_ACHIEVEMENT_ID_LEGENDARY_HAND";

    /// <summary>
    /// Reports a full 100 percent, which completes the achievement. The null callback means success
    /// or failure is never observed.
    /// </summary>
    public static void UnlockAchievement(string achievementID)
    {
        Social.ReportProgress(achievementID, 100.0, null);
    }

    public static void SetAchievementProgress(string achievementID, int totalSteps, int maxSteps)
    {
        // Clamping keeps the percentage within 0–100 and avoids dividing by zero. For example,
        // maxSteps 0 becomes 1, so any positive totalSteps then reports 100.
        if (maxSteps <= 0)
        {
            maxSteps = 1;
        }

        if (totalSteps > maxSteps)
        {
            totalSteps = maxSteps;
        }
        else if (totalSteps < 0)
        {
            totalSteps = 0;
        }

        // Example: 3 of 8 steps reports 3 * 100.0 / 8 = 37.5. Multiplying by 100.0 first keeps the
        // division in floating point.
        Social.ReportProgress(achievementID, totalSteps * 100.0 / maxSteps, null);
    }

    public static void ShowAchievements()
    {
        Social.ShowAchievementsUI();
    }
}
