/*
 * Turns touches into clicks. A touch that begins on the button presses it. Moving keeps it pressed
 * only while the touch still hits its SizeBehavior area. Releasing while pressed plays the shared
 * click sound, if set, and clicks. Click then applies the push, switch or radio behavior, posts a
 * ButtonPressed notification and calls the base Click.
 */
using UnityEngine;
using Renratix.Util;
using System;

namespace Renratix { namespace Ui {

public class Button : Control {

  public static AudioClip ClickSound;

  public enum ButtonBehavior {
    Push,
    Switch,
    Radio
  };

  public ButtonBehavior Behavior = ButtonBehavior.Push;

  public const string ButtonPressNotification = "ButtonPressed";

  protected override bool TouchBegan(ConcreteTouch touch) {
    Down = true;
    return true;
  }

  protected override bool TouchMoved(ConcreteTouch touch) {
    Down = GetComponent<SizeBehavior>().HitTest(touch) != null;
    return true;
  }

  protected override bool TouchCanceled(ConcreteTouch touch) {
    Down = false;
    return true;
  }

  protected override bool TouchEnded(ConcreteTouch touch) {
    // Down is read before it is cleared, so a touch that ends after dragging off the button does
    // not click.
    bool eligibleToClick = Down;
    Down = false;
    if (eligibleToClick) {
      if (ClickSound != null) {
        AudioUtil.Play2DClip(ClickSound);
      }
      Click();
    }
    return true;
  }

  public override void Click() {
    switch (Behavior) {
      case ButtonBehavior.Push:
        break;
      case ButtonBehavior.Switch:
        Selected = !Selected;
        break;
      case ButtonBehavior.Radio:
        string tag = gameObject.tag;
        if (String.IsNullOrEmpty(tag)) {
          Debug.LogWarning("Radio button " + this
                           + " has an empty tag. You should set a unique tag for each group of radio buttons.");
        }
        // All objects sharing this tag form one group. Every radio button among them, this one
        // included, is cleared before this one is selected.
        GameObject[] siblings = GameObject.FindGameObjectsWithTag(tag);
        foreach (GameObject go in siblings) {
          var sibling = go.GetComponent<Button>();
          if (sibling.Behavior == ButtonBehavior.Radio) {
            sibling.Selected = false;
          }
        }
        Selected = true;
        break;
    }

    NotificationCenter.DefaultCenter.PostNotification(ButtonPressNotification, this);
    base.Click();
  }
  
}

}}
