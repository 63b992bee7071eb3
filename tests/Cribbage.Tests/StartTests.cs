using System.IO;
using Renratix.Ui;
using UnityEngine;
using Xunit;

namespace Cribbage.Tests
{
	[Collection("Engine")]
	public class StartTests
	{
		static int Count(string location)
		{
			GameObject go = GameObject.Find(location);
			return go == null ? 0 : go.GetComponent<CardLocation>().Cards.Count;
		}

		// The start's scenes from launch to the next deal: back from the first-run settings, Play, no
		// refresher, cut, discard two, cut, play the hand by dragging, count; all by touches.
		[Fact]
		public void TheStartsScenesPlayOneHandByTouch()
		{
			string data = Path.Combine(Path.GetTempPath(), "start-test-" + Path.GetRandomFileName());
			Host.Reset(data);
			// The game keeps the first data folder of the process for its saves.
			Directory.CreateDirectory(Renratix.Util.SaveUtil.PersistentDataPath());
			Start.Boot.Run();
			try
			{
				PlayOneHand();
			}
			finally
			{
				// The boot's dialog prefabs are static: later tests get the GUI dialogs again.
				Dialog.SetGenericDialogPrefabs(null);
				TutorialDialog.SetTutorialDialogPrefab(null);
				Host.Quit();
			}
		}

		static void PlayOneHand()
		{
			Host.Run(1f);
			Assert.NotNull(Object.FindObjectOfType<SettingsMenuController>());

			// Stats and the save place stay for the process, so after other tests the menu may offer
			// Resume (then New Game forfeits it) or open the inbox (the back key closes it).
			bool counted = false;
			int next = 1;
			GameController game = null;
			for (int step = 0; step < 300; step++)
			{
				Start.Program.Command("wait 1");
				game = Object.FindObjectOfType<GameController>();
				if (game == null && Object.FindObjectOfType<Dialog>() == null)
				{
					bool menu = Object.FindObjectOfType<SettingsMenuController>() == null && Object.FindObjectOfType<Renratix.Sauron.InboxDisplayer>() == null;
					Start.Program.Command(!menu ? "key escape" : GameObject.Find("Play") != null ? "tap Play" : "tap NewGame");
				}
				else if (TutorialDialog.shown)
				{
					Start.Program.Command("tap TutorialMessage");
				}
				else if (Object.FindObjectOfType<Dialog>() != null)
				{
					Start.Program.Command(Object.FindObjectOfType<Dialog>().text.Text == "Need a refresher?" ? "tap No" : "tap Yes");
				}
				else if (counted && game.CurrentPhase == GameController.PhaseDiscard && Count("HumanHand") == 6)
				{
					break;
				}
				else if (game.CurrentPhase == GameController.PhaseDiscard && GameObject.Find("Discard") != null)
				{
					Start.Program.Command("tap Discard");
				}
				else if (game.CurrentPhase == GameController.PhaseDiscard && Count("HumanHand") > 4)
				{
					Start.Program.Command("drag HumanHand#1 InPlay");
				}
				else if (Count("DeckFan") > 0)
				{
					Start.Program.Command("tap DeckFan#" + (Count("DeckFan") / 2 + 1));
				}
				else if (game.CurrentPhase == GameController.PhasePlay && Count("HumanHand") > 0)
				{
					next = next % Count("HumanHand") + 1;
					Start.Program.Command("drag HumanHand#" + next + " InPlay");
				}
				counted |= game != null && game.CurrentPhase == GameController.PhaseCount;
			}

			Assert.True(counted, "the hand was counted");
			Assert.Equal(GameController.PhaseDiscard, game.CurrentPhase);
			Assert.Equal(6, Count("HumanHand"));
			Assert.Equal(game.Human.Score.ToString(), GameObject.Find("HumanScore").GetComponent<TextBox>().Text);
			Assert.Equal(game.Computer.Score.ToString(), GameObject.Find("ComputerScore").GetComponent<TextBox>().Text);
			Assert.True(game.Human.Score + game.Computer.Score > 0);
		}
	}
}
