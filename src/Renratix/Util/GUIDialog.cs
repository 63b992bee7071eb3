namespace Renratix.Util {
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;
    using Renratix.Ui;

    /// <summary>
    /// A GUI MessageBox. Uses the Unity GUI.  Usage:<br />
    /// <pre>
    /// // Create a dialog box that asks yes/no questions, with text on the buttons.
    /// GUIDialog.ShowDialog(gameObject, "Can you read this message?", "Question?", "Yes", "No",
    ///     (result) => {
    ///         // Called when the user has completed making their choice.
    ///         if (result == GUIDialog.Result.Yes) {
    ///             // The user indeed responded Yes
    ///         }
    ///     });
    /// </pre>
    /// </summary>
    public class GUIDialog : MonoBehaviour {
        // Call ShowDialog instead.
        public string Title;
        public string Message;
        public string OK;
        public string Cancel;
        public string InputText;
        private DialogDismissedCallback callback;

        //used to figure out where the message will show up
        private Rect windowRect;
        private bool sizeCalculated;
        private bool enteringText;

        //values to scale text size depending on device
        private float scale;

        //gui style variables
        private GUIStyle windowStyle;
        private GUIStyle textStyle;
        private GUIStyle buttonStyle;
        private GUIStyle textboxStyle;

        private int windowID;
        private int maxTextLength = -1;

        private static List<int> usedWindowIDs = new List<int>();
        private static EventSystem disabledSystem;

        /// <summary>
        /// Adding the component is what shows the dialog: OnEnable registers its window and turns
        /// off scene input immediately. Each call adds another GUIDialog, so several can share one
        /// parent.
        /// </summary>
        public static GUIDialog ShowDialog(GameObject parent, string message, string title = "Alert",
                                           string ok = "OK", string cancel = "Cancel",
                                           DialogDismissedCallback callback = null) {
            GUIDialog dialog = parent.AddComponent<GUIDialog>();

            dialog.Message = message;

            dialog.Title = title;

            dialog.OK = ok;
            dialog.Cancel = cancel;

            dialog.callback = callback;

            return dialog;
        }

        /// <summary>
        /// Shows an alert.
        /// </summary>
        /// <param name="parent">The GameObject to store the GUIDialog script on.</param>
        /// <param name="message">The text to display on the dialog.</param>
        /// <param name="title">The text to display on the dialog's title bar.</param>
        /// <param name="dismiss">The text to display on the button that dismisses the dialog.</param>
        /// <param name="callback">The method callback to invoke when the user dismisses the dialog.</param>
        public static GUIDialog ShowAlert(GameObject parent, string message, string title = "Alert",
                                          string dismiss = "Dismiss", DialogDismissedCallback callback = null) {
            GUIDialog dialog = parent.AddComponent<GUIDialog>();

            dialog.Message = message;

            dialog.Title = title;

            dialog.OK = dismiss;
            // A null Cancel hides the second button, which gives a single-button alert.
            dialog.Cancel = null;

            dialog.callback = callback;

            return dialog;
        }

        /// <summary>
        /// Shows a dialog that prompts the user for text input.
        /// </summary>
        /// <param name="parent">The GameObject to store the GUIDialog script on.</param>
        /// <param name="message">The text to display on the dialog.</param>
        /// <param name="title">The text to display on the dialog's title bar.</param>
        /// <param name="ok">The text to display on the button that indicates that the user has completed a choice.</param>
        /// <param name="cancel">The text to display on the button that allows the user to cancel a choice.</param>
        /// <param name="callback">The method callback to invoke when the user has completed a choice.</param>
        public static GUIDialog ShowTextPrompt(GameObject parent, string message, string defaultText="", int maxTextLength=-1, string title = "Alert",
                                               string ok = "OK", string cancel = "Cancel",
                                               DialogDismissedCallback callback = null) {
            GUIDialog dialog = parent.AddComponent<GUIDialog>();

            dialog.Message = message;

            dialog.Title = title;

            dialog.OK = ok;
            dialog.Cancel = cancel;

            dialog.callback = callback;

            dialog.InputText = defaultText;
            // A negative maxTextLength means there is no length limit.
            dialog.maxTextLength = maxTextLength;

            dialog.enteringText = true;

            return dialog;
        }

        /// <summary>
        /// Called when the dialog is shown.
        /// </summary>
        public void OnEnable() {
            // The ID is one above the last ID in the list, or 1000 when none are open. For
            // example, with 1000 and 1001 open the next dialog gets 1002. The ID is kept across
            // re-enables.
            if (windowID == 0) {
                // Unity's window IDs supposedly count up from 0 without going negative
                // or exceeding 10k, so start at 1k and count up from there. If we create 
                // more than 9k windows without ever destroying any, we will overflow and
                // break everything, but that should never happen because you won't have
                // 9k windows open at once.
                windowID = usedWindowIDs.Count > 0 ? usedWindowIDs[usedWindowIDs.Count - 1] + 1 : 1000;
            }
            // The ID is added on every enable so that the removal in OnDisable stays balanced.
            usedWindowIDs.Add(windowID);

            // This is captured once in a static, so the same EventSystem is re-enabled when the
            // last dialog closes, however many dialogs were stacked.
            if (disabledSystem == null) {
                disabledSystem = EventSystem.current;
            }
            if (disabledSystem != null) {
                disabledSystem.enabled = false;
            }
            // Touch dispatch to the scene stays off while any dialog is open.
            SetTouchDispatchingEnabled(false);
        }

        /// <summary>
        /// Called when the dialog is closed.
        /// </summary>
        public void OnDisable() {
            usedWindowIDs.Remove(windowID);

            // Input only comes back when the last open dialog closes.
            if (usedWindowIDs.Count == 0 && disabledSystem != null) {
                disabledSystem.enabled = true;
            }
            SetTouchDispatchingEnabled(usedWindowIDs.Count == 0);
        }

        private static void SetTouchDispatchingEnabled(bool enabled) {
            // Without a main camera there's no dispatcher to toggle, so this returns quietly.
            if (Camera.main == null) {
                return;
            }
            TouchDispatcher dispatcher = Camera.main.GetComponent<TouchDispatcher>();
            if (dispatcher != null) {
                dispatcher.enabled = enabled;
            }
        }

        /// <summary>
        /// Calculates the maximum width of bounding boxes of the given strings and returns the maximum.
        /// </summary>
        /// <param name="texts">The text strings to get the maximum width of.</param>
        /// <returns></returns>
        private float GetMaxWidth(params string[] texts) {
            float maxWidth = 0;
            foreach (string text in texts) {
                GUIContent content = new GUIContent(text);
                Vector2 size = textStyle.CalcSize(content);
                maxWidth = Mathf.Max(maxWidth, size.x);
            }
            return maxWidth;
        }

        /// <summary>
        /// Initializes the style.
        /// </summary>
        private void InitializeStyle() {
            if (scale != 0) {
                return;
            }
            // Text is scaled against a 480x320 reference screen using the tighter axis; e.g.
            // 960x640 gives 2, so 14pt text becomes 28pt. Once scale is nonzero this returns
            // early, so the styles are built only once.
            scale = Mathf.Min(Screen.width / 480.0f, Screen.height / 320.0f);

            windowStyle = new GUIStyle(GUI.skin.window);
            windowStyle.fontSize = (int)(14 * scale);

            buttonStyle = new GUIStyle(GUI.skin.button);
            buttonStyle.fontSize = (int)(14 * scale);

            textStyle = new GUIStyle(GUI.skin.label);
            textStyle.padding.top += (int)(12 * scale);
            textStyle.fontSize = (int)(12 * scale);

            if (enteringText) {
                textboxStyle = new GUIStyle(GUI.skin.textField);
                textboxStyle.fontSize = (int)(12 * scale);
            }
        }

        /// <summary>
        /// Called when the GUI draws itself.
        /// </summary>
        public void OnGUI() {
            // Update the styles for changed screen resolutions.
            InitializeStyle();

            // On the first draw pass, we compute the layout of everything and shrink it down to fit.
            if (!sizeCalculated) {
                // The width fits the widest of the message, title and OK text, plus window
                // padding, capped at half the screen. Cancel isn't measured. A height of 0 lets
                // GUILayout.Window grow the window to fit its content, and the top edge starts at
                // the vertical centre.
                float width = GetMaxWidth(Message, Title, OK);
                RectOffset padding = GUI.skin.window.padding;
                width += padding.left + padding.right;
                width = Mathf.Min(width, Screen.width/2);
                windowRect = new Rect((Screen.width - width)/2, Screen.height/2, width, 0);
                sizeCalculated = true;
            }
            // The returned rect is stored back each frame so a drag carries over to the next
            // frame.
            windowRect = GUILayout.Window(windowID, windowRect, DisplayMessageGUI, Title, windowStyle);

            //keep the box on the screen
            if (windowRect.x < 0) windowRect.x = 0;
            if (windowRect.y < 0) windowRect.y = 0;
            if (windowRect.xMax > Screen.width) windowRect.x = Screen.width - windowRect.width;
            if (windowRect.yMax > Screen.height) windowRect.y = Screen.height - windowRect.height;
        }

        private bool dismissed;

        /// <summary>
        /// Dismisses the specified result.
        /// </summary>
        /// <param name="result">The result.</param>
        private void Dismiss(Result result) {
            // Only the first dismissal counts. Later clicks, Escape, or the call from OnDestroy
            // are ignored, so the callback runs at most once.
            if (dismissed) {
                return;
            }
            dismissed = true;
            if (result == Result.Destroyed) {
                // If we're still in the OnDestroy() callback, invoke the callback immediately. Don't bother with the
                // coroutine because this GameObject isn't going to be active anyway. Also, don't bother invoking
                // the callback if the game is exiting.
                if (callback != null && !ApplicationUtils.StoppingEditor) {
                    callback(result);
                }
            } else {
                // The callback and removal are deferred to the end of the frame.
                StartCoroutine(WaitAndDismiss(result));
            }
        }

        private IEnumerator WaitAndDismiss(Result result) {
            // To avoid nasty OnGUI() errors, we have to wait until the end of the frame before
            // destroying this GO.
            yield return new WaitForEndOfFrame();

            //send the event along to the delegate
            if (callback != null) {
                // The callback runs before Destroy, so the component is still attached while it
                // runs. Destroy(this) removes only this component, not the parent GameObject. The
                // OnDestroy that follows does nothing, because dismissed is already set.
                callback(result);
            }
            // and kill the object.
            Destroy(this);
        }

        /// <summary>
        /// Displays the message in the Unity GUI window.
        /// </summary>
        /// <param name="id">The window ID.</param>
        private void DisplayMessageGUI(int id) {
            GUILayout.Label(Message, textStyle);
            if (enteringText) {
                if (maxTextLength >= 0) {
                    // TextField returns the edited string on each pass, and assigning it back is
                    // what keeps the typed text. Input beyond maxTextLength is cut off.
                    InputText = GUILayout.TextField(InputText, maxTextLength, textboxStyle);
                } else {
                    InputText = GUILayout.TextField(InputText, textboxStyle);
                }
            }

            GUILayout.BeginHorizontal();

            // Called when the user clicks the button.
            if (GUILayout.Button(OK, buttonStyle)) {
                //do the ok
                Dismiss(Result.Yes);
            }

            // Some dialog boxes do not have cancel buttons. If the cancel text is null,
            // we just don't show the button.
            if (Cancel != null && GUILayout.Button(Cancel, buttonStyle)) {
                //do the cancel
                Dismiss(Result.No);
            }
            GUILayout.EndHorizontal();

            //allow the window to be dragged around
            GUI.DragWindow();
        }

        /// <summary>
        /// Called on each frame. Allows users to press Escape to dismiss the dialog.
        /// </summary>
        public virtual void Update() {
            // Escape dismisses even an alert that has no Cancel button, and it reports Escape
            // rather than No.
            if (Input.GetKeyUp(KeyCode.Escape)) {
                Dismiss(Result.Escape);
            }
        }

        /// <summary>
        /// Called when the GameObject is destroyed.
        /// </summary>
        private void OnDestroy() {
            // This covers the component or its parent being destroyed without a choice being made.
            // The dismissed flag keeps the callback from running twice.
            Dismiss(Result.Destroyed);
        }

        /// <summary>
        /// A delegate method that is called after the user has clicked a button. After calling, the dialog will
        /// destroy itself.
        /// </summary>
        /// <param name="result">The result.</param>
        public delegate void DialogDismissedCallback(Result result);

        /// <summary>
        /// The result codes returned by a Dialog Box.
        /// </summary>
        public enum Result {
            /// <summary>
            /// The user pressed the first option.
            /// </summary>
            Yes,

            /// <summary>
            /// The user pressed the second option.
            /// </summary>
            No,

            /// <summary>
            /// The user pressed the third option (or the escape button) to cancel.
            /// </summary>
            Cancel,

            /// <summary>
            /// The user pressed the escape button to cancel.
            /// </summary>
            Escape,

            /// <summary>
            /// The user dismissed the dialog by touching outside the centered window.
            /// </summary>
            Dismissed,

            /// <summary>
            /// The dialog was destroyed.
            /// </summary>
            Destroyed
        }
    }
}
