/*
 * Places each card at this object's own position and rotation with unit scale, so every card held
 * here stacks on one spot.
 */
using UnityEngine;
using Renratix.Ui;

public class SingleCardLocation : CardLocation
{
	protected override Vector3 GetPositionForCard(CardView view, int index, AnimationContext context)
	{
		return this.transform.position;
	}

	protected override Quaternion GetRotationForCard(CardView view, int index, AnimationContext context)
	{
		return this.transform.rotation;
	}
	
	protected override Vector3 GetScaleForCard(CardView view, int index, AnimationContext context)
	{
		return Vector3.one;
	}
}
