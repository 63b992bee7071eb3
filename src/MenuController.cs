/*
 * Base class for screens placed on a grid of ScreenX/ScreenY positions that slide between each
 * other. GotoMenu creates the next screen as a sibling, links it back through PreviousMenu, and
 * either animates both screens or switches at once. Dismiss reverses this and destroys the current
 * screen. OnScreen marks the screen allowed to navigate: it is cleared when a transition starts
 * and set on the new screen only when the animation finishes, so input during a slide is ignored.
 * Update makes the clipping camera's scissor rectangle follow the content and turns Escape into
 * Dismiss.
 */
using UnityEngine;
using Renratix.Ui;

public class MenuController : MonoBehaviour
{
	public int ScreenX;
	public int ScreenY;

	public Transform contentRoot;
	public Camera ClippingCamera;

	private Rect InitialScissorRect;

	public GameObject BackgroundPrefab;

	private const float ANIMATION_DURATION = 0.5f;

	void Awake () {
		if (contentRoot == null)
			contentRoot = transform;
		if (ClippingCamera != null)
			InitialScissorRect = ClippingCamera.GetComponent<Scissor>().scissorRect;
	}

	public MenuController PreviousMenu { get; set; }

	protected virtual bool OnScreen { get; set; }

	public virtual void Dismiss () {
		if (PreviousMenu) {
			if (!OnScreen)
				return;
			OnScreen = false;
			PreviousMenu.gameObject.SetActive(true);
			AnimateToMenu(PreviousMenu, true);
		}
	}

	public void GotoMenu (GameObject menuPrefab, bool animate = true) {
		// Don't go to a new menu if we're not on the current one!
		if (!OnScreen)
			return;

		OnScreen = false;
		GameObject menuObject = (GameObject) Instantiate(menuPrefab);
		menuObject.transform.parent = transform.parent;
		MenuController menu = menuObject.GetComponent<MenuController>();
		menu.PreviousMenu = this;
		if (animate)
			AnimateToMenu(menu, false);
		else {
			gameObject.SetActive(false);
			menu.OnScreen = true;
		}
	}

	public DurationAction MoveTo (int toX, int toY, float duration = ANIMATION_DURATION) {
		int dX = toX - ScreenX;
		int dY = toY - ScreenY;
		SizeBehavior size = GetComponent<SizeBehavior>();

		// The move is opposite to the grid offset: whole screen widths horizontally and 16 units
		// per grid step vertically. For example, going from (0,0) to (1,0) with a width of 10
		// builds a move of (-10, 0).
		return new MoveAction(contentRoot, duration, new Vector2(size.Size.x * -dX, 16 * -dY), true);
	}

	private void AnimateToMenu (MenuController newMenu, bool goingBack) {

		IAction action = MoveTo(newMenu.ScreenX, newMenu.ScreenY).EaseOut().ThenRun(delegate {
			// On complete
			if (goingBack)
				Destroy(gameObject);
			else
				gameObject.SetActive(false);
			
			// We're on the new screen now
			newMenu.OnScreen = true;
		});

		this.AddAction(action);

		// Place the new menu up or down depending on how it needs to come in
		int dX = newMenu.ScreenX - ScreenX;
		int dY = newMenu.ScreenY - ScreenY;
		SizeBehavior size = GetComponent<SizeBehavior>();
		// The incoming screen starts one grid offset away on the opposite side and slides to the
		// origin over the same duration, so both screens move together.
		newMenu.contentRoot.position = new Vector2(size.Size.x * dX, 16 * dY);
		newMenu.AddAction(new MoveAction(newMenu.contentRoot, ANIMATION_DURATION, Vector2.zero, false).EaseOut());
	}

	private static bool IsTouchDispatchingEnabled () {
		if (Camera.main == null)
			return false;
		TouchDispatcher dispatcher = Camera.main.GetComponent<TouchDispatcher>();
		if (dispatcher != null)
			return dispatcher.enabled;
		return false;
	}

	public virtual void Update () {
		if (ClippingCamera != null) {
			Scissor scissor = ClippingCamera.GetComponent<Scissor>();

			float cameraHeight = ClippingCamera.orthographicSize * 2;
			float yPosition = contentRoot.position.y;
			float scissorYOffset = yPosition / cameraHeight;

			float cameraWidth = Screen.width / (float) Screen.height * cameraHeight;
			float xPosition = contentRoot.position.x;
			float scissorXOffset = xPosition / cameraWidth;
			scissor.scissorRect = new Rect(InitialScissorRect.x + scissorXOffset, InitialScissorRect.y + scissorYOffset, InitialScissorRect.width, InitialScissorRect.height);
		}
		
		// In case we're interacting with the main camera GUI (a Dialog perhaps) we should not allow the main menu buttons
		// to respond to the user input.
		if (OnScreen && Input.GetKeyUp(KeyCode.Escape) && IsTouchDispatchingEnabled()) {
			Dismiss();
		}
	}

	public void CreateBackground() {
		GameObject background = (GameObject)Instantiate(BackgroundPrefab);
		background.transform.parent = transform;
	}
}
