/*
 * A Unity component that declares no members, so it adds no behavior.
 */
using UnityEngine;

namespace Renratix.Util {
  public class SelectParentOnSelect : MonoBehaviour {
  }
}
