/*
 * Settings screen. Start copies each stored setting into its control and builds the wrapping
 * avatar strip, then subscribes handlers that write each change straight back to Settings. On
 * first run it marks Settings initialized and, after the social user is authenticated, may fill in
 * the player name. The name is typed on the on-screen keyboard, which Update polls each frame,
 * cutting the text to MaxNameLength and storing it when input is done.
 */
using System.Collections.Generic;
using UnityEngine;
using Renratix.Ui;
using Renratix.Util;

public class SettingsMenuController : MenuController
{
	public int AvatarBufferSize = 2;
	public ScrollController MainScroller, AvatarScroller;
	public Transform ContentPosition;
	public ValueSlider Counting, Difficulty, GameSpeed, TapStyle;
	public TextBox NameField;
	public List<ToggleButton> ThemeButtons;
	public AvatarCollection AvatarCollection;
	public const int MaxNameLength = 12;

	public GameObject InfoScreen;
	public GameObject ResetTutorialButton;
	public GameObject StatsButton;
	public GameObject RestorePurchasesButton;

	private TouchScreenKeyboard nameEntryKeyboard = null;

	public void Start () {
		
		InitializeAvatarScroller();
		
		// Counting modes are stored one higher than slider indices, and a stored value of 0 or
		// less selects index 2. For example, stored 3 shows index 2, and the handler writes index
		// + 1 back.
		if ((int) Settings.Counting > 0)
			Counting.SelectedItemIndex = (int) Settings.Counting - 1;
		else
			Counting.SelectedItemIndex = 2;

		Difficulty.SelectedItemIndex = (int) Settings.Difficulty;
		GameSpeed.SelectedItemIndex = (int) Settings.GameSpeed;
		TapStyle.SelectedItemIndex = Settings.TapStyleIsDrag ? 0 : 1;
		NameField.Text = Settings.PlayerName;
		ChooseTheme(Settings.Theme);
		AvatarScroller.SetTargetPageX(Settings.Avatar, false);
		
		
		AvatarScroller.CurrentPageChange += delegate(object sender, CurrentPageChangeEventArgs e) {
			AvatarChanged(e.PreviousPageX, e.NewPageX);
		};
		Counting.ValueChange += delegate(object sender, ValueChangeEventArgs e) {
			Settings.Counting = ((CountDialog.CountingMode) (e.Value + 1));
		};
		Difficulty.ValueChange += delegate(object sender, ValueChangeEventArgs e) {
			Settings.Difficulty = (Intelligence) e.Value;
		};
		GameSpeed.ValueChange += delegate(object sender, ValueChangeEventArgs e) {
			Settings.GameSpeed = (GameSpeed) e.Value;
		};
		TapStyle.ValueChange += delegate(object sender, ValueChangeEventArgs e) {
			Settings.TapStyleIsDrag = (e.Value == 0);
		};
		if (!Settings.IsInitialized) {
			GameServices.RunOnAuthenticated(SetupName);
			if (Social.localUser.authenticated)
				SetupName();
		}
		Settings.IsInitialized = true;

		MainScroller.SetTargetPageY(MaxNameLength, false);
		MainScroller.SetTargetPageY(0, true);
	}

	private void DetectRestorePurchases() {
	}

	public void RestorePurchases() {
		InAppPurchases.Instance.RestorePurchases();
	}

	void OnDestroy () {
		// SetupName also unregisters itself when it runs; removing it here keeps a pending
		// callback from reaching a destroyed screen.
		GameServices.RemoveAction(SetupName);
		NotificationCenter.DefaultCenter.RemoveObserver(this);
	}

	private void SetupName () {
		GameServices.RemoveAction(SetupName);
		if (!NameField.Text.Equals(Settings.PlayerName))
			return;
		NameField.Text = Social.localUser.userName;
		Settings.PlayerName = NameField.Text;
	}
	
	/// <summary>
	/// Builds a strip of the avatars with AvatarBufferSize copies from the end placed before them
	/// and from the start placed after, so scrolling past either end shows wrapped neighbours. For
	/// example, 5 avatars with a buffer of 2 give 3,4,0,1,2,3,4,0,1 at page positions -2 to 6. At
	/// least AvatarBufferSize avatars are required, or GetRange throws. Page width is measured from
	/// the first two template children before they are destroyed; Unity defers Destroy to the end
	/// of the frame, so barFiller can still be cloned below.
	/// </summary>
	public void InitializeAvatarScroller () {
		
		List<RuntimeAnimatorController> animators = AvatarCollection.AvatarAnimations;
		AvatarScroller.PageCountX = animators.Count;
		
		GameObject bar = AvatarScroller.transform.GetChild(0).gameObject;
		GameObject barFiller = bar.transform.GetChild(0).gameObject;
		AvatarScroller.PageWidth = Mathf.Abs(barFiller.transform.position.x - bar.transform.GetChild(1).position.x);

		// Destroy all the children of bar
		foreach (Transform child in bar.transform) {
			Destroy(child.gameObject);
		}
		
		// Add the requisite number of avatars before & after the main deck for seamless wrapping
		List<RuntimeAnimatorController> controllers = new List<RuntimeAnimatorController>(animators);
		controllers.InsertRange(0, animators.GetRange(animators.Count-AvatarBufferSize, AvatarBufferSize));
		controllers.AddRange(animators.GetRange(0, AvatarBufferSize));
		
		int i = -AvatarBufferSize;
		var currentAvatar = Settings.Avatar;
		foreach (RuntimeAnimatorController avatarController in controllers) {
			
			var avatarObject = Instantiate(barFiller) as GameObject;
			avatarObject.name = "avatar_" + (i+1);
			avatarObject.transform.parent = bar.transform; // Move the avatar into the scroller
			
			var animator = avatarObject.GetComponent<Animator>();
			animator.runtimeAnimatorController = avatarController;

			avatarObject.transform.localPosition = (Vector3.right * (AvatarScroller.PageWidth * i));

			animator.enabled = true;


			// This code forces the animations to be offset randomly
			animator.Play(animator.GetCurrentAnimatorStateInfo(0).fullPathHash, 0, UnityEngine.Random.value);

			// Only avatars within AvatarBufferSize positions of the current one are active; for
			// example, current 0 with a buffer of 2 enables positions -2 to 2.
			bool enableAvatar = Mathf.Abs(currentAvatar - i) <= AvatarBufferSize;
			
			avatarObject.SetActive(enableAvatar);

			i++;
		}
		
	}

	private void AvatarChanged (int oldAvatar, int newAvatar) {
		Settings.Avatar = newAvatar;

		SetVisibleAvatars(newAvatar);
		
		var avatarCount = AvatarCollection.AvatarAnimations.Count;
		if (newAvatar == 0 && oldAvatar == avatarCount - 1) {
			// wrapping around forward
			oldAvatar = -1;
		} else if (newAvatar == avatarCount - 1 && oldAvatar == 0) {
			// wrapping around backward
			oldAvatar = avatarCount;
		}
	}

	private void SetVisibleAvatars (int selectedAvatar) {
		Transform avatarRoot = AvatarScroller.transform.GetChild(0);
		int avatarCount = avatarRoot.childCount;
		// Child i sits at strip position i - AvatarBufferSize, matching the layout from
		// InitializeAvatarScroller, so the same activation window is applied after every page
		// change.
		for (int i=0; i<avatarCount; i++) {
			int avatarId = i - AvatarBufferSize;

			bool enableAvatar = Mathf.Abs(selectedAvatar - avatarId) <= AvatarBufferSize;
			
			avatarRoot.transform.GetChild(i).gameObject.SetActive(enableAvatar);
		}
	}

	/****** BUTTONS ******/
	public void Info () {
		GotoMenu(InfoScreen);
	}

	public void ResetTutorial () {
		Stats.Instance.SetHasCompletedTutorial(false);

		// The alert is parented to this screen's parent, moved onto the clipping layer and given a
		// dark backdrop on the layer above the clipping layers.
		var dialog = Dialog.ShowAlert(gameObject.transform.parent.gameObject, "Tutorial has been reset.", "Alert", "OK", null, null);

		dialog.gameObject.SetLayerRecursively(LayerMask.NameToLayer("clipping layer 1"));
		dialog.DarkLayer.gameObject.layer = LayerMask.NameToLayer("above clipping layers");
	}

	public void EditName () {
		nameEntryKeyboard = TouchScreenKeyboard.Open(NameField.Text, TouchScreenKeyboardType.ASCIICapable, false, false, false, false, "Name");

		// Scroll up enough to show the name text box!
		TextBox textBox = NameField.GetComponent<TextBox>();
		// The target is the box's y relative to ContentPosition plus its height; if the scroller
		// is already past that point, it is left where it is.
		float textBoxY = NameField.transform.GetRelativePosition(ContentPosition).y + textBox.Size.y;
		if (MainScroller.CurrentPageY < textBoxY)
			MainScroller.CurrentPageY = textBoxY;
	}

	/// <summary>
	/// Text longer than MaxNameLength is cut back inside the keyboard itself, so 15 typed
	/// characters become the first 12. When input is done and not cancelled, the text is stored,
	/// with an empty name becoming "You", and the keyboard is released.
	/// </summary>
	public override void Update () {
		base.Update();
		if (nameEntryKeyboard != null) {
			string text = nameEntryKeyboard.text;
			if (text.Length > MaxNameLength) {
				text = text.Substring(0, MaxNameLength);
				nameEntryKeyboard.text = text;
			}
			if (!nameEntryKeyboard.wasCanceled && nameEntryKeyboard.done) {
				
				NameField.Text = text;
				// If there's no name entered, default to "You"
				if (text.Length == 0) {
					text = "You";
					NameField.Text = text;
				} else if (text.Length > MaxNameLength) {
					text = text.Substring(0, MaxNameLength);
					NameField.Text = text + "...";
				} 

				Settings.PlayerName = text;
				nameEntryKeyboard.active = false;
				nameEntryKeyboard = null;
			}
		}
	}

	/// <summary>
	/// Selects only the toggle whose SendMessageOnClick integer argument equals themeId; toggles
	/// without that component are deselected.
	/// </summary>
	public void ChooseTheme (int themeId) {
		Settings.Theme = themeId;
		foreach (ToggleButton button in ThemeButtons) {
			var sendMessageOnClick = button.GetComponent<SendMessageOnClick>();
			button.Selected = sendMessageOnClick != null && sendMessageOnClick.IntArgument == themeId;
		}
	}
}
