/*
 * Sets the app's target frame rate and quality level once per run, then, three seconds after
 * start, samples the frame rate every frame. The static fields are shared by every instance. When
 * enough slow frames build up, the quality level drops to 0.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

public class QualitySettingsController : MonoBehaviour
{
    public static bool resetQualitySettings = true;
    public static int framesBelowMinimumFrameRate = 0;
    public static int minimumFrameRateForGoodGraphics = 0;
    private int framesToSwitchToLowerSetting = 120;
    private bool checkFrameRate = false;

    /// <summary>
    /// The static flag makes only the first instance in a run apply the initial settings; later
    /// instances just wait and then sample.
    /// </summary>
    IEnumerator Start()
    {
        if (resetQualitySettings)
        {
			Application.targetFrameRate = 50;
			minimumFrameRateForGoodGraphics = 30;
			QualitySettings.SetQualityLevel(1,false);
            
            resetQualitySettings = false;
        }

		yield return new WaitForSeconds(3);

        checkFrameRate = true;
    }

    void Update()
    {
        //DATA COLLECTION...
		if (framesBelowMinimumFrameRate < framesToSwitchToLowerSetting && checkFrameRate)
        {
            // Instantaneous FPS from the last frame time, so a frame time of 0.05 seconds reads as
            // 20 FPS.
            float curFPS = 1 / Time.deltaTime;

            if (curFPS < minimumFrameRateForGoodGraphics)
            {
                framesBelowMinimumFrameRate++;
                if (framesBelowMinimumFrameRate >= framesToSwitchToLowerSetting)
                {
                    SwitchToLowerSettings();
                }
            }
            else
            {
                // A fast frame removes two counts, so slow frames must outnumber fast ones about
                // two to one to reach 120; once reached, the counter stays there, sampling stops
                // and the switch happens only once.
                framesBelowMinimumFrameRate -= 2;
                if (framesBelowMinimumFrameRate < 0)
                {
                    framesBelowMinimumFrameRate = 0;
                }
            }
        }
    }


	private void SwitchToLowerSettings()
    {
		QualitySettings.SetQualityLevel(0,false);
    }
}
