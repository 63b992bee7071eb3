/*
 * Holds the height that CollapseController shifts later rows by.
 */
using UnityEngine;

namespace Renratix {
namespace Ui {
public class CollapsableGameObject : MonoBehaviour {
  public float Height;
}

}
}
