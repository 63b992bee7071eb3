/*
 * Places discarded cards face down under TransformParent, at that transform's position and with
 * this location's own scale. After the usual layout action finishes, the card's local position is
 * reset to zero so it sits exactly on the new parent's origin.
 */
using Renratix.Ui;
using UnityEngine;

public class CribDiscardLocation : SingleCardLocation
{
    public Transform TransformParent;

    protected override Transform GetTransformParent(CardView view, int index, AnimationContext context)
    {
        return TransformParent;
    }

    protected override Vector3 GetPositionForCard(CardView view, int index, AnimationContext context)
    {
        return TransformParent.position;
    }

    protected override Vector3 GetScaleForCard(CardView view, int index, AnimationContext context)
    {
        return transform.localScale;
    }

    protected override bool GetFrontFacing(CardView view, int index, AnimationContext context)
    {
        return false;
    }

    protected override IAction CreateActionForCard(CardView cardView, int index, Transform parent, Vector3 position, Vector3 scale, Quaternion rotation, CardView.CardLayer layer, int orderInLayer, bool frontFacing, AnimationContext context)
    {
        // The zeroing runs after the whole base action, including any parent change it makes.
        return base.CreateActionForCard(cardView, index, parent, position, scale, rotation, layer, orderInLayer, frontFacing, context).ThenRun(() => cardView.transform.localPosition = Vector3.zero);
    }
}
