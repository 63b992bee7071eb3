/*
 * Shifts this object by MoveAmount once, on screens whose width-to-height ratio is at most
 * MaxRatio.
 */
using UnityEngine;

public class MoveObjectBasedOnAspectRatio : MonoBehaviour
{
    public float MaxRatio;

    public Vector3 MoveAmount;

    void Awake()
    {
        if (((float)Screen.width / (float)Screen.height) <= MaxRatio)
        {
            Vector3 temp = transform.localPosition;
            temp += MoveAmount;
            transform.localPosition = temp;
        }
    }
}
