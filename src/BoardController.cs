/*
 * Builds the board from the current theme and keeps its pegs in step with the game through
 * notifications. Theme initialization instantiates the board, plus the environment unless
 * materials use the fallback shader. Game initialization seeds each player's pegs, and each
 * finished score animation moves the scoring player's peg. BoardView is set only in
 * ThemeInitialized, so the other two handlers rely on that notification arriving first.
 */
using UnityEngine;
using System;
using Renratix.Util;
using Renratix.Ui;

public class BoardController : MonoBehaviour
{
	public GameController GameController;
	public BoardView BoardView { get; private set; }
	
	GameObject Environment;
	
	private void Awake()
	{
		NotificationCenter.DefaultCenter.AddObserver(this.ThemeInitialized, "GameControllerThemeInitialized");
		NotificationCenter.DefaultCenter.AddObserver(this.GameStarted, "GameControllerGameInitialized");
		NotificationCenter.DefaultCenter.AddObserver(this.ScoreChanged, "GameAnimationsPlayerScoreAnimationComplete");
	}
	
	private void OnDestroy()
	{
		NotificationCenter.DefaultCenter.RemoveObserver(this);
	}

	private void ThemeInitialized(Notification note)
	{
		GameObject boardObject = Instantiate(this.GameController.Theme.Board) as GameObject;
		// Parented with identity local values so the board sits exactly on this object's
		// transform.
		boardObject.transform.parent = this.transform;
		boardObject.transform.localPosition = Vector3.zero;
		boardObject.transform.localRotation = Quaternion.identity;
		boardObject.transform.localScale = Vector3.one;
		
		this.BoardView = boardObject.GetComponentInChildren<BoardView>();
		this.BoardView.Controller = this.GameController;
		this.BoardView.GameActionRunner = this.GameController.GetActionRunner();
		
		if(!ShaderController.MaterialsUsingFallbackShader)
		{
			this.Environment = Instantiate(this.GameController.Theme.Environment) as GameObject;
			// The environment becomes a sibling of this object rather than a child.
			this.Environment.transform.parent = this.transform.parent;
		}
	}
	
	private void GameStarted(Notification note)
	{
		Player[] players = this.GameController.Game.players;
        if(players != null)
        {
            for(int i = 0; i < players.Length; i++)
            {
                // Sets each peg without animation from the stored last-peg and current scores; the
                // first argument is -1 here, unlike the animated call in ScoreChanged.
                this.BoardView.SetScore(-1, this.GameController.Game.players[i].LastPegScore, players[i].Score, players[i].PegType, false, players[i] is HumanPlayer);
            }
            
            BoardView.ThemeInitialized();
        }
	}
	
	private void ScoreChanged(Notification note)
	{
		// UserInfo entries are unboxed with direct casts, so a missing or differently typed entry
		// throws.
		if((int)note.UserInfo["PointsScored"] == 0 && ((CribbageGame.ScoreType)note.UserInfo["type"] == CribbageGame.ScoreType.Count || (CribbageGame.ScoreType)note.UserInfo["type"] == CribbageGame.ScoreType.AutoCount))
		{
			return; //don't update to show a score of 0!
		}
		
		Player player = (Player)note.UserInfo["player"];
		int score = (int)note.UserInfo["score"];
		
		BoardView.SetScore(score, player.PegType, true, player is HumanPlayer);
	}
}
