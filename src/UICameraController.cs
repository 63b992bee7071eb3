/*
 * Declares a MonoBehaviour with no fields or behavior.
 */
using UnityEngine;

public class UICameraController : MonoBehaviour {
}
