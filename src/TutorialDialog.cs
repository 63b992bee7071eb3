using UnityEngine;
using Renratix.Ui;

/// <summary>
/// Dims the board and freezes game time behind one message at a time; any touch dismisses it once
/// the message is up.
/// </summary>
public class TutorialDialog : TouchEventListener
{
    public NinePoint DarkLayer;
    public TextBox messageText;
    public static bool shown = false;

    private float savedTimeScale;
    private float desiredEndOpacity;

    private static GameObject TutorialDialogPrefab;

    // Use this for initialization
    void Start ()
    {
        messageText.gameObject.SetActive(false);

        // Captures the prefab's configured dark-layer alpha the first time, before it is zeroed
        // for the fade-in, so the fade has a target.
        if (this.desiredEndOpacity == 0)
        {
            this.desiredEndOpacity = this.DarkLayer.Color.a;
        }
        this.DarkLayer.Color = new Color(0, 0, 0, 0);
        this.gameObject.SetActive(true);

        // Fade and delayed pause run side by side, so the pause fires 0.6s after start rather than
        // after the 0.25s fade.
        this.GetActionRunner().RunInParallel = true;
        this.GetActionRunner().AddAction(new FadeAction(this.DarkLayer, 0.25f, 0f, this.desiredEndOpacity), false);
        this.GetActionRunner().AddAction(new RunnableAction((RunnableAction.DoAction)delegate () {
            // Pause any animations and present dialog message
            BoardCameraController camController = FindObjectOfType<BoardCameraController>();
            if (camController != null) {
                camController.enabled = false;
            }

            // Saved so Dismiss can restore the prior speed; a timeScale of 0 also stops
            // scaled-time animations on the board.
            this.savedTimeScale = Time.timeScale;
            Time.timeScale = 0;
            this.messageText.gameObject.SetActive(true);
        }, 0.6f), true);
    }

    public static void SetTutorialDialogPrefab(GameObject prefab)
    {
        TutorialDialog.TutorialDialogPrefab = prefab;
    }
    
    /// <summary>
    /// Only one dialog exists at a time: while one is shown, the request is re-queued on the
    /// parent's action list and retried later.
    /// </summary>
    public static void ShowMessage(GameObject parent, string message)
    {
        if (TutorialDialog.shown)
        {
            parent.AddAction((RunnableAction.DoAction)delegate() {
                TutorialDialog.ShowMessage(parent, message);
            });
            return;
        }
        TutorialDialog.shown = true;

        // Instantiate the dialog prefab
        GameObject dialogObj = UnityEngine.Object.Instantiate(TutorialDialog.TutorialDialogPrefab);
        TutorialDialog dialog = dialogObj.GetComponent<TutorialDialog>();
        // Set after Instantiate, so Start has not yet run and the text is in place before the
        // message is revealed.
        dialog.transform.parent = parent.transform;
        dialog.messageText.Text = message;
    }

	private void Dismiss()
    {
        // Touches can arrive twice (began and ended); nothing is done while no dialog is flagged
        // as shown, or before its message is up (the lift of the touch that brought it).
        if (!TutorialDialog.shown || !this.messageText.gameObject.activeSelf)
        {
            return;
        }

        this.messageText.gameObject.SetActive(false);
        Time.timeScale = this.savedTimeScale;
        this.savedTimeScale = 0f;
        BoardCameraController camController = FindObjectOfType<BoardCameraController>();
        if (camController != null)
        {
            camController.enabled = true;
        }
        this.GetActionRunner().RunInParallel = true;
        this.GetActionRunner().AddAction(new FadeAction(this.DarkLayer, 0.15f, 0f), true);
        this.GetActionRunner().AddAction(new RunnableAction ((RunnableAction.DoAction)delegate () {
            Destroy(this.gameObject);
            // The flag clears only after the fade-out, so re-queued messages wait until this
            // dialog is gone.
            TutorialDialog.shown = false;
        }, 0.15f), true);
    }

    protected override bool TouchesBegan (ConcreteTouch[] touches)
	{
        this.Dismiss();
        return true;
    }

    protected override bool TouchesEnded (ConcreteTouch[] touches)
    {
        this.Dismiss();
        return true;
    }
}
