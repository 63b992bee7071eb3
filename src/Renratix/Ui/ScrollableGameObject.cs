/*
 * Places its GameObject at (-x × PageWidth, y × PageHeight) plus an offset whenever a
 * ScrollController reports page x and y.
 */
namespace Renratix.Ui
{
	using UnityEngine;

	public class ScrollableGameObject : MonoBehaviour, IScrollable, IResizable
	{
		public bool OffsetAtStartIsZero;
		private Vector2 offset;

		private void Awake()
		{
			if (this.OffsetAtStartIsZero)
			{
				// The starting local position becomes the offset, and Resize later shifts it.
				// Without the flag, the offset stays zero.
				this.offset = this.transform.localPosition;
			}
		}

		void IResizable.Resize(Vector2 deltaSize, Vector2 deltaPosition)
		{
			if (OffsetAtStartIsZero)
			{
				offset += deltaPosition;
			}
		}

		public virtual void SetScrollLocation(ScrollController scrollController, float x, float y)
		{
			this.transform.localPosition =
				new Vector2(
					-x * scrollController.PageWidth,
					 y * scrollController.PageHeight
				) + this.offset;
		}
	}
}
