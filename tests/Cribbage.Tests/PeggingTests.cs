using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Renratix.Ui;
using Renratix.Util;
using UnityEngine;
using Xunit;
using static Cribbage.Tests.RulesTests;

namespace Cribbage.Tests
{
	// Pegging as CribbageGame pays it, two humans playing scripted hands through HumanPlayer on the engine loop.
	[Collection("Engine")]
	public class PeggingTests : IDisposable
	{
		readonly List<string> scores = new List<string>();
		readonly Queue<HumanPlayer> asked = new Queue<HumanPlayer>();
		bool playStarted, playEnded;

		public PeggingTests()
		{
			Host.Reset(Path.Combine(Path.GetTempPath(), "cribbage-pegging-tests"));
		}

		readonly List<NotificationCenter.NotificationHandler> observers = new List<NotificationCenter.NotificationHandler>();

		public void Dispose()
		{
			foreach (var handler in observers)
			{
				NotificationCenter.DefaultCenter.RemoveObserver(handler.Target);
			}
		}

		void Observe(string name, NotificationCenter.NotificationHandler handler)
		{
			observers.Add(handler);
			NotificationCenter.DefaultCenter.AddObserver(handler, name);
		}

		// Plays one round with the pone's and the dealer's cards in the order given; returns the pegging points as
		// "P|D Type Points" in the order they were paid.
		List<string> PlayRound(string pone, string dealer, Action<HumanPlayer, HumanPlayer> duringPlay = null)
		{
			var game = new CribbageGame(new GameObject("Game").AddComponent<ActionRunner>());
			var a = new HumanPlayer(game);
			var b = new HumanPlayer(game);
			var order = new Dictionary<HumanPlayer, Queue<Card>>();
			Observe(CribbageGame.StartPlayPhaseNotification, note =>
			{
				playStarted = true;
				var d = (HumanPlayer)game.players[game.dealerIndex];
				var p = d == a ? b : a;
				p.Hand.Clear();
				p.Hand.AddRange(Cards(pone));
				d.Hand.Clear();
				d.Hand.AddRange(Cards(dealer));
				order[p] = new Queue<Card>(p.Hand);
				order[d] = new Queue<Card>(d.Hand);
			});
			Observe(CribbageGame.EndPlayPhaseNotification, note => playEnded = true);
			Observe(HumanPlayer.ChooseCardNotification, note => asked.Enqueue((HumanPlayer)note.Sender));
			Observe(CribbageGame.PlayerScoresNotification, note =>
			{
				if (playStarted && !playEnded)
				{
					var player = note.UserInfo[CribbageGame.PlayerKey];
					scores.Add((player == game.players[game.dealerIndex] ? "D " : "P ") + note.UserInfo[CribbageGame.ScoreTypeKey] + " " + note.UserInfo[CribbageGame.PointsScoredKey]);
				}
			});

			game.BeginGame(a, b);
			int tries = 0;
			Assert.True(Host.RunUntil(() =>
			{
				tries++;
				foreach (HumanPlayer h in new[] { a, b })
				{
					if (game.dealerIndex < 0 && game.deck.Count > 0)
					{
						h.UserTriesToCutCard(game.deck[(tries * 7 + (h == a ? 3 : 29)) % game.deck.Count]);
					}
					else if (h.Hand.Count == 6)
					{
						h.UserTriesToPlayCard(h.Hand[0]);
						h.UserTriesToPlayCard(h.Hand[1]);
						h.FinishDiscard();
					}
					else if (game.starterCard == null && game.deck.Count > 20)
					{
						h.UserTriesToCutCard(game.deck[20]);
					}
				}
				while (asked.Count > 0)
				{
					HumanPlayer h = asked.Dequeue();
					if (duringPlay != null)
					{
						duringPlay(h, h == a ? b : a);
					}
					Assert.True(h.UserTriesToPlayCard(order[h].Dequeue()));
				}
				return playEnded;
			}, 120f));
			return scores;
		}

		[Fact]
		public void ThirtyOneAfterAGoPaysTwoAlone()
		{
			// P 10 (10), D 5 (15: fifteen), P 9 (24), D A (25), P cannot play 8 or 7: go; D 6 makes 31.
			// New play: P 8, D 2, P 7, and P takes the last card.
			var paid = PlayRound("10S 9S 8S 7S", "5H AH 6D 2C");
			Assert.Equal(new[] { "D Fifteen 2", "D ThirtyOne 2", "P LastCard 1" }, paid);
		}

		[Fact]
		public void GoIsPaidToTheLastPlayerWhenNeitherCanGoOn()
		{
			// P K (10), D 9 (19), P Q (29), D holds only tens: go; P A (30), then neither can play: P takes the go.
			// New play: D Q (10), P 8 (18), D J (28), P has no card and D cannot add the ten: D takes the go; then
			// D's ten alone, the last card.
			var paid = PlayRound("KS QS AS 8C", "9H QH JH 10H");
			Assert.Equal(new[] { "P Go 1", "D Go 1", "D LastCard 1" }, paid);
		}

		[Fact]
		public void HumanMoveOutOfTurnIsRefused()
		{
			PlayRound("10S 9S 8S 7S", "5H AH 6D 2C", (toPlay, other) =>
			{
				Assert.False(other.UserTriesToPlayCard(other.Hand.Count > 0 ? other.Hand[0] : C("AC")));
				Assert.False(toPlay.UserTriesToCutCard(C("AC")));
			});
		}
	}
}
