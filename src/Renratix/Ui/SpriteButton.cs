/*
 * Shows a sprite for each control state on the SpriteRenderer of the same GameObject.
 * OnControlStateChanged picks the sprite for the exact state value, including the combined
 * Down|Selected and Selected|Disabled states. If the matching sprite is null, the state matches
 * none, or there is no SpriteRenderer, the current sprite stays.
 */
namespace Renratix.Ui
{
	using UnityEngine;

	public class SpriteButton : Button
	{
		public Sprite UpSprite;

		public Sprite DownSprite;

		public Sprite SelectedSprite;

		public Sprite DisabledSprite;

		public Sprite DownSelectedSprite;

		public Sprite DisabledSelectedSprite;

		void OnControlStateChanged(ControlStateChangedMessageParameters parameters)
		{
			var spriteRenderer = this.GetComponent<SpriteRenderer>();
			if (spriteRenderer != null)
			{
				if (state == ControlState.Up && this.UpSprite != null)
				{
					spriteRenderer.sprite = this.UpSprite;
				}
				else if (state == ControlState.Down && this.DownSprite != null)
				{
					spriteRenderer.sprite = this.DownSprite;
				}
				else if (state == ControlState.Selected && this.SelectedSprite != null)
				{
					spriteRenderer.sprite = this.SelectedSprite;
				}
				else if (state == ControlState.Disabled && this.DisabledSprite != null)
				{
					spriteRenderer.sprite = this.DisabledSprite;
				}
				else if (state == (ControlState.Down | ControlState.Selected) && this.DownSelectedSprite != null)
				{
					spriteRenderer.sprite = this.DownSelectedSprite;
				}
				else if (state == (ControlState.Selected | ControlState.Disabled) && this.DisabledSelectedSprite != null)
				{
					spriteRenderer.sprite = this.DisabledSelectedSprite;
				}
			}
		}
	}
}
