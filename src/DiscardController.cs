/*
 * Runs the open and close animation of the discard holder and the card it holds, driven by the
 * Animator's "Open" bool. CaptureCard and ReleaseCard queue their animator changes on the
 * GameController. On slow speed each one waits on a WaitUntilSignaledAction until
 * CardCaptureFinished or CardReleaseFinished sets its flag. Show must run before either, since it
 * fetches the animator and creates both wait actions.
 */
using UnityEngine;
using Renratix.Ui;

public class DiscardController : MonoBehaviour
{
	public CardLocation HeldCardLocation;
	public GameController GameController;

	public GameObject HeldCard {
		get {
			return heldCard;
		}
	}
	
	public Card HeldCardValue {
		get {
			if(heldCard == null){
				return null;
			}
			return heldCard.GetComponent<CardView>().Card;
		}
	}

	public CardLocation ReturnLocation;
	private Animator animator;
	private GameObject heldCard;
	private bool visible;
	public bool Visible {
		get { return visible; }
	}
	private WaitUntilSignaledAction waitUntilCardReleasedAction, waitUntilCardCapturedAction;
	
	private const float AcceptCardAnimationDuration = 0.25f;
	
	public void Show()
	{
		gameObject.SetActive (true);
		
		// Runs only on the first Show; later calls reuse the same animator and wait actions.
		if (animator == null) {
			animator = GetComponent<Animator>();
			
			waitUntilCardReleasedAction = new WaitUntilSignaledAction(animator, null, "Skip");
			waitUntilCardCapturedAction = new WaitUntilSignaledAction(animator, null, "Skip");
		}

		visible = true;
		animator.SetBool ("Open", true);
	}
	
	public void CaptureCard(GameObject card)
	{	
		heldCard = card;

		// The flag is reset before queuing, so the slow-speed wait blocks until the next capture
		// signal rather than passing on an old one.
		waitUntilCardCapturedAction.Signaled = false;
	
		// The skipper stops intercepting touches while the capture runs, and the last step of the
		// queued action turns it back on.
		GameController.GetComponent<GameActionRunner>().AnimationSkipper.InterceptsTouches = false;
		
		CardLocation.BeginAnimationGroup();
		heldCard.GetComponent<CardView>().Location = HeldCardLocation;
		CardLocation.EndAnimationGroup(true);
		
		IAction action;
		action = new RunnableAction(()=>{animator.SetBool("Open", false);}, 0f);
		if(Settings.SlowGameSpeed){
			action = action.Then(waitUntilCardCapturedAction);
		}
		action = action.ThenRun(()=>{GameController.GetComponent<GameActionRunner>().AnimationSkipper.InterceptsTouches = true;});
		GameController.AddAction(action, false);
		GameController.AddBreakPoint();
		
		
	}
	
	public void ReleaseCard()
	{
		// The card goes back to ReturnLocation, and heldCard is cleared, only after the holder
		// reopens and, on slow speed, after the release signal arrives.
		waitUntilCardReleasedAction.Signaled = false;
		IAction action = new RunnableAction(()=>{animator.SetBool("Open", true);}, 0f);
		if(Settings.SlowGameSpeed){
			action = action.Then(waitUntilCardReleasedAction);
		}
		
		action = action.ThenRun(()=>{
			HeldCard.GetComponent<CardView>().Location = ReturnLocation;
			heldCard = null;
		});
		GameController.AddAction(action, false);
	}
	
	/// <summary>
	/// Queues a step through AddAction on this controller that reactivates every child sprite,
	/// including inactive ones, and then deactivates the holder. The returned action, which the
	/// caller runs, reparents the held card under ReturnLocation, hides the child sprites and
	/// clears Visible. heldCard must be set when that action runs.
	/// </summary>
	public IAction RemoveCardAndGoAway()
	{
		this.AddAction(new RunnableAction.DoAction(()=>{
			foreach(SpriteRenderer renderer in GetComponentsInChildren<SpriteRenderer>(true)){
				renderer.gameObject.SetActive(true);
			}
			gameObject.SetActive(false);
		}));
		
		return new RunnableAction(()=>{
			heldCard.transform.parent = ReturnLocation.transform;
			heldCard = null;
			foreach(SpriteRenderer renderer in GetComponentsInChildren<SpriteRenderer>()){
				renderer.gameObject.SetActive(false);
			}
			visible = false;
		}, 0f);
	}

	/// <summary>
	/// Releases the slow-speed wait that ReleaseCard queued.
	/// </summary>
	private void CardReleaseFinished()
	{
		waitUntilCardReleasedAction.Signaled = true;
	}
	
	/// <summary>
	/// Releases the slow-speed wait that CaptureCard queued.
	/// </summary>
	private void CardCaptureFinished()
	{
		waitUntilCardCapturedAction.Signaled = true;
	}
}
