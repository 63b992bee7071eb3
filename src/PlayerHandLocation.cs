/*
 * Lays out a hand inside its SizeBehavior box. Cards spread evenly left to right and can be sorted
 * by Card.CompareTo, fanned into a sine-shaped arc with a matching tilt, or turned face down or
 * upside down. When SortCards is set, each card's draw order is remembered and never lowered, so a
 * card stays above the cards it once covered. The discard-phase and new-play notifications clear
 * that memory, sort the cards and record fresh orders.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Renratix.Ui;
using Renratix.Util;

public class PlayerHandLocation : CardLocation
{
	public bool FaceDown;
	public bool UpsideDown;
	public bool FanCardsIntoArc;
	public bool SortCards;
	
	private Renratix.Ui.SizeBehavior myBox;
	private float CardWidth;
	
	private const float MAX_X_DISTANCE = 2.5f;
	private const float ANGLE_RANGE = 20f;
	
	/// <summary>
	/// Holds the highest order handed out per card since the last clear; only
	/// CalculateSortedOrderForCard reads and raises it.
	/// </summary>
	private Dictionary<Card, int> CardOrders = new Dictionary<Card, int>();
	
	protected virtual void Start()
	{
		Renratix.Util.NotificationCenter.DefaultCenter.AddObserver(ClearCardOrders, "CribbageGameDiscardPhaseWillBegin");
		Renratix.Util.NotificationCenter.DefaultCenter.AddObserver(ClearCardOrders, "NewPlayStarted");
		
		this.myBox = this.GetComponent<Renratix.Ui.SizeBehavior>();
		this.CardWidth = this.CardController.cardXHit;
	}
	
	private void OnDestroy()
	{
		Renratix.Util.NotificationCenter.DefaultCenter.RemoveObserver(this);
	}

	protected void ClearCardOrders(Renratix.Util.Notification note)
	{
		this.CardOrders.Clear();
		this.Sort();
		int index = 0;
		foreach(CardView view in this.Cards)
		{
			this.CalculateSortedOrderForCard(view.Card, index);
			index++;
		}
	}
	
	protected void Sort()
	{
		this.Cards.Sort(delegate(CardView v1, CardView v2){
			return v1.Card.CompareTo(v2.Card);
		});
	}
	
	public override void MoveCardsIntoPlace()
	{
		if(this.SortCards)
		{
			this.Sort();
		}
		
		base.MoveCardsIntoPlace();
	}
	
	protected override IAction AnimateCardsIntoPlaceImmediate()
	{
		if(this.SortCards)
		{
			this.Sort();
		}
		
		return base.AnimateCardsIntoPlaceImmediate();
	}
	
	protected override Vector3 GetPositionForCard(CardView view, int index, AnimationContext context)
	{
		int max = this.Cards.Count - 1;
		// A single card is treated as the middle of three, index 1 of max 2, so it lands centred
		// with no tilt.
		if(max == 0)
		{
			index = 1;
			max = 2;
		}
		
		float left = this.myBox.transform.position.x;
		float width = this.myBox.Size.x;
		left -= width * this.myBox.Anchor.x - this.CardWidth * 0.5f;
		width -= this.CardWidth;
		
		// Caps the spread at 2.5 per gap and centres the leftover space; five cards (max 4) use at
		// most 10 units.
		if(width > PlayerHandLocation.MAX_X_DISTANCE * max)
		{
			width = PlayerHandLocation.MAX_X_DISTANCE * max;
			left += (this.myBox.Size.x - this.CardWidth - width) / 2f;
		}
		
		float x = ((float)index / max * width * this.CardScale) + left;
		float y;
		
		if(this.FanCardsIntoArc)
		{
			float arcHeight = this.myBox.Size.y * (width / this.myBox.Size.x);
			float arcBottom = this.myBox.transform.position.y + (this.myBox.Size.y - arcHeight) / 2f;
			
			// Sine is 0 at both ends and 1 in the middle, so the middle card is highest;
			// UpsideDown flips this so the ends are highest.
			y = this.UpsideDown ? 1f - Mathf.Sin(index * Mathf.PI / max) : Mathf.Sin(index * Mathf.PI / max);
			y = y * arcHeight + arcBottom;
		}
		else
		{
			y = this.myBox.transform.position.y - this.myBox.Size.y * this.myBox.Anchor.y + this.myBox.Size.y * 0.5f;
		}
		
		return new Vector3(x, y);
	}

	protected override Quaternion GetRotationForCard(CardView view, int index, AnimationContext context)
	{
		int max = this.Cards.Count - 1;
		if(max == 0)
		{
			index = 1;
			max = 2;
		}
		
		// Tilt runs from +10 degrees at the first card to -10 at the last; with five cards, index
		// 1 gets 5 degrees.
		float z = PlayerHandLocation.ANGLE_RANGE / 2f - ((float)index / max * PlayerHandLocation.ANGLE_RANGE);
		
		if(this.FanCardsIntoArc)
		{
			return Quaternion.Euler(0f, this.FaceDown ? 180 : this.UpsideDown ? 180 : 0, z);
		}
		else
		{
			return Quaternion.Euler(0f, this.FaceDown ? 180 : 0, this.UpsideDown ? 180 : 0);
		}
	}
	
	protected override int GetOrderInLayerForCard(CardView view, int index, AnimationContext context)
	{
		if(this.SortCards)
		{
			return this.CalculateSortedOrderForCard(view.Card, index);
		}
		else if(this.UpsideDown)
		{
			return this.CardsOrderInLayer + this.Cards.Count - index - 1;
		}
		else
		{
			return this.CardsOrderInLayer + index;
		}
	}

	/// <summary>
	/// Returns the larger of the stored and proposed orders, and stores the proposed one only when
	/// it is higher; stored 5 and proposed 3 gives 5. UpsideDown reverses the proposed order so the
	/// first card draws on top.
	/// </summary>
	private int CalculateSortedOrderForCard(Card card, int index)
	{
		int proposed;
		if(this.UpsideDown)
		{
			proposed = this.CardsOrderInLayer + this.Cards.Count - index - 1;
		}
		else
		{
			proposed = this.CardsOrderInLayer + index;
		}

		int current;
		if(!this.CardOrders.TryGetValue(card, out current))
		{
			current = int.MinValue;
		}
		
		if(current < proposed)
		{
			this.CardOrders[card] = proposed;
		}
		
		return Mathf.Max(current, proposed);
	}
	
	protected override bool GetFrontFacing(CardView view, int index, AnimationContext context)
	{
		return !this.FaceDown;
	}
}
