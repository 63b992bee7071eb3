using UnityEngine;
using System.Collections.Generic;
using Renratix.Ui;
using Renratix.Util;

/// <summary>
/// Action runner that also holds actions queued for the end of the game and runs them only after
/// the regular queue is empty.
/// </summary>
public class GameActionRunner : ActionRunner {
		public AnimationSkipper AnimationSkipper;

		private List<IAction> delayableActions;
		private bool endGameOverride = false;

		bool updating = false;
		bool Updating {
				get {
						return this.updating;
				}

				set {
						updating = value;
						// Skipping is allowed only while this runner is updating.
						AnimationSkipper.SkippingEnabled = updating;
				}
		}

		CribbageGame game;
		private CribbageGame Game {
				get {
						if (this.game == null) {
								this.game = gameObject.GetComponent<GameController> ().Game;
						}

						return this.game;
				}
		}

		void Start () {
				NotificationCenter.DefaultCenter.AddObserver (this.ScoreUpdated, "PlayerScores");
				this.delayableActions = new List<IAction> ();
		}

		private void ScoreUpdated (Notification note) {
				Player player = note.UserInfo ["player"] as Player;
				// 121 is the winning score; once any player reaches it, skipping stays off for the
				// rest of the game.
				if (player.Score >= 121) {
						this.endGameOverride = true;
				}
		}

		void OnDestroy () {
				NotificationCenter.DefaultCenter.RemoveObserver (this);
		}

		public override void Update () {
				base.Update ();
				if (this.Game.players != null && this.Game.IsEnding ()) {
						this.DelayedUpdate ();
				}
				// Skipping is offered only while queued actions can still finish and no player has
				// won.
				this.Updating = Finishable && Count > 0 && !this.endGameOverride;
		}

		private void DelayedUpdate () {
				// Delayed actions wait until every regular action has finished.
				if (Count == 0) {
						float time = UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;

						// Always takes the head of the list, so actions run in the order they were
						// added.
						for (int count = this.delayableActions.Count; count > 0; count--) {
								IAction action = this.delayableActions [0];

								// Is the action completely elapsed?
								float duration = action.Duration;
								if (time <= 0 && duration > 0) {
										break;
								}

								// Actually update the action and figure out how much time it actually took
								float elapsedBefore = action.Elapsed;
								bool completed = action.Update (time);

								// We want to stop _after_ the first action that's too slow.
								if (!completed) {
										break;
								} 

								// Update the time left
								time -= Mathf.Max (duration - elapsedBefore, 0);

								// Remove the action since it is finished
								this.delayableActions.Remove (action);
						}
				}  
		}

		public void AddDelayableAction (RunnableAction.DoAction action) {
				// We use a RunnableAction with a duration of zero so that we can use the same actions as regular ActionRunners
				delayableActions.Add (new RunnableAction(action, 0));
		}
}
