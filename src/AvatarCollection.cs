/*
 * Exposes a list of animator controllers, assigned in the inspector, as a component field.
 */
using UnityEngine;
using System.Collections.Generic;

public class AvatarCollection : MonoBehaviour {
	public List<RuntimeAnimatorController> AvatarAnimations;
}
