/*
 * Hides or shows a target object and shifts every sibling CollapseController with a higher Index
 * by the target's height, so the rows below close or open the gap. An optional scroller's page
 * count changes by the same rounded height.
 */
using System;
using UnityEngine;

namespace Renratix {
namespace Ui {
public class CollapseController : MonoBehaviour {
  public int Index;
  public GameObject CollapseButton;
  public GameObject ExpandButton;
  public ScrollController Scroller;
  public CollapsableGameObject Target;

  private bool collapsed;

  public bool Collapsed {
    get { return collapsed; }
    set {
      if (collapsed == value) {
        return;
      }
      collapsed = value;
      CollapseButton.SetActive(!collapsed);
      ExpandButton.SetActive(collapsed);
      Target.gameObject.SetActive(!collapsed);

      // Collapsing makes the movement negative, so later rows move up. For example, a collapsed
      // Height of 3 gives Vector3.down * -3, which is 3 units up.
      var movement = Target.Height * (collapsed ? -1 : 1);
      var collapsables = transform.parent.gameObject.GetComponentsInChildren<CollapseController>();
      foreach (var controller in collapsables) {
        if (controller.Index > Index) {
          controller.transform.position += Vector3.down * movement;
        }
      }
      if (Scroller != null) {
        Scroller.PageCountY += Mathf.RoundToInt(movement);
        Scroller.CurrentPageY = Mathf.Min(Scroller.CurrentPageY, Scroller.PageCountY);
      }
    }
  }

  private void Collapse() {
    Collapsed = true;
  }

  private void Expand() {
    Collapsed = false;
  }
}

}}
