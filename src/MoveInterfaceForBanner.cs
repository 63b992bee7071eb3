/*
 * When adsOn is set, moves seven interface objects to alternate local positions once at startup;
 * otherwise they keep their positions from the scene.
 */
using UnityEngine;

public class MoveInterfaceForBanner : MonoBehaviour
{
    public GameObject PhaseIndicator;
    public Vector3 PhaseIndicatorPosition;

    public GameObject ComputerHand;
    public Vector3 ComputerHandPosition;

    public GameObject HumanParent;
    public Vector3 HumanParentPosition;

    public GameObject ComputerParent;
    public Vector3 ComputerParentPosition;

    public GameObject Grabber;
    public Vector3 GrabberPosition;

    public GameObject CalculatorCreation;
    public Vector3 CalculatorCreationPosition;

    public GameObject CalculatorSmallCreation;
    public Vector3 CalculatorSmallCreationPosition;

    public bool adsOn;
    void Start ()
    {
        // Checked only in Start, so changing adsOn later moves nothing.
        if (adsOn)
        {
            ComputerHand.transform.localPosition = ComputerHandPosition;
            PhaseIndicator.transform.localPosition = PhaseIndicatorPosition;
            HumanParent.transform.localPosition = HumanParentPosition;
            ComputerParent.transform.localPosition = ComputerParentPosition;
            Grabber.transform.localPosition = GrabberPosition;
            CalculatorCreation.transform.localPosition = CalculatorCreationPosition;
            CalculatorSmallCreation.transform.localPosition = CalculatorSmallCreationPosition;
        }
    }
}
