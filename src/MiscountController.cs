/*
 * Shows a miscount message: the over or under graphic, chosen by isOver, with the point
 * difference.
 */
using UnityEngine;
using Renratix.Ui;

public class MiscountController : MonoBehaviour
{
    public GameObject Overcount;
    public GameObject Undercount;

    public TextBox PointDisplay;

    public void Initialize(bool isOver, int points)
    {
        PointDisplay.Text = "By " + points;

        Overcount.SetActive(isOver);
        Undercount.SetActive(!isOver);
    }
}
