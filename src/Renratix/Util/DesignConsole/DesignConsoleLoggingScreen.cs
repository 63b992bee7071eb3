using Renratix.Sauron;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


namespace Renratix.Util.DesignConsole
{

    /// <summary>
    /// Design console screen that allows viewing and controlling logging from the device
    /// </summary>
    public class DesignConsoleLoggingScreen : DesignConsoleScreen
    {

        /// <summary>
        /// Whether we've set the Application callback for reading logs.
        /// Log reading is disabled by default, since it is fairly slow.
        /// </summary>
        private static bool ReadingLogs = false;

        /// <summary>
        /// String representing all logs that have been received. Will be generated every so often if new Logs have been received.
        /// </summary>
        private static string DisplayedLogs = null;

        /// <summary>
        /// Whether or not the DisplayedLogs include stack traces.
        /// </summary>
        bool IncludeStackTrace;

        public DesignConsoleLoggingScreen()
            : base("Logging")
        {
            AddEnumSelectionGrid<Sauron.Sauron.LogLevel>("Sauron Logging", Sauron.Sauron.DebugMessageLevel, SetLogLevel, 2);
            AddToggle("Local Notification Logging", LocalNotificationManager.LogNotifications, delegate(bool value)
            {
                LocalNotificationManager.LogNotifications = value;
            });

            AddToggle("Read Logs Here", ReadingLogs, SetReadingLogs);
            AddToggle("Show Stack Trace", IncludeStackTrace, delegate(bool value)
            {
                IncludeStackTrace = value;
                RefreshDisplay();
            });
            AddButton("Clear Logs", delegate()
            {
                Logs.Clear();
                RefreshDisplay();
            });
        }

        /// <summary>
        /// Switches whether we've subscribed to log messages or not and keeps track of it
        /// </summary>
        void SetReadingLogs(bool newReadingLogs)
        {
            // The equality check keeps the handler from being added twice when the toggle reports
            // the same value again.
            if (ReadingLogs != newReadingLogs)
            {
                ReadingLogs = newReadingLogs;
                if (ReadingLogs)
                {
                    // The handler is static and the subscription is tracked by the static flag, so
                    // it lasts across new instances of this screen until it is switched off.
                    Application.logMessageReceived += HandlelogMessageReceived;
                }
                else
                {
                    Application.logMessageReceived -= HandlelogMessageReceived;
                }
            }
        }

        /// <summary>
        /// Causes the previous display of logs to be discarded and regenerates the string the next time the screen is drawn.
        /// </summary>
        static void RefreshDisplay()
        {
            // Setting the string to null marks it stale; OnGUI rebuilds it lazily, so bursts of
            // logs cost only one join per drawn frame.
            DisplayedLogs = null;
        }

        static void HandlelogMessageReceived(string condition, string stackTrace, LogType type)
        {
            Logs.Add(new LogMessage(condition, stackTrace, type));
            RefreshDisplay();
        }

        public override void OnGUI(DesignConsoleDisplayer displayer)
        {
            base.OnGUI(displayer);
            if (DisplayedLogs == null)
            {
                // Entries are separated by a blank line. The join covers every stored log, so the
                // cost grows with the history until it is cleared.
                DisplayedLogs = string.Join("\n\n", Logs.Select(l => l.ToString(IncludeStackTrace)).ToArray());
            }
            DesignConsoleTextControl.DisplayOnce(DisplayedLogs);
        }

        /// <summary>
        /// Changes the log level of Sauron logging.
        /// </summary>
        void SetLogLevel(Sauron.Sauron.LogLevel level)
        {
            Sauron.Sauron.DebugMessageLevel = level;
            // The level is saved so it can be restored on a later launch.
            PlayerPrefs.SetInt("SauronLogLevel", (int)level);
        }

        /// <summary>
        /// Keeps track of all logs we've ever received, and some information about them.
        /// </summary>
        static List<LogMessage> Logs = new List<LogMessage>();

        /// <summary>
        /// Information about a log.
        /// </summary>
        struct LogMessage
        {
            public readonly string Condition;
            public readonly string StackTrace;
            public readonly LogType LogType;
            private readonly string Format;

            public LogMessage(string condition, string stackTrace, LogType type)
            {
                Condition = condition;
                StackTrace = stackTrace;
                LogType = type;
                // Each format is chosen once here, at capture time, so rendering only fills in the
                // condition.
                switch (type)
                {
                    case LogType.Warning:
                        Format = "<color=yellow>{0}</color>";
                        break;
                    case LogType.Error:
                        Format = "Error: <color=red>{0}</color>";
                        break;
                    case LogType.Exception:
                        Format = "Exception: <color=red>{0}</color>";
                        break;
                    case LogType.Assert:
                        Format = "Assertion: <color=red>{0}</color>";
                        break;
                    default:
                        Format = "{0}";
                        break;
                }
            }

            public string ToString(bool includeStackTrace)
            {
                if (includeStackTrace)
                {
                    // The stack trace goes on its own line after the formatted message.
                    return string.Format(Format, Condition) + "\n" + StackTrace;
                }
                else
                {
                    return string.Format(Format, Condition);
                }
            }
        }
    }
}
