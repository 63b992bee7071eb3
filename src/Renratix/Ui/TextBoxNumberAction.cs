/*
 * Counts a TextBox's number from a start to an end value along a one-dimensional Bézier curve,
 * writing the integer each update. Values round up when end exceeds start, and down otherwise. The
 * end-only constructor reads the start from the box's text on the first update, logging and
 * keeping 0 if parsing fails. Its rounding direction is still fixed from 0.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace Renratix.Ui {
public class TextBoxNumberAction : BezierAction {
  private TextBox text;
  private bool ceil;
  private bool reset;

  public TextBoxNumberAction(TextBox text, float duration, int start, int end)
    : base(duration, new[] {new[] {(float)start, (float)end}}) {
    this.text = text;
    this.ceil = end > start;
  }

  public TextBoxNumberAction(TextBox text, float duration, int end)
    : this(text, duration, 0, end) {
    this.reset = true;
  }

  public NumberFormatInfo NumberFormat {
    get { return numberFormat; }
    set { numberFormat = value; }
  }

  public string StringFormat {
    get { return stringFormat; }
    set { stringFormat = value; }
  }

  protected override void PrepareForFirstUpdate() {
    if (reset) {
      try {
        ControlPoints[0][0] = int.Parse(text.Text, NumberFormat);
      } catch (FormatException ex) {
        Debug.Log(ex.Message);
      }
    }
  }

  protected override void Update(float[] values) {
    var v = (ceil ? Math.Ceiling(values[0]) : Math.Floor(values[0]));
    text.Text = ((int)v).ToString(StringFormat, NumberFormat);
  }

  // --- PRIVATE SECTION ---

  private string stringFormat;
  private NumberFormatInfo numberFormat = CultureInfo.GetCultureInfo("en-US").NumberFormat;
}

}
