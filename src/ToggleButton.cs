/*
 * Shows or hides SelectedImage to match Selected whenever OnControlStateChanged runs.
 */
using UnityEngine;
using Renratix.Ui;

public partial class ToggleButton : Button
{
	public GameObject SelectedImage;
	private bool selected = false;

	private void OnControlStateChanged()
	{
		if (SelectedImage != null)
			SelectedImage.SetActive(Selected);
	}
}
