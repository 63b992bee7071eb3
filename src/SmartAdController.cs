using UnityEngine;

/// <summary>
/// Promo overlay; the static flags keep it to one showing per process and tell the main menu to
/// ignore Escape while it is up.
/// </summary>
public class SmartAdController : MonoBehaviour
{
	public static bool ShowedAd = false;
	public static bool Displaying = false;

	void Start () {
		// A second copy destroys itself right away and returns before setting Displaying below.
		if (ShowedAd) {
			Dismiss();
			return;
		}
		Displaying = true;
		ShowedAd = true;
	}

	void Update() {
		if (Input.GetKeyUp(KeyCode.Escape))
			Dismiss();
	}

	public void Dismiss () {
		Displaying = false;
		Destroy(this.gameObject);
	}
}
