using System;
using UnityEngine;
using Renratix;
using Renratix.Util;

/// <summary>
/// Schedules re-engagement reminders relative to the moment initialization ran, rescheduling on
/// pause or shutdown and clearing them on resume.
/// </summary>
public class CribbageLocalNotifications : MonoBehaviour
{
    /// <summary>
    /// Static, so every instance shares one anchor; all fire dates count from this value, not from
    /// the pause time.
    /// </summary>
    private static DateTime StartTime;

    private const string FullGameName = "Aces Cribbage";
    private const string ShortGameName = "Cribbage";

    // Use this for initialization
    private void DoInitialization()
    {
        StartTime = DateTime.Now;

        // Reminders are queued only while the app is backgrounded or closing, and withdrawn on
        // resume so none fire mid-session.
        Aragog.Instance.OnPause += ScheduleLocalNotifications;
        Aragog.Instance.OnShutdown += ScheduleLocalNotifications;
        Aragog.Instance.OnResume += CancelLocalNotifications;
        ScheduleLocalNotifications();
    }

    #region Scheduling

    private static void CancelLocalNotifications()
    {
        LocalNotificationManager.ClearLocalNotifications();
        LocalNotificationManager.CancelAllLocalNotifications();
    }

    private static void ScheduleLocalNotifications()
    {
        //clear out any scheduled, since we have an updated assessment of outstanding actions
        CancelLocalNotifications();
        LocalNotification note = new LocalNotification();

        // Only players with zero games get the one-day nudge; which body they see depends on
        // whether a save exists.
        if (Stats.Instance.GamesPlayed == 0)
        {
            //new player
            if (PersistentData.HasSaveGame())
            {
                note.Title = "Don't forget about " + FullGameName;
                note.Body = "Finish your first game!";
                note.Action = "Play Now!";
                // With StartTime at 9:00 on day 0, this fires at 9:00 on day 1.
                note.FireDate = StartTime.AddDays(1); //next day
                ScheduleNotification(note);
            }
            else
            {
                note.Title = "Don't forget about " + FullGameName;
                note.Body = "Play your first game!";
                note.Action = "Play Now!";
                note.FireDate = StartTime.AddDays(1); //next day
                ScheduleNotification(note);
            }
        }

        // The goal here is to come up with something forgivable, something that is for lapsed
        // Lapsed players are great, because cribbage is a game that is designed for quick games,
        // and even low info players can enjoy it on occasion.

        note = new LocalNotification();
        // These lapsed-player reminders are queued for every player; any earlier set is cleared at
        // the start of each scheduling pass.
        note.Title = "Come back to " + FullGameName + "!";
        note.Body = "Suit up and play some " + ShortGameName + "!";
        note.Action = "Play Now!";
        note.FireDate = StartTime.AddDays(2); //2nd day
        ScheduleNotification(note);

        note = new LocalNotification();
        note.Title = "Come back to " + FullGameName + "!";
        note.Body = "Don't bid adieu just yet!";
        note.Action = "Play Now!";
        note.FireDate = StartTime.AddDays(4); //4th day
        ScheduleNotification(note);

        note = new LocalNotification();
        note.Title = "Come back to " + FullGameName + "!";
        note.Body = "How much longer can you stand to delay your triumphant return?";
        note.Action = "Play Now!";
        note.FireDate = StartTime.AddDays(7); //7th day
        ScheduleNotification(note);

        note = new LocalNotification();
        note.Title = "Come back to " + FullGameName + "!";
        note.Body = "Did you know it's best to play " + ShortGameName + " two weeks after you last played " + ShortGameName + "?";
        note.Action = "Play Now!";
        note.FireDate = StartTime.AddDays(14); //14th day
        ScheduleNotification(note);

        note = new LocalNotification();
        note.Title = "Come back to " + FullGameName + "!";
        note.Body = "Start another game of " + FullGameName + "!";
        note.Action = "Play Now!";
        note.FireDate = StartTime.AddDays(21); //21st day
        ScheduleNotification(note);

        note = new LocalNotification();
        note.Title = "Come back to " + FullGameName + "!";
        note.Body = "Hello... Is it " + FullGameName + " you're looking for?";
        note.Action = "Play Now!";
        note.FireDate = StartTime.AddDays(45); //45th day
        ScheduleNotification(note);

        note = new LocalNotification();
        note.Title = "Come back to " + FullGameName + "!";
        note.Body = ShortGameName + " has stood the test of time... " +
                                   "And " + FullGameName + " is a classic worthy of your return.";
        note.Action = "Play Now!";
        note.FireDate = StartTime.AddDays(90); //90th day
        ScheduleNotification(note);
    }

    /// <summary>
    /// Single funnel for scheduling so every reminder passes through one call.
    /// </summary>
    private static void ScheduleNotification(LocalNotification note)
    {
        LocalNotificationManager.ScheduleLocalNotification(note);
    }

    #endregion
}
