using UnityEngine;
using System.Collections.Generic;
using System;
namespace Renratix.Ui
{
	/// <summary>
	/// A variant this object maintains godocracy over the size and layout of its children.
	/// Size is reported in units, not pixels, so incorrect layout means incorrect visuals.
	/// 
	/// Checklist for using SizeBehavior:
	///  - The object with the SizeBehavior should be parented by the "TouchCatcherLayer" (top-level layout control).
	/// </summary>
	public class SizeBehavior : MonoBehaviour, IResizable 
	{
		/// <summary>
		/// The flags determining how a child is auto-resized.
		/// From the programming guide: "If you add a view as a subview, the appropriate autoresizing masks are set for you automatically... you should only have to specify autoresizing behaviors for views you create programmatically."
		/// Visibility is not automatic, though.
		/// </summary>
		[Flags]
		public enum AutosizeMask
		{
			None = 0,
			FlexibleLeftMargin = 1,
			FlexibleWidth = 2,
			FlexibleRightMargin = 4,
			FlexibleTopMargin = 8,
			FlexibleHeight = 16,
			FlexibleBottomMargin = 32
		}

		/// <summary>
		/// Number of counterclockwise ninety-degree rotations of a child.
		/// </summary>
		private enum RotationType
		{
			NotRotated = 0,
			Rotated90 = 1,
			Rotated180 = 2,
			Rotated270 = 3
		}
		

		[SerializeField]
		private Vector2 layoutSize;
		
		/// <summary>
		/// The layout size -- the size of this object when it was loaded into the game.
		/// </summary>
		/// <value>The size of the layout.</value>
		public Vector2 LayoutSize
		{
			get
			{
				return layoutSize;
			}
			set
			{
				layoutSize = value;
			}
		}
		
		/// <summary>
		/// The "anchor" -- this is in [0..1] for each axis. This is the position of the object relative to its bottom-left position.
		/// </summary>
		/// <value>The size of the layout.</value>
		[SerializeField]
		protected Vector2 anchor = new Vector2(0, 0);
		/*
		 * Why can't I use LayoutSize instead of defaults here?
		 * -- Don't want to have to update all the prefabs. We want the option of using optional scaling rules.
		 */
		
		[SerializeField]
		[Renratix.Util.BitMask(typeof(AutosizeMask))]
		private AutosizeMask autosizeMask;
		
		public AutosizeMask AutosizingMask
		{
			get
			{
				return autosizeMask;
			}
			set
			{
				autosizeMask = value;
			}
		}
		
		[SerializeField]
		private bool resizeChildren = true;


		
		private bool InitialSizeApplied = false;
		
		protected Vector2 currentSize;
		
		/// <summary>
		/// The size of this object post-layout.
		/// </summary>
		/// <value>The size.</value>
		public Vector2 Size
		{
			get
			{
				return currentSize;
			}
			set
			{
				// The setter applies a delta, so setting Size twice with the same value changes
				// nothing the second time.
				Resize(value - currentSize, Vector2.zero);
			}
		}
		
		public Vector2 Anchor
		{
			get
			{
				return anchor;
			}
			set
			{
				anchor = value;
			}
		}

		void Awake() {
			// Also done lazily in Resize, because a parent may resize this object before its Awake
			// has run.
			if (!InitialSizeApplied) {
				currentSize = layoutSize;
				InitialSizeApplied = true;
			}
		}
		
		/// <summary>
		/// A utility function that says whether a rotation implies that height and width must be reversed.
		/// </summary>
		/// <returns><c>true</c>, if the rotation causes the height and width to reverse, <c>false</c> otherwise.</returns>
		/// <param name="type">Type.</param>
		private static bool getRotationTypeRequiresReversalOfHeightAndWidth(RotationType type)
		{
			//See if (type & Rotated90 == Rotated90)
			return (type & RotationType.Rotated90) == RotationType.Rotated90;
		}
		
		/// <summary>
		/// A utility function which says whether the anchor needs to be reversed given the rotation.
		/// </summary>
		/// <returns><c>true</c> if the anchor must be reversed for the given rotation; otherwise, <c>false</c>.</returns>
		/// <param name="type">Type.</param>
		/// <param name="horizontal">If set to <c>true</c> horizontal.</param>
		private static bool getRotationTypeRequiresReversalOfAnchor(RotationType type, bool horizontal)
		{
			// For 180 degrees both axes flip; for 90 or 270 degrees only one axis, and which one
			// depends on the direction.
			return type == RotationType.Rotated180 
				|| (type == RotationType.Rotated270 && !horizontal)
				|| (type == RotationType.Rotated90 && horizontal);
		}
		
		/// <summary>
		/// Resize the calling object with the given change in size and position. Recalculate the positions and sizes of children to match.
		/// </summary>
		/// <param name="delta">The change in object size. This can be zero in one or both components.</param>
		/// <param name="deltaPosition">The extra delta of the object's position. This is applied to all children of the calling object.</param>
		public void Resize(Vector2 delta, Vector2 deltaPosition)
		{
			if (!InitialSizeApplied) {
				currentSize = layoutSize;
				InitialSizeApplied = true;
			}

			if(delta != Vector2.zero)
			{
				currentSize += delta;
				
				if(resizeChildren)
				{
					//Pass down the resize request to children.
					foreach(Transform childTransform in transform)
					{
						GameObject childObject = childTransform.gameObject;
						
						SizeBehavior childSizeBehavior = childObject.GetComponent<SizeBehavior>();
						if (childSizeBehavior != null) {
							ResizeChild(childSizeBehavior, delta);
						}
					}
				}
			}
		}

		public void ResizeChild(SizeBehavior childSize)
		{
			// Uses the parent's total change from its layout size, for children added after the
			// parent was resized.
			ResizeChild(childSize, currentSize - layoutSize);
		}

		/// <summary>
		/// Resize the child specified with the parent's delta in size. The child will budge to fit the parent in the specified ways.
		/// </summary>
		/// <param name="childSize">The SizeBehavior to recalculate the size of</param>
		/// <param name="delta">Parent delta in size.</param>
		public void ResizeChild(SizeBehavior childSize, Vector2 delta)
		{
			if(childSize == null || !resizeChildren) return;

			// A zero delta returns before touching the child, so its position is never rewritten.
			if(delta == Vector2.zero) return;

			//Fetch the child layout size info
			AutosizeMask childAutosizeMask = childSize.autosizeMask;
			float childLayoutWidth = childSize.layoutSize.x;
			float childLayoutHeight = childSize.layoutSize.y;
			Transform childTransform = childSize.transform;
			float zRotation = childTransform.rotation.eulerAngles.z;
			
			//Process rotation limiting -- eulerAngles.z is in degrees, where image-space counterclockwise is positive.
			//I do not want to deal with non-orthogonal rotations and clockwise/counterclockwise problems.
			//Convert to a number of ninety-degree rotations in [0, 3].
			int rotationCount = Mathf.RoundToInt(zRotation / 90);
			// Snaps to the nearest quarter turn and wraps into [0, 3]; for example, 275 degrees
			// gives 3, and -90 degrees also gives 3.
			rotationCount %= 4;
			if(rotationCount < 0) rotationCount += 4;

			RotationType rotationType = (RotationType) rotationCount;

			//Continue processing based on rotation
			bool rotationRequiresReversedHeightAndWidth = getRotationTypeRequiresReversalOfHeightAndWidth(rotationType);
			
			//Temporaries representing the other side, if the objects are reversed.
			AutosizeMask FlexibleHWidth = rotationRequiresReversedHeightAndWidth ? AutosizeMask.FlexibleHeight : AutosizeMask.FlexibleWidth;
			AutosizeMask FlexibleHHeight = rotationRequiresReversedHeightAndWidth ? AutosizeMask.FlexibleWidth : AutosizeMask.FlexibleHeight;
			AutosizeMask FlexibleHLeftMargin = rotationRequiresReversedHeightAndWidth ? AutosizeMask.FlexibleTopMargin : AutosizeMask.FlexibleLeftMargin;
			AutosizeMask FlexibleHRightMargin = rotationRequiresReversedHeightAndWidth ? AutosizeMask.FlexibleBottomMargin : AutosizeMask.FlexibleRightMargin;
			AutosizeMask FlexibleHBottomMargin = rotationRequiresReversedHeightAndWidth ? AutosizeMask.FlexibleRightMargin : AutosizeMask.FlexibleBottomMargin;
			AutosizeMask FlexibleHTopMargin = rotationRequiresReversedHeightAndWidth ? AutosizeMask.FlexibleLeftMargin : AutosizeMask.FlexibleTopMargin;
			
			//reverse in certain circumstances
			float childLocalPositionX = rotationRequiresReversedHeightAndWidth ? childTransform.localPosition.y : childTransform.localPosition.x;
			float childLocalPositionY = rotationRequiresReversedHeightAndWidth ? childTransform.localPosition.x : childTransform.localPosition.y;
			float childWorkingWidth = rotationRequiresReversedHeightAndWidth ? childLayoutHeight : childLayoutWidth;
			float childWorkingHeight = rotationRequiresReversedHeightAndWidth ? childLayoutWidth : childLayoutHeight;
			
			setter setChildLocalPositionX = delegate(float position)
			{
				Vector3 position2 = childSize.transform.localPosition;
				position2.x = position;
				childSize.transform.localPosition = position2;
			};
			setter setChildLocalPositionY = delegate(float position)
			{
				Vector3 position2 = childSize.transform.localPosition;
				position2.y = position;
				childSize.transform.localPosition = position2;
			};

			// When rotated, the child's local x axis follows the parent's y axis, so the setters
			// swap along with the positions.
			if(rotationRequiresReversedHeightAndWidth)
			{
				setter tempSetter = setChildLocalPositionY;
				setChildLocalPositionY = setChildLocalPositionX;
				setChildLocalPositionX = tempSetter;
			}

			Vector2 childPositionOriginal = childSize.transform.localPosition;
			
			//Update child position and size
			float deltaWidth = MegaResize(rotationRequiresReversedHeightAndWidth ? delta.y : delta.x,
			                              childWorkingWidth,
			                              rotationRequiresReversedHeightAndWidth ? layoutSize.y : layoutSize.x,
			                              rotationRequiresReversedHeightAndWidth ? anchor.y : anchor.x,
			                              childTransform.localScale.x,
			                              childSize.anchor.x,
			                              childLocalPositionX,
			                              (childAutosizeMask & FlexibleHWidth) != 0,
			                              (childAutosizeMask & FlexibleHLeftMargin) != 0,
			                              (childAutosizeMask & FlexibleHRightMargin) != 0,
			                              getRotationTypeRequiresReversalOfAnchor(rotationType, true),
			                              setChildLocalPositionX);
			//and height
			float deltaHeight = MegaResize(rotationRequiresReversedHeightAndWidth ? delta.x : delta.y,
			                               childWorkingHeight,
			                               rotationRequiresReversedHeightAndWidth ? layoutSize.x : layoutSize.y,
			                               rotationRequiresReversedHeightAndWidth ? anchor.x : anchor.y,
			                               childTransform.localScale.y,
			                               childSize.anchor.y,
			                               childLocalPositionY,
			                               (childAutosizeMask & FlexibleHHeight) != 0,
			                               (childAutosizeMask & FlexibleHBottomMargin) != 0,
			                               (childAutosizeMask & FlexibleHTopMargin) != 0,
			                               getRotationTypeRequiresReversalOfAnchor(rotationType, false),
			                               setChildLocalPositionY);
			
			// Changes in position as well as size are passed to the child's own resizable
			// components.
			Vector2 positionDelta = childSize.transform.localPosition - (Vector3)childPositionOriginal;
			if(deltaWidth != 0 || deltaHeight != 0 || positionDelta != Vector2.zero)
			{
				ResizeAllComponents(childSize.gameObject, deltaWidth, deltaHeight, positionDelta);
			}
		}

		/// <summary>
		/// A delegate whose signature is used in the UI resize system.
		/// </summary>
		private delegate void setter(float value);

		/// <summary>
		/// Perform a resize of a child given the parent's sizing information.
		/// </summary>
		/// <param name="amount">Amount by which the parent has resized.</param>
		/// <param name="size">The size of the child object.</param>
		/// <param name="sequenceSize">The size of the parent -- the initial full area about which to perform a resize, usually layoutSize.x.</param>
		/// <param name="sequenceAnchor">Anchor of the parent. This is a multiplier counting how much of the parent's width to consider padding (* layoutSize.x). In general, it should be zero.</param>
		/// <param name="scale">Scale of the object before relativity. Figuring this in should enable us to combat rotation.</param>
		/// <param name="anchor">The child anchor -- how far positive or negative the child is (* scale * layoutSize.x).</param>
		/// <param name="pos">The position of the child within its padding.</param>
		/// <param name="adjustSize">If set to <c>true</c> adjust size.</param>
		/// <param name="adjustLowMargin">If set to <c>true</c> adjust low margin.</param>
		/// <param name="adjustHighMargin">If set to <c>true</c> adjust high margin.</param>
		/// <param name="reverseAnchor">If set to <c>true</c> reverse anchor.</param>
		/// <param name="positionSetter">Position setter a delegate which performs the move on the child.</param>
		private float MegaResize(float amount,
		                         float size, 
		                         float sequenceSize, 	
		                         float sequenceAnchor, 
		                         float scale, 	
		                         float anchor, 
		                         float pos, 
		                         bool adjustSize, bool adjustLowMargin, bool adjustHighMargin, bool reverseAnchor, setter positionSetter)
		{
			//answer initialized with the original value
			float answer = size;
			
			// Undone again before the position is computed, so only the size share uses the
			// reversed anchor.
			if(reverseAnchor)
			{
				anchor = 1 - anchor;
			}
			
			if(adjustSize)
			{
				//Don't adjust flexible width without a scale. Math is invalid.
				if(scale == 0) {
					scale = 1;
				}

				//If the size is flexible, we have more to add.
				float remainingSplit = sequenceSize;
				
				//Contract the parent by the extent of the child -- this leaves over the amount for us
				//pos is the center, so layoutWidth * scale * anchor is the negative extreme.
				float negativeExtreme = pos - size * scale * anchor;
				//and layoutWidth * scale * (1 - anchor) is the positive extreme
				float positiveExtreme = pos + size * scale * (1 - anchor);

				// A negative scale mirrors the child, so its extremes are ordered before the
				// margins are measured.
				if(negativeExtreme > positiveExtreme)
				{
					float swap = negativeExtreme;
					negativeExtreme = positiveExtreme;
					positiveExtreme = swap;
				}
				
				if(!adjustLowMargin)
				{
					remainingSplit -= (negativeExtreme + sequenceSize * sequenceAnchor);
				}
				
				if(!adjustHighMargin)
				{
					remainingSplit -= ((sequenceSize * (1 - sequenceAnchor)) - positiveExtreme);
				}
				
				//What proportion of that split does this child own?
				float proportionToAdd = size / remainingSplit;
				
				answer += amount * proportionToAdd;
			}
			
			//Determine the new x
			if(adjustSize || adjustLowMargin || adjustHighMargin)
			{
				//Set position
				if(reverseAnchor)
				{
					anchor = 1 - anchor;
				}
				
				//get the true-zero position in world-space (taking bottom left as origin) -- that is, where would the object be when pos = 0?
				float objectPosition = pos + sequenceSize * sequenceAnchor;
				//now we need to apply the current alignment
				if(!adjustLowMargin)
				{
					//Anchor from low position -- don't move the bottom left corner.
					if(scale > 0)
					{
						objectPosition += ((answer - size) * scale * anchor);
					}
					else
					{
						objectPosition += ((answer - size) * scale * (anchor - 1));
					}
				}
				else if(!adjustHighMargin)
				{
					//Anchor from high position -- don't move the top right corner.
					if(scale > 0)
					{
						objectPosition -= ((answer - size) * scale * (1 - anchor)) - amount;
					}
					else
					{
						objectPosition -= ((answer - size) * scale * (-anchor)) - amount;
					}
				}
				else
				{
					float xRemainder = sequenceSize - size * scale;
					float xSpacerSize;
					
					//Determine "minimal extreme" for calculating how much to center on.
					float extreme = Mathf.Min(objectPosition - size * scale * anchor, objectPosition + size * scale * (1 - anchor));
					
					// A child almost as wide as the parent would make the ratio below explode, so
					// it is simply centred instead.
					if(Mathf.Abs(xRemainder) < 0.1f)
					{
						//We don't want angry projectile launchers when this is a single-pixel -- calculating off this makes a too-large number
						xSpacerSize = (sequenceSize + amount - answer * scale) * 0.5f;
					}
					else
					{
						xSpacerSize = (extreme / xRemainder) * (sequenceSize + amount - answer * scale);
					}
					
					if(scale > 0)
					{
						objectPosition += ((answer - size) * scale * anchor) + (xSpacerSize - extreme);
					}
					else
					{
						objectPosition += ((answer - size) * scale * (anchor - 1)) + (xSpacerSize - extreme);
					}
				}
				// Converts back from the bottom-left origin into the parent's anchored local
				// space, using the parent's new size.
				objectPosition -= (sequenceSize + amount) * sequenceAnchor;
				
				positionSetter(objectPosition);
			}
			
			// Returns only the child's change in size; the new position has already been written
			// through the setter.
			return (answer - size);
		}
		
		/// <summary>
		/// Resize all components of a SizeBehaviour.
		/// </summary>
		/// <param name="child">Child.</param>
		/// <param name="dw">Dw.</param>
		/// <param name="dh">Dh.</param>
		/// <param name="deltaPosition">Delta position.</param>
		public static void ResizeAllComponents(GameObject child, float dw, float dh, Vector2 deltaPosition)
		{
			Vector2 deltaSize = new Vector2(dw, dh);
			MonoBehaviour[] behaviourList = child.GetComponents<MonoBehaviour>();
			
			foreach(MonoBehaviour behaviour in behaviourList)
			{
				// Every IResizable component on the object is resized, including this
				// SizeBehavior, which then recurses into its children.
				if(behaviour is IResizable)
				{
					((IResizable)behaviour).Resize(deltaSize, deltaPosition);
				}
			}
		}

		private static Dictionary<string, int> layerNameToLayerOrder = new Dictionary<string, int>();

		public struct LayerInfo
		{
			public int layerID;
			public int orderInLayer;
		}
		
		/// <summary>
		/// Hit-test this component and all children components.
		/// Because render camera changes are awfully slow to set up in Unity, we don't just unproject touch -- we hit-test all our children (we trust we're located at origin).
		/// </summary>
		/// <returns>The control hit, if any.</returns>
		/// <param name="touch">Touch.</param>
		public Control HitTest(ConcreteTouch touch)
		{
			LayerInfo bestSortingLayer;
			//Start below every sorting layer and order, so that any control can win.
			bestSortingLayer.layerID = int.MinValue;
			bestSortingLayer.orderInLayer = int.MinValue;
			return HitTest(touch, ref bestSortingLayer);
		}
		
		protected static LayerInfo GetLayerInfo(Renderer renderer)
		{
			LayerInfo layerInfo = new LayerInfo();
			layerInfo.layerID = 0;
			// An unknown layer name logs an error and leaves the layer ID at 0, the default from
			// TryGetValue.
			if (!layerNameToLayerOrder.TryGetValue(renderer.sortingLayerName, out layerInfo.layerID)) {
				Debug.LogError("Sorting Layer " + renderer.sortingLayerName + " is unknown. To fix this error, select the object with your TouchDispatcher in the editor.");
			}
			layerInfo.orderInLayer = renderer.sortingOrder;

			return layerInfo;
		}

		protected static LayerInfo GetLayerInfo(ControlLayer layer)
		{
			LayerInfo layerInfo = new LayerInfo();
			layerInfo.layerID = 0;
			if (!layerNameToLayerOrder.TryGetValue(layer.layerName, out layerInfo.layerID)) {
				Debug.LogError("Sorting Layer " + layer.layerName + " is unknown. To fix this error, select the object with your TouchDispatcher in the editor.");
			}
			layerInfo.orderInLayer = layer.orderInLayer;
			
			return layerInfo;
		}
		
		protected virtual Control HitTest(ConcreteTouch touch, ref LayerInfo bestSortingLayer)
		{
			//Inactive objects will not be touched.
			if(!gameObject.activeSelf)
				return null;

			//state variable - the control touched
			Control bestControl = null;
			Vector2 objectTouch = touch.GetPositionInObject(gameObject);
		
			//get the sortingLayer we're considering right now. This is imperative for keeping explicit rendering order in terms of what we're hit testing 
			//-- we only reject objects that are both behind the current object and beneath it.
			LayerInfo layerInfoWhereWeAre = new LayerInfo() { layerID = 0, orderInLayer = 0 };
			ControlLayer controlLayer = GetComponent<ControlLayer>();
			Control control = GetComponent<Control>();
			if(controlLayer != null)
			{
				layerInfoWhereWeAre = GetLayerInfo(controlLayer);
			}
			else if(GetComponent<Renderer>() != null)
			{
				layerInfoWhereWeAre = GetLayerInfo(GetComponent<Renderer>());
			}
			else if(control != null)
			{
				Debug.LogError("Controls must have renderers or ControlLayers to get at sorting layer information.");
				return null;
			}
			
			//render early-out - avoid expensive hit tests against things that are definitely behind the most recently reported thing.
			if(controlLayer != null || GetComponent<Renderer>() != null)
			{	
				// Ties in order are rejected, so among equal layers the control found first keeps
				// the hit.
				if(layerInfoWhereWeAre.layerID < bestSortingLayer.layerID
				   || (layerInfoWhereWeAre.layerID == bestSortingLayer.layerID && layerInfoWhereWeAre.orderInLayer <= bestSortingLayer.orderInLayer))
				{
					return null;
				}
			}
			
			//if there's a control here, start there, since it might be interactionDisabled
			if(control != null && !control.interactionEnabled)
			{
				//Disqualify interaction-disabled controls from hit testing.
				return null;
			}

			// Bounds are measured from the anchor point. For example, anchor 0.5 with width 4
			// spans -2 to 2.
			if(objectTouch.x >= -anchor.x * currentSize.x
			   && objectTouch.y >= -anchor.y * currentSize.y
			   && objectTouch.x <= (1 - anchor.x) * currentSize.x
			   && objectTouch.y <= (1 - anchor.y) * currentSize.y)
			{
				//Search through children.
				foreach(Transform t in transform)
				{
					SizeBehavior childBehavior = t.GetComponent<SizeBehavior>();
					if(childBehavior != null)
					{
						// Later children overwrite earlier hits; bestSortingLayer has already been
						// raised, so only a child drawn in front can replace one.
						Control result = childBehavior.HitTest(touch, ref bestSortingLayer);
						if(result != null)
						{
							bestControl = result;
						}
					}
				}

				// A parent control is used only when no child control was hit.
				if(bestControl == null && control != null)
				{
					bestControl = control;
					bestSortingLayer = layerInfoWhereWeAre;
				}
			}
			
			return bestControl;
		}

		/// <summary>
		/// Ask this behavior to update the cached layer name/layer depth number information.
		/// </summary>
		/// <param name="layerNames">An array of layer names, arranged from least-close to most-close (order by the standard ordering).</param>
		public static void UpdateLayerNames(string[] layerNames)
		{
			layerNameToLayerOrder.Clear();
			for(int i = 0; i < layerNames.Length; i++)
			{
				// The index is the draw rank; a duplicated name keeps its last index.
				layerNameToLayerOrder[layerNames[i]] = i;
				if(layerNames[i].Equals("Default"))
				{
					//This is a special case due to a Unity lack of consistency. When referencing the Default sorting layer, layerName = string.Empty.
					layerNameToLayerOrder[string.Empty] = i;
				}
			}
		}
	}
}
