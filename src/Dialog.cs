/*
 * Shows modal alert and text-prompt dialogs from prefabs registered at startup, and falls back to
 * GUIDialog when no matching prefab is registered. The static Show methods pick a prefab by button
 * count, fill in the labels and callback, and parent the dialog to the caller's object. Start
 * animates the dialog in. Yes, No, Escape or a text change all route to Dismiss, which animates
 * the dialog out, destroys the object and reports the result once.
 */
using UnityEngine;
using Renratix.Ui;
using Renratix.Util;

public class Dialog : MonoBehaviour {
	public TextBox text;
	public NinePointButton[] Buttons;
	public TextBox Title;
	public EditText textEditor;

	public NinePoint DarkLayer;
	public Transform DialogBox;
	bool dismissed = false;
	
	public delegate void DialogDismissedCallback(bool clickedOK);
	/// <summary>
	/// Set by ShowAlert; Dismiss calls it in preference to textEnteredCallback.
	/// </summary>
	DialogDismissedCallback dismissCallback;

	public delegate void DialogTextEnteredCallback(bool clickedOK, string text);
	DialogTextEnteredCallback textEnteredCallback;

	/// <summary>
	/// Both arrays are indexed by button count: 0, 1 or 2.
	/// </summary>
	static GameObject[] GenericPrefabs;
	static GameObject[] TextInputPrefabs;

	public static void SetGenericDialogPrefabs (params GameObject[] prefabs) {
		GenericPrefabs = prefabs;
	}

	public static void SetTextDialogPrefabs (params GameObject[] prefabs) {
		TextInputPrefabs = prefabs;
	}

	public static Dialog ShowAlert (GameObject parent, string message, string title = "Alert", string yes = "Yes", string no = "No",
	                              DialogDismissedCallback callback = null) {
		// The button count starts at two and drops by one for each null label. Example: yes "OK"
		// with no null gives 1, so GenericPrefabs[1] is used.
		int index = 2;
		if (yes == null) {
			--index;
		}
		if (no == null) {
			--index;
		}

		if (GenericPrefabs == null || GenericPrefabs.Length <= index || GenericPrefabs[index] == null) {
			Debug.Log("Cannot show custom dialog since it has not been initialized. Using GUI dialog instead");
			GUIDialog.ShowDialog(parent, message, title, yes, no, result => {
				if (callback != null) {
					callback(result == GUIDialog.Result.Yes);
				}
			});
			// Callers get null on the fallback path, so the returned Dialog must be null-checked.
			return null;
		}

		var newDialog = Instantiate(GenericPrefabs[index]) as GameObject;
		var dlg = newDialog.GetComponent<Dialog>();
		dlg.text.Text = message;
		if (index > 0) {
			dlg.Buttons[0].GetComponentInChildren<TextBox>().Text = yes;
		}
		if (index > 1) {
			dlg.Buttons[1].GetComponentInChildren<TextBox>().Text = no;
		}
		if (dlg.Title) {
			dlg.Title.Text = title;
		}
		// The dialog is reparented to the caller's object, and the result comes back only through
		// the callback.
		dlg.transform.parent = parent.transform;
		dlg.dismissCallback = callback;
		
		return dlg;
	}
	
	public static Dialog ShowTextPrompt (GameObject parent, string message, string defaultText = null, 
														string placeholderText = null, int maxTextLength = -1, string title = "", 
	                                 string yes = "OK", string no = "Cancel",
	                              DialogTextEnteredCallback callback = null) {
		int index = 2;
		if (yes == null) {
			--index;
		}
		if (no == null) {
			--index;
		}
		
		if (TextInputPrefabs == null || TextInputPrefabs.Length <= index || TextInputPrefabs[index] == null) {
			Debug.Log("Cannot show custom textbox dialog since it has not been initialized. Using GUI dialog instead");
			GUIDialog tmpDialog = null;
			// The lambda reads tmpDialog when it runs, which is after the assignment, so it sees
			// the created dialog.
			tmpDialog = GUIDialog.ShowTextPrompt(parent, message, defaultText, maxTextLength, title, yes, no, result => {
				if (callback != null) {
					callback(result == GUIDialog.Result.Yes, tmpDialog.InputText);
				}
			});
			return null;
		}
		
		var newDialog = Instantiate(TextInputPrefabs[index]) as GameObject;
		var dlg = newDialog.GetComponent<Dialog>();
		dlg.text.Text = message;
		if (index > 0) {
			dlg.Buttons[0].GetComponentInChildren<TextBox>().Text = yes;
		}
		if (index > 1) {
			dlg.Buttons[1].GetComponentInChildren<TextBox>().Text = no;
		}
		if (dlg.Title) {
			dlg.Title.Text = title;
		}
		dlg.transform.parent = parent.transform;
		
		dlg.textEnteredCallback = callback;
		dlg.textEditor.DefaultText = defaultText;
		dlg.textEditor.Placeholder = placeholderText;
		// The text box starts with the default text, and Dismiss later reads the text back from
		// it.
		dlg.textEditor.GetComponent<TextBox>().Text = defaultText;
		// A negative length, such as the default -1, leaves the editor's own limit in place.
		if (maxTextLength >= 0) {
			dlg.textEditor.MaxLength = maxTextLength;
		}
		
		return dlg;
	}

	void Start () {
		this.GetActionRunner().RunInParallel = true;
		// The fade target is read here, before the alpha is zeroed below, so the layer fades up to
		// the prefab's own darkness.
		this.AddAction(new FadeAction(DarkLayer, 0.25f, 0, DarkLayer.Color.a));
		// Scales from 0.25 past 1.25 and settles at 1, running alongside the fade.
		this.AddAction(new ScaleAction(DialogBox, 0.25f, Vector3.one * 0.25f, Vector3.one * 1.25f, Vector3.one));
		if (textEditor != null) {
			this.AddAction(textEditor.ToggleEdit);
			// Any text change confirms the prompt as if OK were clicked.
			textEditor.TextChanged += s => Dismiss(true);
		}

		// Hides the layer and shrinks the box so the first frame matches the start of the
		// animation.
		var c = DarkLayer.Color;
		c.a = 0f;
		DarkLayer.Color = c;

		DialogBox.localScale = Vector2.one * 0.25f;
	}

	void Dismiss (bool clickedOK) {
		// Stops a second call, such as Escape after a button click, from repeating the callback
		// and animations.
		if(dismissed) return;
		dismissed = true;
		
		if (Buttons != null) {
			foreach (var button in Buttons) {
				// Blocks further clicks during the 0.15 s exit animation.
				button.InteractionEnabled = false;
			}
		}

		this.GetActionRunner().RunInParallel = true;
		this.AddAction(new FadeAction(DarkLayer, 0.15f, 0));
		this.AddAction(new ScaleAction(DialogBox, 0.15f, Vector3.one * 0.25f).EaseIn());
		// Destroy waits for the length of the exit animations.
		this.AddAction(new RunnableAction(() => Destroy(gameObject), 0.15f));
		if (textEditor != null) {
			textEditor.ToggleEdit();
		}
		if (dismissCallback != null) {
			dismissCallback(clickedOK);
		} else if (textEnteredCallback != null) {
			// Text prompts report the current contents of the text box.
			textEnteredCallback(clickedOK, textEditor.GetComponent<TextBox>().Text);
		}
	}

	void Update () {
		if (Input.GetKeyUp(KeyCode.Escape)) {
			Dismiss(false);
		}
	}

	//Called by the buttons
	public void Yes () {
		Dismiss(true);
	}

	public void No () {
		Dismiss(false);
	}
}
