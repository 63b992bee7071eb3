/*
 * Stacks the cards of a face-down pile at this transform, raising each one along z by a share of
 * DeckHeight.
 */
using UnityEngine;
using Renratix.Ui;

public class DealFromLocation : SingleCardLocation
{
    public float DeckHeight;
    
    protected override Vector3 GetPositionForCard(CardView view, int index, AnimationContext context)
    {
        Vector3 position = transform.position;

        if (Cards.Count > 1)
        {
            // With 3 cards and DeckHeight 2, indices 0, 1 and 2 get offsets 3, 2 and 1; a single
            // card gets none, which avoids dividing by zero.
            position.z += DeckHeight * ((float)(Cards.Count - index) / (Cards.Count - 1));
        }

        return position;
    }

    protected override bool GetFrontFacing(CardView view, int index, AnimationContext context)
    {
        return false;
    }

    protected override IAction EaseMoveActions(DurationAction moveActions)
    {
        return moveActions;
    }
}
