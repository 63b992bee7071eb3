using System;
using UnityEngine;
using Renratix.Ui;

namespace Renratix.Ui
{
	/// <summary>
	/// A touch event listener catches touch events from the touch dispatcher and calls an appropriate method.
	/// </summary>
	public class TouchEventListener : MonoBehaviour
	{
		/// <summary>
		/// Determines whether this listener handles events which have already been handled.
		/// </summary>
		public bool IgnoreHandledEvent = true;

		/// <summary>
		/// Automatically handles touch began events.
		/// Use this if you don't doing anything special with TouchesBegan.
		/// </summary>
		public bool AutomaticallyHandleTouchBegan;

		/// <summary>
		/// The touch currently under consideration by this object.
		/// </summary>
		private ConcreteTouch singleTouch;
		
		public TouchEventListener()
		{
		}

		void OnEnable()
		{
			// Static event: subscription must be paired with OnDisable or a destroyed listener
			// stays referenced.
			TouchDispatcher.TouchOccurred += TouchOccurred;
		}

		void OnDisable()
		{
			TouchDispatcher.TouchOccurred -= TouchOccurred;
		}

		/// <summary>
		/// Occurs when a touch event... touches us.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="args">The event arguments.</param>
		public void TouchOccurred(object sender, TouchDispatcher.TouchOccurredEventArgs args)
		{
			//Some subclass listeners want to ignore certain events (the DragController generally only wants to move things once).
			if(IgnoreHandledEvent && args.Handled)
				return;

			// The per-phase array handler runs first; the single-touch handler runs only if that
			// one returned false.
			bool handled = false;
			TouchEvent tev = args.TouchEvent;
			ConcreteTouch[] touches = args.Touches;
			switch(tev.Phase)
			{
				case TouchPhase.Began:
					handled = TouchesBegan(touches);
					break;
				case TouchPhase.Moved:
					handled = TouchesMoved(touches);
					break;
				case TouchPhase.Canceled:
					handled = TouchesCanceled(touches);
					break;
				case TouchPhase.Ended:
					handled = TouchesEnded(touches);
					break;
				case TouchPhase.Stationary:
					//do nothing for stationary
					break;
			}

			//Latch onto a touch which began. Deliver all subsequent updates to this touch.
			if(tev.Phase == TouchPhase.Began)
			{
				// Keeps the first touch of a Began batch unless the current one is still live, so
				// a second finger does not steal the latch.
				if(singleTouch == null || !tev.Dispatcher.TouchIsValid(singleTouch))
				{
					singleTouch = touches[0];
				}
			}

			if(!handled && singleTouch != null && singleTouch.Phase == tev.Phase)
			{
				if(tev.Phase == TouchPhase.Began)
				{
					handled = TouchBegan(singleTouch);
				}
				else if(tev.Phase == TouchPhase.Moved)
				{
					handled = TouchMoved(singleTouch);
				}
				else if(tev.Phase == TouchPhase.Ended)
				{
					handled = TouchEnded(singleTouch);
				}
				else if(tev.Phase == TouchPhase.Canceled)
				{
					handled = TouchCanceled(singleTouch);
				}
			}

			//Lose our single touch -- we're no longer delivering to this touch.
			if(tev.Phase == TouchPhase.Ended || tev.Phase == TouchPhase.Canceled || (tev.Phase == TouchPhase.Began && !handled))
			{
				if(Array.Exists(touches, delegate(ConcreteTouch obj) { return singleTouch == obj; }))
				{
					singleTouch = null;
				}
			}

			// OR-ed in so a later listener cannot clear a handled flag set by an earlier one.
			args.Handled |= handled;
		}
		
		/// <summary>
		/// Looks at the given touch phase data and calls the singular touch mode.
		/// </summary>
		/// <param name="touches">The touches, must be from the same phase and ideally from the same tick.</param>
		/// <returns>True if the call was handled and cascading should be aborted.</returns>
		protected virtual bool TouchesBegan(ConcreteTouch[] touches)
		{
			return AutomaticallyHandleTouchBegan;
		}

		protected virtual bool TouchBegan(ConcreteTouch touch) {
			return false;
		}

		protected virtual bool TouchesMoved(ConcreteTouch[] touches)
		{
			return false;
		}

		protected virtual bool TouchMoved(ConcreteTouch touch) {
			return false;
		}

		protected virtual bool TouchesCanceled(ConcreteTouch[] touches)
		{
			return false;
		}

		protected virtual bool TouchCanceled(ConcreteTouch touch) {
			return false;
		}
		
		protected virtual bool TouchesEnded(ConcreteTouch[] touches)
		{
			return false;
		}
		
		protected virtual bool TouchEnded(ConcreteTouch touch) {
			return false;
		}
	}
}
