/*
 * Carries one touch phase and its dispatcher, letting receivers check whether a touch is still
 * valid.
 */
using UnityEngine;

namespace Renratix.Ui
{
	public class TouchEvent
	{
		public readonly TouchDispatcher Dispatcher;
		public readonly TouchPhase Phase;
		internal TouchEvent(TouchDispatcher dispatcher, TouchPhase phase)
		{
			Dispatcher = dispatcher;
			Phase = phase;
		}
	}
}
