/*
 * Holds the cards not yet dealt, rebuilt as a full shuffled 52-card list on construction and on
 * Reshuffle. Draws take cards from the end of the list, and RemoveCard pulls out a specific card.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Deck : IEnumerable<Card>, IEnumerable
{
    private CardList remainingCards;

    public Deck()
    {
        Reshuffle();
    }

    public int Count
    {
        get { return remainingCards.Count; }
    }

    public Card this[int index]
    {
        get { return remainingCards[index]; }
    }

    /// <summary>
    /// Returns false, leaving the deck unchanged, if the card is not present.
    /// </summary>
    public bool RemoveCard(Card card)
    {
        int index = remainingCards.IndexOf(card);

        if (index != -1)
        {
            remainingCards.RemoveAt(index);
            return true;
        }

        return false;
    }

    public Card Draw()
    {
        // The last list element is the top of the deck.
        Card card = remainingCards[remainingCards.Count - 1];
        remainingCards.RemoveAt(remainingCards.Count - 1);
        return card;
    }

    public List<Card> Draw(int count)
    {
        // Takes the top count cards in their list order: with 52 cards and a count of 6, that is
        // indexes 46 to 51.
        List<Card> cards = remainingCards.GetRange(remainingCards.Count - count, count);
        remainingCards.RemoveRange(remainingCards.Count - count, count);
        return cards;
    }

    public void Reshuffle()
    {
        remainingCards = new CardList();

        // Add the non-shuffled deck
        for (int i = 0; i < 52; ++i)
        {
            remainingCards.Add(new Card(i));
        }

        // Do the 'in-place Fisher-Yates' in this game
        for (int lastIndex = remainingCards.Count - 1, i = 0; i < lastIndex; ++i)
        {
            // Range's upper bound is exclusive, so the +1 lets the swap include the last card.
            int randomIndex = UnityEngine.Random.Range(i, lastIndex+1);
            Card tempCard = remainingCards[i];
            remainingCards[i] = remainingCards[randomIndex];
            remainingCards[randomIndex] = tempCard;
        }
    }

    #region IEnumerable

    public IEnumerator<Card> GetEnumerator()
    {
        return remainingCards.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    #endregion
}
