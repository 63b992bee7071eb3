/*
 * Places and animates each player's two cribbage pegs. pegPositions holds each player's trailing
 * and leading hole as plain numbers, and SetScore updates it before touching any peg, so scores
 * set before Start are still drawn when Start creates the pegs. GetPegPosition and GetPegRotation
 * map hole numbers to local transforms: -1 and 0 are the start holes, 1 to 120 the track, and 121
 * or more the end hole. An animated move builds one SequenceAction of hops, each posting a
 * PegMovementNotification, and queues it along with a paired wait action.
 */
using UnityEngine;
using System.Collections.Generic;
using Renratix.Util;
using Renratix.Ui;

public class BoardView : MonoBehaviour {
		public const string PegMovementNotification = "PegMovementNotification";

		public const string PlayerIndexKey = "PlayerIndexKey";
		public const string PlayerScoreKey = "PlayerScoreKey";
		public const string PegTransformKey = "PegTransformKey";

	
		public GameObject PegPrefabA;
		public GameObject PegPrefabB;
	
		public List<Vector3> PegLocationsA;
		public List<Vector3> PegLocationsB;
	
		public Vector3 PegLocationEndA;
		public Vector3 PegLocationEndB;
	
		public List<Vector3> PegLocationsStartA;
		public List<Vector3> PegLocationsStartB;
	
		public List<Quaternion> PegRotationsA;
		public List<Quaternion> PegRotationsB;
	

		public Quaternion PegRotationEndA;
		public Quaternion PegRotationEndB;
	
		public List<Quaternion> PegRotationsStartA;
		public List<Quaternion> PegRotationsStartB;

		public GameObject SmallParticlesPrefab;
		public GameObject MediumParticlesPrefab;
		public GameObject LargeParticlesPrefab;
		public Vector3 ParticlePositionModifier = new Vector3(0f, 0.18f, -0.4f);



		public AudioClip StandardPeggingAudioClip;
		public AudioClip FinalHoleAudioClip;

		/// <summary>
		/// Unity layer index given to each peg and its direct children in Start.
		/// </summary>
		private static int BoardsLayer = 9;
	
		/// <summary>
		/// How far a peg lifts between holes, measured along its own up axis; see RaisePegPosition.
		/// </summary>
		private const float RaisePegDistance = 1;
	
		public float PegAnimationTime = .15F;
	
		public LightController LightController;

		public GameController Controller {
				get;
				set;
		}

		public ActionRunner GameActionRunner {
				get;
				set;
		}
		/// <summary>
		/// pegs[player][0] always shows the trailing hole and [1] the leading one. On an animated
		/// move the two objects swap places instantly, and only peg 1 travels.
		/// </summary>
		private GameObject[][] pegs = new GameObject[2][] { new GameObject[2], new GameObject[2] };
		/// <summary>
		/// Per player {trailing, leading} hole; a fresh board starts at {-1, 0}, the two start
		/// holes.
		/// </summary>
		private int[][] pegPositions = new int[2][] { new int[] { -1, 0 }, new int[] { -1, 0 } };

		void Start () {
				for (int player = 0; player < 2; player++) {
						GameObject pegPrefab = player == 0 ? this.PegPrefabA : this.PegPrefabB;

						for (int i = 0; i < 2; i++) {
								GameObject peg = this.pegs [player] [i] = (GameObject)Instantiate (pegPrefab);
								peg.layer = BoardsLayer;
								// Only direct children get BoardsLayer; deeper descendants keep
								// their layer.
								foreach (Transform t in peg.transform) {
										t.gameObject.layer = BoardsLayer;
								}
								peg.transform.parent = this.transform;
								SetPegPosition (player, i, pegPositions [player] [i]);
						}
				}

				// A runner assigned from outside is kept. Otherwise one is fetched with
				// DisposeOnFinish off, because SetScore adds to it again on every animated move.
				if (this.GameActionRunner == null) {
						this.GameActionRunner = this.GetActionRunner ();
						this.GameActionRunner.DisposeOnFinish = false;
				}
		}

		public void ThemeInitialized () {
				if (LightController != null) {
						LightController.Initialize (GetHighestScore ());
				}
		}

		/// <summary>
		/// Returns the larger of the two scores, floored at 0; scores 45 and 62 give 62.
		/// </summary>
		private int GetHighestScore () {
				int topScore = 0;
				if (Controller.Game.players [0].Score > topScore) {
						topScore = Controller.Game.players [0].Score;
				}
				if (Controller.Game.players [1].Score > topScore) {
						topScore = Controller.Game.players [1].Score;
				}
				return topScore;
		}
	
		/// <summary>
		/// Leapfrog move: the current leading hole becomes the trailing one, and score becomes the
		/// new leading one. From {0, 5}, SetScore(12, p, true) passes old trailing 0, trailing 5
		/// and leading 12.
		/// </summary>
		public void SetScore (int score, int playerIndex, bool animate, bool isPlayer = false) {
				this.SetScore (this.pegPositions [playerIndex] [0], this.pegPositions [playerIndex] [1], score, playerIndex, animate, isPlayer);
		}

		public void SetScore (int oldTrailingScore, int trailingScore, int leadingScore, int playerIndex, bool animate, bool isPlayer = false) {
				// An animated move needs the trailing peg to advance and at least one hop. Each
				// rejected call only logs and returns, leaving pegPositions unchanged.
				if (animate && trailingScore <= oldTrailingScore) {
						Debug.Log ("trailing score (" + trailingScore + ") must not be less than or equal to the old trailing score (" + oldTrailingScore + ") when animating");
						return;
				}
		
				if (animate && leadingScore == trailingScore) {
						Debug.Log ("leading score (" + leadingScore + ") must not be equal to trailing score when animating");
						return;
				}
		
				// When not animating, an equal pair is a silent no-op rather than an error.
				if (leadingScore == trailingScore) {
						return;
				}
		
				if (leadingScore < trailingScore) {
						Debug.Log ("leading score (" + leadingScore + ") must not be less than or equal to trailing score (" + trailingScore + ")");
						return;
				}
		
				if (playerIndex < 0 || playerIndex > 1) {
						Debug.Log ("player index must be either 0 or 1 (it was " + playerIndex + ")");
						return;
				}
		
				if (animate && oldTrailingScore < -1) {
						Debug.Log ("old trailing score must be greater than or equal to -1 when animating (it was " + oldTrailingScore + ")");
						return;
				}
		
				if (trailingScore < -1) {
						Debug.Log ("trailing score must be greater than or equal to -1 (it was " + trailingScore + ")");
						return;
				}

				// 121 is the last hole; GetPegPosition sends any hole at or above it to the end
				// location.
				if (leadingScore > 121) {
						Debug.Log ("leading score must be less than or equal to 121 (it was " + leadingScore + ")");
						return;
				}
	
				// State is stored before the null-peg check below, so Start later draws the pegs
				// at these holes.
				pegPositions [playerIndex] [0] = trailingScore;
				pegPositions [playerIndex] [1] = leadingScore;
	
				// Only move pegs if the board is actually initialized
				if (this.pegs [playerIndex] [0] == null) {
						return;
				}
	
				if (!animate) {
						this.SetPegPosition (playerIndex, 0, trailingScore);
						this.SetPegPosition (playerIndex, 1, leadingScore);
				} else {
						// The first step instantly puts peg 0 on the new trailing hole, which is
						// the old leading one, and peg 1 on the old trailing hole, so only peg 1
						// has to move.
						SequenceAction sequence = new SequenceAction (new IAction[] { new RunnableAction (() => {
								this.SetPegPosition (playerIndex, 0, trailingScore);
								this.SetPegPosition (playerIndex, 1, oldTrailingScore);
						}, 0) });
			
						Vector3 previousPosition = this.GetPegPosition (playerIndex, oldTrailingScore);
						Quaternion previousRotation = this.GetPegRotation (playerIndex, oldTrailingScore);
                    	
						GameObject peg = this.pegs [playerIndex] [1];
						Transform pegTransform = peg.transform;
                    	
						float animationTime = this.PegAnimationTime;
						// One hop per hole from the new trailing hole up to leadingScore; moving
						// from 5 to 12 gives hops to holes 6 through 12.
						for (int i = trailingScore + 1; i <= leadingScore; i++) {
							// At fast speed i jumps straight to leadingScore, giving a single hop
							// from the old trailing hole. Effects tied to holes 116 or 118 then
							// appear only if the peg lands exactly on one of them.
							if (Settings.FastGameSpeed) {
								//Going to Skip to last Node
								i = leadingScore;
							}

								Vector3 nextPosition = this.GetPegPosition (playerIndex, i);
								Quaternion nextRotation = this.GetPegRotation (playerIndex, i);
						
								// Each hop arcs through the raised start, the midpoint of the two
								// raised points and the raised target, split into two MoveActions
								// of half the hop time each.
								Vector3 raisedNext = RaisePegPosition (nextPosition, nextRotation);
								Vector3 raisedPrevious = RaisePegPosition (previousPosition, previousRotation);
								Vector3 raisedMiddle = Vector3.Lerp (raisedNext, raisedPrevious, 0.5f);
						
								// The first and last hops take 4/3 of PegAnimationTime: with the
								// default 0.15 s they take 0.2 s and the rest 0.15 s.
								float time = (i == trailingScore + 1 || i == leadingScore) ? animationTime * 4 / 3 : animationTime;
							// Copied on each pass because the lambda would otherwise capture the
							// shared loop variable, and every notification would report the final
							// value of i.
							int scoreToSend = i;
		                    sequence = sequence.ThenRun(() => { NotificationCenter.DefaultCenter.PostNotification(PegMovementNotification,this, new Dictionary<string, object>(){{PlayerScoreKey,scoreToSend}, {PegTransformKey,pegTransform}});})
												.Then(
														(new MoveAction (pegTransform, time * 0.5f, new float[][] { new float[] { previousPosition.x, raisedPrevious.x, raisedMiddle.x }, new float[] { previousPosition.y, raisedPrevious.y, raisedMiddle.y }, new float[] { previousPosition.z, raisedPrevious.z, raisedMiddle.z } }))
														.Then(new MoveAction (pegTransform, time * 0.5f, new float[][] { new float[] { raisedMiddle.x, raisedNext.x, nextPosition.x }, new float[] { raisedMiddle.y, raisedNext.y, nextPosition.y }, new float[] { raisedMiddle.z, raisedNext.z, nextPosition.z } }))
														.And(new RotationAction (pegTransform, time, previousRotation, nextRotation))
														.Then(new PlaySoundAction (this.StandardPeggingAudioClip, previousPosition, 0))
												);
							// The next hop starts where this one ended.
							previousPosition = nextPosition;
							previousRotation = nextRotation;
							
							
							// With isPlayer set, particles spawn at holes 116, 118 and 121, offset
							// by ParticlePositionModifier and parented to the board; hole 121 also
							// plays the final-hole sound.
							if (isPlayer){
								Vector3 _modifiedPosition = nextPosition;
								_modifiedPosition += ParticlePositionModifier;
			
							if (i == 121){
									sequence = sequence.ThenRun (()=> {GameObject _particles = (GameObject) Instantiate(LargeParticlesPrefab,_modifiedPosition, Quaternion.identity);
																	   _particles.transform.parent = this.transform;
																	   _particles.transform.localPosition = _modifiedPosition;
																	   _particles.transform.rotation = new Quaternion(0f,0f,0f,0f);
																	   AudioSource.PlayClipAtPoint(FinalHoleAudioClip,Vector3.zero);
																	   });
							}else if(i == 118){
									sequence = sequence.ThenRun (()=> {GameObject _particles = (GameObject) Instantiate(MediumParticlesPrefab,_modifiedPosition, Quaternion.identity);
																	   _particles.transform.parent = this.transform;
																	   _particles.transform.localPosition = _modifiedPosition;
																	   _particles.transform.rotation = new Quaternion(0f,0f,0f,0f);
																	   });
							}else if(i == 116){
									sequence = sequence.ThenRun (()=> {GameObject _particles = (GameObject) Instantiate(SmallParticlesPrefab,_modifiedPosition, Quaternion.identity);
																	   _particles.transform.parent = this.transform;
																	   _particles.transform.localPosition = _modifiedPosition;
																	   _particles.transform.rotation = new Quaternion(0f,0f,0f,0f);
																	   });
							}
							
						
						}else if (i == 121){
							
							// Without isPlayer, the final-hole sound still plays on reaching 121.
							sequence = sequence.ThenRun (()=>{AudioSource.PlayClipAtPoint(FinalHoleAudioClip,Vector3.zero);});
						}
					}
					// The sequence's last step calls skipAnimation.Finish, which ties this wait
					// action to the end of the peg animation.
					WaitUntilSignaledAction skipAnimation = new WaitUntilSignaledAction(null, null, "Skip");
					sequence = sequence + (new RunnableAction(skipAnimation.Finish, 0f));
						this.AddAction (sequence);
						// The wait goes onto the game runner only at slow speed or for moves
						// reaching hole 116 or beyond; otherwise only the break point is added
						// there.
						if (Settings.SlowGameSpeed || leadingScore >= 116) {
							this.GameActionRunner.AddAction(skipAnimation); 
						}
						
						this.GameActionRunner.AddBreakPoint ();
				}
		}
	
		/// <summary>
		/// Offsets along the rotation's up direction, so a tilted hole lifts the peg along its own
		/// axis rather than along world up.
		/// </summary>
		private Vector3 RaisePegPosition (Vector3 originalPosition, Quaternion rotation) {
				return originalPosition + (rotation * Vector3.up * RaisePegDistance);
		}

		private void SetPegPosition (int player, int pegIndex, int holeIndex) {
				Transform pegTransform = this.pegs [player] [pegIndex].transform;
				pegTransform.localPosition = this.GetPegPosition (player, holeIndex);
				pegTransform.localRotation = this.GetPegRotation (player, holeIndex);
		}
	
		/// <summary>
		/// Start holes -1 and 0 read PegLocationsStart at hole+1 (index 0 or 1), and holes 1 to 120
		/// read PegLocations at hole-1 (index 0 to 119). The start lists therefore need two entries
		/// and the track lists 120.
		/// </summary>
		public Vector3 GetPegPosition (int player, int holeIndex) {
				if (holeIndex <= 0) {
						if (player == 0) {
								return PegLocationsStartA [holeIndex + 1];
						}
						return PegLocationsStartB [holeIndex + 1];
				}
				if (holeIndex < 121) {
						if (player == 0) {
								return PegLocationsA [holeIndex - 1];
						}
						return PegLocationsB [holeIndex - 1];
				}
				if (player == 0) {
						return this.PegLocationEndA;
				}
				return this.PegLocationEndB;
		}
	
		/// <summary>
		/// Same hole mapping as GetPegPosition, applied to the rotation lists.
		/// </summary>
		private Quaternion GetPegRotation (int player, int holeIndex) {
				if (holeIndex <= 0) {
						if (player == 0) {
								return PegRotationsStartA [holeIndex + 1];
						}
						return PegRotationsStartB [holeIndex + 1];
				}
				if (holeIndex < 121) {
						if (player == 0) {
								return PegRotationsA [holeIndex - 1];
						}
						return PegRotationsB [holeIndex - 1];
				}
				if (player == 0) {
						return this.PegRotationEndA;
				}
				return this.PegRotationEndB;
		}

		/// <summary>
		/// Peg 0 gives the trailing hole and peg 1 the leading one.
		/// </summary>
		public int GetCurrentPegHoleIndex (int player, int peg) {
				return this.pegPositions [player] [peg];
		}
}
