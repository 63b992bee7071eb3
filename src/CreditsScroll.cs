using UnityEngine;
using Renratix.Ui;

public class CreditsScroll : MonoBehaviour {
	public ScrollController Scroller;
	public Transform ScrollerContent;

	ActionRunner runner;
	Vector3 contentStartingPosition;

	void Start () {
		runner = gameObject.GetComponent<ActionRunner>();
		// The first 0.75 s is held before scrolling starts.
		runner.AddWait(0.75f);
		runner.AddAction(new RunnableAction.DoAction(() => {
			var pos = ScrollerContent.position;
			contentStartingPosition = pos;
			
			//Add one page beyond where we are now.
			pos.y += Scroller.PageCountY;
			
			//Move for 0.5s/page
			runner.AddAction(new MoveAction(ScrollerContent, Scroller.PageCountY * 0.5f, pos, false));
		}));
	}
	
	public void DragStart() {
		// Dragging stops the automatic scroll once and hands control to the scroll controller at
		// the page it reached.
		if (runner != null) {
			//Remove the automatic runner
			Destroy(runner);
			
			// Do the actual move using scroll controller
			var scrolledPageY = (int)Mathf.Abs(ScrollerContent.position.y - contentStartingPosition.y);
			Scroller.SetTargetPageY(scrolledPageY, false);
		}
	}
}
