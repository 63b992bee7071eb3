using UnityEngine;

namespace Renratix.Ui
{
	/// <summary>
	/// This is meant to be attached to a prefab of a complex element that may be resized.
	/// When the prefab is instatiated, it will resize to fit the requirements of its parent.
	/// </summary>
	[RequireComponent(typeof(SizeBehavior))]
	public class ResizePrefab : MonoBehaviour 
	{
		/// <summary>
		/// Runs in Start, after the parent may already have been resized; the child catches up by
		/// the parent's total change from its layout size.
		/// </summary>
		void Start () 
		{
			if(transform.parent == null)
			{
				return;
			}

			SizeBehavior parentSizeBehavior = transform.parent.GetComponent<SizeBehavior>();
			if(parentSizeBehavior != null)
			{
				parentSizeBehavior.ResizeChild(GetComponent<SizeBehavior>());
			}
		}
	}
}
