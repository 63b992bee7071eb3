/*
 * Ends the human player's discard through the inspector-assigned GameController when this object
 * is clicked.
 */
using UnityEngine;
using Renratix.Util;
using Renratix.Ui;

public class DiscardToCrib : MonoBehaviour {
    public GameController GameController;

    private void OnClick() {
        GameController.Human.FinishDiscard();
    }
}
