/*
 * Mirrors a control's Down, Selected and Disabled flags into Animator bool parameters and fires a
 * trigger on click. Any parameter whose name is left empty is skipped. State is applied on Start
 * and again whenever an OnControlStateChanged message arrives.
 */
using UnityEngine;
using Renratix;
using Renratix.Util;

namespace Renratix.Ui {
public class AnimationButton : Button {
	
	// Use this for initialization
	void Start () {
		var control = GetComponent<Control>();
		if (null != control) {
			setupAnimatorForState(control.State);
		}
	}

	void OnControlStateChanged(Control.ControlStateChangedMessageParameters parameters) {
        setupAnimatorForState(parameters.NewState);
	}

	void setupAnimatorForState(Control.ControlState state) {
		if (null != animator) {
			if (null != downParameter && downParameter.Length > 0) {
				// State is a flag set, so each bool tests its own bit. A button that is both down
				// and selected sets both parameters.
				animator.SetBool(downParameter, (state & Control.ControlState.Down) == Control.ControlState.Down);
			}

			if (null != selectedParameter && selectedParameter.Length > 0) {
				animator.SetBool(selectedParameter, (state & Control.ControlState.Selected) == Control.ControlState.Selected);
			}

			if (null != disabledParameter && disabledParameter.Length > 0) {
                animator.SetBool(disabledParameter, (state & Control.ControlState.Disabled) == Control.ControlState.Disabled);
			}
		}
	}

	void OnClick() {
		if (null != animator && null != clickedTrigger && clickedTrigger.Length > 0) {
			animator.SetTrigger(clickedTrigger);
		}
	}

    public Animator animator;
    public string downParameter;
    public string selectedParameter;
    public string disabledParameter;
    public string clickedTrigger;
}
}
