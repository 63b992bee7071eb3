/*
 * Draws a solid-colored box across the top of the screen as a test ad. Start builds a one-pixel
 * texture and skin in the set color, ShowAd turns the box on, either indefinitely or for a period,
 * and OnGUI draws it.
 */
using System.Collections;
using UnityEngine;

public class TestAd : MonoBehaviour
{
    Texture2D adTexture;
    int adHeight;

    public float adHeightPercentageOfScreen;
    public Color testAdColor;
    GUISkin adSkin;

    public bool showAd = true;

    void Start ()
    {
        // The height comes from the screen size at start. For example, 0.1 on a 1920-pixel screen
        // gives 192.
        adHeight = (int)(Screen.height * adHeightPercentageOfScreen);

        adTexture = new Texture2D(1, 1);
        adTexture.SetPixel(0, 0, testAdColor);
        adTexture.Apply();

        adSkin = new GUISkin();
        adSkin.box.normal.background = adTexture;
    }

    public void ShowAd(int height = -1, float duration = -1f)
    {
        if (height > 0)
        {
            adHeight = height;
        }

        if (duration > 0f)
        {
            StartCoroutine(ShowAdForPeriodOfTime(duration));
        }
        else
        {
            showAd = true;
        }
    }

    IEnumerator ShowAdForPeriodOfTime (float duration)
    {
        showAd = true;
        yield return new WaitForSeconds(duration);
        showAd = false;
    }

    void OnGUI()
    {
        if (showAd)
        {
            GUI.skin = adSkin;
            GUI.Box(new Rect(0, 0, Screen.width, adHeight), string.Empty);
        }
    }
}
