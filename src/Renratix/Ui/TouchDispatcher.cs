using System;
using System.Collections.Generic;
using UnityEngine;

namespace Renratix.Ui
{
	/// <summary>
	/// "Touch dispatcher". Should be attached to a camera which will be used for rendering.
	/// Dispatches touch events when the screen is tapped.
	/// 
	/// **At this time, we only support one render camera per scene.**
	/// </summary>
	public class TouchDispatcher : MonoBehaviour
	{
		/// <summary>
		/// Details that an event occurred.
		/// If the event was handled, further handling should be stopped.
		/// </summary>
		public class TouchOccurredEventArgs : EventArgs
		{
			internal TouchOccurredEventArgs(TouchEvent touchEvent, ConcreteTouch[] touches)
			{
				TouchEvent = touchEvent;
				Touches = touches;
			}

			public TouchEvent TouchEvent { get; private set; }
			public ConcreteTouch[] Touches { get; private set; }
			public bool Handled { get; set; }
		}

		/// <summary>
		/// Occurs whenever a touch event occurs.
		/// Happens before the individual control is asked to handle the event.
		/// </summary>
		public static event EventHandler<TouchOccurredEventArgs> TouchOccurred;

		/// <summary>
		/// The object to look for Size Behaviors in to call HitTest.
		/// Touches outside the root object will not be handled.
		/// </summary>
		public GameObject rootObject;

		/// <summary>
		/// The currently-running touches. The indices of this array should correspond to the Touch fingerIds.
		/// To prevent against misbehaving code, this array is resized to make room for any touch index.
		/// <9 entries should not be a performance problem.
		/// </summary>
		private ConcreteTouch[] activeTouches = new ConcreteTouch[4];
	
		/// <summary>
		/// The screen width, truncated to a float for easier math.
		/// </summary>
		private float screenWidth;

		/// <summary>
		/// The screen height, truncated to a float for easier math.
		/// </summary>
		private float screenHeight;
		
		/// <summary>
		/// For converting between touch screen coordinates and in-game coordinates (whose units are in 100/cm).
		/// </summary>
		private float screenScaleAmount;

		/// <summary>
		/// For converting between touch screen coordinates and in-game coordinates -- this is the width from the green line.
		/// </summary>
		private float screenXOffset;

		/// <summary>
		/// For converting between touch screen coordinates and in-game coordinates -- this is the height from the blue line.
		/// </summary>
		private float screenYOffset;

		/// <summary>
		/// Used privately, to get sorting layer orders in HitTest.
		/// </summary>
		[SerializeField]
		private string[] sortingLayerNames;
		
		/// <summary>
		/// Invalidated control to touches mapping for each given update.
		/// </summary>
		private System.Collections.Generic.Dictionary<Control, System.Collections.Generic.List<ConcreteTouch>> touchedControlToTouches = new System.Collections.Generic.Dictionary<Control, System.Collections.Generic.List<ConcreteTouch>>();

		/// <summary>
		/// A temporary list used to collect unhandled touches.
		/// </summary>
		private System.Collections.Generic.List<ConcreteTouch> unhandledTouches = new System.Collections.Generic.List<ConcreteTouch>();

		public TouchDispatcher()
		{
		}

		void Awake()
		{
			screenWidth = Screen.width;
			screenHeight = Screen.height;
			SizeBehavior.UpdateLayerNames(sortingLayerNames);			
		}

		/// <summary>
		/// Enables or disables the touch dispatcher.
		/// </summary>
		public static void SetEnabled(bool touchDispatcherShouldBeEnabled)
		{
			TouchDispatcher touchDispatcher = FindObjectOfType<TouchDispatcher>();
			if(touchDispatcher)
			{
				touchDispatcher.enabled = touchDispatcherShouldBeEnabled;
			}
		}

		private void UpdateCameraInformation()
		{
			Camera theCamera = GetComponent<Camera>();

			//Definition of orthographic size: Camera's half-size when in orthographic mode.
			float totalHeight = theCamera.orthographicSize * 2;

			// Units per pixel: the full camera height divided by the screen height. For example,
			// orthographicSize 5 on a 1000-pixel-tall screen gives 10 / 1000 = 0.01.
			screenScaleAmount = totalHeight / screenHeight;
			// Shifts touch origin from the bottom-left corner to the camera centre, so y runs from
			// -totalHeight/2 to +totalHeight/2.
			screenYOffset = totalHeight * -0.5f;
			// Half the screen width in game units, negated; with a scale of 0.01 and a
			// 2000-pixel-wide screen this is -10.
			screenXOffset = screenWidth * screenScaleAmount * -0.5f;
		}

		void OnDisable()
		{
			CancelAllTouches();			
		}

		bool touchesCanceled = false;
		/// <summary>
		/// Cancels all active touches. Used when the app is backgrounded.
		/// </summary>
		public void CancelAllTouches()
		{
			// Set at the end of this method and reset at the start of every handleTouches, so only
			// back-to-back calls with no dispatch between are skipped.
			if(touchesCanceled)
			{
				//Duplicate calls are eaten.
				return;
			}
			
			foreach(ConcreteTouch touch in activeTouches)
			{
				if(touch != null)
				{
					//Causes a cancellation the control which was touched will handle "dry" at the next Update.
					touch.Cancel();
				}
			}
			//Give controls a chance to handle the cancelled touches.
			handleTouches(activeTouches);

			//Clear out the activeTouches array.
			for(int i = 0; i < activeTouches.Length; i++)
			{
				activeTouches[i] = null;
			}

			touchesCanceled = true;
		}
		
		void Update()
		{
			// Recomputed every frame, so changes to orthographicSize take effect on the next
			// Update, but the screen size cached in Awake does not.
			UpdateCameraInformation();

			//Allocate temp objects.
			ConcreteTouch.CoordinateScaler scaler = delegate(Vector2 original, bool relative) { return new Vector2(original.x * screenScaleAmount + (relative ? 0 : screenXOffset), original.y * screenScaleAmount + (relative ? 0 : screenYOffset)); };
			Touch[] touches = Input.touches;
			// Aliases activeTouches, so writes through either name reach the same array until a
			// resize, after which both are pointed at the new array.
			ConcreteTouch[] touchesToHandle = activeTouches;

			//Iterate over active touches and "gently" advance their states.
			foreach(Touch t in touches)
			{
				int index = t.fingerId;

				//Discard out-of-range fingerIds -- it's probably the OS playing games with us.
				if(index > 50)
				{
					Debug.LogWarning("Way too many touches. Ignoring touch " + index);
					continue;
				}

				//Make sure there's enough room in the array.
				if(index >= activeTouches.Length)
				{
					Array.Resize(ref touchesToHandle, index + 1);
					activeTouches = touchesToHandle;
				}

				// A fingerId with no tracked touch is only started on Began; a touch first seen in
				// any other phase is dropped.
				if(touchesToHandle[index] != null)
				{
					//Update the status of this particular touch index.
					touchesToHandle[index].Update(t, scaler);
				}
				else if (t.phase == TouchPhase.Began)
				{
					touchesToHandle[index] = new ConcreteTouch(t, scaler);
				}

			}

			//Begin passing touches back to whomever cares about them.
			handleTouches(touchesToHandle);

			//Finally, clear out ended or cancelled touches, now that any pending events have been handled.
			for(int i = 0; i < activeTouches.Length; i++)
			{
				ConcreteTouch t = activeTouches[i];
				if(t != null && (t.Phase == TouchPhase.Ended || t.Phase == TouchPhase.Canceled))
				{
					activeTouches[i] = null;
				}
			}
		}

		/// <summary>
		/// Asks controls to handle touch events, giving them the information they need.
		/// </summary>
		/// <param name="touches">Touches.</param>
		private void handleTouches (ConcreteTouch[] touches)
		{
			//This kind of state management allows us to continue in event of failure.
			touchesCanceled = false;

			if(touches == null)
			{
				return;
			}

			// Indexes phasesHandled by the enum's integer value, which relies on TouchPhase values
			// running from 0 without gaps.
			TouchPhase[] phases = (TouchPhase[])Enum.GetValues(typeof(TouchPhase));
			bool[] phasesHandled = new bool[ phases.Length ];

			//Fire overall touch event to all listeners, stopping if we're explicitly told to do so.
			if(TouchOccurred != null)
			{
				// One event per phase present, each carrying the whole touch array, so listeners
				// must filter by touch phase themselves.
				foreach (TouchPhase phase in phases) {
					int phaseCount = countTouchesInPhase(touches, phase);
					if (phaseCount > 0) {
						TouchEvent e = new TouchEvent(this, phase);
						phasesHandled [(int)phase] = OnTouchOccurred(e, touches);
					}
				}
			}

			//Record unhandled touches and controls for further handling.
			foreach(ConcreteTouch touch in touches)
			{
				// Stationary touches never reach controls, and any phase a global listener marked
				// handled is withheld from controls.
				if(touch != null && !phasesHandled[(int)touch.Phase] && touch.Phase != TouchPhase.Stationary)
				{
					// Hit-testing happens only when a touch begins; later phases go to the same
					// control even if the finger leaves it.
					if(touch.TouchedControl == null && touch.Phase == TouchPhase.Began)
					{
						touch.TouchedControl = hitTest(touch);
					}

					if(touch.TouchedControl != null)
					{
						List<ConcreteTouch> touchList;
						touchedControlToTouches.TryGetValue(touch.TouchedControl, out touchList);

						if(touchList == null)
						{
							touchList = new List<ConcreteTouch>();
							touchedControlToTouches[touch.TouchedControl] = touchList;
						}

						touchList.Add(touch);
					}
					else
					{
						unhandledTouches.Add(touch);
					}
				}
			}

			//Begin calling in relevant touches on a control-by-control basis.
			foreach(KeyValuePair<Control, List<ConcreteTouch>> pair in touchedControlToTouches)
			{
				Control control = pair.Key;
				List<ConcreteTouch> associatedTouches = pair.Value;

				foreach(TouchPhase phase in phases)
				{
					if(phasesHandled[(int)phase])
					{
						//OnTouchOccurred signaled that phase was handled.
						continue;
					}

					int phaseCount = countTouchesInPhase(associatedTouches, phase);
					if (phaseCount > 0) {
						ConcreteTouch[] touchesInPhase = new ConcreteTouch[phaseCount];

						int refillTouchesInPhase = 0;
						foreach(ConcreteTouch t in associatedTouches)
						{
							if(t.Phase == phase)
							{
								touchesInPhase[refillTouchesInPhase] = t;
								++refillTouchesInPhase;
							}
						}

						TouchEvent e = new TouchEvent(this, phase);
						control.TouchEvent(e, touchesInPhase);
					}

					// After a cancel inside a handler, the remaining controls are skipped and the
					// lists below are not cleared here; the cancel pass has already dispatched and
					// cleared them.
					if(touchesCanceled)
					{
						return;
					}
				}
			}

			// Collected but never dispatched; cleared so the list does not grow across frames.
			unhandledTouches.Clear();
			touchedControlToTouches.Clear();
		}

		/// <summary>
		/// Determines whether this touch is valid i.e. dispatched by this TouchDispatcher in the last update.
		/// </summary>
		/// <returns><c>true</c> if this touch is valid; otherwise, <c>false</c>.</returns>
		/// <param name="touch">Touch.</param>
		public bool TouchIsValid(ConcreteTouch touch)
		{
			// A touch is valid only while its reference is still held in activeTouches; ended
			// touches are removed at the end of each Update.
			return Array.Exists(
				activeTouches,
				delegate(ConcreteTouch obj)
				{
					return obj == touch;
				}
			);
		}

		/// <summary>
		/// Raises the touch occurred event.
		/// </summary>
		/// <param name="touchEvent">The touch event.</param>
		/// <param name="touches">Touches.</param>
		protected virtual bool OnTouchOccurred(TouchEvent touchEvent, ConcreteTouch[] touches)
		{
			// Copied to a local so an unsubscribe during the call cannot null the field between
			// the check and the invoke.
			EventHandler<TouchOccurredEventArgs> handler = TouchOccurred;
			if(handler != null)
			{
				TouchOccurredEventArgs args = new TouchOccurredEventArgs(touchEvent, touches);
				handler(this, args);
				return args.Handled;
			}

			return false;
		}
		
		/// <summary>
		/// Count the number of given touches in the list which are in the given phase.
		/// </summary>
		/// <returns>The number of touches in the given phase.</returns>
		/// <param name="list">List of touches to consider. May include nulls.</param>
		/// <param name="phase">Phase of the touch we're needing to count.</param>
		private int countTouchesInPhase(ICollection<ConcreteTouch> list, TouchPhase phase)
		{
			int phaseCount = 0;
			foreach(ConcreteTouch t in list)
			{
				if(t != null && t.Phase == phase)
				{
					phaseCount++;
				}
			}
			return phaseCount;
		}

		/// <summary>
		/// Finds the object that the given touch hits, if any.
		/// </summary>
		/// <returns>The object hit, if any.</returns>
		/// <param name="touch">Touch to evaluate.</param>
		private Control hitTest(ConcreteTouch touch)
		{
			// Touches are only tested against the root's SizeBehavior tree, so controls outside it
			// can never be hit.
			SizeBehavior size = rootObject == null ? null : rootObject.GetComponent<SizeBehavior>();
			if(size == null)
			{
				Debug.LogWarning("No root object or no size info on root object; touch events will not work!");
				return null;
			}
			return size.HitTest(touch);
		}
	}
}
