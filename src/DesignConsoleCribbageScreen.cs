/*
 * Builds the cribbage debug screen in its constructor: a score slider per player when a
 * GameController exists, then player, file, tutorial, help-dialog, app-launch, score-screen,
 * graphics and Sauron controls.
 */
using UnityEngine;
using Renratix.Util.DesignConsole;
using Renratix;

public class DesignConsoleCribbageScreen : DesignConsoleMainScreen
{
	public DesignConsoleCribbageScreen()
	{
		GameController gameController = Object.FindObjectOfType<GameController>();
		if(gameController != null)
		{
			CribbageGame game = gameController.Game;
			
			foreach (Player player in game.players)
			{
				// The getter and setter close over the loop's player, so dragging writes Score
				// directly; the human's slider gets a fixed label instead of its Name.
				AddSlider(player is HumanPlayer ? "Player Score" : player.Name, 0, 120, ()=>(float)player.Score, (float v)=>player.Score=(int)v);
			}
		}

		AddPlayerSettings();
		AddFiles();
		
		AddButton( "Reset tutorial",  ResetTutorial);
		AddToggle(" User viewed help dialog", Stats.Instance.HasSeenHelpDialog, Stats.Instance.SeenHelpDialog);
		AddButton( "Set app launches to 0", SetAppLaunchesToZero);
		AddButton( "Game Scores", GotoGameScoresScreen);

		AddGraphics();
		AddSauron();
	}

	void SetAppLaunchesToZero()
	{
		Stats.Instance.ResetAppLaunches();
	}
	
	void ResetTutorial(DesignConsoleButtonControl.ButtonClickParameters parameters)
	{
		Stats.Instance.SetHasCompletedTutorial( false );
	}

	void GotoGameScoresScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
	{
		parameters.Displayer.PushScreen(new DesignConsoleGameScoresScreen());
	}

	void BrowseGameObjects(DesignConsoleButtonControl.ButtonClickParameters parameters)
	{
	}
}
