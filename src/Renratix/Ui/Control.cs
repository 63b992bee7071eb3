/*
 * Holds a flag set of visual states and turns touch phases into calls to overridable hooks. State
 * changes go through the State property, which sends OnControlStateChanged to the components on
 * this GameObject, and only when the value really changes. TouchEvent offers each phase to the
 * multi-touch hook first, then to the single-touch hook for the one touch it tracks. Subclasses
 * override the hooks and return true when they consume the event. Click sends OnClick unless
 * monkey-click filtering blocks it.
 */
using UnityEngine;
using System;
using Renratix.Util;

namespace Renratix.Ui
{
	public class Control : MonoBehaviour
	{
		public struct ControlStateChangedMessageParameters
		{
			public readonly ControlState OldState;
			public readonly ControlState NewState;
			
			public ControlStateChangedMessageParameters(ControlState oldState, ControlState newState)
			{
				this.OldState = oldState;
				this.NewState = newState;
			}
		}
		
		/// <summary>
		/// Values combine; Up is zero, meaning no other flag is set, so Down|Selected is 3.
		/// </summary>
		[Flags]
		public enum ControlState
		{
			Up = 0,
			Down = 1,
			Selected = 2,
			Disabled = 4,
		}
		
		[BitMask(typeof(ControlState))]
		public ControlState state = ControlState.Up;
		/// <summary>
		/// When true, Click sends nothing while AndroidMonkeyToolHelper.CheckIfUserIsMonkey returns
		/// true.
		/// </summary>
		public bool ignoreMonkeyClicks = false;
		
		/// <summary>
		/// The touch the single-touch hooks get; it is captured on Began and released on Ended,
		/// Canceled or an unhandled Began.
		/// </summary>
		private ConcreteTouch singleTouch;
		
		/// <summary>
		/// Strips one flag in priority order: Down, then Selected, then Disabled; e.g.
		/// Down|Selected (3) gives Selected (2), then Up.
		/// </summary>
		public static ControlState FallbackState(ControlState state)
		{
			if ((state & ControlState.Down) == ControlState.Down)
			{
				return state & ~ControlState.Down;
			}
			if ((state & ControlState.Selected) == ControlState.Selected)
			{
				return state & ~ControlState.Selected;
			}
			if ((state & ControlState.Disabled) == ControlState.Disabled)
			{
				return state & ~ControlState.Disabled;
			}
			
			return ControlState.Up;
		}
		
		public ControlState State
		{
			get
			{
				return this.state;
			}
			set
			{
				// Equal values send nothing, so receivers only ever see real transitions.
				if (this.state != value)
				{
					ControlState oldState = this.state;
					this.state = value;
					this.SendControlStateChanged(oldState, value);
				}
			}
		}
		
		public bool Down
		{
			get { return (this.state & ControlState.Down) == ControlState.Down; }
			// Writes through State so the change message fires.
			set { this.State = value ? this.state | ControlState.Down : this.state & ~ControlState.Down; }
		}
		
		public bool Selected
		{
			get { return (this.state & ControlState.Selected) == ControlState.Selected; }
			set { this.State = value ? this.state | ControlState.Selected : this.state & ~ControlState.Selected; }
		}
		
		public bool Disabled
		{
			get { return (this.state & ControlState.Disabled) == ControlState.Disabled; }
			set {
				this.State = value ? this.state | ControlState.Disabled : this.state & ~ControlState.Disabled;
				// Disabling also turns interaction off and enabling turns it on, overwriting
				// whatever InteractionEnabled held.
				this.interactionEnabled = !value;
			}
		}
		
		public bool interactionEnabled = true;
		
		public bool InteractionEnabled
		{
			get
			{
				return this.interactionEnabled;
			}
			set
			{
				this.interactionEnabled = value;
			}
		}
		
		private void SendControlStateChanged(ControlState oldState, ControlState newState)
		{
			// DontRequireReceiver means no error when no component here has OnControlStateChanged.
			this.SendMessage("OnControlStateChanged", new ControlStateChangedMessageParameters(oldState, newState), SendMessageOptions.DontRequireReceiver);
		}
		
		/// <summary>
		/// Returns true if any hook consumed the event; the single-touch hook runs only when the
		/// multi-touch hook returned false.
		/// </summary>
		public virtual bool TouchEvent(TouchEvent touchEvent, ConcreteTouch[] touches)
		{
			bool isTouchHandled = false;
			switch (touchEvent.Phase)
			{
				case TouchPhase.Began:
					isTouchHandled = this.TouchesBegan(touches);
					break;
				case TouchPhase.Moved:
					isTouchHandled = this.TouchesMoved(touches);
					break;
				case TouchPhase.Canceled:
					isTouchHandled = this.TouchesCanceled(touches);
					break;
				case TouchPhase.Ended:
					isTouchHandled = this.TouchesEnded(touches);
					break;
				case TouchPhase.Stationary: // to suppress compiler warning
					break;
			}
			
			if (touchEvent.Phase == TouchPhase.Began)
			{
				// A new touch is taken from touches[0] if none is tracked or the dispatcher
				// rejects the old one, so a Began event needs a non-empty array.
				if (this.singleTouch == null || !touchEvent.Dispatcher.TouchIsValid(this.singleTouch))
				{
					this.singleTouch = touches[0];
				}
			}
			
			// The tracked touch's own phase must match, so a Moved event for another finger does
			// not call TouchMoved for a still finger.
			if (!isTouchHandled && this.singleTouch != null && this.singleTouch.Phase == touchEvent.Phase)
			{
				switch (touchEvent.Phase)
				{
					case TouchPhase.Began:
						isTouchHandled = this.TouchBegan(this.singleTouch);
						break;
					case TouchPhase.Moved:
						isTouchHandled = this.TouchMoved(this.singleTouch);
						break;
					case TouchPhase.Ended:
						isTouchHandled = this.TouchEnded(this.singleTouch);
						break;
					case TouchPhase.Canceled:
						isTouchHandled = this.TouchCanceled(this.singleTouch);
						break;
					case TouchPhase.Stationary: // to suppress compiler warning
						break;
				}
			}
			
			// The touch is released only if it is in this event, so an unhandled Began lets go of
			// the touch just taken.
			if (touchEvent.Phase == TouchPhase.Ended || touchEvent.Phase == TouchPhase.Canceled ||
				(touchEvent.Phase == TouchPhase.Began && !isTouchHandled))
			{
				if (Array.Exists(touches, (ConcreteTouch obj) => { return ReferenceEquals(this.singleTouch, obj); }))
				{
					this.singleTouch = null;
				}
			}
			
			return isTouchHandled;
		}
		
		/// <summary>
		/// Default hooks return false, meaning not handled.
		/// </summary>
		protected virtual bool TouchesBegan(ConcreteTouch[] touches)
		{
			return false;
		}
		
		protected virtual bool TouchBegan(ConcreteTouch touch)
		{
			return false;
		}

		protected virtual bool TouchesMoved(ConcreteTouch[] touches)
		{
			return false;
		}

		protected virtual bool TouchMoved(ConcreteTouch touch)
		{
			return false;
		}

		protected virtual bool TouchesCanceled(ConcreteTouch[] touches)
		{
			return false;
		}
		
		protected virtual bool TouchCanceled(ConcreteTouch touch)
		{
			return false;
		}
		
		protected virtual bool TouchesEnded(ConcreteTouch[] touches)
		{
			return false;
		}

		protected virtual bool TouchEnded(ConcreteTouch touch)
		{
			return false;
		}
		
		public virtual void Click()
		{
			// Either no filtering is asked for or the helper says the input is not a monkey.
			if(!ignoreMonkeyClicks || !AndroidMonkeyToolHelper.CheckIfUserIsMonkey())
			{
				this.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
			}
		}
	}
}
