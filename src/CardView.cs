/*
 * Holds the scene state of one card: which Card it shows, its face and back objects, the
 * CardLocation it sits in, and its focus, selection and draw order. Focused and Selected post a
 * notification only when the value actually changes. Layer and OrderInLayer push their values down
 * the card's transform hierarchy, so all of its renderers move together.
 */
using Renratix;
using Renratix.Util;
using UnityEngine;
using System.Collections.Generic;

public class CardView : MonoBehaviour {

	public const string FocusChangedNotification = "CardFocusChanged";
	public const string SelectedChangedNotification = "CardSelectedChanged";

	public enum CardLayer {
		BelowGameUI,
		GameUI,
		ThreeDimensional
	}

	public Card Card {
		get;
		set;
	}

	public GameObject Face {
		get;
		set;
	}

	public GameObject Back {
		get;
		set;
	}


	CardLocation location = null;
	public CardLocation Location {
		get {
			return location;
		}
		
		// Assigning the same location does nothing. The old location removes the card before the
		// new one adds it, both inside one animation group, and AddCard is told where the card
		// came from.
		set {
			if (location != value) {
				CardLocation oldLocation = location;
				location = value;
				CardLocation.BeginAnimationGroup();
				if (oldLocation != null) {
					oldLocation.RemoveCard(this, true);
				}
				if (location != null) {
					location.AddCard(this, oldLocation, true);
				}
				CardLocation.EndAnimationGroup();
			}
		}
	}

	/// <summary>
	/// Unlike the Location setter there is no equality check, so setting the current location
	/// removes and re-adds the card.
	/// </summary>
	public void SetLocationWithoutAnimating (CardLocation newLocation) {
		CardLocation oldLocation = location;
		if (oldLocation != null) {
			oldLocation.RemoveCard(this, false);
		}
		
		location = newLocation;
		if (location != null) {
			location.AddCard(this, oldLocation, false);
		}
	}

	bool focused = false;
	public bool Focused {
		get {
			return this.focused;
		}
		
		set {
			if (value != this.focused) {
				focused = value;
				NotificationCenter.DefaultCenter.PostNotification(FocusChangedNotification, this);
			}
		}
	}
	
	bool selected = false;
	public bool Selected {
		get {
			return this.selected;
		}
		
		set {
			if (value != this.selected) {
				selected = value;
				NotificationCenter.DefaultCenter.PostNotification(SelectedChangedNotification, this);
			}
		}
	}

	// For animating the card behind another view (i.e. the game view)
	CardView.CardLayer layer = CardView.CardLayer.ThreeDimensional;
	public CardView.CardLayer Layer
	{
		get
		{
			return layer;
		}

		set
		{
			if (layer != value)
			{
				layer = value;

				SetLayers(transform, GetUnityLayer(layer), GetSortingLayer(layer));
			}
		}
	}

	int orderInLayer = 0;
	public int OrderInLayer {
			get {
					return orderInLayer;
			}

			// Each step of OrderInLayer shifts renderers by SortingOrdersPerCard, so renderers
			// within one card keep their relative order.
			set {
					if (orderInLayer != value) {
							orderInLayer = value;
							if (baseSortingOrder == null) {
									baseSortingOrder = new Dictionary<Renderer, int> ();
							}

							SetOrderInLayer (transform, value * SortingOrdersPerCard);
					}
			}
	}


	/// <summary>
	/// Each renderer's sortingOrder as first seen, so offsets apply to that base instead of piling
	/// up: base 3 with OrderInLayer 2 gives 23, and a later 1 gives 13.
	/// </summary>
	Dictionary<Renderer, int> baseSortingOrder;
	const int SortingOrdersPerCard = 10;

	const int Layer3DCards = 8;
	const int LayerGameUI = 10;
	static int SortingLayerCardsInUI;
	static int SortingLayerCards;

	public bool CantPlay { get; set; }

	/// <summary>
	/// Reads activeInHierarchy but writes SetActive, so the getter can still return false after
	/// being set true if a parent is inactive.
	/// </summary>
	public bool FaceActive {
		get {
			return Face.activeInHierarchy;
		}

		set {
			Face.SetActive(value);
		}
	}

	public bool BackActive {
		get {
			return Back.activeInHierarchy;
		}

		set {
			Back.SetActive(value);
		}
	}

	/// <summary>
	/// BelowGameUI and GameUI share the UI Unity layer and differ only in sorting layer.
	/// </summary>
	private int GetUnityLayer (CardView.CardLayer layer)
	{
		switch (layer)
		{
		case CardView.CardLayer.BelowGameUI:
		case CardView.CardLayer.GameUI:
			return LayerGameUI;
		case CardView.CardLayer.ThreeDimensional:
			return Layer3DCards;
		}

		return Layer3DCards;
	}
	
	private int GetSortingLayer (CardView.CardLayer layer)
	{
			// Sorting layer IDs are looked up on first use and cached in statics, with 0 read as
			// not yet looked up.
			if (SortingLayerCardsInUI == 0) {
					SortingLayerCardsInUI = SortingLayer.NameToID ("Cards in UI");
			SortingLayerCards = SortingLayer.NameToID ("Cards");
			}

		switch (layer)
		{
		case CardView.CardLayer.BelowGameUI:
			return SortingLayerCardsInUI;
		case CardView.CardLayer.GameUI:
				case CardView.CardLayer.ThreeDimensional:
			return SortingLayerCards;
		}
			
		return SortingLayerCards;
	}

	/// <summary>
	/// Recurses through every descendant, not just direct children.
	/// </summary>
	private void SetLayers (Transform transform, int unityLayer, int sortingLayer)
	{
		Renderer renderer = transform.GetComponent<Renderer> ();
		if (renderer != null)
		{
			renderer.sortingLayerID = sortingLayer;
		}

		transform.gameObject.layer = unityLayer;

		foreach (Transform child in transform)
		{
			this.SetLayers (child, unityLayer, sortingLayer);
		}
	}

	private void SetOrderInLayer (Transform transform, int adjustment)
	{
		Renderer renderer = transform.GetComponent<Renderer>();
		if (renderer != null)
		{
			int originalOrder;
			if (!this.baseSortingOrder.TryGetValue(renderer, out originalOrder)) {
				originalOrder = renderer.sortingOrder;
				this.baseSortingOrder[renderer] = originalOrder;
			}

			renderer.sortingOrder = originalOrder + adjustment;
		}

		foreach (Transform child in transform)
		{
			this.SetOrderInLayer(child, adjustment);
		}
	}

		public AudioClip tapAudioClip;
}
