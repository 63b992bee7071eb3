using UnityEngine;

namespace Renratix.Ui
{
	/// <summary>
	/// This script is applied to the root UI object, rather than to a particular UI element.
	/// It ensures that the game's UI always is at least as large as the screen size.
	/// The system is somewhat smart and tries to replace and align different things.
	/// </summary>
	public class ResizeRootUI : MonoBehaviour 
	{
		/// <summary>
		/// The root object.
		/// </summary>
		public GameObject rootObject;
		
		// Use this for initialization
		void Start () 
		{
			Camera thisCamera = GetComponent<Camera>();
			
			//Definition of orthographic size: Camera's half-size when in orthographic mode.
			float orthographicHeight = thisCamera.orthographicSize * 2;
			// Camera width in units is aspect times height; for example, 16:9 with a height of 10
			// gives about 17.8.
			float cameraWidth = thisCamera.aspect * orthographicHeight;
					
			//Determine if we need to resize the UI
			SizeBehavior sizeComponent = null;
			if(rootObject == null || (sizeComponent = rootObject.GetComponent<SizeBehavior>()) == null)
			{
				Debug.LogWarning("No UI object attached, so no sizing will be done. To resize the UI, set Root Object to something with a Size Behavior component.");
				return;
			}

			//See if we need to do any resizing at all.
			float deltaWidth = Mathf.Max(cameraWidth - sizeComponent.LayoutSize.x, 0);
			float deltaHeight = Mathf.Max(orthographicHeight - sizeComponent.LayoutSize.y, 0);
			
			if(deltaWidth != 0 || deltaHeight != 0)
			{
				SizeBehavior.ResizeAllComponents(rootObject, deltaWidth, deltaHeight, Vector2.zero);
			}
		}
	}
}
