using System.Collections.Generic;

using Renratix.Util;

[System.Serializable]
public abstract class Player
{
    // Peg notifications
    public const string PegTypeChangedNotification = "PlayerPegChanged";
    public const string PegSelectedKey = "PegSelectedKey";

    private int score;
    private int pegType;

    public readonly CribbageGame Game;

    public virtual int Score
    {
        get
        {
            return this.score;
        }
        set
        {
            // LastPegScore saves the score from before the change, so a peg can move from where it
            // was; a lower score starts the back peg over. Setting the same value keeps the old LastPegScore.
            if (this.score != value)
            {
                this.LastPegScore = value < this.score ? -1 : this.score;
                this.score = value;

                // Cap score at 121
                if (this.score >= 121)
                {
                    this.score = 121;
                }
            }
        }
    }

    public int PreviousScore { get; private set; }

    public int PegType
    {
        get
        {
            return this.pegType;
        }
        set
        {
            if (this.pegType != value)
            {
                this.pegType = value;

                // The notification is posted only on a real change, and carries the new peg type
                // under PegSelectedKey.
                NotificationCenter.DefaultCenter.PostNotification
                    (
                        PegTypeChangedNotification,
                        this,
                        new Dictionary<string, object>()
                        {
                            { PegSelectedKey, value }
                        }
                    );
            }
        }
    }

    public int LastPegScore
    {
        get;
        private set;
    }

    public Player(CribbageGame game)
    {
        // -1 marks that no peg move has happened yet.
        this.LastPegScore = -1;
        this.Hand = new CardList();
        this.Game = game;
    }

    public CardList Hand { get; private set; }

    public void CutDeckToDetermineStartCard()
    {
        // Every player's score is saved before each cut, so PreviousScore holds the score at the
        // start of that hand.
        foreach (Player player in this.Game.players)
            player.PreviousScore = player.score;
        this.DoCutDeckToDetermineStartCard();
    }

    public virtual bool DoesntReallyWantTheseCards()
    {
        return false;
    }

    public abstract string Name { get; }

    public abstract int AvatarIndex { get; }

    public abstract void CutDeckToDetermineDealer();

    public abstract void DiscardToCrib();

    protected abstract void DoCutDeckToDetermineStartCard();

    public abstract void SelectCardToPlay(CardList currentPlayCards);

    public abstract void CountCards(CardList cards, Card cutCard, bool isCrib);
}
