/*
 * Keeps one CardView per Card, building views on demand through the game theme, and passes touches
 * on those views to the input handler of the card location where a touch began. A touch is
 * hit-tested through Camera3D and the topmost card's location is remembered. Later move, cancel
 * and end events go to that same location until cancel or end clears it. Selection notifications
 * keep SelectedCards in step with the tracked views. Dimming darkens a card's sprites and disables
 * its collider, recording the old colors and collider state so undimming can restore them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Renratix.Util;
using Renratix.Ui;

public class CardController : Renratix.Ui.Control {
	[System.Serializable]
	private class CardControllerSaveData {
		[System.Serializable]
		public struct CardAndLocation {
			public Card card;
			public int cardLocationIndex;

			public CardAndLocation(Card c, int locId) {
				card = c;
				cardLocationIndex = locId;
			}
		}

		public List<CardAndLocation> Cards = new List<CardAndLocation>();
	}

	/// <summary>
	/// Card-to-view map. Only views held here count as tracked when a selection changes.
	/// </summary>
	private Dictionary<Card, CardView> Cards;

	public System.Collections.Generic.List<CardView> SelectedCards { get; private set; }
	public Camera Camera3D;
	public GameController GameController;

	public delegate void CardSelectedHandler();
	public CardSelectedHandler CardSelected;

	/// <summary>
	/// Width and height of the trigger collider given to touchable cards; the depth is fixed at 1.
	/// </summary>
	public float cardXHit = 3.73f;
	public float cardYHit = 5.26f;

	void Start() {
		Cards = new Dictionary<Card, CardView>();
		SelectedCards = new List<CardView>();	
		
		Renratix.Util.NotificationCenter.DefaultCenter.AddObserver(CardSelectedChanged, "CardSelectedChanged");
	}

	void OnDestroy() {
		Renratix.Util.NotificationCenter.DefaultCenter.RemoveObserver(this);
	}

	public IEnumerable<CardView> CardViews {
		get { return Cards.Values; }
	}

	/// <summary>
	/// Returns the tracked view for the card. If there is none and a location is given, it builds
	/// one, registers it and places it there without animating. With no location, an untracked card
	/// gives null. createTouchableCard only matters on creation, so an existing view never gains a
	/// collider here.
	/// </summary>
	public CardView GetCardView(Card card, CardLocation createInLocationIfNecessary = null, bool createTouchableCard = false) {
		if (card == null) {
			return null;
		}

		CardView ret;
		if (!Cards.TryGetValue(card, out ret) && createInLocationIfNecessary != null) {
			GameObject cardObject = GameController.Theme.BuildCardView(card, transform);

			ret = cardObject.GetComponent<CardView>();

			Cards[card] = ret;

			ret.SetLocationWithoutAnimating(createInLocationIfNecessary);

			if (createTouchableCard) {
				BoxCollider collider = cardObject.AddComponent<BoxCollider>();
				collider.isTrigger = true;
				collider.size = new Vector3(cardXHit, cardYHit, 1.0f);
			}
		}
		return ret;
	}

	protected override bool TouchBegan(ConcreteTouch touch) {
		CardView hitCardView = HitTest(touch);
		if (hitCardView != null) {
			// Remembered so that move, cancel and end reach the location the touch started in,
			// even after the finger leaves the card.
			touchedLocation = hitCardView.Location;
			if (touchedLocation != null) {
				CardLocationInputHandler handler = touchedLocation.InputHandler;
				if (handler != null && handler.enabled) {
					handler.TouchBegan(this, touch, hitCardView);
				}
			}
		}
		
		return true;
	}
	
	private CardLocation touchedLocation;
	
	protected override bool TouchMoved(ConcreteTouch touch) {
		if (touchedLocation != null) {
			CardLocationInputHandler handler = touchedLocation.InputHandler;
			if (handler != null && handler.enabled) {
				handler.TouchMoved(this, touch);
			}
		}
		return true;
	}

	protected override bool TouchCanceled(ConcreteTouch touch) {
		if (touchedLocation != null) {
			CardLocationInputHandler handler = touchedLocation.InputHandler;
			if (handler != null && handler.enabled) {
				handler.TouchCanceled(this, touch);
			}
			// Cleared after notifying, so a later move with no new began is ignored.
			touchedLocation = null;
		}
		return true;
	}

	protected override bool TouchEnded(ConcreteTouch touch) {
		if (touchedLocation != null) {
			CardLocationInputHandler handler = touchedLocation.InputHandler;
			if (handler != null && handler.enabled) {
				handler.TouchEnded(this, touch);
			}
			touchedLocation = null;
		}
		return true;
	}
	
	public CardView HitTest(ConcreteTouch touch) {
		CardView ret = null;
		// The touch position is taken as a world point and projected to the screen by Camera3D,
		// and a ray is cast back through that screen point.
		Vector3 position = new Vector3(touch.Position.x, touch.Position.y);
		Vector3 screenPos = Camera3D.WorldToScreenPoint(position);
		Ray ray = Camera3D.ScreenPointToRay(screenPos);
		RaycastHit[] rayhits = Physics.RaycastAll(ray);
		foreach(RaycastHit hit in rayhits)
		{
			CardView card = hit.transform.GetComponent<CardView>();
			// Among all hits, the CardView with the highest OrderInLayer wins. On a tie the
			// earlier hit is kept, and hits with no CardView are skipped once a view is found.
			if (ret == null) {
				ret = card;
			}
			else if (card != null) {
				int cardPriority = card.OrderInLayer;
				int retPriority = ret.OrderInLayer;
				if (cardPriority > retPriority) {
					ret = card;
				}
			}
		}
		return ret;
	}

	void CardSelectedChanged(Renratix.Util.Notification note) {
		var cardView = (CardView) note.Sender;
		Card card = cardView.Card;
		CardView myCardView;
		// The notification counts only if its sender is the very view tracked for its card.
		if (Cards.TryGetValue(card, out myCardView) && myCardView == cardView) {
			if (cardView.Selected) {
				SelectedCards.Add(cardView);
			} else {
				SelectedCards.Remove(cardView);
			}
			if (CardSelected != null) {
				CardSelected();
			}
		} else {
			Debug.LogWarning("Got a selection change notification for a card that I'm not tracking. Probably shouldn't have happened. cardView is " + cardView +" myCardView is "+myCardView);
		}
	}

	public void DestroyAllCards() {
		foreach (var cardView in Cards.Values) {
			cardView.SetLocationWithoutAnimating(null);
			Destroy(cardView.gameObject);
		}
		
		Cards.Clear();
		SelectedCards.Clear();
		// The dim bookkeeping is cleared along with the views, since its keys belong to the
		// destroyed objects.
		originalComponentColors.Clear();
		cardsEnabled.Clear();
	}

	public void DestroyCards(IEnumerable<Card> cards) {
		foreach (var card in cards) {
	        CardView renderedCard = GetCardView(card);
			if (renderedCard != null) {
	            renderedCard.SetLocationWithoutAnimating(null);
	            Destroy(renderedCard.gameObject);

	            this.SelectedCards.Remove(renderedCard);
	            Cards.Remove(card);

	            // Unity destroys the object at the end of the frame, so undimming here still
	            // reaches the view and drops its entries from both dim dictionaries.
	            UnDimCardView(renderedCard);
	        }
	    }
	}

	/// <summary>
	/// Multiplied into each sprite color to dim it. For example, white (1,1,1,1) becomes
	/// (0.25,0.25,0.25,1), since this color's alpha is 1.
	/// </summary>
	public Color CantPlayColoring = new Color(.25f, .25f, .25f);

	/// <summary>
	/// Original sprite colors keyed by child transform; an entry means that child is currently
	/// dimmed.
	/// </summary>
	private Dictionary<Transform, Color> originalComponentColors = new Dictionary<Transform, Color>();
	private Dictionary<CardView, bool> cardsEnabled = new Dictionary<CardView, bool>();

	public void DimCardView(CardView cardView) {
		if (cardView.FaceActive) {
			DimChildren(cardView.Face.transform);
		}
		if (cardView.BackActive) {
			DimChildren(cardView.Back.transform);
		}

		cardView.CantPlay = true;

		// Disable the box collider
		Collider colliderComponent = cardView.gameObject.GetComponent<Collider>();
		if (colliderComponent != null) {
			// Only the first dim records the collider state. A second dim would otherwise record
			// the collider it had already disabled.
			if (!cardsEnabled.ContainsKey(cardView)) {
				cardsEnabled[cardView] = colliderComponent.enabled;
			}
			colliderComponent.enabled = false;
		}
	}

	private void DimChildren(Transform parent) {
		foreach (Transform child in parent) {
			SpriteRenderer renderer = child.GetComponent<SpriteRenderer>();

			// Skipping children that are already dimmed stops the colors from compounding: two
			// dims would give 0.0625 instead of 0.25.
			if (!originalComponentColors.ContainsKey(child)) {
				originalComponentColors[child] = renderer.color;
				renderer.color = renderer.color * CantPlayColoring;
			}
		}
	}

	public void UnDimCardView(CardView cardView) {
		// Both sides are restored whether or not they are active, so a side dimmed while showing
		// is undone after a flip.
		UnDimChildren(cardView.Face.transform);
		UnDimChildren(cardView.Back.transform);

		cardView.CantPlay = false;

		// Reenable the box collider
		Collider colliderComponent = cardView.gameObject.GetComponent<Collider>();
		if (colliderComponent != null) {
			if (cardsEnabled.ContainsKey(cardView)) {
				// The recorded state is restored only while the collider is still off; either way
				// the record is dropped.
				if (!colliderComponent.enabled) {
					colliderComponent.enabled = cardsEnabled[cardView];
				}

				cardsEnabled.Remove(cardView);
			} else {
				// A card never dimmed through DimCardView has its collider switched on.
				colliderComponent.enabled = true;
			}
		}
	}

	private void UnDimChildren(Transform parent) {
		foreach (Transform child in parent) {
			if (originalComponentColors.ContainsKey(child)) {
				child.GetComponent<SpriteRenderer>().color = originalComponentColors[child];
				originalComponentColors.Remove(child);
			}
		}
	}
}
