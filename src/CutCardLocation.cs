/*
 * Animates a chosen cut card in three steps instead of the base layout action: a vertical hop of
 * CardChosenMoveUpDistance, then showing its face and setting its order, then a move onto this
 * location's transform.
 */
using UnityEngine;
using Renratix.Ui;

public class CutCardLocation : SingleCardLocation
{
    /// <summary>
    /// 150 × 0.04 = 6 units.
    /// </summary>
    public float CardChosenMoveUpDistance = 150 * 0.04f;
    public float CardChosenMoveUpTime = 0.5f;
    public float CardChosenMoveToEndTime = 0.5f;

    protected override IAction CreateActionForCard(CardView cardView, int index, Transform parent, Vector3 position, Vector3 scale, Quaternion rotation, CardView.CardLayer layer, int orderInLayer, bool correctFrontFacing, AnimationContext context)
    {
        // The hop goes down when the target is below the card and up otherwise.
        return cardView.transform.MoveBy(CardChosenMoveUpTime, new Vector3(0f, (position.y < cardView.transform.position.y ? -1 : 1) * CardChosenMoveUpDistance, 0), true).EaseOut().ThenRun(() => {
            cardView.OrderInLayer = orderInLayer;
            cardView.FaceActive = true;
        }).Then(
            cardView.transform.AnimateTo(CardChosenMoveToEndTime, transform).EaseIn()
        );
    }

    /// <summary>
    /// Returned unchanged so that a group ease does not override the per-step easing.
    /// </summary>
    protected override IAction EaseMoveActions(DurationAction moveActions)
    {
        return moveActions;
    }

    protected override bool GetFrontFacing(CardView view, int index, AnimationContext context)
    {
        return true;
    }
}
