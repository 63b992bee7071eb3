using System;
using System.Collections.Generic;

public class CribbageCounter {
	/// <summary>
	/// Combinations of the cards plus starter, indexed by size minus two; null means stale and is
	/// rebuilt on the next query.
	/// </summary>
	List<List<CardList>> sets;
	CardList cards;
	Card starter;
	/// <summary>
	/// How many cards of each face are held, indexed by face minus one (ace at 0, king at 12).
	/// </summary>
	int[] cardCount = new int[13];

	public CribbageCounter() { }

	public CribbageCounter(CardList cards, Card starter, bool isCrib) {
		Cards = cards;
		Starter = starter;
		IsCrib = isCrib;

		Intelligence = Intelligence.Superlative;
	}

	public CardList Cards {
		get {
			return cards;
		}
		set {
			cards = value;
			// Clearing the cache forces the groups and face counts to be rebuilt for the new
			// cards.
			sets = null;
		}
	}

	public Card Starter {
		get {
			return starter;
		}
		set {
			starter = value;
			sets = null;
		}
	}

	public bool IsCrib { get; set; }

	public Intelligence Intelligence { get; set; }

	/// <summary>
	/// Does nothing while the cache is valid, so the setters must null it whenever the cards or the
	/// starter change.
	/// </summary>
	void GenerateSetsAndCount() {
		if (this.sets != null) {
			return;
		}

		CardList cards = new CardList(this.Cards);
		if (this.starter != null) {
			cards.Add(this.starter);
		}

		this.sets = CreateGroups(cards);

		// The counts are zeroed first because the array is reused across rebuilds.
		for (int i = 0; i < this.cardCount.Length; i++) {
			this.cardCount[i] = 0;
		}
		foreach (var card in cards) {
			this.cardCount[(int)card.Face - 1]++;
		}
	}

	/// <summary>
	/// Returns the total possible score given the combination of cards held in this object and the starter card, if any.
	/// </summary>
	public int GetTotalScore() {
		int totalScore = 0;

		int numPairs = GetNumberOfPairs();
		int numTriples = GetNumberOfTriples();
		int numQuadruples = GetNumberOfQuadruples();

		int numFifteens = GetNumberOfFifteens();

		int runsScore = GetTotalRunsScore();

		CardList flush = GetFlush();
		bool hasNobs = GetNobs() != null;

		// A pair scores 2, three of a kind 6 (three pairs) and four of a kind 12 (six pairs); each
		// fifteen scores 2.
		totalScore = numPairs * 2 + numTriples * 6 + numQuadruples * 12 + numFifteens * 2 + runsScore;
		if (flush != null) {
			totalScore += flush.Count;
		}
		if (hasNobs) {
			totalScore += 1;
		}

		return totalScore;
	}

	/// <summary>
	/// Find the likely score without assuming which card Dealer's opponent would discard.
	/// </summary>
	public int GetLikelyScore(bool isDealer = false) {
		int totalScore = 0;

		totalScore += GetConsecutives().Count * 6;

		if (isDealer && Intelligence > Intelligence.Dull) {
			if (Intelligence > Intelligence.GoodEnough) {
				totalScore += GetCardsWithValues(new int[] {3, 6}).Count * 5;
				totalScore += GetCardsWithValues(new int[] {7, 1}).Count * 5;
			}
			totalScore += GetFives().Count * 5;
			foreach (Card card in Cards) {
				if (card.Face == Card.CardFace.Five) {
					// Holding a five oneself lowers the bonus, less so at Superlative.
					totalScore -= Intelligence == Intelligence.Superlative ? 2 : 4;
					break;
				}
			}
		}

		foreach (Card card in Cards) {
			if (card.Face == Card.CardFace.Jack) {
				if (Intelligence == Intelligence.Dull) {
					totalScore += 10;
				} else if (Intelligence == Intelligence.GoodEnough) {
					totalScore += 5;
				} else {
					++totalScore;
				}
			}
		}

		return totalScore;
	}

	// create arrays of indices (starting at 0) for every possible hand that a player could have on a
	// hand of size count, organized by the size of the hand
	// example: for a total of 5 cards:
	// { 
	//		{{0, 1}, {0, 2}, {0, 3}, {0, 4}, {1, 2}, {1, 3}, {1, 4}, {2, 3}, {2, 4}, {3, 4}, }, 
	//		{{0, 1, 2}, {0, 1, 3}, {0, 1, 4}, {0, 2, 3}, {0, 2, 4}, {0, 3, 4}, {1, 2, 3}, {1, 2, 4}, {1, 3, 4}, {2, 3, 4}, },
	//		{{0, 1, 2, 3}, {0, 1, 2, 4}, {0, 1, 3, 4}, {0, 2, 3, 4}, {1, 2, 3, 4}, },
	//		{{0, 1, 2, 3, 4}},
	// }
	static int[][][] CreateGroupsArr(int count) {
		int n = count;
		// Groups start at size two, so n cards give n-1 sizes; five cards give sizes 2 to 5.
		int numGroups = n - 1;
		int[][][] groups = new int[numGroups][][];
		for (int i = 0; i < numGroups; i++) {
			int handsize = i + 2;
			int numHands = Renratix.Util.MathUtilities.Binomial(count, handsize);
			groups[i] = new int[numHands][];
			groups[i][0] = new int[handsize];
			for (int j = 0; j < handsize; j++) {
				groups[i][0][j] = j;
			}
			for (int j = 1; j < numHands; j++) {
				int[] nextGroup = groups[i][j] = new int[handsize];
				for (int l = 0; l < handsize; l++) {
					nextGroup[l] = groups[i][j - 1][l];
				}
				int index = handsize - 1; // last index in array
				// Position index is at its maximum when it equals n-handsize+index; for n=5, size
				// 3 the last combination is {2,3,4}.
				while (nextGroup[index] == n - handsize + index) {
					index--;
				}
				nextGroup[index]++;
				// After bumping one position, later positions restart just above it, keeping
				// indices increasing and combinations lexicographic.
				for (int m = index + 1; m < handsize; m++) {
					nextGroup[m] = nextGroup[index] + m - index;
				}
			}
		}

		return groups;
	}

	List<List<CardList>> CreateGroups(CardList cards) {
		var groups = new List<List<CardList>>();
		if (cards.Count == 0) {
			return groups;
		}

		int[][][] indices = CreateGroupsArr(cards.Count);

		for (int i = 0; i < indices.Length; i++) {
			var newGroup = new List<CardList>();
			groups.Add(newGroup);
			for (int j = 0; j < indices[i].Length; j++) {
				var newCardList = new CardList();
				newGroup.Add(newCardList);
				for (int k = 0; k < indices[i][j].Length; k++) {
					newCardList.Add(cards[indices[i][j][k]]);
				}
			}
		}
		return groups;
	}

	/// <summary>
	/// Returns the possible combinations of cards held in this object and the starter card, if any, resulting in
	/// a hand of the specified size.
	/// </summary>
	/// <param name="handSize">The size of hand: 2, 3, 4, or 5.</param>
	public List<CardList> GetGroup(int handSize) {
		GenerateSetsAndCount();

		// we want to return an empty list when handSize - 2 >= sets.Count because of the following situation:
		// if we're looking at runs in our 6-card hand, we need to be able to try runs in each of the groups of 5-card hands
		// even though no cards in the 5-card hand could be in a run with the card we don't currently have
		if (handSize - 2 >= sets.Count) {
			return new List<CardList>(0);
		}

		return sets[handSize - 2];
	}
		
	public List<CardList> GetPairs() {
		var pairs = new List<CardList>();

		List<CardList> sublist = GetGroup(2);
		foreach (CardList cl in sublist) {
			// The face count must be exactly two, so a pair inside a triple or quad is left to the
			// larger scorer and not counted again.
			if (cl.IsPair() && cardCount[(int)cl[0].Face - 1] == 2) {
				pairs.Add(cl);
			}
		}

		return pairs;
	}

	public int GetNumberOfPairs() {
		return GetPairs().Count;
	}

	public List<CardList> GetTriples() {
		var triples = new List<CardList>();

		List<CardList> sublist = GetGroup(3);
		foreach (CardList cl in sublist) {
			if (cl.IsThreeOfAKind() && cardCount[(int)cl[0].Face - 1] == 3) {
				triples.Add(cl);
			}
		}

		return triples;
	}

	public int GetNumberOfTriples() {
		return GetTriples().Count;
	}

	public List<CardList> GetQuadruples() {
		var quadruples = new List<CardList>();

		List<CardList> sublist = GetGroup(4);
		foreach (CardList cl in sublist) {
			if (cl.IsFourOfAKind() && cardCount[(int)cl[0].Face - 1] == 4) {
				quadruples.Add(cl);
			}
		}

		return quadruples;
	}

	public int GetNumberOfQuadruples() {
		return GetQuadruples().Count;
	}

	public CardList GetFlush() {
		// The flush is judged on the held cards first; without them no flush exists even if the
		// starter matches.
		if (!Cards.IsFlush()) {
			return null;
		}

		CardList cl = new CardList(cards);
		if (starter != null) {
			cl.Add(starter);
		}

		bool isFourCardFlush = cl.IsFlush();
		if (isFourCardFlush) {
			return cl;
		}

		// A crib only scores a flush when the starter matches too; a hand may score its own cards
		// alone.
		if (IsCrib) {
			return null;
		} else {
			return cards;
		}
	}

	public int GetTotalRunsScore() {
		GenerateSetsAndCount();

		// find the first run of at least three consecutive faces; its score is its length
		// multiplied by the number of cards held of each face in the run.
		int runStart = int.MinValue;
		int runEnd = 0;
		// Scans faces ace to king for the first stretch of at least three held faces; a shorter
		// stretch is discarded and the scan continues.
		for (int i = 0; i < cardCount.Length; i++) {
			if (cardCount[i] > 0) {
				if (runStart < 0) {
					runStart = i;
				}
			} else if (runStart >= 0) {
				if (runStart <= i - 3) {
					runEnd = i - 1;
					break;
				}
				runStart = int.MinValue;
			}
		}
		// A run reaching the king never hits an empty face, so it ends at the last index.
		if (runStart >= 0 && runEnd == 0) {
			runEnd = cardCount.Length - 1;
		}
		if (runStart >= 0) {
			int runLen = runEnd - runStart + 1;
			if (runLen > 2) {
				int prod = 1;
				for (int i = runStart; i <= runEnd; i++) {
					prod *= cardCount[i];
				}
				// Multiplying the face counts gives one run per combination; 3-4-4-5 gives 1*2*1*3
				// = 6.
				return prod * runLen;
			}
		}
		return 0;
	}

	public List<CardList> GetRuns() {
		var runs = new List<CardList>();

		// a run must be at least three cards; only the longest runs found are returned
		for (int i = 5; i >= 3; i--) {
			List<CardList> sublist = GetGroup(i);
			foreach (CardList cl in sublist) {
				if (cl.IsRun()) {
					runs.Add(cl);
				}
			}
			if (runs.Count > 0) {
				break;
			}
		}

		return runs;
	}

	public List<CardList> GetConsecutives() {
		var runs = new List<CardList>();

		List<CardList> sublist = GetGroup(2);
		foreach (CardList cl in sublist) {
			if (cl.LengthOfRun() == 2) {
				runs.Add(cl);
			}
		}

		return runs;
	}

	public List<CardList> GetFifteens() {
		GenerateSetsAndCount();

		var fifteens = new List<CardList>();
		// Sizes run from 2 up to the largest group, so every combination is checked for fifteen.
		for (int i = 2; i < sets.Count + 2; i++) {
			List<CardList> sublist = GetGroup(i);
			foreach (CardList cl in sublist) {
				if (cl.IsFifteen()) {
					fifteens.Add(cl);
				}
			}
		}

		return fifteens;
	}

	public int GetNumberOfFifteens() {
		return GetFifteens().Count;
	}

	public List<CardList> GetFives() {
		var fives = new List<CardList>();

		List<CardList> sublist = GetGroup(2);
		foreach (CardList cl in sublist) {
			if (cl.IsFive()) {
				fives.Add(cl);
			}
		}

		return fives;
	}

	public List<CardList> GetCardsWithValues(int[] values) {
		var cl = new List<CardList>();

		List<CardList> sublist = GetGroup(values.Length);
		foreach (CardList list in sublist) {
			int i = 0;
			// A group is kept only if every card's value appears in values; i is set to
			// int.MaxValue to mark a miss.
			for (; i < list.Count; i++) {
				int val = list[i].Value;
				int j = 0;
				for (; j < values.Length; j++) {
					if (val == values[j]) {
						break;
					}
				}
				if (j == values.Length) {
					i = int.MaxValue;
					break;
				}
			}
			if (i < int.MaxValue) {
				cl.Add(list);
			}
		}

		return cl;
	}

	public Card GetNobs() {
		if (starter == null) {
			return null;
		}

		Card.CardSuit suit = starter.Suit;
		foreach (Card card in cards) {
			if (card.Suit == suit && card.Face == Card.CardFace.Jack) {
				return card;
			}
		}
		return null;
	}
}
