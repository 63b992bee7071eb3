/*
 * Shows a smoothed frame rate, seeded from the target rate. Each frame moves it toward the
 * instantaneous rate by dt / (dt + 0.2), about 0.077 at 60 fps, and the text changes only when the
 * rounded value changes.
 */
using UnityEngine;

namespace Renratix{
namespace Ui{
public class UpdateFPSLabel : MonoBehaviour {
	float frameRate;
	TextBox textBox;
	int lastFrameRate;
	
	// Use this for initialization
	void Start() {
		frameRate = (float) Application.targetFrameRate;
		textBox = GetComponent<TextBox>();
	}
	
	// Update is called once per frame
	void Update () {
		float deltaTime = Time.unscaledDeltaTime;
		float fps = 1f / deltaTime;

		frameRate += deltaTime / (deltaTime + 0.2f) * (fps - frameRate);
		int rounded = (int)Mathf.Round(frameRate);
		if (rounded != lastFrameRate) {
			lastFrameRate = rounded;
			textBox.Text = rounded + " fps";
		}
	}
}
}
}
