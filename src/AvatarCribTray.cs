/*
 * Drives one player's tray beside the crib. Once the GameController announces the game is
 * initialized, it picks the human or computer player and shows that player's name, avatar
 * animations and peg sprite, then keeps the peg sprite in step with later peg changes. It slides
 * the tray in or out through animator triggers. At slow game speed it also queues a wait action on
 * the GameController, tied to the flag that the matching finished method sets.
 */
using UnityEngine;
using Renratix.Ui;
using Renratix.Util;

public class AvatarCribTray : MonoBehaviour {

		private const string
				SLIDE_OUT_PARAMTER = "GoToOut";

		public GameController GameController;
		public TextBox NameBox;
		public Animator Avatar;
		public bool IsHuman;
		public AvatarCollection Avatars;
		public Animator TrayAnimator;
		public SpriteRenderer PegRenderer;

		private Player player;

		private WaitUntilSignaledAction waitUntilSlideOutAction;
		private WaitUntilSignaledAction waitUntilSlideInAction;

		private void Start () {
				NotificationCenter.DefaultCenter.AddObserver (this.GameInitialized,
                                                      "GameControllerGameInitialized", this.GameController);
		}

		private void OnDestroy () {
				NotificationCenter.DefaultCenter.RemoveObserver (this);
		}
	
		/// <summary>
		/// Everything else depends on this running first: player and both wait actions stay null
		/// until it does, so calling AnimateSlideOutNow or AnimateSlideInNow earlier would fail.
		/// </summary>
		private void GameInitialized (Notification note) {
				this.player = this.IsHuman ? this.GameController.Human : this.GameController.Computer;
				this.NameBox.Text = this.player.Name;
				if (Avatars) {
						this.Avatar.runtimeAnimatorController = this.Avatars.AvatarAnimations [this.player.AvatarIndex];
				}

				this.PegRenderer.sprite = this.GameController.Theme.Pegs [this.player.PegType];

				// The peg observer listens only to this tray's player, while the score observer
				// accepts the notification from any sender.
				NotificationCenter.DefaultCenter.AddObserver (PegTypeChanged, "PlayerPegChanged", this.player);
				NotificationCenter.DefaultCenter.AddObserver (CheckPlayerEmotion, "GameAnimationsPlayerScoreAnimationComplete");

				this.waitUntilSlideInAction = new WaitUntilSignaledAction (this.TrayAnimator, null, "Skip");
				this.waitUntilSlideOutAction = new WaitUntilSignaledAction (this.TrayAnimator, null, "Skip");
		}

		private void CheckPlayerEmotion (Notification note) {
				bool pointsWerentScored = (int) note.UserInfo ["PointsScored"] == 0;
				bool playerWasAwarded = note.UserInfo ["player"] == this.player;
				//if either pointsWereScored == false & playerWasAwarded == false || pointsWereScored == true & playerWasAwarded == true, do Player Is Happy()
				if (playerWasAwarded ^ pointsWerentScored) {
						PlayerIsHappy ();
				} else {
						PlayerIsUpset ();
				}
		}

		private void PlayerIsHappy () {
		}

		private void PlayerIsUpset () {
		}

		public void AnimateSlideOutNow () {
				// The same wait action is reused for every slide, so its flag is cleared before
				// each trigger; otherwise it would still hold the true that SlideOutFinished set
				// last time.
				this.waitUntilSlideOutAction.Signaled = false;
				this.TrayAnimator.SetTrigger ("TrayOut");

				if (Settings.SlowGameSpeed) {
						this.GameController.AddAction (this.waitUntilSlideOutAction, true);
				}
		}

		public void AnimateSlideInNow () {
				this.waitUntilSlideInAction.Signaled = false;
				this.TrayAnimator.SetTrigger ("TrayIn");

				if (Settings.SlowGameSpeed) {
						this.GameController.AddAction (this.waitUntilSlideInAction, true);
				}
		}

		private void SlideOutFinished () {
				this.waitUntilSlideOutAction.Signaled = true;
		}

		private void SlideInFinished () {
				this.waitUntilSlideInAction.Signaled = true;
		}

		private void PegTypeChanged (Notification note) {
				this.PegRenderer.sprite = this.GameController.Theme.Pegs [this.player.PegType];
		}
}
