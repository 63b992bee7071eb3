/*
 * Places played cards in one column, human cards at the left edge and the other player's cards at
 * the right, stepping down from the top by play order across slots 0 through maxIndex 7. Computing
 * a position also moves a glow marker to the next slot on the opposite side and shows or hides it
 * depending on which seat is human. The card computed last therefore decides where the glow ends
 * up.
 */
using UnityEngine;
using System;
using Renratix.Ui;

public class PlayLocation : CardLocation
{
	public GameObject cardGlow;
	public GameController Controller;
	private Renratix.Ui.SizeBehavior myBox;
	private float CardWidth;
	private float CardHeight;
	public float CardVerticalAdjustment = 8.35f;

	private const int maxIndex = 7;
	
	protected virtual void Start()
	{
		this.myBox = this.GetComponent<Renratix.Ui.SizeBehavior>();
		this.CardWidth = this.CardController.cardXHit;
		this.CardHeight = this.CardController.cardYHit;
	}
	
	protected override Quaternion GetRotationForCard(CardView view, int index, AnimationContext context)
	{
		return Quaternion.identity;
	}
	
	protected override int GetOrderInLayerForCard(CardView view, int index, AnimationContext context)
	{
		if(this.GameController.Game.IsPlaying())
		{
			// While play is on, the card's index among all played cards replaces the given index,
			// so order follows play; a card not in that list gets -1.
			index = this.GameController.Game.GetAllPlayedCards().IndexOf(view.Card);
		}
		
		return this.CardsOrderInLayer + index;
	}

	protected override Vector3 GetPositionForCard(CardView view, int index, AnimationContext context)
	{
		if(this.GameController.Game.IsPlaying())
		{
			index = this.GameController.Game.GetAllPlayedCards().IndexOf(view.Card);
		}

		float x = this.myBox.Size.x;
		float y = this.myBox.Size.y;
		float left = this.GetComponent<Transform>().position.x - this.myBox.Size.x * this.myBox.Anchor.x;
		// Adding Cards.Count times 0.95 raises the column as cards accumulate.
		float top = this.GetComponent<Transform>().position.y + this.myBox.Size.y * (1.0f - this.myBox.Anchor.y) + this.Cards.Count * 0.95f;
		float bottom = top - y;
		
		Player p = this.GameController.Game.GetPlayerThatPlayedCard(view.Card);
		bool isHumanCard = p == this.GameController.Human;
		
		float verticalCardAdjustment = this.CardHeight / (3.5f * this.CardScale);
		float horizontalCardAdjustment = this.CardWidth / 2f;
		
		float xPosition = left + (isHumanCard ? horizontalCardAdjustment : x - horizontalCardAdjustment);
		// Index 0 sits at top minus the adjustment, index 7 at bottom plus it, and index 3 three
		// sevenths of the way down.
		float yPosition = base.transform.position.y +	this.CardVerticalAdjustment + Mathf.Lerp(top - verticalCardAdjustment, bottom + verticalCardAdjustment, (float)index / PlayLocation.maxIndex);
		
		float xGlowPosition = left + (isHumanCard ? x - horizontalCardAdjustment : horizontalCardAdjustment);
		float yGlowPosition = base.transform.position.y +	this.CardVerticalAdjustment + Mathf.Lerp(top - verticalCardAdjustment, bottom + verticalCardAdjustment, (float)(index + 1) / PlayLocation.maxIndex);
		cardGlow.transform.position = new Vector3(xGlowPosition, yGlowPosition);
		
		// The glow shows for odd indices when the seat opposite the dealer is human, and for even
		// indices when the dealer is human.
		if (index % 2 == 1 && (Controller.Game.players[(1 - Controller.Game.dealerIndex)] as HumanPlayer) != null)
		{
			cardGlow.SetActive(true);
		} else if(index % 2 == 0 && (Controller.Game.players[Controller.Game.dealerIndex] as HumanPlayer) != null)
		{
			cardGlow.SetActive(true);
		} else {
			cardGlow.SetActive(false);
		}
		
		return new Vector3(xPosition, yPosition);
	}
}
