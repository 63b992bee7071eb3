/*
 * Drives the computer opponent by answering the same turn calls a human player gets: cutting for
 * dealer, discarding, cutting the starter, playing and counting. Each choice is reported back
 * through Game, with the discard and the start-card cut queued on Game.ActionQueue. Discards
 * chosen in DiscardToCrib are kept for the play decider, and each hand count feeds lastHandScore,
 * which DoesntReallyWantTheseCards reads on a later deal.
 */
using System;
using UnityEngine;
using Renratix.Util;
using Renratix.Ui;

[Serializable]
public class ComputerPlayer : Player {
    public const int NumberOfAvatars = 10;
    
    public static readonly string[] AvatarNames = new string[] {
        "Sandra", "Doris", "Valentine", "Rosie", "Broderick",
        "Randall", "Bernice", "Darrell", "Stella", "Milton"
    };
    
    /// <summary>
    /// Index into AvatarNames; it is saved with the game, so Name and AvatarIndex stay the same
    /// after a reload.
    /// </summary>
    int playerIndex;
    
    [NonSerialized] CribbageCounter counter;
    [NonSerialized] PlayDecider playDecider;
    /// <summary>
    /// Points gained around the last counted hand (see CountCards); read by
    /// DoesntReallyWantTheseCards.
    /// </summary>
    int lastHandScore;
    /// <summary>
    /// Set in DiscardToCrib and passed to the play decider on every later play.
    /// </summary>
    CardList discardedCards;
    
    public ComputerPlayer(CribbageGame game, Intelligence intelligence) : base(game)
    {
        counter = new CribbageCounter();
        playDecider = new PlayDecider(intelligence);

        Intelligence = intelligence;
        playerIndex = RandomPlayerForIntelligence(intelligence);
    }

    Intelligence intelligence;
    public Intelligence Intelligence
    {
        get { return intelligence; }
        // A new level also rebuilds the play decider, so play and discard use the same level.
        set { intelligence = value; playDecider = new PlayDecider(value); }
    }

    [System.Runtime.Serialization.OnDeserialized]
    void OnDeserialized(System.Runtime.Serialization.StreamingContext context)
    {
        counter = new CribbageCounter();
        playDecider = new PlayDecider(Intelligence);
    }


    /// <summary>
    /// Splits the avatar range into one equal band per intelligence level and scales a random value
    /// across the level's band. For example, with five levels the band width is 10 / 5 = 2, so
    /// level 1 covers 2.0 to 4.0 and gives index 2 or 3.
    /// </summary>
    static int RandomPlayerForIntelligence(Intelligence intelligence)
    {
        // Confusing bit of math, but essentially it will convert from Intelligence to the range of Players
        float intVariety = (float)NumberOfAvatars / ((int)Intelligence.Superlative + 1);
        float intSetStart = intVariety * (int)intelligence;
        float intSetMax = intSetStart + intVariety;
        int lowestIndex = (int)intSetStart;
        int highestIndex = (int)intSetMax;

        return (int)((UnityEngine.Random.value * (highestIndex - lowestIndex)) + lowestIndex);
    }

    public override string Name
    {
        get { return AvatarNames[playerIndex]; }
    }

    public override int AvatarIndex
    {
        get { return playerIndex; }
    }

    public override void CutDeckToDetermineDealer()
    {
        Deck deck = Game.deck;
        // Range excludes its upper bound, so the cut comes from index 3 to Count - 4, leaving at
        // least three cards on either side; the card is then removed so it cannot be cut again.
        Card cutCard = deck[UnityEngine.Random.Range(3, deck.Count - 3)];
        deck.RemoveCard(cutCard);

        Game.FinishCutDeckToDetermineDealer(this, cutCard);
    }

    public override bool DoesntReallyWantTheseCards()
    {
        // Only low levels consider this, and only after the last hand brought 15 or more points;
        // the current hand is then counted without a starter, and a value above 10
        // (NumberOfAvatars) returns true.
        if (Intelligence <= Intelligence.MildlyIntelligent && lastHandScore >= 15)
        {
            counter.Cards = Hand;
            counter.Starter = null;
            counter.IsCrib = false;
            int handValue = counter.GetTotalScore();
            if (handValue > NumberOfAvatars)
                return true;
        }

        return false;
    }

    public override void DiscardToCrib()
    {
        // The second argument is true when this player is the current dealer.
        discardedCards = DiscardDecider.ChooseDiscardByRemainingCards(Hand, Game.players[Game.dealerIndex] == this, Intelligence);

        if (Settings.SlowGameSpeed)
        {
            Game.ActionQueue.AddWait(0.5f);
        }

        // Queued after any wait, so the discard takes its turn among other queued actions.
        Game.ActionQueue.AddAction(delegate
        {
            Game.DiscardToCrib(this, discardedCards);
        });
    }

    protected override void DoCutDeckToDetermineStartCard()
    {
        Deck deck = Game.deck;
        Game.ActionQueue.AddAction(delegate
        {
            // The deck is read when the action runs, so any card removed before then cannot be
            // picked.
            Game.FinishCutDeckToDetermineStartCard(deck[UnityEngine.Random.Range(0, deck.Count)]);
        });
    }

    public override void SelectCardToPlay(CardList CurrentPlayCards)
    {
        Card chosenCard = playDecider.ChooseCardToPlay(Hand, CurrentPlayCards, discardedCards, Game.starterCard);
        // A null choice means no card can be played, which is reported as a go.
        if (chosenCard == null)
        {
            Game.PlayerCallsGo(this);
        }
        else
        {
            Game.PlayerPlayedCard(this, chosenCard);
        }
    }

    public override void CountCards(CardList cards, Card cutCard, bool isCrib)
    {
        counter.Cards = cards;
        counter.Starter = cutCard;
        counter.Intelligence = Intelligence;
        counter.IsCrib = isCrib;
        int score = counter.GetTotalScore();

        // Only hand counts update lastHandScore: points gained since PreviousScore plus this
        // count, so 6 earlier points and a 12-point hand give 18.
        if(! isCrib)
        {
            lastHandScore = (Score - PreviousScore) + score;
        }

        Game.PlayerCounts(this, cards, score, true);
    }
}
