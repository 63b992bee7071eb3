/*
 * Picks the card a computer player lays during cribbage pegging and explains that choice as hint
 * text. The constructor fills three lists of strategy delegates whose makeup depends on the
 * Intelligence level. ChooseCardToPlay keeps only the cards that fit within 31 and passes every
 * strategy a shared ChoiceTracker that sums per-card points and records numbered reasons. It then
 * plays the highest-scoring card, the lowest-scoring card or a random card. GetReasonsForCard and
 * GetReasonsAgainstCard read the HandInfo and tracker saved by the latest ChooseCardToPlay, so
 * they must follow it for the same hand.
 */
using System;
using System.Text;
using System.Collections.Generic;

using UnityEngine;
using Face = Card.CardFace;

public class PlayDecider
{
    /// <summary>
    /// Face numbers run from 1 to 13, so arrays indexed by face are sized NumberOfFaces + 1 and the
    /// loops over faces start at 1.
    /// </summary>
    private const int NumberOfFaces = 13;

    private Intelligence intelligence;

    /// <summary>
    /// Generic strategies run for every choice, first-card strategies only when the play is empty,
    /// and follow-up strategies otherwise. List order is the order they run in, which matters
    /// wherever a strategy checks HasReason for a reason that an earlier one set.
    /// </summary>
    private List<StrategyApplier> genericStrategies = new List<StrategyApplier>();
    private List<FirstCardStrategyApplier> firstCardStrategies = new List<FirstCardStrategyApplier>();
    private List<StrategyApplier> followUpStrategies = new List<StrategyApplier>();

    /// <summary>
    /// Saved by ChooseCardToPlay so the reason methods can explain its last decision. On the
    /// single-card path only currentHandInfo is replaced, and currentChoiceTracker keeps its
    /// earlier value.
    /// </summary>
    private HandInfo currentHandInfo;

    private ChoiceTracker currentChoiceTracker;

    /// <summary>
    /// Strategies are registered once here, with weights fixed by the intelligence level, and are
    /// then applied unchanged on every call to ChooseCardToPlay.
    /// </summary>
    public PlayDecider(Intelligence intelligence)
    {
        this.intelligence = intelligence;

        if (intelligence != Intelligence.Dimwit)
        {
            // Generic strategy to check if we have two like cards, which may
            // result in a pair or pair royal.
            genericStrategies.Add(delegate(CardList currentPlay, HandInfo handInfo, ChoiceTracker choiceTracker)
            {
                // Looks for a face held at least twice. If one copy is played and the opponent
                // pairs it, the second copy makes a pair royal, so three times the card's value
                // must still fit within 31. Example: a total of 10 with two 6s gives 10 + 18 = 28,
                // so each 6 gets +4 with reason 5; landing exactly on 31 uses reason 6 instead.
                for (int i = 1; i <= NumberOfFaces; i++)
                {
                    if (handInfo.faceCount[i] > 1)
                    {
                        int valueToPlay = Math.Min(i, 10);
                        int totalValue = currentPlay.GetTotalValue() + (valueToPlay * 3);
                        if (totalValue < 31)
                        {
                            choiceTracker.AddWeightForFace(i, 4, false, 5);
                        }
                        else if (totalValue == 31)
                        {
                            choiceTracker.AddWeightForFace(i, 4, false, 6);
                        }
                    }
                }
            });

            // First card strategy that invites a 15 for a later run.
            firstCardStrategies.Add(delegate(HandInfo handInfo, ChoiceTracker choiceTracker)
            {
                // With a 9 in hand, a 7 or 8 lead invites a 15 from the matching 8 or 7, after
                // which the 9 can complete a run. Only the first 7 gets +8; an 8 gets +2 only when
                // AddWeightForFace reports that no 7 was found.
                if ((handInfo.faceCount[(int)Face.Seven] > 0) || (handInfo.faceCount[(int)Face.Eight] > 0))
                {
                    if (handInfo.faceCount[(int)Face.Nine] > 0)
                    {
                        // If a 7 and 9 are found . . .
                        float amount = 8;
                        if (!choiceTracker.AddWeightForFace((int)Face.Seven, amount, true, 8))
                        {
                            // If the 7 doesn't exist . . .
                            amount = 2;
                            choiceTracker.AddWeightForFace((int)Face.Eight, amount, true, 8);
                        }
                    }
                }
            });

            // First card strategy that checks for a 6 and 8 to invite a 15
            //  for a later run.
            firstCardStrategies.Add(delegate(HandInfo handInfo, ChoiceTracker choiceTracker)
            {
                // A held 6 can follow if the opponent answers an 8 lead with a 7 for 15, so the
                // first 8 gets a small +1.
                if ((handInfo.faceCount[(int)Face.Six] > 0) && (handInfo.faceCount[(int)Face.Eight] > 0))
                {
                    choiceTracker.AddWeightForFace((int)Face.Eight, 1, true, 8);
                }
            });

            // First card strategy that checks for two-card 5s.
            firstCardStrategies.Add(delegate(HandInfo handInfo, ChoiceTracker choiceTracker)
            {
                // A 2 and a 3 together make 5, so leading one of them lets a 10-value reply be met
                // by the other to reach 15. The 3 is weighted above the 2 (10 against 8). Reason
                // 9, recorded here, makes the next two strategies skip.
                if ((handInfo.faceCount[(int)Face.Two] > 0) && (handInfo.faceCount[(int)Face.Three] > 0))
                {
                    choiceTracker.AddWeightForFace((int)Face.Two, 8, true, 9);
                    choiceTracker.AddWeightForFace((int)Face.Three, 10, true, 9);
                }
            });

            // First card strategy that checks for two-card 5s
            //  with the potential to be a 15.
            firstCardStrategies.Add(delegate(HandInfo handInfo, ChoiceTracker choiceTracker)
            {
                // Uses the same idea with an ace and a four at lower weights, and only when no
                // 2-and-3 choice has already set reason 9. Setting reason 9 here in turn skips the
                // low-card strategy.
                if (!choiceTracker.HasReason(9))
                {
                    if ((handInfo.faceCount[(int)Face.Ace] > 0) && (handInfo.faceCount[(int)Face.Four] > 0))
                    {
                        choiceTracker.AddWeightForFace((int)Face.Ace, 2, true, 9);
                        choiceTracker.AddWeightForFace((int)Face.Four, 2.5f, true, 9);
                    }
                }
            });

            // First card strategy that has to do with low cards.
            if (intelligence != Intelligence.Superlative)
            {
                firstCardStrategies.Add(delegate(HandInfo handInfo, ChoiceTracker choiceTracker)
                {
                    if (!choiceTracker.HasReason(9))
                    {
                        // This delegate is registered only for levels other than Dimwit and
                        // Superlative. Every ace, two, three and four gets the level's amount,
                        // since a lead under 5 leaves no single card that makes 15.
                        float amount;
                        switch (intelligence)
                        {
                            case Intelligence.Dimwit:
                                amount = 7;
                                break;

                            case Intelligence.GoodEnough:
                                amount = 6;
                                break;

                            case Intelligence.AboveAverage:
                                amount = 5;
                                break;

                            case Intelligence.Superlative:
                            default:
                                amount = 3;
                                break;
                        }
                        choiceTracker.AddWeightForFace((int)Face.Ace, amount, false, 10);
                        choiceTracker.AddWeightForFace((int)Face.Two, amount, false, 10);
                        choiceTracker.AddWeightForFace((int)Face.Three, amount, false, 10);
                        choiceTracker.AddWeightForFace((int)Face.Four, amount, false, 10);
                    }
                });

                // Favour fours a little more in this situation.
                if (intelligence == Intelligence.AboveAverage)
                {
                    // Registered after the low-card strategy so that HasReason(10) sees its
                    // result. Reason 10 exists only if the hand holds an ace to four, and then
                    // each four gets one point more.
                    firstCardStrategies.Add(delegate(HandInfo handInfo, ChoiceTracker choiceTracker)
                    {
                        if (choiceTracker.HasReason(10))
                        {
                            choiceTracker.AddWeightForFace((int)Face.Four, 1, false, 10);
                        }
                    });
                }
            }

            // First card strategy that checks for two-card 15s.
            firstCardStrategies.Add(delegate(HandInfo handInfo, ChoiceTracker choiceTracker)
            {
                // Finds pairs of playable cards whose values sum to 15. Because of the break, each
                // card pairs only with the first later card that completes 15. Example: values 5,
                // 10, 10 give the 5 +10 and the first 10 +15, while the second 10 gets nothing
                // from its own position.
                for (int i = 0; i < (handInfo.Count - 1); i++)
                {
                    int valueOfCardOne = handInfo.values[i];
                    for (int j = i + 1; j < handInfo.Count; j++)
                    {
                        int valueOfCardTwo = handInfo.values[j];
                        if ((valueOfCardOne + valueOfCardTwo) == 15)
                        {
                            float pointsForCardOne = (valueOfCardOne == 10) ? 15 : 10;
                            float pointsForCardTwo = (valueOfCardTwo == 10) ? 15 : 10;
                            choiceTracker.AddWeightForCard(i, pointsForCardOne, 11);
                            choiceTracker.AddWeightForCard(j, pointsForCardTwo, 11);
                            break;
                        }
                    }
                }
            });

            // First card strategy that disqualifies fives
            firstCardStrategies.Add(delegate(HandInfo handInfo, ChoiceTracker choiceTracker)
            {
                // Every five in hand loses 2 under reason 14, and every 10-value face below loses
                // 1 under reason 19. Stronger reasons elsewhere can still outweigh these
                // penalties.
                choiceTracker.AddWeightForFace((int)Face.Five, -2, false, 14);
            });

            // First card strategy that disqualifies ten cards
            firstCardStrategies.Add(delegate(HandInfo handInfo, ChoiceTracker choiceTracker)
            {
                choiceTracker.AddWeightForFace((int)Face.Ten, -1, false, 19);
                choiceTracker.AddWeightForFace((int)Face.Jack, -1, false, 19);
                choiceTracker.AddWeightForFace((int)Face.Queen, -1, false, 19);
                choiceTracker.AddWeightForFace((int)Face.King, -1, false, 19);
            });
        }

        // Reach 15 if possible.
        followUpStrategies.Add(delegate(CardList currentPlay, HandInfo handInfo, ChoiceTracker choiceTracker)
        {
            // Values hold only playable cards, so the total plus any value never exceeds 31. A
            // card that makes exactly 15 earns +40 under reason 0; the 31 strategy below shares
            // reason 0 at +20.
            int totalValue = currentPlay.GetTotalValue();
            for (int i = 0; i < handInfo.Count; i++)
            {
                if ((totalValue + handInfo.values[i]) == 15)
                {
                    choiceTracker.AddWeightForCard(i, 40, 0);
                }
            }
        });

        // Reach 31 if possible.
        followUpStrategies.Add(delegate(CardList currentPlay, HandInfo handInfo, ChoiceTracker choiceTracker)
        {
            int totalValue = currentPlay.GetTotalValue();
            for (int i = 0; i < handInfo.Count; i++)
            {
                if ((totalValue + handInfo.values[i]) == 31)
                {
                    choiceTracker.AddWeightForCard(i, 20, 0);
                }
            }
        });

        // Avoid reaching 21 if at all possible.
        followUpStrategies.Add(delegate(CardList currentPlay, HandInfo handInfo, ChoiceTracker choiceTracker)
        {
            // Only levels ranked above GoodEnough in the enum's order take this −30, since a count
            // of 21 lets any 10-value card reach 31.
            if (intelligence > Intelligence.GoodEnough)
            {
                int totalValue = currentPlay.GetTotalValue();
                for (int i = 0; i < handInfo.Count; i++)
                {
                    if ((totalValue + handInfo.values[i]) == 21)
                    {
                        choiceTracker.AddWeightForCard(i, -30, 1);
                    }
                }
            }
        });

        // Any card matching the last should score big.
        followUpStrategies.Add(delegate(CardList currentPlay, HandInfo handInfo, ChoiceTracker choiceTracker)
        {
            // Reading the last card relies on follow-up strategies running only when currentPlay
            // is non-empty. Only the first matching card is weighted: 120 with reason 2 when
            // currentPlay.IsThreeOfAKind holds, 60 with reason 3 when IsPair holds, and otherwise
            // 10 with reason 4.
            int lastFace = (int)currentPlay[currentPlay.Count - 1].Face;
            if (handInfo.faceCount[lastFace] > 0)
            {
                for (int i = 0; i < handInfo.Count; i++)
                {
                    if (handInfo.faces[i] == lastFace)
                    {
                        if (currentPlay.IsThreeOfAKind())
                        {
                            choiceTracker.AddWeightForCard(i, 120, 2);
                        }
                        else if (currentPlay.IsPair())
                        {
                            choiceTracker.AddWeightForCard(i, 60, 3);
                        }
                        else
                        {
                            choiceTracker.AddWeightForCard(i, 10, 4);
                        }
                        break;
                    }
                }
            }
        });

        // Avoid allowing the opponent a pair along with a 15 or 31.
        if (intelligence == Intelligence.Superlative)
        {
            followUpStrategies.Add(delegate(CardList currentPlay, HandInfo handInfo, ChoiceTracker choiceTracker)
            {
                int totalValue = currentPlay.GetTotalValue();
                for (int i = 1; i <= NumberOfFaces; i++)
                {
                    int valueToPlay = Math.Min(i, 10);
                    // Playing a card of value v lets the opponent pair it, taking the total to
                    // total + 2v. When that lands on 15 or 31, every card of that face loses 4
                    // under reason 7. Example: at a total of 5, playing a 5 makes 10, and the
                    // opponent's 5 gives a pair and 15.
                    int chkTotalValue = totalValue + (valueToPlay * 2);
                    if ((chkTotalValue == 31) || (chkTotalValue == 15))
                    {
                        choiceTracker.AddWeightForFace(i, -4, false, 7);
                    }
                }
            });
        }

        // Strategy for runs.
        followUpStrategies.Add(delegate(CardList currentPlay, HandInfo handInfo, ChoiceTracker choiceTracker)
        {
            // Converts the play to face numbers so that FindRun can test each hand card as the
            // next one laid.
            int[] playedCards = new int[currentPlay.Count];
            for (int i = 0; i < playedCards.Length; i++)
            {
                playedCards[i] = (int)currentPlay[i].Face;
            }

            int[] runLengths = FindRun(handInfo.faces, playedCards, handInfo.Count);
            for (int i = 0; i < runLengths.Length; i++)
            {
                if (runLengths[i] > 0)
                {
                    // Dimwit weighs a run as length * max(10 - length, 0), so runs of 3, 4 and 5
                    // score 21, 24 and 25. Levels below Superlative give runs longer than 4 only
                    // length * 6. Every other case scores length * 10, for example 30 for a run of
                    // 3.
                    if (intelligence == Intelligence.Dimwit)
                    {
                        choiceTracker.AddWeightForCard
                            (
                                i,
                                runLengths[i] * Math.Max(10 - runLengths[i], 0),
                                12
                            );
                    }
                    else if ((intelligence < Intelligence.Superlative) && (runLengths[i] > 4))
                    {
                        choiceTracker.AddWeightForCard
                            (
                                i,
                                runLengths[i] * 6,
                                12
                            );
                    }
                    else
                    {
                        choiceTracker.AddWeightForCard
                            (
                                i,
                                runLengths[i] * 10,
                                12
                            );
                    }
                }
            }
        });

        // Save low cards for later in the play.
        if (intelligence != Intelligence.Dimwit)
        {
            followUpStrategies.Add(delegate(CardList currentPlay, HandInfo handInfo, ChoiceTracker choiceTracker)
            {
                // Reason 13 is passed as NumberOfFaces, which equals 13. Aces lose 1 and twos to
                // fours lose 0.5 each.
                choiceTracker.AddWeightForFace((int)Face.Ace, -1, false, NumberOfFaces);
                choiceTracker.AddWeightForFace((int)Face.Two, -0.5f, false, NumberOfFaces);
                choiceTracker.AddWeightForFace((int)Face.Three, -0.5f, false, NumberOfFaces);
                choiceTracker.AddWeightForFace((int)Face.Four, -0.5f, false, NumberOfFaces);
            });

            // If we can get up to 27-31, do that.
            //  And, if we can get to 27, it had better be with a face card to
            //  guarantee a 31 next turn.
            followUpStrategies.Add(delegate(CardList currentPlay, HandInfo handInfo, ChoiceTracker choiceTracker)
            {
                int totalValue = currentPlay.GetTotalValue();
                if (totalValue < 27)
                {
                    // Scans card values from the highest playable one down to the smallest that
                    // reaches 27, and stops at the first value held. Example: a total of 18 scans
                    // 10 then 9. Holding a 10 makes 28, so if a 3 is also held, reason 16 gives
                    // +5; otherwise reason 15 gives +3.
                    int maxCardValue = Math.Min(31 - totalValue, 10);
                    for (int i = maxCardValue; i >= (27 - totalValue); i--)
                    {
                        if (handInfo.valueCount[i] != 0)
                        {
                            int sumValueByCurrent = totalValue + i;
                            // A card that itself makes 31 leaves no follow-up 31, so
                            // canReach31Next is false. Otherwise canReach31Next is true only if
                            // the hand holds a card of value 31 - sum.
                            bool canReach31Next =
                                ((intelligence == Intelligence.Dimwit) || (sumValueByCurrent >= 31)) ?
                                    false :
                                    (handInfo.valueCount[31 - sumValueByCurrent] > 0);
                            float pointsToAdd = canReach31Next ? 5 : 3;
                            int reason = canReach31Next ? 16 : 15;
                            // The value i is passed as a face number. A value of 10 covers four
                            // faces, so the jack, queen and king below get the same weight as the
                            // ten.
                            choiceTracker.AddWeightForFace(i, pointsToAdd, false, reason);
                            if (i == 10)
                            {
                                choiceTracker.AddWeightForFace((int)Face.Jack, pointsToAdd, false, reason);
                                choiceTracker.AddWeightForFace((int)Face.Queen, pointsToAdd, false, reason);
                                choiceTracker.AddWeightForFace((int)Face.King, pointsToAdd, false, reason);
                            }
                            break;
                        }
                    }
                }
            });

            // Avoid going up to 5 if possible.
            followUpStrategies.Add(delegate(CardList currentPlay, HandInfo handInfo, ChoiceTracker choiceTracker)
            {
                int totalValue = currentPlay.GetTotalValue();
                if ((totalValue < 5) && (intelligence > Intelligence.GoodEnough))
                {
                    // 5 - total is both the value and the face number of the card that would bring
                    // the count to exactly 5. Example: a total of 3 puts −10 on every two. Only
                    // levels ranked above GoodEnough apply this penalty.
                    choiceTracker.AddWeightForFace(5 - totalValue, -10, false, 17);
                }
            });

            // Avoid starting a run for the opponent
            followUpStrategies.Add(delegate(CardList currentPlay, HandInfo handInfo, ChoiceTracker choiceTracker)
            {
                // For each card within two faces of the last card, works out the face the opponent
                // would need for a three-card run. Next to the last face it is one step further
                // away; two faces apart it is the face in between. Example: last 7, playing an 8
                // leaves a 9 needed, and playing a 9 leaves an 8.
                int lastFace = (int)currentPlay[currentPlay.Count - 1].Face;
                int minFace = Math.Max(1, lastFace - 2);
                int maxFace = Math.Min(NumberOfFaces, lastFace + 2);
                int totalValue = currentPlay.GetTotalValue();
                for (int i = 0; i < handInfo.Count; i++)
                {
                    int face = handInfo.faces[i];
                    // Cards already weighted for making their own run (reason 12) are exempt from
                    // this penalty.
                    if ((face >= minFace) && (face <= maxFace) && (face != lastFace) && !choiceTracker.HasReason(i, 12))
                    {
                        int secondToLastFace;
                        if (Math.Abs(face - lastFace) == 1)
                        {
                            secondToLastFace = face + (face - lastFace);
                        }
                        else
                        {
                            secondToLastFace = (face + lastFace) / 2;
                        }
                        int valueToPlayFromHand = Math.Min(face, 10);
                        int valueToPlayFromCurrent = Math.Min(secondToLastFace, 10);
                        // The −5 under reason 18 applies only if the hand card and the opponent's
                        // needed card both still fit within 31. It goes to every card of that
                        // face.
                        if ((totalValue + valueToPlayFromHand + valueToPlayFromCurrent) <= 31)
                        {
                            choiceTracker.AddWeightForFace(face, -5, false, 18);
                        }
                    }
                }
            });
        }
    }

    public Intelligence Intelligence
    {
        get
        {
            return intelligence;
        }
    }

    /// <summary>
    /// Returns null when no card fits within 31.
    /// </summary>
    public Card ChooseCardToPlay(CardList cards, CardList currentPlay, CardList crib, Card cut)
    {
        // 0th, create the hand info that will pull from the set of cards
        //  prefiltered for playability.
        currentHandInfo = new HandInfo();
        // With a single card no strategies run. The card is returned if it fits within 31, and
        // null otherwise.
        if (cards.Count == 1)
        {
            if ((currentPlay.GetTotalValue() + cards[0].Value) <= 31)
            {
                currentHandInfo.AddPlayableCard(cards[0]);
                return cards[0];
            }
            else
            {
                return null;
            }
        }
        // Cards whose value exceeds 31 minus the count are left out, so every index in HandInfo
        // and ChoiceTracker refers to a playable card. Example: a total of 25 admits values up to
        // 6.
        int maxCardValue = Math.Min(31 - currentPlay.GetTotalValue(), 10);
        foreach (Card card in cards)
        {
            if (card.Value <= maxCardValue)
            {
                currentHandInfo.AddPlayableCard(card);
            }
        }

        // Because we're going through all of the strategies anyway,
        //  add this no matter what.
        currentChoiceTracker = new ChoiceTracker(currentHandInfo);

        // 1st, apply generic strategies.
        foreach (StrategyApplier chkFunc in genericStrategies)
        {
            chkFunc(currentPlay, currentHandInfo, currentChoiceTracker);
        }

        // 2nd, apply strategies by situation
        if (currentPlay.Count == 0)
        {
            // First card
            foreach (FirstCardStrategyApplier func in firstCardStrategies)
            {
                func(currentHandInfo, currentChoiceTracker);
            }
        }
        else
        {
            // Not first card
            foreach (StrategyApplier func in followUpStrategies)
            {
                func(currentPlay, currentHandInfo, currentChoiceTracker);
            }
        }

        // 3rd, pick the card with the highest score.
        //  If there's a tie, pick first in or random.
        int maxPointsIndex = -1;
        int minPointsIndex = -1;
        float maxPoints = float.NegativeInfinity;
        float minPoints = float.PositiveInfinity;
        // The strict comparisons keep the earliest index on ties. With no playable card the loop
        // never runs, and maxPointsIndex stays −1.
        for (int i = 0; i < currentHandInfo.Count; i++)
        {
            float points = currentChoiceTracker.GetPoints(i);
            if (points > maxPoints)
            {
                maxPoints = points;
                maxPointsIndex = i;
            }
            if (points < minPoints)
            {
                minPoints = points;
                minPointsIndex = i;
            }
        }

        // Random thing, just to mix it up.
        int randomMode = -1;
        // Unity's integer Random.Range excludes its upper bound, so GoodEnough draws 0, 1 or 2 and
        // AboveAverage draws 1, 2 or 3. Mode 0 plays the lowest-scored card, mode 1 a random
        // playable card, and modes 2 and 3 the best-scored card.
        if (intelligence == Intelligence.Dimwit)
        {
            randomMode = 0;
        }
        else if (intelligence == Intelligence.GoodEnough)
        {
            randomMode = UnityEngine.Random.Range(0, 3);
        }
        else if (intelligence == Intelligence.AboveAverage)
        {
            randomMode = UnityEngine.Random.Range(1, 4);
        }
        else
        {
            randomMode = 2;
        }
        if (maxPointsIndex == -1)
        {
            return null;
        }
        else if (randomMode == 0)
        {
            return currentHandInfo[minPointsIndex];
        }
        else if (randomMode == 1)
        {
            return currentHandInfo[UnityEngine.Random.Range(0, currentHandInfo.Count)];
        }
        else
        {
            return currentHandInfo[maxPointsIndex];
        }
    }

    /// <summary>
    /// Explains the choice made by the last ChooseCardToPlay, using its saved HandInfo and tracker.
    /// Returns null for a card that is not among the playable cards.
    /// </summary>
    public string GetReasonsForCard(Card card, bool longDescriptions)
    {
        // Returns null if the Card isn't found.
        int cardIndex = currentHandInfo.IndexOfCard(card);
        if (cardIndex < 0)
        {
            return null;
        }

        // Special case: if the card is the only card, focus on that.
        // No matter what, the card is the only one that can be played.
        if (currentHandInfo.Count == 1)
        {
            return longDescriptions ? "This is the only playable card in your hand." : "Only playable card";
        }

        // Only return reasons if they are the major reasons for choosing
        //  the card.
        StringBuilder sb = new StringBuilder();
        // Good reasons are those whose weight was positive for this card, even if the card's total
        // points came out negative.
        HashSet<int> goodReasons = currentChoiceTracker.GetGoodReasons(card);
        if (goodReasons.Count > 0)
        {
            foreach (int reasonIndex in goodReasons)
            {
                string str = longDescriptions ? GetLongReasonForIndex(reasonIndex) : GetReasonForIndex(reasonIndex);
                sb.Append(str);
                sb.Append("\n");
            }
            // Drops the trailing newline after the last reason.
            sb.Length--;
        }
        else
        {
            // If no card is a good one to play, say there's a bad choice.
            for (int i = 0; i < currentHandInfo.Count; i++)
            {
                // When a card has no positive reason, it is defended only if some other playable
                // card scored below zero.
                if (i != cardIndex)
                {
                    if (currentChoiceTracker.GetPoints(i) < 0)
                    {
                        return longDescriptions ?
                             "The only reason to play this card is because other cards may give points to your opponent." :
                             "Other cards are a bad idea";
                    }
                }
            }

            // If all cards are a bad play, say so.
            return longDescriptions ? 
                 "I couldn't think of anything.  Pick a card, any card." :
                 "No obvious choices available.  Pick a card, any card.";
        }

        return sb.ToString();
    }

    /// <summary>
    /// Also reads the state saved by the last ChooseCardToPlay. Unlike GetReasonsForCard, it
    /// returns null for a lone playable card and for a card with no negative weights.
    /// </summary>
    public string GetReasonsAgainstCard(Card card, bool longDescriptions)
    {
        // Returns null if the Card isn't found.
        // Also, if all choices are equal, don't give hints.
        if (currentHandInfo.Count == 1)
        {
            return null;
        }
        int cardIndex = currentHandInfo.IndexOfCard(card);
        if (cardIndex < 0)
        {
            return null;
        }

        // Only return reasons if they are the major reasons for choosing
        //  the card.
        StringBuilder sb = new StringBuilder();
        HashSet<int> badReasons = currentChoiceTracker.GetBadReasons(card);
        if (badReasons.Count > 0)
        {
            foreach (int reasonIndex in badReasons)
            {
                string str = longDescriptions ? GetLongReasonForIndex(reasonIndex) : GetReasonForIndex(reasonIndex);
                sb.Append(str);
                sb.Append("\n");
            }
            sb.Length--;
        }
        else
        {
            return null;
        }

        return sb.ToString();
    }

    /// <summary>
    /// Maps the reason numbers that strategies pass to AddWeightForCard and AddWeightForFace onto
    /// short labels; an unknown index yields an empty string. GetLongReasonForIndex must keep the
    /// same numbering.
    /// </summary>
    private static string GetReasonForIndex(int index)
    {
        switch (index)
        {
            case 0:
                return "Reach 15 or 31";

            case 1:
                return "Don't reach 21";

            case 2:
                return "Double Pair Royal";

            case 3:
                return "Pair Royal";

            case 4:
                return "Pair";

            case 5:
                return "Play from a pair (to get a pair royal)";

            case 6:
                return "Play from a pair (to get a pair royal and 31)";

            case 7:
                return "Don't allow for a possible pair AND 15 or 31";

            case 8:
                return "Invite a 15 for a later run";

            case 9:
                return "Lead with one half of a two-card 5 for a 15 if the opponent plays a likely 10";

            case 10:
                return "Lead with less than 5 for no possible 15";

            case 11:
                return "Lead with one half of a two-card 15 for a later pair";

            case 12:
                return "Run";

            case 13:
                return "Keep low cards";

            case 14:
                return "Don't lead with a 5";

            case 15:
                return "Get to 27 or more";

            case 16:
                return "Get to 27 or more for 31 next turn";

            case 17:
                return "Don't play up to 5";

            case 18:
                return "Don't start a run for an opponent";

            case 19:
                return "Don't lead with a 10";
        }

        return string.Empty;
    }

    private static string GetLongReasonForIndex(int index)
    {
        switch (index)
        {
            case 0:
                return "Play this card to get two points for a 15 or 31.";

            case 1:
                return "Playing this card will cause the total to reach 21.  If the total is 21, the opponent can easily get to 31 with any 10 or face card.";

            case 2:
                return "The last three cards on the play are all the same as this one.  Play this card to make a Double Pair Royal (four of a kind).";

            case 3:
                return "The last two cards on the play are the same as this one.  Play this card to make a Pair Royal (three of a kind).";

            case 4:
                return "The last card on the play is the same.  Play this card to make a Pair (two of a kind).";

            case 5:
                return "You have at least two of this card in your hand.  If you play it and the opponent makes a pair, you can get a pair royal (three of a kind)";

            case 6:
                return "You have at least two of this card in your hand.  If you play it and the opponent makes a pair, you can get a pair royal (three of a kind) and 31 at the same time.";

            case 7:
                return "Playing this card could allow your opponent to play another of the same card for a pair AND a 15 or 31.";

            case 8:
                return "Leading with this card may allow your opponent to play to 15.  Then, you can use another card to get a run of 3.";

            case 9:
                return "This card and another in your hand add up to 5.  After leading with this card, the most likely response is a 10.  You can then play your other card to get to 15.";

            case 10:
                return "Lead with this card so your opponent cannot get a 15 right away.";

            case 11:
                return "Leading with this card may allow your opponent to play to 15.  Then you can use your other card of this value to get a pair.";

            case 12:
                return "Play this card to start or extend a run.";

            case 13:
                return "Keep this card until close to the end.  Because of its low value, it may let you get the last card for a go or 31.";

            case 14:
                return "Since the most common card value is 10, leading with a 5 allows for an easy 15 for the opponent.";

            case 15:
                return "Playing this card will get the total above 26.  The higher the total, the more likely that you can get a go.";

            case 16:
                return "This card and another in your hand will get the total to 31.  Playing this card will get the total above 26, which is likely to get a go, so you can get 31 next turn..";

            case 17:
                return "Playing this card will cause the total to reach 5.  Since the most common value is 10, this allows for an easy 15 for the opponent.";

            case 18:
                return "Playing this card will set up your opponent for a possible run.";

            case 19:
                return "Players tend to hold on to 5s, so leading with a card with a value of 10 allows for an easy 15 for the opponent.";
        }

        return string.Empty;
    }

    /// <summary>
    /// Takes a count per face and measures the first unbroken block of held faces. It returns 0 if
    /// any face inside that block occurs twice. Faces after the first gap are never examined, so
    /// the caller compares the result with its card count to reject windows that hold cards outside
    /// the block.
    /// </summary>
    private static int CheckRunLength(int[] cardValueCount)
    {
        // Check for a run of three or more.
        // If there is more than one card in a line . . .
        //  or it exceeds 3, return it.
        int firstCount = int.MinValue;
        int lastCount = 0;
        for (int i = 0; i < cardValueCount.Length; i++)
        {
            if (cardValueCount[i] > 0)
            {
                if (firstCount < 0)
                {
                    firstCount = i;
                }
                else if (cardValueCount[i] > 1)
                {
                    return 0;
                }
            }
            else if (firstCount >= 0)
            {
                lastCount = i - 1;
                break;
            }
        }
        // A lastCount still at 0 means no gap was met before the array's end, so the block runs to
        // the last face.
        if ((firstCount >= 0) && (lastCount == 0))
        {
            lastCount = cardValueCount.Length - 1;
        }
        if (firstCount >= 0)
        {
            return (lastCount - firstCount + 1);
        }
        else
        {
            return 0;
        }
    }

    /// <summary>
    /// Tests windows made of the play's last 3, 4 and more cards, and keeps the size of the largest
    /// window whose faces form a run; fewer than three cards returns 0. Example: faces 2, 9, 4, 3,
    /// 5 form a run in the last three (4, 3, 5). The last four include the 9, and all five leave
    /// the 9 outside the block, so the result is 3.
    /// </summary>
    private static int GetPlayedRunLength(int[] play)
    {
        int maxRunFound = 0;
        int minCardCount = 3;
        for (int j = play.Length - 3; j >= 0; j--)
        {
            int[] cardNumberCount = new int[NumberOfFaces + 1];
            for (int i = play.Length - 1; i >= j; i--)
            {
                cardNumberCount[play[i]]++;
            }

            // Check for a run of three or more.
            // If there is more than one card in a line . . .
            //  or it exceeds 3, return it.
            int growingRunLength = CheckRunLength(cardNumberCount);

            // A block length equal to the window size means every card in the window belongs to
            // one run with no duplicates. Longer windows are checked after shorter ones, so a
            // later match replaces an earlier one.
            if (growingRunLength == minCardCount)
            {
                maxRunFound = growingRunLength;
            }
            minCardCount++;
        }

        return maxRunFound;
    }

    /// <summary>
    /// Tries each hand card's face as the card after the play and returns the run length it would
    /// make, with 0 where no run of three or more forms. Results line up with hand indexes. length
    /// is passed separately because faces has four fixed slots, some of which may be empty.
    /// </summary>
    private static int[] FindRun(int[] hand, int[] play, int length)
    {
        int originalPlayLength = play.Length;
        int[] tempPlay = new int[originalPlayLength + 1];
        Array.Copy(play, 0, tempPlay, 0, originalPlayLength);
        int[] runLengths = new int[length];
        for (int i = 0; i < length; i++)
        {
            tempPlay[originalPlayLength] = hand[i];
            int runLength = GetPlayedRunLength(tempPlay);
            if (runLength >= 3)
            {
                runLengths[i] = runLength;
            }
            else
            {
                runLengths[i] = 0;
            }
        }

        return runLengths;
    }

    /// <summary>
    /// Holds per-card points, indexed like HandInfo, along with separate sets of reasons from
    /// positive and negative weights. A fresh tracker is built for each choice that runs the
    /// strategies.
    /// </summary>
    public class ChoiceTracker
    {
        private HashSet<int>[] choiceReasons;
        private HashSet<int>[] badReasons;
        private float[] points;
        private HandInfo handInfo;

        public ChoiceTracker(HandInfo handInfo)
        {
            this.handInfo = handInfo;
            int cardCount = handInfo.Count;
            choiceReasons = new HashSet<int>[cardCount];
            badReasons = new HashSet<int>[cardCount];
            points = new float[cardCount];
            for (int i = 0; i < cardCount; i++)
            {
                choiceReasons[i] = new HashSet<int>();
                badReasons[i] = new HashSet<int>();
            }
        }

        /// <summary>
        /// Weights add up across strategies. A weight of zero changes nothing and records no
        /// reason.
        /// </summary>
        public void AddWeightForCard(int card, float pointsToAdd, int reason)
        {
            points[card] += pointsToAdd;
            if (pointsToAdd > 0)
            {
                choiceReasons[card].Add(reason);
            }
            else if (pointsToAdd < 0)
            {
                badReasons[card].Add(reason);
            }
        }

        /// <summary>
        /// Applies the weight to each card of the given face, or only to the first one when onlyOne
        /// is set. The return value tells whether any card matched, which the 7-8-9 strategy uses
        /// to fall back to the 8.
        /// </summary>
        public bool AddWeightForFace(int face, float amount, bool onlyOne, int reason)
        {
            bool faceExists = false;
            for (int i = 0; i < handInfo.Count; i++)
            {
                if (handInfo.faces[i] == face)
                {
                    AddWeightForCard(i, amount, reason);
                    if (onlyOne)
                    {
                        return true;
                    }
                    faceExists = true;
                }
            }
            return faceExists;
        }

        /// <summary>
        /// True if any card got this reason, good or bad. Strategies use this to skip when an
        /// earlier strategy has already acted.
        /// </summary>
        public bool HasReason(int reason)
        {
            foreach (HashSet<int> set in choiceReasons)
            {
                if (set.Contains(reason))
                {
                    return true;
                }
            }
            foreach (HashSet<int> set in badReasons)
            {
                if (set.Contains(reason))
                {
                    return true;
                }
            }
            return false;
        }

        public bool HasReason(int card, int reason)
        {
            return choiceReasons[card].Contains(reason) || badReasons[card].Contains(reason);
        }

        public float GetPoints(int card)
        {
            return points[card];
        }

        /// <summary>
        /// The card must be among the playable cards, because an IndexOfCard result of −1 would
        /// index outside the array; both reason methods check this first. The returned set is the
        /// tracker's own.
        /// </summary>
        public HashSet<int> GetGoodReasons(Card card)
        {
            return choiceReasons[handInfo.IndexOfCard(card)];
        }

        public HashSet<int> GetBadReasons(Card card)
        {
            return badReasons[handInfo.IndexOfCard(card)];
        }
    }

    /// <summary>
    /// Summarises the playable cards for the strategies: faces and values by hand index, plus
    /// counts by face and by value.
    /// </summary>
    public class HandInfo
    {
        private CardList playableCards = new CardList(5);

        public int Count { get; private set; }

        public int TotalValue { get; private set; }

        public int[] faceCount = new int[NumberOfFaces + 1];
        /// <summary>
        /// Indexed by card value from 0 to 10.
        /// </summary>
        public int[] valueCount = new int[11];

        /// <summary>
        /// These arrays have four slots, so at most four cards may be added.
        /// </summary>
        public int[] faces = new int[4];
        public int[] values = new int[4];

        /// <summary>
        /// Count is incremented last because its old value is the slot for the new card.
        /// </summary>
        public void AddPlayableCard(Card c)
        {
            playableCards.Add(c);
            faces[Count] = (int)c.Face;
            values[Count] = c.Value;
            faceCount[(int)(c.Face)]++;
            valueCount[c.Value]++;
            Count++;
        }

        public int IndexOfCard(Card c)
        {
            return playableCards.IndexOf(c);
        }

        public Card this[int index]
        {
            get
            {
                return playableCards[index];
            }
        }
    }

    /// <summary>
    /// First-card strategies take no play argument, since the play is empty whenever they run.
    /// </summary>
    public delegate void FirstCardStrategyApplier(PlayDecider.HandInfo handInfo, PlayDecider.ChoiceTracker choiceTracker);
    public delegate void StrategyApplier(CardList currentPlay, PlayDecider.HandInfo handInfo, PlayDecider.ChoiceTracker choiceTracker);
}
