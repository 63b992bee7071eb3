using UnityEngine;

/// <summary>
/// The game screen's help button; GameController only holds a reference to it.
/// </summary>
public class HelpButtonController : MonoBehaviour {
}
