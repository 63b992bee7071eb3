/*
 * A nine-point button that changes its NinePoint sprite and the color and vertical offset of a
 * text or icon child to match its control state. Each state has its own StateProperties set. Awake
 * first fills the up, down and disabled sets from the older per-state inspector fields, then picks
 * the child to move and builds a color setter for it. Start records the button height, which turns
 * offset percentages into distances. When the state changes, or any property set is replaced,
 * ChangeInfoForNewState finds the best-matching set through a fallback chain and applies it.
 */
using System;
using UnityEngine;
using Renratix;
using Renratix.Ui;

public class NinePointButton : Button
{
	public Sprite UpImage;
	public Color UpTextOrIconColor;
	
	public Sprite DownImage;
	public Color DownTextOrIconColor;
	public float DownYTextOrIconOffestAsPercent;
	
	public Sprite DisabledImage;
	public Color DisabledTextOrIconColor;
	public float DisabledYTextOrIconOffestAsPercent;
	
	/// <summary>
	/// When assigned, this object is used as the moved and recolored target ahead of any child
	/// search in Awake.
	/// </summary>
	public GameObject ModificationTarget;

    //Additional State Support
    [Serializable]
    public struct StateProperties
    {
        public Sprite Image;
        public Color TextOrIconColor;
        public float TextOrIconOffsetAsPercent;
    }

    /// <summary>
    /// One set per supported state combination; up, down and disabled are overwritten from the
    /// older fields by CopyOldProperties during Awake.
    /// </summary>
    [SerializeField]
    private StateProperties up, down, disabled, selected, downSelected, disabledSelected;

    /// <summary>
    /// Every setter calls Refresh, so replacing a set updates the button at once for its current
    /// state.
    /// </summary>
    public StateProperties UpProperties { get { return up; } set { up = value; Refresh(); } }
    public StateProperties DownProperties { get { return down; } set { down = value; Refresh(); } }
    public StateProperties DisabledProperties { get { return disabled; } set { disabled = value; Refresh(); } }
    public StateProperties SelectedProperties { get { return selected; } set { selected = value; Refresh(); } }
    public StateProperties DownSelectedProperties { get { return downSelected; } set { downSelected = value; Refresh(); } }
    public StateProperties DisabledSelectedProperties { get { return disabledSelected; } set { disabledSelected = value; Refresh(); } }

    /// <summary>
    /// StateProperties is a struct, so the image is changed on a copy and must be written back
    /// through SetStateProperties to take effect.
    /// </summary>
    public void SetImage(ControlState state, Sprite image)
    {
        StateProperties properties = GetStateInternal(state);
        properties.Image = image;
        SetStateProperties(state, properties);
    }

    /// <summary>
    /// A set counts as defined only if it has an image; otherwise bits are removed in the order
    /// Selected, Down, Disabled. For example, Down|Selected with no image tries Down, and if Down
    /// has no image either it tries Up, which is returned whether or not it has an image.
    /// </summary>
    public StateProperties GetStateProperties(ControlState state)
    {
        StateProperties stateInfo = GetStateInternal(state);
        if (stateInfo.Image != null) { return stateInfo; }
        else if ((state == ControlState.Up) )
        {
            return stateInfo;
        }
        else if ((state & ControlState.Selected) == ControlState.Selected)
        {
            return GetStateProperties(state & ~ControlState.Selected);
        }
        else if ((state & ControlState.Down) == ControlState.Down)
        {
            return GetStateProperties(state & ~ControlState.Down);
        }
        else if ((state & ControlState.Disabled) == ControlState.Disabled)
        {
            return GetStateProperties(state & ~ControlState.Disabled);
        }
        else
        {
            return up;
        }
    }

    /// <summary>
    /// Only exact combinations listed here are stored; any other value just logs a warning, but
    /// Refresh still reapplies the current state.
    /// </summary>
    public void SetStateProperties(ControlState state, StateProperties properties)
    {
        switch (state)
        {
            case ControlState.Up:
                up = properties;
                break;
            case ControlState.Down:
                down = properties;
                break;
            case ControlState.Selected:
                selected = properties;
                break;
            case ControlState.Down | ControlState.Selected:
                downSelected = properties;
                break;
            case ControlState.Selected | ControlState.Disabled:
                disabledSelected = properties;
                break;
            // Unsupported state combos.
            default:
                Debug.LogWarning("Setting properties for state " + state + " is not currently supported.");
                break;
        }

        Refresh();
    }

    /// <summary>
    /// Exact lookup with no fallback; any combination not listed returns the up set.
    /// </summary>
    private StateProperties GetStateInternal(ControlState state)
    {
        switch (state)
        {
            case ControlState.Up:
                return up;
            case ControlState.Down:
                return down;
            case ControlState.Selected:
                return selected;
            case ControlState.Disabled:
                return disabled;
            case ControlState.Down | ControlState.Selected:
                return downSelected;
            case ControlState.Selected | ControlState.Disabled:
                return disabledSelected;
            default:
                return up;
        }
    }

    /// <summary>
    /// The up set gets no offset from the older fields, so its TextOrIconOffsetAsPercent keeps
    /// whatever value was serialized.
    /// </summary>
    public void CopyOldProperties()
    {
        up.Image = UpImage;
        up.TextOrIconColor = UpTextOrIconColor;

        down.Image = DownImage;
        down.TextOrIconColor = DownTextOrIconColor;
        down.TextOrIconOffsetAsPercent = DownYTextOrIconOffestAsPercent;

        disabled.Image = DisabledImage;
        disabled.TextOrIconColor = DisabledTextOrIconColor;
        disabled.TextOrIconOffsetAsPercent = DisabledYTextOrIconOffestAsPercent;
    }

	/// <summary>
	/// The resting Y of the target, taken in Awake; all state offsets are measured from it, so they
	/// never accumulate.
	/// </summary>
	private float startTextOrIconY;
	private float heightForTextOrIconPercentage;
	private NinePoint ninePointScript;

    private delegate void SetColorMethod(Color color);
	private SetColorMethod setColor;
	private Transform positionable;
	
	private void Awake()
    {
        CopyOldProperties();

        ninePointScript = GetComponent<NinePoint>();
		
		//if a modification target is specified, go with that
		//otherwise check if we have a text box child
		//or, check if we have any child at all
		
		if (ModificationTarget != null)
		{
			positionable = ModificationTarget.transform;
		}
		else
		{
			Component comp;
			// Looks for a TextBox first and a SpriteRenderer second; if neither is found there is
			// no target, and state changes only swap the sprite.
			if ((comp = GetComponentInChildren<TextBox>()) != null)
			{
				positionable = comp.transform;
			}
			else if ((comp = GetComponentInChildren<SpriteRenderer>()) != null)
			{
				positionable = comp.transform;
			}

		}
		
		//now that we've determined the positionable target (if any), get the color method and initial position
		if (positionable != null)
		{
			// The starting Y is captured here, before any state offset has been applied.
			setColor = ColorMethodForGameObject(positionable.gameObject);
			startTextOrIconY = positionable.transform.localPosition.y;
		}
    }
	
	/// <summary>
	/// Takes the button height from a SizeBehavior on the same object; that component must be
	/// present or this lookup fails.
	/// </summary>
	private void Start()
    {
		SizeBehavior sizeBehavior = GetComponent<SizeBehavior>();
		heightForTextOrIconPercentage = sizeBehavior.Size.y;
	}
	
    /// <summary>
    /// The returned delegate is chosen by which component the target carries, checked in this
    /// order. The SpriteRenderer and NinePoint versions fetch the component again on every call,
    /// while the TextBox version captures it once. A target with none of these gets a setter that
    /// does nothing.
    /// </summary>
    private SetColorMethod ColorMethodForGameObject(GameObject obj)
    {
		if (obj.GetComponent<Renderer>() is SpriteRenderer)
        {
            return (Color color) => 
            {
                SpriteRenderer renderer = obj.GetComponent<SpriteRenderer>();
                if (renderer) { renderer.color = color; }
            };
		}
        else if (obj.GetComponent<TextBox>() != null)
        {
			TextBox textBox = obj.GetComponent<TextBox>();
            return (Color color) => { textBox.Color = color; };
        }
		else if (obj.GetComponent<NinePoint>() != null)
        {
            return (Color color) => 
            {
                // This is a duplicate of the SpriteRenderer case, 
                // for reasons we haven't been able to determine.
                NinePoint ninePoint = obj.GetComponent<NinePoint>();
                if (ninePoint) { ninePoint.Color = color; }
            };
		}
        else
        {
            return (Color color) => {} ;
        }
    }

	/// <summary>
	/// Receives the new state from the control and applies its properties.
	/// </summary>
	private void OnControlStateChanged(Control.ControlStateChangedMessageParameters parameters)
	{
        ChangeInfoForNewState(parameters.NewState);
	}

	private void Refresh()
	{
        ChangeInfoForNewState(State);
	}

    /// <summary>
    /// The new Y is the start Y minus percent times button height: with a start Y of 10, an offset
    /// of 0.05 and a height of 40, the target moves to 8. The sprite is assigned even when there is
    /// no target, so a NinePoint component is required.
    /// </summary>
    private void ChangeInfoForNewState(Control.ControlState state)
    {
        Vector3 nextPosition = (positionable == null) ? Vector3.zero : positionable.localPosition;

        StateProperties nextProperties = GetStateProperties(state);

        ninePointScript.Sprite = nextProperties.Image;
        Color nextColor = nextProperties.TextOrIconColor;

        nextPosition.y = startTextOrIconY - (nextProperties.TextOrIconOffsetAsPercent * (heightForTextOrIconPercentage));

        if (positionable != null)
        {
            positionable.localPosition = nextPosition;
            setColor(nextColor);
        }
    }
}
