using UnityEngine;
using Renratix.Ui;

/// <summary>
/// Tapping fast-forwards the game's queued actions to the next break point, unless a tutorial
/// message is up.
/// </summary>
public class AnimationSkipper : TouchEventListener
{
                public GameController GameController;
                public bool InterceptsTouches = true;
                public bool SkippingEnabled = true;

                protected override bool TouchBegan (ConcreteTouch touch)
                {
                    if (SkippingEnabled && !TutorialDialog.shown)
                    {
                        // When InterceptsTouches is false the skip still happens but the touch
                        // passes on to listeners below.
                        bool returnValue = InterceptsTouches;
                        GameController.GetActionRunner ().FinishToNextBreakPoint ();
                        return returnValue;
                    }
                    return false;
                }

                protected override bool TouchesBegan (ConcreteTouch[] touches)
                {
                        // Only the first touch of a multi-touch event is considered.
                        return TouchBegan (touches [0]);
                }
}
