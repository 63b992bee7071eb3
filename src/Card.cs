using System;

[Serializable]
public class Card : IComparable<Card>	// Comparable required for sorting card in hand
{
	public Card(CardSuit suit, CardFace face)
	{
		Suit = suit;
		Face = face;
	}
	
	/// <summary>
	/// Builds a card from an index in [0, 51]; the Index setter fills in Suit and Face.
	/// </summary>
	public Card(int index)
	{
		Index = index;
	}
	
	/// <summary>
	/// I prefer strongly-typed card enums over magic number card indices (i.e., 1-51)
	/// </summary>
	public enum CardSuit : int
	{
		Heart = 0,
		Diamond,
		Spade,
		Club
	}
	
	public enum CardFace : int
	{
		Ace = 1,
		Two,
		Three,
		Four,
		Five,
		Six,
		Seven,
		Eight,
		Nine,
		Ten,
		Jack,
		Queen,
		King
	}
	
	public CardSuit Suit { get; private set; }
	public CardFace Face { get; private set; }
	
	public int Index
	{
		// Index is suit * 13 + face - 1, so suit-major ordering: the Two of Diamonds (suit 1, face
		// 2) is 1 * 13 + 1 = 14.
		get { return ((int)Suit * (int)CardFace.King) + (int)Face - (int)CardFace.Ace; }
		private set
		{
			// The upper bound works out to 3 * 13 + 13 - 1 = 51.
			if(value < 0 || value > ((int)CardSuit.Club * (int)CardFace.King) + (int)CardFace.King - 1)
			{
				throw new IndexOutOfRangeException(value + " isn't a valid card index (which must be in [0, 51])");
			}
			
			Suit = (CardSuit)(value / (int)CardFace.King);
			// Face adds 1 back because Ace is 1, not 0: index 13 gives Diamond, Ace.
			Face = (CardFace)(value % (int)CardFace.King + 1);
		}
	}
	
	/// <summary>
	/// Get the point value of this card (i.e., J = Q = K = 10)
	/// </summary>
	/// <returns>The value of the card</returns>
	public int Value
	{
		// Court cards count 10, so a Queen (12) gives 10 and an Ace gives 1.
		get { return System.Math.Min((int)Face, (int)CardFace.Ten); }
	}
	
	public override string ToString ()
	{
		string suit = "?";
		
		switch(Suit)
		{
			case CardSuit.Heart: suit = "♥"; break;
			case CardSuit.Diamond: suit = "♦"; break;
			case CardSuit.Club: suit = "♣"; break;
			case CardSuit.Spade: suit = "♠"; break;
		}
		
		string face;
		
		switch(Face)
		{
			case CardFace.Ace: face = "A"; break;
			case CardFace.Jack: face = "J"; break;
			case CardFace.Queen: face = "Q"; break;
			case CardFace.King: face = "K"; break;
			default: face = ((int)Face).ToString(); break;
		}
		
		return face + suit;
	}
	
	public override bool Equals (System.Object obj)
	{
		
    	if (obj == null)
    	{
        	return false;
    	}

		// Matches only the exact Card type, so subclasses never compare equal.
		if(obj.GetType() == typeof(Card))
		{
			Card other = obj as Card;
			return other.Face == Face && other.Suit == Suit;
		}
		
		return false;
	}
	
	public override int GetHashCode ()
	{
		// Index is unique for each suit and face pair, so it is consistent with Equals.
		return Index;
	}
	
	public int CompareTo(Card other)
	{
		if(Face < other.Face)
		{
			return -1;
		}
		
		if(Face > other.Face)
		{
			return 1;
		}
		
		// If the values are the same, instead just compare by suit
		return Suit - other.Suit;
	}
}
