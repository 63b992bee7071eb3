/*
 * Lays out the deck for cutting, with every card at one fixed rotation. Cards arriving from
 * elsewhere first gather at the location's origin while rotating, then fan out to their own
 * positions; cards already here use the base move. Selecting a card asks the human player to cut
 * it instead of lifting it.
 */
using UnityEngine;
using Renratix.Ui;

public class DeckFanLocation : PlayerHandLocation
{
    public AudioClip CardSelectAudioClip;
    public float MoveDeckIntoPlaceAnimationTime = 0.75f;
    public float FanDeckOutAnimationTime = 1f;

    protected override IAction CreateTransformActionForCard(CardView cardView, int index, Vector3 position, Vector3 scale, Quaternion rotation, AnimationContext context)
    {
        if (context.OldLocation[cardView] != this)
        {
            // Outside slow speed both phases are halved: the 0.75 s gather and the 1 s fan become
            // 0.375 s and 0.5 s.
            float speedDivider = Settings.SlowGameSpeed ? 1 : 2;
            return (
                cardView.transform.MoveTo(MoveDeckIntoPlaceAnimationTime / speedDivider, transform.position).And(
                    cardView.transform.RotateTo(MoveDeckIntoPlaceAnimationTime / speedDivider, rotation)
                    ).EasePolynomial(4)
                .Then(
                    new TransformAction(cardView.transform, FanDeckOutAnimationTime / speedDivider, position, scale, rotation).EasePolynomial(4)
                    )
            );
        }
        return base.CreateTransformActionForCard(cardView, index, position, scale, rotation, context);
    }

    protected override IAction EaseMoveActions(DurationAction moveActions)
    {
        return moveActions;
    }

    protected override Quaternion GetRotationForCard(CardView view, int index, AnimationContext context)
    {
        return Quaternion.Euler(0f, 175f, 0f);
    }

    /// <summary>
    /// The select sound plays only when the cut attempt is accepted.
    /// </summary>
    protected override void OnSelectedChanged(CardView cardView)
    {
        if (GameController.Human.UserTriesToCutCard(cardView.Card))
        {
            if (CardSelectAudioClip)
                AudioSource.PlayClipAtPoint(CardSelectAudioClip, Vector3.zero);
        }
    }
}
