using UnityEngine;

namespace Renratix.Ui
{
	/// <summary>
	/// A component that follows the size changes of its SizeBehavior (see SizeBehavior.ResizeAllComponents).
	/// </summary>
	public interface IResizable
	{
		void Resize(Vector2 deltaSize, Vector2 deltaPosition);
	}
}
