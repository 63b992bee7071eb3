/*
 * Drags a slider handle along x, clamped between its ValueSlider's first and last notch. While
 * dragging, the handle sticks to the selected notch within a third of the notch spacing and jumps
 * to another notch within that distance. Elsewhere it follows the touch. Ending or canceling the
 * touch selects the nearest notch, and the slider's SelectedItemIndex setter moves the handle onto
 * it.
 */
using System;
using UnityEngine;

namespace Renratix { namespace Ui {

public class SliderHandle : Control {
  public ValueSlider ValueSlider { get; set; }

  public bool PlaySound;

  private Vector2 touchedPosition;

  protected override bool TouchBegan(ConcreteTouch touch) {
    Down = true;
    touchedPosition = touch.GetPositionInObject(transform.parent.gameObject);
    return true;
  }

  protected override bool TouchMoved(ConcreteTouch touch) {
    if (!Down) {
      return false;
    }
    touchedPosition = touch.GetPositionInObject(transform.parent.gameObject);
    var notches = ValueSlider.Notches;
    if (touchedPosition.x < notches[0]) {
      touchedPosition.x = notches[0];
    }
    else if (touchedPosition.x > notches[notches.Length - 1]) {
      touchedPosition.x = notches[notches.Length - 1];
    }
    touchedPosition.y = transform.localPosition.y;
    if (!movingSnap()) {
      transform.localPosition = touchedPosition;
    }
    return true;
  }

  protected override bool TouchCanceled(ConcreteTouch touch) {
    Down = false;
    snap();
    return true;
  }

  protected override bool TouchEnded(ConcreteTouch touch) {
    Down = false;
    snap();
    return true;
  }

  private bool movingSnap() {
    var notches = ValueSlider.Notches;
    var touchedX = touchedPosition.x;

    var currentValueDistance = Math.Abs(notches[ValueSlider.SelectedItemIndex] - touchedX);
    // This needs at least two notches. For example, notches 0, 3 and 6 give a threshold of 1, so
    // with index 0 selected, a touch at 5.5 selects index 2 while one at 4.5 moves freely.
    var magnetThreshold = (notches[1] - notches[0]) / 3;
    if (magnetThreshold >= currentValueDistance) {
      // Sticky magnet from previous set value
      return true;
    }

    for (var i = 0; i < notches.Length; i++) {
      var distance = Math.Abs(notches[i] - touchedX);
      if (distance < magnetThreshold) {
        // The flag asks the slider's setter to play its tick sound once and then clear it.
        PlaySound = true;
        ValueSlider.SelectedItemIndex = i;
        return true;
      }
    }
    return false;
  }

  private void snap() {
    var notches = ValueSlider.Notches;
    var handlePosition = transform.localPosition.x;

    var closestDistance = (float)int.MaxValue;
    var closestDistanceIndex = 0;
    // Scanning down from the last notch with a strict less-than means a tie between two notches
    // goes to the higher index.
    for (var i = notches.Length - 1; i >= 0; i--) {
      var position = notches[i];
      var distance = Math.Abs(position - handlePosition);
      if (distance < closestDistance) {
        closestDistance = distance;
        closestDistanceIndex = i;
      }
    }

    ValueSlider.SelectedItemIndex = closestDistanceIndex;
    PlaySound = true;
  }
}

}}
