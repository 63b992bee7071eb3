/*
 * Runs a cribbage game as a chain of nested phase objects: choosing the dealer, dealing,
 * discarding, cutting the starter, playing and counting, which repeat until game over. Assigning
 * the private Phase property stores the phase, posts PhaseChangedNotification and calls
 * BeginPhase, while ContinueGame calls ResumePhase on the stored phase. The public entry methods
 * check the current phase with AssertPhase and forward to it. Phases ask players to act and
 * schedule their next step through the shared ActionRunner, so a phase change happens on a later
 * queue run rather than inside the call. All phases read and write the game's players, deck, crib,
 * dealer index, starter card and player scores, and report results through NotificationCenter
 * dictionaries keyed by the constants below.
 */
using System;
using System.Collections.Generic;
using Renratix.Ui;
using Renratix.Util;
using UnityEngine;

/// <summary>
/// Serializable so a game in progress can be stored with its phase; actionQueue is marked
/// NonSerialized, so the ActionQueue setter has to supply a runner again before ContinueGame,
/// because every phase schedules work through it.
/// </summary>
[Serializable]
public class CribbageGame
{
	#region NSNotification Constants

	/// <summary>
	/// Keys into the userInfo dictionaries that go with the notifications this class posts.
	/// </summary>
	public const string PlayerKey = "player";
	public const string CardKey = "card";
	public const string CardsKey = "cards";

	/// <summary>
	/// Posted on every score change (count, his heels and each scoring event in the play), with the
	/// score type, the player, the claimed points and the points actually added.
	/// </summary>
	public const string PlayerScoresNotification = "PlayerScores";
	public const string PointsScoredKey = "PointsScored";
	/// <summary>
	/// Holds the points actually added to the score, which for a count can be lower than the
	/// claimed PointsScoredKey value after the over-claim penalty.
	/// </summary>
	public const string TruePointsScoredKey = "TruePointsScoredKey";
	public const string MaximumPointsKey = "MaximumPoints";

	/// <summary>
	/// PhaseChangedNotification comes from the Phase setter before BeginPhase runs;
	/// PhaseLoadedNotification comes from ContinueGame before ResumePhase runs.
	/// </summary>
	public const string PhaseChangedNotification = "CribbageGamePhasedChange";
	public const string PhaseLoadedNotification = "CribbageGamePhasedLoaded";
	public const string PhaseKey = "phase";

	#endregion

	#region ChooseDealerPhase

	public const string ChooseDealerPhasePlayerCutDeckNotification = "ChooseDealerPhasePlayerCutDeck";
	public const string ChooseDealerPhaseDeterminedDealerNotification = "ChooseDealerPhaseDeterminedDealer";
	public const string ChooseDealerPhaseTieNotification = "ChooseDealerPhaseTie";
	public const string ChooseDealerPhaseBeginNotification = "ChooseDealerPhaseBegin";

	/// <summary>
	/// Each player cuts one card in seat order starting at index 0; the lowest face deals, and a
	/// tie for lowest clears all cuts, reshuffles and starts the cutting over.
	/// </summary>
	[Serializable]
	class ChooseDealerPhase : IPhase
	{
		private CribbageGame game;
		/// <summary>
		/// Index into game.players of the player whose cut is awaited next.
		/// </summary>
		private int expectedPlayer;

		/// <summary>
		/// Card cut by each player, in the same order as game.players; a null slot means that
		/// player has not cut yet, which is how ResumePhase finds where to continue.
		/// </summary>
		private Card[] cutCards;

		public ChooseDealerPhase(CribbageGame game)
		{
			this.game = game;
			cutCards = new Card[game.players.Length];
		}

		#region IPhase

		public void BeginPhase()
		{
			expectedPlayer = 0;

			NotificationCenter.DefaultCenter.PostNotification(ChooseDealerPhaseBeginNotification, game);

			ProcessPlayer();
		}

		public void ResumePhase()
		{
			NotificationCenter.DefaultCenter.PostNotification(ChooseDealerPhaseBeginNotification, game);

			// The first empty slot is the next cutter. If every slot is filled, index 0 is used;
			// its slot is not null, so ProcessPlayer goes straight to choosing the dealer.
			expectedPlayer = Array.IndexOf(cutCards, null);
			if (expectedPlayer == -1)
			{
				expectedPlayer = 0;
			}

			ProcessPlayer();
		}

		#endregion

		#region GameMethods

		public bool PlayerCutDeck(Player player, Card cutCard)
		{
			int playerIndex = Array.IndexOf(game.players, player);
			// IndexOf gives -1 for a player not in the game, which never matches expectedPlayer,
			// so that case throws too.
			if (playerIndex != expectedPlayer)
			{
				throw new InvalidOperationException("Player " + player + 
				                                    " cutting deck, but player " + expectedPlayer + " should be.");
			}

			cutCards[playerIndex] = cutCard;
			game.deck.RemoveCard(cutCard);

			NotificationCenter.DefaultCenter.PostNotification(ChooseDealerPhasePlayerCutDeckNotification, game, 
			    new Dictionary<string, object>{
				    {PlayerKey, player},
				    {CardKey, cutCard},
			    });

			// Wraps to 0 after the last seat. With two players, player 1's cut gives (1 + 1) % 2 =
			// 0, and slot 0 is already filled, so ProcessPlayer then decides the dealer.
			expectedPlayer = (playerIndex + 1) % cutCards.Length;

			// Only queues the next step, so the method returns before the next player is asked to
			// cut.
			ProcessPlayer();

			return true;
		}

		public Card GetCardChosenByPlayer(Player player)
		{
			int playerIndex = Array.IndexOf(game.players, player);
			return cutCards[playerIndex];
		}

		/// <summary>
		/// Cutting goes in seat order from 0, so a filled slot at expectedPlayer means every player
		/// has cut. Both branches go through the action queue and run after the current call
		/// returns.
		/// </summary>
		void ProcessPlayer()
		{
			if (cutCards[expectedPlayer] == null)
			{
				// The lambda reads expectedPlayer when the action runs, not when it is queued.
				game.actionQueue.AddAction(
					new RunnableAction.DoAction(() => game.players[expectedPlayer].CutDeckToDetermineDealer()));
			}
			else
			{
				game.actionQueue.AddAction(new RunnableAction.DoAction(() => PickDealerBasedOnHighestCard()));
			}
		}

		/// <summary>
		/// Picks the player whose cut card has the lowest Face as dealer. Example: player 0 cuts a
		/// Seven and player 1 a Three; at i = 1 the Three is lower, so lowestCard becomes the Three
		/// and dealer becomes 1.
		/// </summary>
		void PickDealerBasedOnHighestCard()
		{
			Card lowestCard = cutCards[0];
			// Counts how many cuts share the current lowest face and resets to 1 whenever a lower
			// card turns up, so only ties for lowest matter: Three, Seven, Seven leaves it at 1.
			int equalCards = 1;
			int dealer = 0;
			
			for (int i = 1; i < cutCards.Length; i++)
			{
				Card card = cutCards[i];
				if (card.Face < lowestCard.Face)
				{
					lowestCard = card;
					equalCards = 1;
					dealer = i;
				}
				else if (card.Face == lowestCard.Face)
				{
					equalCards++;
				}
			}
			
			// Check for a tie.
			if (equalCards > 1)
			{
				// Emptying every slot makes ProcessPlayer and ResumePhase treat the players as not
				// having cut.
				Array.Clear(cutCards, 0, cutCards.Length);
				game.deck.Reshuffle();
				NotificationCenter.DefaultCenter.PostNotification(ChooseDealerPhaseTieNotification, game);

				// expectedPlayer is still the index whose filled slot led here, so that player
				// cuts first in the new round.
				game.actionQueue.AddAction(new RunnableAction.DoAction(() => game.players[expectedPlayer].CutDeckToDetermineDealer()));
			}
			else
			{
				// Set before the deal phase is queued; DealPhase and the later phases all read it.
				game.dealerIndex = dealer;
				NotificationCenter.DefaultCenter.PostNotification(ChooseDealerPhaseDeterminedDealerNotification, game, 
				    new Dictionary<string, object>{
					    {PlayerKey, game.players[dealer] },
				    });

				game.actionQueue.AddAction(new RunnableAction.DoAction(() => game.Phase = new DealPhase(game)));
			}
		}

		#endregion
	}

	#endregion

	#region CountPhase

	public const string PlayerStartsCountingNotification = "PlayerStartsCountingNotification";
	public const string PlayerCountsNotification = "PlayerCountsNotification";
	public const string PlayersFinishedCountingNotification = "PlayersFinishedCountingNotification";

	public const string IsCribKey = "IsCribKey";
	
	/// <summary>
	/// Counts the hands one player at a time, starting left of the dealer, with the dealer's hand
	/// last and then the crib, which the dealer also counts. After the crib the deal passes to the
	/// next seat and a new DealPhase begins. Each step waits for the score animation to finish
	/// before moving on.
	/// </summary>
	[Serializable]
	class CountPhase : IPhase
	{
		private CribbageGame game;
		/// <summary>
		/// Not stored with the game; BeginPhase and ResumePhase both make a new one.
		/// </summary>
		[NonSerialized]
		private CribbageCounter counter;
		private int currentPlayerIndex;
		/// <summary>
		/// True once that player's hand count is settled. For the dealer a true entry means the
		/// pending count is the crib. Null means BeginPhase never ran, so ResumePhase starts from
		/// the beginning.
		/// </summary>
		private bool[] playersFinishedCountingHand;

		public CountPhase(CribbageGame game)
		{
			this.game = game;
		}

		#region IPhase

		public void BeginPhase()
		{
			counter = new CribbageCounter();
			// The player after the dealer counts first: with two players and dealer 1, that is (1
			// + 1) % 2 = 0.
			currentPlayerIndex = (game.dealerIndex + 1) % game.players.Length;
			playersFinishedCountingHand = new bool[game.players.Length];

			game.ActionQueue.AddAction(new RunnableAction.DoAction(() => PlayerCountHand(false)));
		}

		public void ResumePhase()
		{
			if (playersFinishedCountingHand == null)
			{
				BeginPhase();
			}
			else
			{
				counter = new CribbageCounter();
				// All hands have been counted only when the crib is what remains, and
				// currentPlayerIndex is then the dealer.
				bool bCrib = Array.TrueForAll(playersFinishedCountingHand, (t) => t);

				// Called directly here, while BeginPhase queues the same call.
				PlayerCountHand(bCrib);
			}
		}

		#endregion

		private void PlayerCountHand(bool isCrib)
		{
			NotificationCenter.DefaultCenter.PostNotification(PlayerStartsCountingNotification, game, 
			    new Dictionary<string, object>{
				    {PlayerKey, game.players[currentPlayerIndex]},
				    {IsCribKey, isCrib},
			    });

			// The player counts either the crib or their own hand against the starter and is
			// expected to report back through PlayerCounts.
			game.actionQueue.AddAction(new RunnableAction.DoAction(() => game.players[currentPlayerIndex].CountCards(
				isCrib ? game.crib : game.players[currentPlayerIndex].Hand, game.starterCard, isCrib)));
		}

		public bool PlayerCounts(Player player, CardList cards, int score, bool isAuto)
		{
			if (Array.IndexOf(game.players, player) != currentPlayerIndex)
			{
				Debug.Log("Player " + player + " tried to count when it wasn't their turn.");
				return false;
			}

			counter.Cards = cards;
			counter.Starter = game.starterCard;
			// The crib flag is taken from the phase state, not from the caller: it is true only
			// when the counting player has already counted their hand, which is the dealer
			// counting the crib.
			counter.IsCrib = playersFinishedCountingHand[currentPlayerIndex];
			int maxScore = counter.GetTotalScore();
			int trueScore = score;
			// Over-claiming is penalised by the excess: a maximum of 8 claimed as 10 scores 8 - 2
			// = 6, and a claim of 20 gives -4, which the next branch turns into 0. Claiming less
			// than the maximum keeps the claimed value.
			if (score > maxScore)
			{
				Debug.Log("Player " + player + " tried to count " + score + " with " + cards + " and starter " +
				          game.starterCard + ", which was better than the best possible score " + maxScore);

				trueScore = maxScore - (score - maxScore);
			}

			// A count never lowers a score; zero or negative points add nothing and are reported
			// as 0.
			if (trueScore > 0)
			{
				player.Score += trueScore;
			}
			else
			{
				trueScore = 0;
			}

			if (player is HumanPlayer)
			{
				Stats.Instance.RecordStatsForHandOver(player.Score, player.PreviousScore, trueScore);
			}

			// Advancing to the next count waits for this animation-complete notification;
			// MoveToNextPlayerAfterAnimation unregisters itself once it has handled a count.
			NotificationCenter.DefaultCenter.AddObserver(MoveToNextPlayerAfterAnimation, 
			    "GameAnimationsPlayerScoreAnimationComplete");

			var allCards = new CardList(cards);
			allCards.Add(game.starterCard);

			ScoreType scoreType = ScoreType.Count;

			if (isAuto)
			{
				scoreType = ScoreType.AutoCount;
			}

			// The same dictionary goes with both notifications: PointsScoredKey is the claim,
			// MaximumPointsKey the best possible score, TruePointsScoredKey the points added.
			var userInfo = new Dictionary<string, object>
			{
				{ ScoreTypeKey, scoreType },
				{ PlayerKey, player },
				{ PointsScoredKey, score },
				{ MaximumPointsKey, maxScore },
				{ CardsKey, allCards },
				{ IsCribKey, counter.IsCrib },
				{ TruePointsScoredKey, trueScore }
			};

			NotificationCenter.DefaultCenter.PostNotification(PlayerCountsNotification, game, userInfo);
			NotificationCenter.DefaultCenter.PostNotification(PlayerScoresNotification, game, userInfo);

			return true;
		}

		private void MoveToNextPlayerAfterAnimation(Renratix.Util.Notification note)
		{
			// Animations for other score types, such as his heels, are ignored and the observer
			// stays registered for the count animation.
			if (((ScoreType)note.UserInfo[ScoreTypeKey] != ScoreType.Count &&
				 (ScoreType)note.UserInfo[ScoreTypeKey] != ScoreType.AutoCount))
			{
				return;
			}

			// Removed before the next count registers again in PlayerCounts, so one animation
			// advances the count only once.
			NotificationCenter.DefaultCenter.RemoveObserver(this, "GameAnimationsPlayerScoreAnimationComplete");

			game.actionQueue.AddAction(new RunnableAction.DoAction(() =>
			{
				// Check for game over.
				if (game.IsGameOverAfterPlayerScores(currentPlayerIndex))
				{
					game.Phase = new GameOverPhase(game, game.players[currentPlayerIndex]);
					return;
				}
				
				// A true flag here means this count was the dealer's crib: the hand is over, the
				// deal moves to the next seat, and crib and starter are cleared for the new deal.
				if (playersFinishedCountingHand[currentPlayerIndex])
				{
					NotificationCenter.DefaultCenter.PostNotification(PlayersFinishedCountingNotification, game);

					// With two players the dealer alternates 0, 1, 0 and so on.
					game.dealerIndex = (game.dealerIndex + 1) % game.players.Length;
					game.crib = null;
					game.starterCard = null;

					game.Phase = new DealPhase(game);
				}
				else
				{
					playersFinishedCountingHand[currentPlayerIndex] = true;

					// The dealer counts last; after their hand the same index counts the crib,
					// otherwise the next seat counts its hand.
					if (currentPlayerIndex == game.dealerIndex)
					{
						PlayerCountHand(true);
					}
					else
					{
						currentPlayerIndex = (currentPlayerIndex + 1) % game.players.Length;
						PlayerCountHand(false);
					}
				}
			}));
		}
	}

	#endregion

	#region CutPhase

	public const string CutPhaseBeginNotification = "CutPhaseBeginNotification";
	public const string StarterCardDeterminedNotification = "CribbageGameStarterCardDetermined";
	public const string HisHeelsNotification = "CribbageGameHisHeels";

	/// <summary>
	/// The player after the dealer cuts the starter card. A Jack gives the dealer 2 points for his
	/// heels, which can end the game; otherwise play begins.
	/// </summary>
	[Serializable]
	class CutPhase : IPhase
	{
		private CribbageGame game;

		public CutPhase(CribbageGame game)
		{
			this.game = game;
		}

		#region IPhase

		public void BeginPhase()
		{
			NotificationCenter.DefaultCenter.PostNotification(CutPhaseBeginNotification, game);

			// The cutter is called directly, not through the action queue, and is expected to
			// report the card with FinishCutDeckToDetermineStartCard.
			game.players[(1 + game.dealerIndex) % game.players.Length].CutDeckToDetermineStartCard();
		}

		public void ResumePhase()
		{
			// A null starter means the cut has not happened; otherwise resuming repeats the steps
			// after the cut with the stored card.
			if (game.starterCard == null)
			{
				BeginPhase();
			}
			else
			{
				AfterStarterCardDetermined(game.starterCard);
			}
		}
		#endregion
		#region GameMethods

		public bool DeterminedStartCard(Card card)
		{
			game.starterCard = card;
			game.deck.RemoveCard(card);

			NotificationCenter.DefaultCenter.PostNotification(StarterCardDeterminedNotification, game, 
			    new Dictionary<string, object>{{CardKey, card}});

			return AfterStarterCardDetermined(card);
		}

		private bool AfterStarterCardDetermined(Card card)
		{
			// Check for a Jack. If exists, award points to dealer.
			if (card.Face == Card.CardFace.Jack)
			{
				// If the dealer is the computer, unlock the achievement
				if (game.players[1 - game.dealerIndex] is HumanPlayer)
				{
					AchievementsManager.UnlockAchievement("HIS_HEELS_ACHIEVEMENT_ID");
				}

				NotificationCenter.DefaultCenter.PostNotification(HisHeelsNotification, game);
				// His heels always goes to the dealer, whoever cut.
				game.players[game.dealerIndex].Score += 2;
				NotificationCenter.DefaultCenter.PostNotification(PlayerScoresNotification, game, 
				    new Dictionary<string, object>{
					    {ScoreTypeKey, ScoreType.Heels},
					    {PlayerKey, game.players[game.dealerIndex]},
					    {PointsScoredKey, 2},
					    {TruePointsScoredKey, 2},
				    });

				// Check for game over.
				if (game.IsGameOverAfterPlayerScores(game.dealerIndex))
				{
					// On a win the game-over phase is queued in place of the play phase, and the
					// method still returns true.
					game.actionQueue.AddAction(new RunnableAction.DoAction(
						() => game.Phase = new GameOverPhase(game, game.players[game.dealerIndex])));
					return true;
				}
			}
			
			game.actionQueue.AddAction(new RunnableAction.DoAction(() => game.Phase = new PlayPhase(game)));
			return true;
		}
		#endregion
	}

	#endregion

	#region DealPhase

	public const string DealPhaseCardsDealtNotification = "DealPhaseCardsDealt";

	/// <summary>
	/// Gives each player six cards from a freshly shuffled deck, then queues the discard phase.
	/// </summary>
	[Serializable]
	class DealPhase : IPhase
	{
		private CribbageGame game;
		private const int CardsPerPlayer = 6;

		public DealPhase(CribbageGame game)
		{
			this.game = game;
		}

		/// <summary>
		/// Parses two characters per card, face then suit: '2'..'9', 'A', '0' for ten, 'J', 'Q',
		/// 'K', and suits 'C', 'H', 'S', 'D'. A pair with an unknown character is skipped and a
		/// trailing odd character is ignored; null gives an empty list. Example: "AS0H" is the Ace
		/// of Spades and the Ten of Hearts.
		/// </summary>
		static CardList CardsFromString(string cardString)
		{
			CardList ret = new CardList();

			if (null == cardString)
			{
				return ret;
			}

			for (int i = 0; i < cardString.Length / 2; i++)
			{
				char faceChar = cardString[i * 2];
				char suitChar = cardString[(i * 2) + 1];
				Card.CardFace face;
				if (faceChar >= '2' && faceChar <= '9')
				{
					// Digit minus '0' gives 2..9, which the cast treats as the CardFace with that
					// numeric value.
					face = (Card.CardFace)(faceChar - '0');
				}
				else
				{
					switch (faceChar)
					{
						case 'A':
							face = Card.CardFace.Ace;
							break;
						case '0':
							face = Card.CardFace.Ten;
							break;
						case 'J':
							face = Card.CardFace.Jack;
							break;
						case 'Q':
							face = Card.CardFace.Queen;
							break;
						case 'K':
							face = Card.CardFace.King;
							break;
						default:
							// continue skips this whole pair and goes on to the next one.
							continue;
					}
				}

				Card.CardSuit suit;
				switch (suitChar)
				{
					case 'C':
						suit = Card.CardSuit.Club;
						break;
					case 'H':
						suit = Card.CardSuit.Heart;
						break;
					case 'S':
						suit = Card.CardSuit.Spade;
						break;
					case 'D':
						suit = Card.CardSuit.Diamond;
						break;
					default:
						continue;
				}

				ret.Add(new Card(suit, face));
			}

			return ret;
		}

		/// <summary>
		/// Only when both strings parse to exactly six cards are they dealt to players 0 and 1 and
		/// taken out of the deck; otherwise nothing changes and false comes back.
		/// </summary>
		bool OverrideDeal()
		{
			CardList userDeal = CardsFromString(HumanOverride);
			CardList computerDeal = CardsFromString(ComputerOverride);

			if (userDeal.Count == CardsPerPlayer && computerDeal.Count == CardsPerPlayer)
			{
				game.players[0].Hand.Clear();
				game.players[1].Hand.Clear();

				game.players[0].Hand.AddRange(userDeal);
				game.players[1].Hand.AddRange(computerDeal);

				foreach (Card c in userDeal)
				{
					game.deck.RemoveCard(c);
				}

				foreach (Card c in computerDeal)
				{
					game.deck.RemoveCard(c);
				}

				return true;
			}

			return false;
		}

		private string HumanOverride;
		private string ComputerOverride;

		#region IPhase

		public void BeginPhase()
		{
			// ResumePhase calls BeginPhase, so a resumed deal also adds a round and deals new
			// hands.
			game.round++;

			// The override cards are removed from this shuffled deck; the normal deal loop
			// shuffles again on each attempt.
			game.deck.Reshuffle();

			if (!OverrideDeal())
			{
				bool bGoodDeal;
				int retries = 0;
				// At most six attempts: the first plus up to five more, since retries++ < 5 is
				// true for 0..4. A player whose DoesntReallyWantTheseCards returns true ends that
				// attempt, and after the sixth the last deal is kept.
				do
				{
					game.deck.Reshuffle();
					bGoodDeal = true;
					// Deal.
					foreach (Player player in game.players)
					{
						player.Hand.Clear();
						player.Hand.AddRange(game.deck.Draw(CardsPerPlayer));

						if (player.DoesntReallyWantTheseCards())
						{
							bGoodDeal = false;
							break;
						}
					}

					if (bGoodDeal)
					{
						break;
					}
				} while (retries++ < 5);
			}

			NotificationCenter.DefaultCenter.PostNotification(DealPhaseCardsDealtNotification, game);

			game.actionQueue.AddAction(new RunnableAction.DoAction(() => game.Phase = new DiscardPhase(game)));
		}

		public void ResumePhase()
		{
			BeginPhase();
		}
		#endregion
	}

	#endregion

	#region DiscardPhase

	public const string DiscardPhaseWillBeginNotification = "CribbageGameDiscardPhaseWillBegin";
	public const string CardsDiscardNotification = "CribbageGameCardsDiscarded";
	public const string DiscardPhaseEnding = "DiscardPhaseEnding";

	/// <summary>
	/// Each player discards two cards into the crib. When every slot is filled, the crib is built
	/// and the cut phase follows.
	/// </summary>
	[Serializable]
	class DiscardPhase : IPhase
	{
		private CribbageGame game;
		/// <summary>
		/// Player i's two discards go in slots 2i and 2i + 1, so player 1 uses slots 2 and 3. An
		/// empty first slot means that player has not discarded.
		/// </summary>
		private Card[] discardedCards;
		private const int CardsPerPlayer = 2;

		public DiscardPhase(CribbageGame game)
		{
			this.game = game;
			discardedCards = new Card[CardsPerPlayer * game.players.Length];
		}

		#region IPhase

		public void BeginPhase()
		{
			NotificationCenter.DefaultCenter.PostNotification(DiscardPhaseWillBeginNotification, game);

			foreach (Player player in game.players)
			{
				player.Hand.Sort();

				player.DiscardToCrib();
			}
		}

		public void ResumePhase()
		{
			NotificationCenter.DefaultCenter.PostNotification(DiscardPhaseWillBeginNotification, game);

			int playerIndex = 0;
			foreach (Player player in game.players)
			{
				// Only players whose discard slots are still empty are asked again.
				if (discardedCards[playerIndex * CardsPerPlayer] == null)
				{
					player.DiscardToCrib();
				}

				playerIndex++;
			}
		}

		#endregion

		public bool DiscardToCrib(Player player, List<Card> cardsToDiscard)
		{
			if (cardsToDiscard.Count != CardsPerPlayer)
			{
				Debug.Log("Players must discard " + CardsPerPlayer + " cards, got " + cardsToDiscard.Count + " from " + player);
				return false;
			}

			int playerIndex = Array.IndexOf(game.players, player);
			if (playerIndex < 0)
			{
				Debug.Log("Player not in game cannot discard cards (" + player + ")");
				return false;
			}

			// Checks run in order: card count, membership in the game, a single discard per
			// player, then each card must come out of the hand.
			int discardedCardsIndex = CardsPerPlayer * (playerIndex);
			if (discardedCards[discardedCardsIndex] != null)
			{
				Debug.Log("Players can only discard once. " + player + " tried to discard " + cardsToDiscard +
					" but had previously discarded " + discardedCards[discardedCardsIndex]);
				return false;
			}

			int count = 0;
			foreach (Card card in cardsToDiscard)
			{
				if (!player.Hand.Remove(card))
				{
					Debug.Log("Players must discard cards from their hands. (but " + card + " isn't in " + 
						player.Hand + " for player " + player + ")");
					return false;
				}

				discardedCards[discardedCardsIndex + count++] = card;
			}

			NotificationCenter.DefaultCenter.PostNotification(CardsDiscardNotification, game, 
			    new Dictionary<string, object>{{PlayerKey, player}, {CardsKey, new CardList(cardsToDiscard)}});

			// No empty slot left means every player has discarded. Two nested queued actions make
			// DiscardPhaseEnding go out and its queued work run before the crib is built and the
			// phase changes.
			if (Array.IndexOf(discardedCards, null) < 0)
			{
				game.actionQueue.AddAction(new RunnableAction.DoAction(() =>
				{
					NotificationCenter.DefaultCenter.PostNotification(DiscardPhaseEnding, game);
					game.actionQueue.AddAction(new RunnableAction.DoAction(() =>
					{
						// The crib holds the discards in seat order.
						game.crib = new CardList(discardedCards);
						game.Phase = new CutPhase(game);
					}));
				}));
			}
			
			return true;
		}
	}


	#endregion

	#region GameOverPhase

	public const string GameOverNotification = "CribbageGameOver";
	public const string WinnerKey = "winner";
	public const string LoserKey = "loser";
	public const string WinStateKey = "winState";

	public enum WinState
	{
		NormalWin,
		SkunkWin,
		DoubleSkunkWin,
		NormalLoss,
		SkunkLoss,
		DoubleSkunkLoss
	}

	[Serializable]
	class GameOverPhase : IPhase
	{
		private CribbageGame game;
		private Player winner;
		private Player loser;
		private WinState winState;

		public GameOverPhase(CribbageGame game, Player winner)
		{
			this.game = game;
			this.winner = winner;
			// The other seat of a two-player game.
			loser = game.players[1 - Array.IndexOf(game.players, winner)];

			bool human = winner is HumanPlayer;
			// The loser's score sets the margin: at most 60 is a double skunk, 61 to 90 a skunk,
			// above 90 a normal result. The result is named for the human side, so a computer win
			// with the loser on 75 gives SkunkLoss.
			if (loser.Score <= 60)
			{
				winState = human
					? WinState.DoubleSkunkWin
					: WinState.DoubleSkunkLoss;
			}
			else if (loser.Score <= 90)
			{
				winState = human
					? WinState.SkunkWin
					: WinState.SkunkLoss;
			}
			else 
			{
				winState = human
					? WinState.NormalWin
					: WinState.NormalLoss;
			}
		}

		#region IPhase

		public void BeginPhase()
		{
			// humanScore stays 0 when no HumanPlayer is present; opponentScore becomes the highest
			// score among the players who did not win.
			int humanScore = 0;
			int opponentScore = 0;

			foreach (Player player in game.players)
			{
				if (player is HumanPlayer)
				{
					humanScore = player.Score;
				}

				if (player != winner)
				{
					opponentScore = Math.Max(opponentScore, player.Score);
				}
			}

			// Stats are written only in BeginPhase; ResumePhase just posts the game-over
			// notification again.
			Stats.Instance.RecordStatsForGameOver(winner, humanScore, opponentScore, winState, 
				game.GameStartTime, game.Round, false);
			DoGameOver();
		}

		private void DoGameOver()
		{
			NotificationCenter.DefaultCenter.PostNotification(GameOverNotification, game, 
			    new Dictionary<string, object>
			    {
				    {WinnerKey, winner},
				    {LoserKey, loser},
				    {WinStateKey, winState},
			    });
		}

		public void ResumePhase()
		{
			DoGameOver();
		}

		#endregion
	}

	#endregion

	#region Properties

	/// <summary>
	/// Seat order here sets turn order and the meaning of every player index, including
	/// dealerIndex.
	/// </summary>
	public Player[] players {get; private set;}
	
	public Deck deck {get; private set;}
	public CardList crib {get; private set;}
	/// <summary>
	/// -1 from BeginGame until the dealer is chosen.
	/// </summary>
	public int dealerIndex{get; private set;}
	public Card starterCard {get; private set;}

	/// <summary>
	/// Increased by each DealPhase.BeginPhase and by RoundBegan.
	/// </summary>
	private int round;
	public int Round { get { return round; } }

	private DateTime startTime;
	public DateTime GameStartTime { get { return startTime; } }

	[NonSerialized]
	private ActionRunner actionQueue;
	public ActionRunner ActionQueue
	{
		get
		{
			return actionQueue;
		}
		set
		{
			actionQueue = value;
		}
	}

	#endregion
	#region Constructor
	
	/// <summary>
	/// Only stores the runner; BeginGame must come before any other call, since players and phase
	/// are unset until then.
	/// </summary>
	public CribbageGame(ActionRunner queue)
	{
		this.actionQueue = queue;
	}
	#endregion

    #region IGame

    /// <summary>
    /// Increases the same counter that DealPhase.BeginPhase increases.
    /// </summary>
    public void RoundBegan()
    {
        round++;
    }
	#endregion

	#region Phase
	
	/* Represents one phase of the game, such as choosing the dealer, dealing,
	 * discarding, cutting, playing the cards, counting or game over.
	 */ 
	private interface IPhase
	{
		void BeginPhase();
		void ResumePhase();
	}
	
	private IPhase phase;
	/// <summary>
	/// BeginPhase runs inside the setter, after the change notification, so observers learn of the
	/// new phase before its first notifications.
	/// </summary>
	private IPhase Phase {
		set 
		{ 
			phase = value;
			NotificationCenter.DefaultCenter.PostNotification(PhaseChangedNotification, 
                this, new Dictionary<string, object> { { PhaseKey, value } });
			
			phase.BeginPhase(); 
		}
		
		get {return phase;}
	}
	
	/// <summary>
	/// Returns the current phase cast to T, or throws with the phase and the play settings when an
	/// entry method is called in the wrong phase.
	/// </summary>
	private T AssertPhase<T>() where T : IPhase
	{
		if (phase is T)
		{
			return (T)this.phase;
		}

		throw new InvalidOperationException("This method cannot be called in the current phase (" + phase + 
			"). Play style: " + (Settings.TapStyleIsDrag ? "drag" : "tap") + ", game speed: " + Settings.GameSpeed);
	}
	#endregion
	#region BeginGame

	/// <summary>
	/// Resets the deck, dealer and round for these players, stamps the start time in UTC and starts
	/// choosing the dealer.
	/// </summary>
	public void BeginGame(params Player[] playersInGame)
	{
		players = playersInGame;
		
		deck = new Deck();

		dealerIndex = -1;
		round = 0;

		startTime = DateTime.UtcNow;

		Phase = new ChooseDealerPhase(this);
	}

	/// <summary>
	/// Resumes the stored phase without running its BeginPhase; phase and ActionQueue must already
	/// be set.
	/// </summary>
	public void ContinueGame()
	{
		NotificationCenter.DefaultCenter.PostNotification(PhaseLoadedNotification, 
		    this, new Dictionary<string, object> { { PhaseKey, phase } });
		
		phase.ResumePhase();
	}
	#endregion
	#region Game over

	/// <summary>
	/// 121 points wins.
	/// </summary>
	private bool IsGameOverAfterPlayerScores(int playerIndex)
	{
		return players[playerIndex].Score >= 121;
	}

	public bool IsEnding()
	{
		for (int i = 0; i < players.Length; i++)
		{
			if (IsGameOverAfterPlayerScores(i))
			{
				return true;
			}
		}

		return false;
	}
	#endregion
	#region ChooseDealerPhase
	
	/** Called after a player has finished cutting the deck for dealer. **/
	public bool FinishCutDeckToDetermineDealer(Player player, Card cutCard)
	{
		var phase = AssertPhase<ChooseDealerPhase>();
        return phase.PlayerCutDeck(player, cutCard);
	}

	/// <summary>
	/// Gives null outside dealer choice instead of throwing.
	/// </summary>
	public Card GetCutCardChosenByPlayer(Player player)
	{
		if (phase is ChooseDealerPhase)
		{
            var dealerPhase = AssertPhase<ChooseDealerPhase>();
            return dealerPhase.GetCardChosenByPlayer(player);
		}
		return null;
	}
	#endregion
	#region CountPhase
	/** Called when a player has determined their hand is worth score. A score above the best
	 *  possible score for the hand is penalised by the excess.
	 *  
	 *  Returns false if it isn't the player's turn to count.
	 **/
	public bool PlayerCounts(Player player, CardList cards, int score, bool isAuto)
	{
		var phase = AssertPhase<CountPhase>();
        return phase.PlayerCounts(player, cards, score, isAuto);
	}
	public bool IsCounting()
	{
		return phase is CountPhase;
	}
	#endregion
	#region CutPhase
	/** Used to let the computer tell the game what the starter card is. The human presses the
	 *  button on the deck. **/
	public bool FinishCutDeckToDetermineStartCard(Card card)
	{
         var phase = AssertPhase<CutPhase>();
         return phase.DeterminedStartCard(card);
	}
	#endregion
	#region DiscardPhase
	/** Discards the cardsToDiscard from player's hand and adds them to the crib. Each player must call
	 *  this and discard two cards. **/
	public bool DiscardToCrib(Player player, List<Card> cardsToDiscard)
	{
        var phase = AssertPhase<DiscardPhase>();
        return phase.DiscardToCrib(player, cardsToDiscard); 
	}
	public bool IsDiscarding()
	{
		return phase is DiscardPhase;
	}
	#endregion
	#region GameOver
	public bool IsGameOver()
	{
		return phase is GameOverPhase;
	}
	#endregion
	#region PlayingPhase

    #region NSNotification Constants

	public const string StartPlayPhaseNotification = "StartPlayPhase";
	public const string EndPlayPhaseNotification = "EndPlayPhase";
	public const string PlayCardNotification = "PlayCard";
	public const string AfterPlayCardNotification = "AfterPlayCard";
	public const string CalledGoNotification = "CallGo";
	public const string NewPlayStartedNotification = "NewPlayStarted";

    public const string CurrentPlayCardsKey = "current play";
    public const string CardsPlayedForEachPlayerKey = "each players cards";

    #endregion

	public enum ScoreType
	{
		FourOfAKind,
		ThreeOfAKind,
		Pair,
		Run,
		Fifteen,
		ThirtyOne,
		Go,
		LastCard,
		Nobs,
		Heels,
		Count,
		AutoCount,
		Flush
	}

	public const string ScoreTypeKey = "type";

	public bool PlayerPlayedCard(Player player, Card card)
	{
		var phase = AssertPhase<PlayPhase>();
		return phase.PlayerPlayedCard(player, card);
	}

	public bool PlayerCallsGo(Player player)
	{
		var phase = AssertPhase<PlayPhase>();
		return phase.PlayerCallsGo(player);
	}

	public Player GetPlayerThatPlayedCard(Card playedCard)
	{
		var phase = AssertPhase<PlayPhase>();
		return phase.GetPlayerThatPlayedCard(playedCard);
	}

	public CardList GetCurrentPlay()
	{
		var phase = AssertPhase<PlayPhase>();
		return phase.GetCurrentPlay();
	}

	public CardList GetAllPlayedCards()
	{
		var phase = AssertPhase<PlayPhase>();
		return phase.GetAllPlayedCards();
	}

	public bool IsPlaying()
	{
		return phase is PlayPhase;
	}

	/// <summary>
	/// The play: starting with the player after the dealer, players alternate cards while the
	/// running total stays at or under 31. Pairs, runs, fifteen and thirty-one score as they
	/// happen, then go and last card. A new play starts when both players are stuck or after 31,
	/// and when no cards remain the played cards go back to the hands and counting begins.
	/// </summary>
	[Serializable]
	class PlayPhase : IPhase
	{
		private CribbageGame game;
		/// <summary>
		/// Starts at the dealer; BeginNewPlay advances one seat before anyone plays, so the first
		/// card comes from the player after the dealer.
		/// </summary>
		private int currentPlayerIndex;
		/// <summary>
		/// Set by the first BeginNewPlay; ResumePhase uses it to decide between prompting the
		/// current player and starting a play.
		/// </summary>
		private bool playBegan;
		/// <summary>
		/// True when the current play reached 31, which stops a go or last-card point being added
		/// on top.
		/// </summary>
		private bool scoredThirtyOne;
		private int lastPlayerThatPlayedACard;
		private bool[] playersCalledGo; 
		/// <summary>
		/// Cards of the current play only, cleared by BeginNewPlay; allPlayedCards and
		/// playedCardsForEachPlayer keep the whole phase, and the per-player lists go back to the
		/// hands for counting.
		/// </summary>
		private CardList currentPlayCards;
		private CardList allPlayedCards;
		private CardList[] playedCardsForEachPlayer;
		public PlayPhase(CribbageGame game)
		{
			this.game = game;

			playBegan = false;
			currentPlayerIndex = game.dealerIndex;

			playersCalledGo = new bool[game.players.Length];
			currentPlayCards = new CardList();
			allPlayedCards = new CardList();
			playedCardsForEachPlayer = new CardList[game.players.Length];
			for (int i = 0; i < playedCardsForEachPlayer.Length; i++)
			{
				playedCardsForEachPlayer[i] = new CardList();
			}
		}

		#region IPhase

		public void BeginPhase()
		{
			NotificationCenter.DefaultCenter.PostNotification(StartPlayPhaseNotification, game, null);

			BeginNewPlay();
		}

		public void ResumePhase()
		{
			NotificationCenter.DefaultCenter.PostNotification(StartPlayPhaseNotification, game, null);

			if (playBegan)
			{
				TellPlayerToPlay();
			}
			else
			{
				BeginNewPlay();
			}
		}
		#endregion
		#region GameMethods

		public bool PlayerPlayedCard(Player player, Card card)
		{
			if (Array.IndexOf(game.players, player) != currentPlayerIndex)
			{
				Debug.Log("Player " + player + " tried to play " + card + " when it wasn't their turn.");
				return false;
			}
			
			if (card == null) 
			{
				Debug.Log("Player " + player + " tried to play a null card. To call go, call PlayerCalledGo.");
				return false;
			}

			// Example: a running total of 25 and a card worth 7 would make 32, so the card is
			// refused and false comes back.
			if (card.Value + currentPlayCards.GetTotalValue() > 31)
			{
				Debug.Log("Player " + player + " tried to play " + card + ", but the current play will be greater than " 
				          + 31 + "! " + currentPlayCards.GetTotalValue());
				return false;
			}
			
			if (!player.Hand.Remove(card))
			{
				Debug.Log("Players must play cards from their hands. (but " + card + " isn't in " + 
					player.Hand + " for player " + player + ")");
				return false;
			}
			
			lastPlayerThatPlayedACard = currentPlayerIndex;
			currentPlayCards.Add(card);
			allPlayedCards.Add(card);

			playedCardsForEachPlayer[currentPlayerIndex].Add(card);
			player.Hand.Remove(card);

            NotificationCenter.DefaultCenter.PostNotification(PlayCardNotification, game,
                new Dictionary<string, object>
                {
                    { PlayerKey, player },
                    { CardKey, card },
                    { CurrentPlayCardsKey, currentPlayCards },
                    { CardsPlayedForEachPlayerKey, playedCardsForEachPlayer }
                });

			// False means the score ended the game or made 31, and that step has already queued
			// what comes next, so the turn is not passed here.
			if (!AddScoreForPlayedCard())
			{
				NotificationCenter.DefaultCenter.PostNotification(AfterPlayCardNotification, game);
				return true;
			}

			// Decide what to do next.
			SetNextPlayerWhoHasNotCalledGo();

			NotificationCenter.DefaultCenter.PostNotification(AfterPlayCardNotification, game);

			TellPlayerToPlay();
			
			return true;
		}

		/// <summary>
		/// Searches each player's played cards with == and gives null when the card was not played
		/// in this phase.
		/// </summary>
		public Player GetPlayerThatPlayedCard(Card playedCard)
		{
			for (int i = 0; i < playedCardsForEachPlayer.Length; i++)
			{
				var cards = playedCardsForEachPlayer[i];
				foreach (var cardPlayed in cards)
				{
					if (cardPlayed == playedCard)
					{
						return game.players[i];
					}
				}
			}
			
			return null;
		}
		
		public CardList GetCurrentPlay()
		{
			// Returns the phase's own list, which BeginNewPlay clears at the start of each play.
			return currentPlayCards;
		}
		
		public CardList GetAllPlayedCards()
		{
			return allPlayedCards;
		}
		
		/// <summary>
		/// Example: A plays and B calls go. The turn passes to A, who has not called go, so A is
		/// asked to play again. If A then calls go, B is skipped as already stuck and the turn
		/// stops at A, the last player to play. Both are now stuck, so A takes the go point and a
		/// new play is queued.
		/// </summary>
		public bool PlayerCallsGo(Player player)
		{
			if (Array.IndexOf(game.players, player) != currentPlayerIndex)
			{
				Debug.Log("Player " + player + " tried to call go when it wasn't their turn.");
				return false;
			}

			playersCalledGo[currentPlayerIndex] = true;
			NotificationCenter.DefaultCenter.PostNotification(CalledGoNotification, game, 
							new Dictionary<string, object>{
								{PlayerKey, player}
							});

			// Decide what to do next.
			SetNextPlayerWhoHasNotCalledGo();

			var cardsRemaining = game.players[currentPlayerIndex].Hand.Count;
			var cardsRemainingOpponent = game.players[1 - currentPlayerIndex].Hand.Count;

			// Check to see if the player who played the last card has confirmed before starting a new play.
			if (currentPlayerIndex == lastPlayerThatPlayedACard && playersCalledGo[currentPlayerIndex])
			{
				// If there are still cards to be played, begin the next play.
				if (cardsRemaining + cardsRemainingOpponent > 0)
				{
					// Neither player can go on, so the last player to play a card takes the go, unless the play
					// ended on 31.
					if (!scoredThirtyOne && !AddScoreToCurrentPlayer(ScoreType.Go, 1))
					{
						// The point ended the game and game over is already queued, so no new play
						// starts.
						return true;
					}
					game.actionQueue.AddAction(new RunnableAction.DoAction(BeginNewPlay));
				} 
				// Else, the last card was played and, if not scored for 31, score the last card.
				else
				{
					if (!scoredThirtyOne)
					{
						if (!AddScoreToCurrentPlayer(ScoreType.LastCard, 1))
						{
							return true;
						}
					}

					MoveToCountPhase();
				}
			}
			else // This person is ending another person's play.
			{
				// The go is paid once this player cannot go on either (above), so a 31 after a go pays 2 alone.
				// Wait until now to check if the person's play ended the game.
				game.actionQueue.AddAction(new RunnableAction.DoAction(() =>
						game.players[currentPlayerIndex].SelectCardToPlay(currentPlayCards)));
			}
			
			return true;
		}

		/// <summary>
		/// The new leader is the seat after currentPlayerIndex: after a go or a 31 that is the
		/// other player from the one who played last, and in the first play it is the player after
		/// the dealer.
		/// </summary>
		void BeginNewPlay()
		{
			playBegan = true;
			scoredThirtyOne = false;

			NotificationCenter.DefaultCenter.PostNotification(NewPlayStartedNotification, game,
			                new Dictionary<string, object>{
                                { CardsPlayedForEachPlayerKey, playedCardsForEachPlayer }
							});

			// Check to see if we should start a new play at all (if the players have no more cards).
			if (GetCardsRemaining() == 0)
			{
				Debug.Log("Trying to start a new play when there are no more cards to play.");
				return;
			}

			// NestPlayer starts a new play.
			SetNextPlayer();

			// System has reset - no one has called go.
			for (int i = 0; i < playersCalledGo.Length; i++)
			{
				playersCalledGo [i] = false;
			}

			// Reset currentPlayCards for the new sequences' play.
			currentPlayCards.Clear();

			TellPlayerToPlay();
		}

		void TellPlayerToPlay()
		{
			bool isHuman = (game.players[currentPlayerIndex] is HumanPlayer);
			// Computer players get 0.2f as the runner's second argument and human players 0.
			game.actionQueue.AddAction(new RunnableAction(new RunnableAction.DoAction(() => 
				game.players[currentPlayerIndex].SelectCardToPlay(currentPlayCards)), (isHuman) ? 0f : 0.2f));
		}

		void SetNextPlayer()
		{
			currentPlayerIndex = (currentPlayerIndex + 1) % game.players.Length;
		}

		/// <summary>
		/// Skips players who have called go but always stops at the last player who played, so the
		/// loop ends even when everyone has called go.
		/// </summary>
		void SetNextPlayerWhoHasNotCalledGo()
		{
			// Check to see if the other player can play. Otherwise, set up the next sequence.
			do
			{
				SetNextPlayer();
			} while (currentPlayerIndex != lastPlayerThatPlayedACard && playersCalledGo[currentPlayerIndex]);
		}

		/// <summary>
		/// Putting each player's played cards back in their hand and sorting it makes the hands
		/// whole for CountPhase.
		/// </summary>
		void MoveToCountPhase()
		{
			// Return the played cards to the hands so they can be counted.
			for (int i = 0; i < playedCardsForEachPlayer.Length; i++)
			{
				game.players[i].Hand.AddRange(playedCardsForEachPlayer[i]);
				game.players[i].Hand.Sort();
			}

			NotificationCenter.DefaultCenter.PostNotification(EndPlayPhaseNotification, game, null);
			game.actionQueue.AddAction(new RunnableAction.DoAction(() => game.Phase = new CountPhase(game)));
		}

		int GetCardsRemaining()
		{
			int count = 0;
			for (int i = 0; i < game.players.Length; i++)
			{
				count += game.players[i].Hand.Count;
			}

			return count;
		}

		/// <summary>
		/// False means the points reached 121 and game over was queued; ActionQueue must be a
		/// GameActionRunner here or the cast throws.
		/// </summary>
		bool AddScoreToCurrentPlayer(ScoreType scoreType, int pointsToAdd)
		{
			game.players[currentPlayerIndex].Score += pointsToAdd;
			NotificationCenter.DefaultCenter.PostNotification(PlayerScoresNotification, game, 
				new Dictionary<string, object>
				{
					{ScoreTypeKey, scoreType},
					{PlayerKey, game.players[currentPlayerIndex]},
					{PointsScoredKey, pointsToAdd},
					{TruePointsScoredKey, pointsToAdd}
				}
			);

			if (game.IsGameOverAfterPlayerScores(currentPlayerIndex))
			{
				((GameActionRunner) game.ActionQueue).AddDelayableAction(
					new RunnableAction.DoAction(() => 
						game.Phase = new GameOverPhase(game, game.players[currentPlayerIndex])));

				return false;
			}

			return true;
		}

		/// <summary>
		/// Only one of four of a kind, three of a kind or pair scores, the largest first. A run of
		/// three or more adds its length, and fifteen and thirty-one are exclusive, so a card that
		/// makes both a pair and fifteen scores 2 + 2.
		/// </summary>
		bool AddScoreForPlayedCard()
		{
			// Check if there are any score-affecting combinations.
			if (currentPlayCards.IsFourOfAKind())
			{
				if (!AddScoreToCurrentPlayer(ScoreType.FourOfAKind, 12))
				{
					return false;
				}
			}
			else if (currentPlayCards.IsThreeOfAKind())
			{
				if (!AddScoreToCurrentPlayer(ScoreType.ThreeOfAKind, 6))
				{
					return false;
				}
			}
			else if (currentPlayCards.IsPair())
			{
				if (!AddScoreToCurrentPlayer(ScoreType.Pair, 2))
				{
					return false;
				}
			}

			var length = currentPlayCards.LengthOfRun();
			if (length > 2)
			{
				if (!AddScoreToCurrentPlayer(ScoreType.Run, length))
				{
					return false;
				}
			}

			if (currentPlayCards.IsFifteen())
			{
				if (!AddScoreToCurrentPlayer(ScoreType.Fifteen, 2))
				{
					return false;
				}
			} 
			else if (currentPlayCards.IsThirtyOne())
			{
				// No need to call that you can't play because you already confirmed.
				if (AddScoreToCurrentPlayer(ScoreType.ThirtyOne, 2))
				{
					scoredThirtyOne = true;
	
					// Check to see if there are cards remaining to be played to decide if we
					// should start a new sequence.
					int cardsRemaining = GetCardsRemaining();
					if (cardsRemaining > 0)
					{
						// Begin new play with the dealer required to select a card (even
						// though it shouldn't add new points).
						game.actionQueue.AddAction(new RunnableAction.DoAction(BeginNewPlay));
					}
					else
					{
						// MoveToCountPhase queues the change to CountPhase.
						MoveToCountPhase();
					}
				}
				return false;
			}

			return true;
		}

		#endregion
	}
	#endregion
}
