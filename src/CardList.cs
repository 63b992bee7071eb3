/*
 * Holds an ordered set of cards and answers scoring questions about it. The of-a-kind and run
 * checks read only the cards at the end of the list, the most recent ones; flush and total checks
 * read every card. Totals sum each card's Value.
 */
using System.Text;
using System;
using System.Collections.Generic;

[Serializable]
public class CardList : List<Card>
{
	public CardList() {}
	public CardList(int capacity) : base(capacity) {}
	public CardList(IEnumerable<Card> collection) : base(collection) {}
	
	/// <summary>
	/// Only the last two cards are compared, so a pair earlier in the list is missed.
	/// </summary>
	public bool IsPair()
	{
		int count = Count;		
		if(count < 2)
			return false;
		
		return this[count - 1].Face == this[count - 2].Face;
	}
	
	public bool IsThreeOfAKind()
	{
		int count = Count;		
		if(count < 3)
			return false;
		
		Card.CardFace face = this[count - 1].Face;
		return (face == this[count - 2].Face) && (face == this[count - 3].Face);
	}
	
	public bool IsFourOfAKind()
	{
		int count = Count;		
		if(count < 4)
			return false;
		
		Card.CardFace face = this[count - 1].Face;
		return (face == this[count - 2].Face) && (face == this[count - 3].Face) && (face == this[count - 4].Face);
	}
	
	public bool IsFlush()
	{
		int count = Count;		
		if(count < 4)
			return false;
		
		Card.CardSuit suit = this[0].Suit;
		for(int index = 1; index < count; index++)
		{
			if(suit != this[index].Suit)
			{
				return false;
			}
		}
		
		return true;
	}
	
	/// <summary>
	/// Tallies cards per suit by enum value; true when any suit holds four or more, even alongside
	/// other suits.
	/// </summary>
	public bool ContainsFlush()
	{
		int count = Count;
		
		if(count < 4)
		{
			return false;
		}
		
		int[] suits = new int[4];
		
		for(int index = 0; index < count; index++)
		{
			suits[(int)this[index].Suit]++;
		}
		
		for(int index = 0; index < 4; index++)
		{
			if(suits[index] >= 4)
			{
				return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Checks the last length cards: a repeated face fails at once, otherwise the lowest and
	/// highest ranks must span exactly length, e.g. 3,5,4 spans 3 to 5.
	/// </summary>
	private bool RunOfLength(int length)
	{
		int count = Count;
		int[] faces = new int[(int)Card.CardFace.King];
		
		for(int index = 0; index < length; index++)
		{
			faces[(int)this[count - 1 - index].Face - 1]++;
			
			if(faces[(int)this[count - 1 - index].Face - 1] == 2)
			{
				return false;
			}
		}
		
		int firstFace = 0;
		for(; faces[firstFace] == 0; firstFace++) {}

		int lastFace = (int)Card.CardFace.King - 1;
		for(; faces[lastFace] == 0; lastFace--) {}
		
		return (lastFace - firstFace + 1) == length;
	}
	
	/// <summary>
	/// Tries the longest tail first and shrinks; any nonempty list yields at least 1, since one
	/// card is a run of one.
	/// </summary>
	public int LengthOfRun()
	{
		int count = Count;
		
		while(count > 0)
		{
			if(RunOfLength(count))
			{	
				return count;
			}
				
			count--;
		}
		
		return 0;
	}
	
	public bool IsRun()
	{
		return (Count > 2) && (LengthOfRun() == Count);
	}
	
	private bool IsTotalValue(int total)
	{
		return GetTotalValue() == total;
	}
	
	public bool IsFive()
	{
		return GetTotalValue() == 5;
	}
	
	public bool IsFifteen()
	{
		return GetTotalValue() == 15;
	}
	
	public bool IsThirtyOne()
	{
		return GetTotalValue() == 31;
	}
	
	public int GetTotalValue()
	{
		int count = Count;
		
		int sum = 0;
		
		for(int index = 0; index < count; index++)
		{
			sum += this[index].Value;
		}
		
		return sum;
	}
	
	public override string ToString ()
	{
		StringBuilder output = new StringBuilder();
		
		foreach(Card c in this)
		{
			output.Append(c);
			output.Append(" ");
		}
		
		return output.ToString();
	}
}
