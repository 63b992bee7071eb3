using UnityEngine;

/// <summary>
/// The game screen's "?" button: a tap shows the help screen over the table, the next hides it.
/// GameController only holds a reference to it.
/// </summary>
public class HelpButtonController : MonoBehaviour {
	public GameObject HelpScreen;

	public void ToggleHelp () {
		HelpScreen.SetActive(!HelpScreen.activeSelf);
	}
}
