using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Starts the game scene's game and leaves the scene. When every object of the scene has run its
/// Start (and so observes the game's notifications), it resumes the saved game or makes a new one,
/// shows the board for the intro (not on a rematch), then releases the board camera and starts play.
/// LeaveGame (the back key, or no rematch after a game) goes back to the main menu.
/// </summary>
[RequireComponent(typeof(GameController))]
public class GameSceneController : MonoBehaviour
{
	public float IntroTime = 1f;

	private GameActionRunner actionRunner;

	private void Awake()
	{
		// The action runner reads the game in its Update, so it waits until there is one.
		actionRunner = GetComponent<GameActionRunner>();
		actionRunner.enabled = false;
	}

	private IEnumerator Start()
	{
		yield return null;

		GameController gameController = GetComponent<GameController>();
		if (!gameController.LoadGame())
		{
			gameController.NewGame();
			// Nothing else gives the players their pegs: the human takes the first, the computer the other.
			gameController.SetHumanPegType(0);
		}
		actionRunner.enabled = true;

		if (GameInstanceContainer.Instance.SkipIntro)
		{
			GameInstanceContainer.Instance.SkipIntro = false;
		}
		else
		{
			yield return new WaitForSeconds(IntroTime);
		}

		BoardCameraController boardCamera = FindObjectOfType<BoardCameraController>();
		if (boardCamera != null)
		{
			boardCamera.StartGame();
		}
		SendMessage("StartGame");
	}

	/// <summary>
	/// GameController saves the game at every step that can be resumed (a save taken in the middle of
	/// a count would count the hand again), so only the stats are saved here.
	/// </summary>
	private void LeaveGame()
	{
		PersistentData.SaveStats(Stats.Instance);
		SceneManager.LoadScene("MainScene");
	}
}
