/*
 * Test behaviour that, on each click, queues a combined action on its own ActionRunner. The action
 * moves two transforms to their destinations over 2.0 seconds, the second with polynomial easing
 * of exponent 4. The runner is ticked every Update.
 */
using UnityEngine;
using Renratix.Ui;

public class TestAction : MonoBehaviour {
    public Transform toMove1, toMove2;
    public Transform dest1, dest2;

    private ActionRunner runner;

	// Use this for initialization
	void Start () {
        runner = new ActionRunner();
	}

    void OnClick() {
        TransformAction moveAction1 = new TransformAction(toMove1, 2.0f, dest1);
        TransformAction moveAction2 = new TransformAction(toMove2, 2.0f, dest2);

        runner.AddAction(moveAction1.And(moveAction2.EasePolynomial(4.0f)));
    }

	// Update is called once per frame
	void Update () {
        runner.Update();
	}
}
