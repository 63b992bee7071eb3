/*
 * Declares an empty MonoBehaviour with no fields or behavior of its own.
 */
using UnityEngine;

namespace Renratix.Ui {
  public class RendererLayer : MonoBehaviour { }
}
