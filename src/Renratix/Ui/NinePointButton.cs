/*
 * A Button that restyles for each ControlState. It sets the sprite on this GameObject's NinePoint,
 * and the colour and vertical offset of one target: ModificationTarget, else the first TextBox
 * found, else the first SpriteRenderer. Six serialized StateProperties entries are looked up with
 * a fallback that strips flags until it finds an entry with an image. Awake picks the target, its
 * colour setter and its starting Y; Start reads the height that scales offsets. Restyling runs on
 * OnControlStateChanged and after every property setter.
 */
using UnityEngine;
using System;

namespace Renratix.Ui
{
	public class NinePointButton : Button
	{
		public GameObject ModificationTarget;
		[SerializeField] private StateProperties up;
		[SerializeField] private StateProperties down;
		[SerializeField] private StateProperties disabled;
		[SerializeField] private StateProperties selected;
		[SerializeField] private StateProperties downSelected;
		[SerializeField] private StateProperties disabledSelected;
	
		private float startTextOrIconY;
		/// <summary>
		/// Filled from SizeBehavior in Start; offset percentages multiply it.
		/// </summary>
		private float heightForTextOrIconPercentage;
	
		[Serializable]
		public struct StateProperties
		{
			public Sprite Image;
			public Color TextOrIconColor;
			/// <summary>
			/// Fraction of the height to move the target down; 0.1 with height 40 lowers it by 4.
			/// </summary>
			public float TextOrIconOffsetAsPercent;
		}
		
		/// <summary>
		/// Chosen once in Awake to match the target's component type.
		/// </summary>
		private delegate void SetColorMethod(Color color);
	
		public StateProperties UpProperties { get { return this.up; } set { this.up = value; this.Refresh(); } }
		public StateProperties DownProperties { get { return this.down; } set { this.down = value; this.Refresh(); } }
		public StateProperties DisabledProperties { get { return this.disabled; } set { this.disabled = value; this.Refresh(); } }
		public StateProperties SelectedProperties { get { return this.selected; } set { this.selected = value; this.Refresh(); } }
		public StateProperties DownSelectedProperties { get { return this.downSelected; } set { this.downSelected = value; this.Refresh(); } }
		public StateProperties DisabledSelectedProperties { get { return this.disabledSelected; } set { this.disabledSelected = value; this.Refresh(); } }
		
		/// <summary>
		/// Changes only Image in the stored entry, with no fallback applied; states that
		/// SetStateProperties has no case for just log a warning.
		/// </summary>
		public void SetImage(ControlState state, Sprite image)
		{
			StateProperties properties = this.GetStateInternal(state);
		
			properties.Image = image;
		
			this.SetStateProperties(state, properties);
		}
		
		/// <summary>
		/// An entry with an image wins; otherwise Selected is stripped first, then Down, then
		/// Disabled, recursing; Up is returned even without an image. E.g. Down|Selected with no
		/// image tries Down, then Up.
		/// </summary>
		public StateProperties GetStateProperties(ControlState state)
		{
			StateProperties properties = this.GetStateInternal(state);
			
			if (properties.Image != null)
			{
				return properties;
			}
			if (state == ControlState.Up)
			{
				return properties;
			}
			if ((state & ControlState.Selected) == ControlState.Selected) // includes ControlState.Down | ControlState.Selected and ControlState.Selected | ControlState.Disabled
			{
				return this.GetStateProperties(state & ~ControlState.Selected);
			}
			if ((state & ControlState.Down) == ControlState.Down)
			{
				return this.GetStateProperties(state & ~ControlState.Down);
			}
			if ((state & ControlState.Disabled) == ControlState.Disabled)
			{
				return this.GetStateProperties(state & ~ControlState.Disabled);
			}
			
			return this.up;
		}
		
		public void SetStateProperties(ControlState state, StateProperties properties)
		{
			// Matches exact combinations only.
			switch (state)
			{
				case ControlState.Up:
					this.up = properties;
					break;
				case ControlState.Down:
					this.down = properties;
					break;
				case ControlState.Selected:
					this.selected = properties;
					break;
				case ControlState.Down | ControlState.Selected:
					this.downSelected = properties;
					break;
				case ControlState.Selected | ControlState.Disabled:
					this.disabledSelected = properties;
					break;
				default:
					Debug.LogWarning("Setting properties for state " + state + " is not currently supported.");
					break;
			}
			
			this.Refresh();
		}
		
		private StateProperties GetStateInternal(ControlState state)
		{
			// Combinations with no case, such as Down|Disabled (5), read up.
			switch (state)
			{
				case ControlState.Up:
					return this.up;
				case ControlState.Down:
					return this.down;
				case ControlState.Selected:
					return this.selected;
				case ControlState.Disabled:
					return this.disabled;
				case ControlState.Down | ControlState.Selected:
					return this.downSelected;
				case ControlState.Selected | ControlState.Disabled:
					return this.disabledSelected;
				default:
					return this.up;
			}
		}
		
	    private NinePoint ninePointScript;
		private NinePoint NinePointScript
		{
			get
			{
				// A destroyed component tests false here, so the cache is looked up again.
				if(!ninePointScript)
				{
					ninePointScript = GetComponent<NinePoint>();
				}
				return ninePointScript;
			}
		}
		
		private SetColorMethod setColor;
		private Transform positionable;
		
		void Awake()
		{
			// Priority: explicit target, then a TextBox, then a SpriteRenderer;
			// GetComponentInChildren also searches this GameObject itself.
			if(ModificationTarget != null)
			{
				//this will usually be a child of this game object
				//it will be positioned and colored
				positionable = ModificationTarget.transform;
			}
			else
			{
				Renratix.Ui.TextBox textBox = GetComponentInChildren<Renratix.Ui.TextBox>();
				if(textBox != null)
				{
					//this would be a child of this game object
					//it will be positioned and colored
					positionable = textBox.transform;
				}
				else
				{
					SpriteRenderer icon = GetComponentInChildren<SpriteRenderer>();
					if(icon != null)
					{
						//this would be a child of this game object
						//it will be positioned and colored
						positionable = icon.transform;
					}
				}
			}
			
			if(positionable != null)
			{
				setColor = ColorMethodForGameObject(positionable.gameObject);
				// Baseline for every later offset, recorded once.
				startTextOrIconY = positionable.transform.localPosition.y;
			}
		}
		
		void Start()
		{
			SizeBehavior sizeBehavior = GetComponent<SizeBehavior>();
			// Needs a SizeBehavior on this GameObject; Size.y is the height used.
			heightForTextOrIconPercentage = sizeBehavior.Size.y;
		}
		
		private SetColorMethod ColorMethodForGameObject(GameObject obj)
		{
			if(obj.GetComponent<SpriteRenderer>() != null)
			{
				// SpriteRenderer and NinePoint are fetched again on each call and skipped if gone;
				// the TextBox is captured once.
				return (Color c) => { SpriteRenderer spriteRenderer = obj.GetComponent<SpriteRenderer>(); if(spriteRenderer){ spriteRenderer.color = c; } };
			}
			else if(obj.GetComponent<TextBox>() != null)
			{
				TextBox textBox = obj.GetComponent<TextBox>();
				return (Color c) => { textBox.Color = c; };
			}
			else if(obj.GetComponent<NinePoint>() != null)
			{
				return (Color c) => { NinePoint ninePoint = obj.GetComponent<NinePoint>(); if(ninePoint){ ninePoint.Color = c; } };
			}
			// An empty setter keeps setColor non-null whenever a target exists.
			return (Color c) => { };
		}
	
		private void OnControlStateChanged(Control.ControlStateChangedMessageParameters parameters)
		{
			this.ChangeInfoForNewState(parameters.NewState);
		}
	
		private void Refresh()
		{
			this.ChangeInfoForNewState(this.State);
		}
		
		private void ChangeInfoForNewState(ControlState state)
		{
			// Keeps the target's x and z; only y is recomputed.
			var position = (positionable == null) ? Vector3.zero : positionable.localPosition;
			var color = new Color();
			StateProperties properties = this.GetStateProperties(state);

			// The sprite is set even when there is no target.
			NinePointScript.Sprite = properties.Image;
			color = properties.TextOrIconColor;

			// E.g. start Y 5, offset 0.1, height 40 gives y = 5 - 4 = 1.
			position.y = startTextOrIconY - (properties.TextOrIconOffsetAsPercent * heightForTextOrIconPercentage);
			
			if(positionable != null)
			{
				positionable.localPosition = position;
				setColor(color);
			}
		}
	}
}
