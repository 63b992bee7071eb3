/*
 * Passes inspector-assigned prefabs to the static dialog registries. Until this runs, Dialog falls
 * back to GUIDialog.
 */
using UnityEngine;

public class DialogInitialization : MonoBehaviour {

	public GameObject[] DialogPrefabs;
	public GameObject[] TextInputPrefabs;
	public GameObject TutorialDialogPrefab;
	
	void DoInitialization () {
		Dialog.SetGenericDialogPrefabs(DialogPrefabs);
		Dialog.SetTextDialogPrefabs(TextInputPrefabs);
		TutorialDialog.SetTutorialDialogPrefab(TutorialDialogPrefab);
	}
}
