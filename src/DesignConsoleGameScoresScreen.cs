using UnityEngine;
using Renratix.Util.DesignConsole;

public class DesignConsoleGameScoresScreen : DesignConsoleScreen
{
	private int playerIndex;
	private int pointsToSet;
	private GameController gameController;
	private BoardController boardController;
	private GrabberController grabberController;

	/// <summary>
	/// Lets a tester pick a player and total, then writes that score to the game, the board pegs
	/// and the grabber text together so they stay in step.
	/// </summary>
	public DesignConsoleGameScoresScreen()
	{
		string[] playerText = { "Human Player", "Opponent Player"  };
		
		AddSelectionGrid("Player", 0, playerText, delegate(int value)
		{
			playerIndex = value;
		});

		AddIntSlider("Total Score", 0, 120, 0, delegate(float value)
		{
			pointsToSet= (int)value;
		});

		AddButton(
			"Set Score Now", 
		    delegate
			{    // Set the score on the score board now.
				// Controllers are looked up on each click rather than once, so the button uses
				// whatever scene objects are current at that moment.
				gameController = (GameController) Object.FindObjectOfType(typeof(GameController));
				boardController = (BoardController)Object.FindObjectOfType(typeof(BoardController));
				grabberController = (GrabberController)Object.FindObjectOfType(typeof(GrabberController));
				
				// Index 0 is the human, anything else the computer, matching the order of the
				// selection grid labels.
				if ( playerIndex == 0 )
				{
					gameController.Human.Score = pointsToSet;
					// The board view and grabber text are not updated by setting Score, so each is
					// set here explicitly.
					// The back peg goes to the old front hole, or to the start hole for a lower score.
					int leading = boardController.BoardView.GetCurrentPegHoleIndex(gameController.Human.PegType, 1);
					boardController.BoardView.SetScore(-1, leading <= pointsToSet ? leading : -1, pointsToSet, gameController.Human.PegType, false, false);
					grabberController.playerScores[gameController.Human.PegType].Text = pointsToSet.ToString();
				}
				else
				{
					gameController.Computer.Score = pointsToSet;
					int leading = boardController.BoardView.GetCurrentPegHoleIndex(gameController.Computer.PegType, 1);
					boardController.BoardView.SetScore(-1, leading <= pointsToSet ? leading : -1, pointsToSet, gameController.Computer.PegType, false, false);
					grabberController.playerScores[gameController.Computer.PegType].Text = pointsToSet.ToString();
				}
			} 
			);
	}
}
