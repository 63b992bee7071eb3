using UnityEngine;


namespace Renratix.Ui
{
	/// <summary>
	/// Area camera. Will shrink itself to fit its size behavior, and center
	/// around its associated transform.
	/// </summary>
	[ExecuteInEditMode]
	[RequireComponent(typeof(Camera))]
	[RequireComponent(typeof(SizeBehavior))]
	public class AreaCamera : MonoBehaviour
	{
		Vector2 positionOffset;

		Vector2 setPosition;
		Vector2 setSize;
		Vector3 lastScale;

		#region Camera code

		void Start ()
		{
			UpdateCameraRect();
		}
		
		void LateUpdate () 
		{
			// Recomputes only when position, size or world scale changed since the last pass.
			if(!setPosition.Equals((Vector2)transform.position) || !setSize.Equals(Size ()) || lastScale != transform.lossyScale)
			{
				this.UpdateCameraRect();
			}
		}

		Vector2 Size ()
		{
			if (Application.isPlaying)
				return GetComponent<SizeBehavior> ().Size;
			else
				return GetComponent<SizeBehavior> ().LayoutSize;
		}

		/// <summary>
		/// Updates the rect of the camera, and also changes its position within the parent area
		/// to ensure it aligns with the anchor of the area.
		/// 
		/// Because this shifts the camera (rather than just shrinking it at the sides and top/bottom)
		/// this means the physical camera cannot be used for anything that depends on camera position,
		/// such as UI elements or raycasting.
		/// </summary>
		void UpdateCameraRect()
		{
			if(Camera.main == null)
				return;

			// Undoes the previous frame's shift first so the offset never accumulates.
			if (Application.isPlaying)
				this.transform.position -= (Vector3)positionOffset;

			//Cache lossy scale, since it's expensive
			lastScale = this.transform.lossyScale;

			//Get the size of the Main Camera
			float camSizeY = Camera.main.orthographicSize * 2;
			float camSizeX = Camera.main.aspect * camSizeY;
			Vector2 camSize = new Vector2(camSizeX, camSizeY);
			Vector2 camHalfSize = camSize/2;

			//Positions relative to the Camera ([0,0] = Centered on the Camera)

			//Setup
			setPosition = this.transform.position;
			Vector2 sizeCenter = setPosition - (Vector2)Camera.main.transform.position;

			//Size
			Vector2 sizeSquash = sizeCenter + camHalfSize;

			//Shrink the camera area down to be the apparent local space (e.g. [0,0] = bottom left)
			//Rather than absolute space (e.g. [-width/2, -height/2]).
			//This also makes rect coords a percentage from 0 to 1 that it occupies, so the screen is [0,0] to [1,1].
			Vector2 Square = new Vector2(sizeSquash.x/camSize.x, sizeSquash.y/camSize.y);

			//Make the position reflect centering on the screen ([0,0] = center, not bottom left)
			Vector2 positionScrunch = new Vector2(Square.x - 0.5f, Square.y - 0.5f);

			//Percentage Calculations. Calculate Percentages used in Rect.

			//Anchoring
			Vector2 areaSize = setSize = Size();
			// Fraction of the main camera view the area covers, e.g. width 4 in a view 16 wide at
			// scale 1 gives 0.25.
			Vector2 percentageAnchor = new Vector2(areaSize.x/camSize.x * lastScale.x, areaSize.y/camSize.y * lastScale.y);

			//Adjustment Percentages
			Vector2 percentMarginAdjust = new Vector2 (1 - percentageAnchor.x, 1 - percentageAnchor.y);
			Vector2 percentHalfMarginAdjust = percentMarginAdjust/2;

			//Set Anchor
			GetComponent<SizeBehavior>().Anchor = new Vector2(0.5f, 0.5f);

			//Shrink the camera to match local space
			Camera cam = GetComponent<Camera>();
			cam.orthographic = true;

			//Align the camera's position to the anchor
			Vector2 anchorAdjustedPos = percentHalfMarginAdjust + positionScrunch;

			//Construct a Rect for the camera behavior
			Rect newRect = new Rect(	anchorAdjustedPos.x,
										anchorAdjustedPos.y,
										percentageAnchor.x,
										percentageAnchor.y);

			// Holds the unclipped size so the clipped amount can be taken from it below.
			positionOffset = newRect.size;

			//Clip to rect!
			float dirX = 1;
			float dirY = 1;
			if(newRect.x < 0) //Clip from bottom left, maybe
			{
				// x is negative here, so this trims the part hanging off the left edge.
				newRect.width += newRect.x; //Subtract the absolute value from the width to clip correctly
				newRect.x = 0;
			}
			else if(newRect.xMax > 1) //Clip from top right
			{
				float excess = newRect.xMax - 1;
				newRect.width -= excess;
				newRect.x = 1 - newRect.width; //Offset the position to ensure correct clipping
				// Clipping on the far side shifts the camera the other way.
				dirX = -1;
			}
			if(newRect.y < 0)
			{
				newRect.height += newRect.y;
				newRect.y = 0;
			}
			else if(newRect.yMax > 1)
			{
				float excess = newRect.yMax - 1;
				newRect.height -= excess;
				newRect.y = 1 - newRect.height;
				dirY = -1;
			}

			// Clipped fraction, converted to world units by half the view size, e.g. 0.1 clipped
			// on a 16 wide view moves 0.8.
			positionOffset -= newRect.size;
			positionOffset.x *= camSize.x/2 * dirX;
			positionOffset.y *= camSize.y/2 * dirY;
			//If we're not visible, hide us. Otherwise, this causes a divide by zero and that's super annoying.
			if(newRect.width <= 0 || newRect.height <= 0)
			{
				// A zero or negative rect would divide by zero in the camera, so the camera is
				// turned off instead.
				cam.enabled = false;
				this.positionOffset = Vector2.zero;
			}
			else
			{
				cam.enabled = true;
				//Adjust orthographic size
				cam.orthographicSize = (newRect.height * camSize.y)/2;

				cam.rect = newRect;

				if (Application.isPlaying)
					this.transform.position += (Vector3)positionOffset;
			}
		}

		#endregion
	}
}
