/*
 * Checks the cribbage rules on their own: hand and crib counting with a starter, the checks on the
 * newest cards of the play, and the computer's discard, play and avatar choices. Cards are built
 * from short text names by C and Cards, which PeggingTests also imports statically. Each test that
 * draws on UnityEngine.Random seeds it first, so every run picks the same cards.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

// The engine stand-in, Random and the notification center are global: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Cribbage.Tests
{
	public class RulesTests
	{
		// Cards written as in the start's names: rank then suit, e.g. "5H", "10D", "JS", "AC".
		internal static Card C(string name)
		{
			// The rank is every character but the last, so "10D" gives "10" and "AC" gives "A".
			string rank = name.Substring(0, name.Length - 1);
			// The four named ranks map to their faces, and any other rank is parsed as a number
			// and cast to CardFace. A rank that is neither named nor numeric throws from
			// int.Parse.
			Card.CardFace face = rank == "A" ? Card.CardFace.Ace : rank == "J" ? Card.CardFace.Jack
				: rank == "Q" ? Card.CardFace.Queen : rank == "K" ? Card.CardFace.King : (Card.CardFace)int.Parse(rank);
			// The suit letter's position in "HDSC" picks the suit. A letter not found there gives
			// -1, which falls to the discard arm and becomes a club.
			Card.CardSuit suit = "HDSC".IndexOf(name[name.Length - 1]) switch
			{
				0 => Card.CardSuit.Heart, 1 => Card.CardSuit.Diamond, 2 => Card.CardSuit.Spade, _ => Card.CardSuit.Club
			};
			return new Card(suit, face);
		}

		internal static CardList Cards(string names)
		{
			// Names are split on single spaces and keep the string's order, which the play checks
			// rely on. A double space yields an empty name, whose Substring(0, -1) in C throws.
			return new CardList(names.Split(' ').Select(C));
		}

		[Theory]
		[InlineData("5H 5D 5S JC", "5C", false, 29)]     // four fives and nobs
		[InlineData("7H 8H 9H 10H", "2C", false, 10)]    // 15 (7+8) + run of four + four-card flush
		[InlineData("7H 8H 9H 10H", "2C", true, 6)]      // a crib's flush needs the starter too
		[InlineData("7H 8H 9H 10H", "KH", true, 11)]     // five-card flush in the crib
		[InlineData("7H 7D 7S 2C", "KD", false, 6)]      // three of a kind
		[InlineData("3H 3D 4S 5C", "KD", false, 12)]     // double run (6) + pair (2) + 5+K and 3+3+4+5
		[InlineData("AH 2D 4S 6C", "9D", false, 4)]      // 6+9 and 2+4+9
		[InlineData("2H 4D 6S 8C", "10D", false, 0)]     // no score: 19 is not a hand
		public void CounterScoresHandOrCribWithStarter(string hand, string starter, bool isCrib, int expected)
		{
			Assert.Equal(expected, new CribbageCounter(Cards(hand), C(starter), isCrib).GetTotalScore());
		}

		[Fact]
		public void PlayChecksLookAtTheNewestCardsOfThePlay()
		{
			Assert.True(Cards("9H 6D").IsFifteen());
			Assert.True(Cards("KH QD 8S 3C").IsThirtyOne());
			Assert.True(Cards("2S 7H 7D").IsPair());
			// The same two sevens are no pair once a two lies between them.
			Assert.False(Cards("7H 2S 7D").IsPair());
			Assert.True(Cards("4H 4D 4S").IsThreeOfAKind());
			// K, 5, 3, 4: the newest three (5, 3, 4) form a run, and adding the king breaks it, so
			// the length is 3.
			Assert.Equal(3, Cards("KH 5D 3S 4C").LengthOfRun());
			Assert.Equal(4, Cards("5D 3S 6H 4C").LengthOfRun());
			// 5, 3, 4, 4: every newest group of three or four holds a repeated four, so no run
			// forms and the length falls to 1.
			Assert.Equal(1, Cards("5D 3S 4C 4H").LengthOfRun());
		}

		[Fact]
		public void StrongComputerKeepsItsFivesAndWeakOneStillDiscardsTwoOfItsCards()
		{
			// The fixed seed keeps the random parts of both discard choices the same on every run.
			UnityEngine.Random.InitState(7);
			CardList hand = Cards("5H 5D 5S JH KC 9D");
			CardList strong = DiscardDecider.ChooseDiscardByRemainingCards(hand, true, Intelligence.Superlative);
			Assert.Equal(2, strong.Count);
			Assert.DoesNotContain(strong, c => c.Face == Card.CardFace.Five);

			CardList weak = DiscardDecider.ChooseDiscardByRemainingCards(hand, false, Intelligence.Dimwit);
			// The weak choice is checked only for shape: two distinct cards, both taken from the
			// hand.
			Assert.Equal(2, weak.Distinct().Count());
			Assert.All(weak, c => Assert.Contains(c, hand));
		}

		[Theory]
		[InlineData(Intelligence.Superlative)]
		[InlineData(Intelligence.Dimwit)]
		public void ComputerPlaysOnlyCardsThatKeepTheCountAtOrUnder31(Intelligence level)
		{
			UnityEngine.Random.InitState(3);
			PlayDecider decider = new PlayDecider(level);
			// The second list totals 10 + 10 + 8 = 28, so the king (38) and the nine (37) pass 31
			// and only the three (31) fits.
			Card card = decider.ChooseCardToPlay(Cards("KS 9C 3D"), Cards("10H 10D 8S"), new CardList(), C("2C"));
			Assert.Equal(C("3D"), card);
			// With a five in place of the three, every card passes 31, and the decider returns
			// null instead of a card.
			Assert.Null(decider.ChooseCardToPlay(Cards("KS 9C 5D"), Cards("10H 10D 8S"), new CardList(), C("2C")));
		}

		[Theory]
		[InlineData(Intelligence.AboveAverage, new[] { 5, 6 })]     // Hard
		[InlineData(Intelligence.Superlative, new[] { 7, 8, 9 })]   // Master
		public void HardAndMasterDrawTheirOpponentsFromTheirOwnAvatars(Intelligence level, int[] avatars)
		{
			UnityEngine.Random.InitState(11);
			CribbageGame game = new CribbageGame(null);
			SortedSet<int> drawn = new SortedSet<int>();
			// Sixty draws with a fixed seed must reach every avatar of the level and none outside
			// it. SortedSet keeps them ascending for the array comparison.
			for (int i = 0; i < 60; i++)
			{
				drawn.Add(new ComputerPlayer(game, level).AvatarIndex);
			}
			Assert.Equal(avatars, drawn);
		}

		[Fact]
		public void StrongComputerTakesThirtyOneOverAnotherPlayableCard()
		{
			PlayDecider decider = new PlayDecider(Intelligence.Superlative);
			// 10 + 10 + 7 = 27, so the four makes 31, while the ace and the two would also fit.
			// The strong decider must prefer the four.
			Card card = decider.ChooseCardToPlay(Cards("AS 4D 2C"), Cards("10H 10D 7S"), new CardList(), C("KC"));
			Assert.Equal(C("4D"), card);
		}
	}
}
