using UnityEngine;

// I got tired of all my little additional nodes leaving their parents in a non-ideal state, lets just fix this shit...
[ExecuteInEditMode]
public class FixTransform : MonoBehaviour {
	void Start () {
        DoFixTransform();
	}
	
	void Update () {
        DoFixTransform();
	}

    /// <summary>
    /// Runs every frame, in the editor too, pinning this node and its direct children to the world
    /// origin with no rotation.
    /// </summary>
    void DoFixTransform() {
        DoFixTransform(transform, 1);
    }

    void DoFixTransform(Transform transform, int childLevels) {
        transform.position = Vector3.zero;
        transform.rotation = Quaternion.identity;

        // childLevels of 1 reaches direct children only; grandchildren keep their own placement.
        if (childLevels > 0) {
            childLevels--;
            foreach (Transform child in transform) {
                DoFixTransform(child, childLevels);
            }
        }
    }
}
