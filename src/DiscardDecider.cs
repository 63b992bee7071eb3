using System;
using UnityEngine;

/// <summary>
/// Heuristic to decide which cards to discard, given a few assumptions:
/// 1. If the player is the Dealer, the total score of the hand and Crib is maximized
/// 2. If the player is not the Dealer, the total score of the hand minus that of the Crib is maximized
/// 3. The game does not end before the Crib is scored
/// 4. The starter card is unknown
/// </summary>
public class DiscardDecider {
	static float[,] poneDiscards = new [,] {
		/*				 A	   2	 3	   4	 5     6     7     8	 9	   10    J     Q	 K	*/
		/* A  */ {  6.07f,5.07f, 5.17f,5.74f,6.06f,4.93f,4.95f,4.92f,4.66f,4.46f,4.72f,4.41f,4.34f },
		/* 2  */ {  5.07f,6.43f, 7.34f,5.44f,6.17f,5.13f,5.12f,5.03f,4.82f,4.64f,4.91f,4.60f,4.53f },
		/* 3  */ {  5.17f,7.34f, 6.78f,6.10f,6.85f,4.92f,5.16f,5.08f,4.82f,4.70f,4.97f,4.66f,4.59f },
		/* 4  */ {  5.74f,5.44f, 6.10f,6.59f,7.46f,5.47f,4.91f,5.02f,4.75f,4.55f,4.80f,4.49f,4.43f },
		/* 5  */ {  6.06f,6.17f, 6.85f,7.46f,9.39f,7.66f,7.08f,6.36f,6.22f,7.46f,7.75f,7.42f,7.31f },
		/* 6  */ {  4.93f,5.13f, 4.92f,5.47f,7.66f,7.17f,6.64f,6.05f,6.31f,4.41f,4.61f,4.29f,4.25f },
		/* 7  */ {  4.95f,5.12f, 5.16f,4.91f,7.08f,6.64f,7.25f,7.88f,5.46f,4.44f,4.73f,4.44f,4.38f },
		/* 8  */ {  4.92f,5.03f, 5.08f,5.02f,6.36f,6.05f,7.88f,6.76f,5.97f,5.02f,4.65f,4.38f,4.31f },
		/* 9  */ {  4.66f,4.82f, 4.82f,4.75f,6.22f,6.31f,5.46f,5.97f,6.44f,5.52f,4.98f,4.14f,4.13f },
		/* 10 */ {  4.46f,4.64f, 4.70f,4.55f,7.46f,4.41f,4.44f,5.02f,5.52f,6.11f,5.60f,4.65f,3.99f },
		/* J  */ {  4.72f,4.91f, 4.97f,4.80f,7.75f,4.61f,4.73f,4.65f,4.98f,5.60f,6.56f,5.55f,4.89f },
		/* Q  */ {  4.41f,4.60f, 4.66f,4.49f,7.42f,4.29f,4.44f,4.38f,4.14f,4.65f,5.55f,5.89f,4.56f },
		/* K  */ {  4.34f,4.53f, 4.59f,4.43f,7.31f,4.25f,4.38f,4.31f,4.13f,3.99f,4.89f,4.56f,5.72f },
	};

	static float[,] dealerDiscards = new [,] {
		/*				 A	   2	 3	   4	 5     6     7     8	 9	   10    J     Q	 K	*/
		/* A  */ {  5.26f,4.18f, 4.47f,5.45f,5.48f,3.80f,3.73f,3.70f,3.33f,3.37f,3.65f,3.39f,3.42f },
		/* 2  */ {  4.18f,5.67f, 6.97f,4.51f,5.44f,3.87f,3.81f,3.58f,3.63f,3.51f,3.79f,3.52f,3.55f },
		/* 3  */ {  4.47f,6.97f, 5.90f,4.88f,6.01f,3.72f,3.67f,3.84f,3.66f,3.61f,3.88f,3.62f,3.66f },
		/* 4  */ {  5.45f,4.51f, 4.88f,5.65f,6.54f,3.87f,3.74f,3.84f,3.69f,3.62f,3.89f,3.63f,3.67f },
		/* 5  */ {  5.48f,5.44f, 6.01f,6.54f,8.95f,6.65f,6.04f,5.49f,5.47f,6.68f,7.04f,6.71f,6.70f },
		/* 6  */ {  3.80f,3.87f, 3.72f,3.87f,6.65f,5.74f,4.94f,4.70f,5.11f,3.15f,3.40f,3.08f,3.13f },
		/* 7  */ {  3.73f,3.81f, 3.67f,3.74f,6.04f,4.94f,5.98f,6.58f,4.06f,3.10f,3.43f,3.17f,3.21f },
		/* 8  */ {  3.70f,3.58f, 3.84f,3.84f,5.49f,4.70f,6.58f,5.42f,4.74f,3.86f,3.39f,3.16f,3.20f },
		/* 9  */ {  3.33f,3.63f, 3.66f,3.69f,5.47f,5.11f,4.06f,4.74f,5.09f,4.27f,3.98f,2.97f,3.05f },
		/* 10 */ {  3.37f,3.51f, 3.61f,3.62f,6.68f,3.15f,3.10f,3.86f,4.27f,4.73f,4.64f,3.36f,2.86f },
		/* J  */ {  3.65f,3.79f, 3.88f,3.89f,7.04f,3.40f,3.43f,3.39f,3.98f,4.64f,5.37f,4.90f,4.07f },
		/* Q  */ {  3.39f,3.52f, 3.62f,3.63f,6.71f,3.08f,3.17f,3.16f,2.97f,3.36f,4.90f,4.66f,3.50f },
		/* K  */ {  3.42f,3.55f, 3.66f,3.67f,6.70f,3.13f,3.21f,3.20f,3.05f,2.86f,4.07f,3.50f,4.62f },
	};

	/// <summary>
	/// Chooses two cards from cards to discard to the crib, weighing the kept hand against the value of the discard.
	/// </summary>
	/// <returns>The two cards to discard.</returns>
	public static CardList ChooseDiscardByRemainingCards(CardList cards, bool isDealer, Intelligence intelligence = Intelligence.Superlative) {
		CribbageCounter counter = new CribbageCounter(cards, null, false);

		// Both lists come from the same lexicographic combinations, so the i-th kept hand pairs
		// with the discard at Count-i-1, its complement.
		var hands = counter.GetGroup(4);
		var discards = counter.GetGroup(2);
		float max = float.NegativeInfinity;
		float min = float.PositiveInfinity;
		int minIndex = -1;
		int maxIndex = -1;

		for (int i = 0; i < hands.Count; i++) {
			CardList matchSet = hands[i];
			// The kept hand is scored without a starter, so flushes and nobs rely only on those
			// four cards.
			CribbageCounter handCounter = new CribbageCounter(matchSet, null, false);
			handCounter.Intelligence = intelligence;
			float candidateScore = handCounter.GetTotalScore();

			CardList matchDiscard = discards[hands.Count - i - 1];
			// The table value is added for the dealer and subtracted for the pone, as valueForHand
			// negates it.
			float discardScore = valueForHand(matchDiscard, isDealer, intelligence);

			candidateScore += discardScore;

			if (candidateScore > max) {
				max = candidateScore;
				maxIndex = i;
			}
			if (candidateScore < min) {
				min = candidateScore;
				minIndex = i;
			}
		}

		CardList discardedToCrib;
		DiscardState discardState = getDiscardState(intelligence);
		if (discardState == DiscardState.DiscardSuboptimal) {
			// Dull play deliberately takes the worst-scoring split.
			discardedToCrib = discards[hands.Count - minIndex - 1];
		} else if (discardState == DiscardState.DiscardRandom) {
			discardedToCrib = discards[UnityEngine.Random.Range(0, discards.Count)];
		} else { // DiscardState.DiscardOptimal
			discardedToCrib = discards[hands.Count - maxIndex - 1];
		}

		return new CardList(discardedToCrib);
	}

	static float valueForHand(CardList hand, bool isDealer, Intelligence intelligence) {
		// Faces map to table rows and columns with ace at 0; both tables are symmetric, so card
		// order does not matter.
		int i = (int)hand[0].Face - 1;
		int j = (int)hand[1].Face - 1;
		float[,] matrix = isDealer ? dealerDiscards : poneDiscards;
		float retVal = matrix[i, j];

		if (hand[0].Suit == hand[1].Suit) {
			// two cards of the same suit may help a flush in the crib, so they are worth slightly more
			retVal += 0.001f;
		}

		if (!isDealer) {
			// in order to maximize my hand and minimize my opponent's crib, we can simply negate the value for my hand if I'm not the dealer
			retVal = -retVal;
		}

		return retVal;
	}

	enum DiscardState { DiscardSuboptimal, DiscardRandom, DiscardOptimal };

	static DiscardState getDiscardState(Intelligence intelligence) {
		if (intelligence == Intelligence.Dull) {
			return DiscardState.DiscardSuboptimal;
		} else if (intelligence == Intelligence.GoodEnough) {
			// Range excludes its upper bound: GoodEnough gets suboptimal or random, AboveAverage
			// gets random or optimal (values 1 to 3 fold into the last branch).
			return (DiscardState)UnityEngine.Random.Range(0, 2);
		} else if (intelligence == Intelligence.AboveAverage) {
			return (DiscardState)UnityEngine.Random.Range(1, 4);
		} else { // Intelligence.Superlative
			return DiscardState.DiscardOptimal;
		}
	}
}
