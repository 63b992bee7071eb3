using UnityEngine;
using Renratix.Sauron;
using Renratix.Util.DesignConsole;

public class TapEnable : MonoBehaviour {

    int ClickCount = 0;

    /// <summary>
    /// Ignored on non-test devices. The tenth tap toggles the design console and destroys this
    /// object, so it can toggle only once per instance.
    /// </summary>
    public void LogoClick()
    {
        if (!TestDevice.IsTestDevice())
        {
            return;
        }

        //Keep a running tally of clicks
        ClickCount = ClickCount + 1;


        //if the logo gets clicked 10 times
        if (ClickCount == 10)
        {
			DesignConsoleToggler.DesignConsoleEnabled = !DesignConsoleToggler.DesignConsoleEnabled;
            //DESTROY yourself
            Destroy(gameObject);

        }

    }
	

}
