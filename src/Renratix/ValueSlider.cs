using System;
using UnityEngine;

namespace Renratix { namespace Ui {

/// <summary>
/// Snapping slider. The handle object gets its SliderHandle component at Awake, and notch positions
/// are fixed then, so changing the ends or the count later has no effect.
/// </summary>
public class ValueSlider : MonoBehaviour {
  /*
   * Should be assigned to a gameobject carrying SliderHandle
   * component.
   */
  public GameObject SliderHandle;

  public event EventHandler<ValueChangeEventArgs> ValueChange;

  /*
    The leftmost position of the SliderHandle.
   */
  public float HandleLeftX;

  /*
    The rightmost position the SliderHandle.
   */
  public float HandleRightX;

  /*
    How many snapshots the selected item may have.  When in doubt, set this value to the number of items that should be available. For instance if you'd like to have items that represent 1, 2, 3 and 4 of sometring, this value should be 4.

    The selection positions will be distributed between HandleLeftX and HandleRightX evenly.
   */
  public int SliderPositions;

  /*
    Sound that's played when handle is snapped to new position.
   */
  public AudioClip TickSound;

  private void Awake() {
    handle = SliderHandle.AddComponent<SliderHandle>();
    handle.ValueSlider = this;
    notches = new float[SliderPositions];
    // SliderPositions must be at least 2, or this divides by zero. For example, ends 0 and 3 with
    // 4 positions give notches 0, 1, 2, 3.
    var tick = (HandleRightX - HandleLeftX) / (SliderPositions - 1);
    for (var i = 0; i < SliderPositions; i++) {
      notches[i] = (HandleLeftX + tick * i);
    }
  }

  /*
    Gets the positions SliderHandle has to selectable locations. Positions will be evenly distributed between HandleLeftX and HandleRightX.
   */
  public float[] Notches {
    get { return notches; }
  }

  public int SelectedItemIndex {
    get { return selectedIndex; }
    set {
      // Skips the work only when both the index and the handle position already match; the same
      // index still re-snaps a handle that was dragged away.
      if (value == selectedIndex && Math.Abs(handle.transform.localPosition.x - notches[value]) < Single.Epsilon) {
        return;
      }
      // The tick plays only when the handle asked for it, and the flag is cleared so each snap
      // plays at most once.
      if (handle.PlaySound) {
        if (null != TickSound) {
          AudioSource.PlayClipAtPoint(TickSound, Vector3.zero);
        }
        handle.PlaySound = false;
      }
      var prevValue = selectedIndex;
      selectedIndex = value;
      var newHandlePosition = (Vector2)handle.transform.localPosition;
      newHandlePosition.x = notches[value];
      handle.transform.localPosition = newHandlePosition;
      // The event fires only on a real index change, not on a re-snap.
      if (prevValue != value) {
        OnValueChange(new ValueChangeEventArgs(value, prevValue));
      }
    }
  }

  protected virtual void OnValueChange(ValueChangeEventArgs e) {
    var handler = ValueChange;
    if (null != handler) {
      handler(this, e);
    }
  }

  // --- PRIVATE SECTION ---

  /*
    The currently selected item.
   */
  private int selectedIndex;

  private SliderHandle handle;

  private float[] notches;
}

public class ValueChangeEventArgs : EventArgs {
  internal ValueChangeEventArgs(int value, int previous) {
    Value = value;
    PreviousValue = previous;
  }

  public int Value { get; private set; }

  public int PreviousValue { get; private set; }
}

}}
