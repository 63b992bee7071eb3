/*
 * Lays out a string inside a box of given size and anchor by driving a child TextMesh, found or
 * created on demand. Layout setters only mark the layout dirty, and LateUpdate or a read of
 * TextWidth or TextHeight runs UpdateLayout. UpdateLayout positions the mesh for the alignment,
 * then either squeezes one line to fit (shrinking horizontally down to MinSquish, then truncating
 * with an ellipsis) or wraps at word boundaries found by a regex. Widths are measured by writing
 * candidate text into the mesh and reading its renderer bounds, so measuring rewrites the mesh
 * text.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Renratix
{
namespace Ui
{
    [ExecuteInEditMode]
    public class TextBox : MonoBehaviour, IResizable
    {
        public string Text
        {
            get
            {
                return text;
            }
            set
            {
                // Null becomes empty, so layout code can index and measure the text without null
                // checks.
                text = value != null ? value : string.Empty;
                layoutDirty = true;
            }
        }

        public Font Font
        {
            get
            {
                return font;
            }
            set
            {
                font = value;
                layoutDirty = true;
            }
        }

        public int FontSize
        {
            get
            {
                return fontSize;
            }
            set
            {
                fontSize = value;
                layoutDirty = true;
            }
        }

        public float ScaleFactor
        {
            set
            {
                // This applies at once instead of marking layout dirty. The mesh font size grows
                // with the factor while character size shrinks by it. For example, fontSize 24 at
                // factor 2 gives 192 and 0.05, and their product stays 9.6 as at factor 1.
                findOrCreateTextMesh();
                scaleFactor = value;
                if (textMesh != null)
                {
                    textMesh.fontSize = (int)(fontSize * 4 * scaleFactor);
                    textMesh.characterSize = 0.1f / scaleFactor;
                }
            }
        }

        public FontStyle FontStyle
        {
            get
            {
                return fontStyle;
            }
            set
            {
                fontStyle = value;
                layoutDirty = true;
            }
        }

        public Vector2 Size
        {
            get
            {
                return size;
            }
            set
            {
                size = value;
                layoutDirty = true;
            }
        }

        public Vector2 Anchor
        {
            get
            {
                return anchor;
            }
            set
            {
                anchor = value;
                layoutDirty = true;
            }
        }

        public VerticalAlignment VerticalAlign
        {
            get
            {
                return verticalAlignment;
            }
            set
            {
                verticalAlignment = value;
                layoutDirty = true;
            }
        }

        public HorizontalAlignment HorizontalAlign
        {
            get
            {
                return horizontalAlignment;
            }
            set
            {
                horizontalAlignment = value;
                layoutDirty = true;
            }
        }

        /// <summary>
        /// Whether the text should be wrapped to fit within the box.
        /// </summary>
        public bool Wrap
        {
            get
            {
                return wrap;
            }
            set
            {
                wrap = value;
                layoutDirty = true;
            }
        }

        /// <summary>
        /// When <code>Wrap</code> is false, minimum horizontal scale the text can have before it gets clipped.
        /// Must be a value between 0 and 1.
        /// </summary>
        public float MinSquish
        {
            get
            {
                return minSquish;
            }
            set
            {
                minSquish = value;
                layoutDirty = true;
            }
        }

        public Color Color
        {
            get
            {
                return color;
            }
            set
            {
                // Color is applied immediately and needs no relayout.
                findOrCreateTextMesh();
                color = value;
                textMesh.color = color;
            }
        }

        public float TextWidth
        {
            get
            {
                // A pending layout runs first, so the width reflects current text, size and
                // squish. It is the rendered world-space width, including scaling and any ellipsis
                // truncation.
                findOrCreateTextMesh();
                if (layoutDirty)
                {
                    UpdateLayout();
                }
                return textMesh.GetComponent<Renderer>().bounds.size.x;
            }
        }

        public float TextHeight
        {
            get
            {
                // Wrapped text grows this by a line for each break inserted.
                findOrCreateTextMesh();
                if (layoutDirty)
                {
                    UpdateLayout();
                }
                return textMesh.GetComponent<Renderer>().bounds.size.y;
            }
        }

        public enum HorizontalAlignment
        {
            Left,
            Center,
            Right,
        }

        public enum VerticalAlignment
        {
            Top,
            Middle,
            Bottom,
        }

        public void Start()
        {
            findOrCreateTextMesh();
        }

        private void findOrCreateTextMesh()
        {
            if (textMesh == null)
            {
                // Inactive children are included so an existing mesh is reused, not duplicated.
                // The first one found is used.
                var meshes = GetComponentsInChildren<TextMesh>(true);
                if (meshes.Length > 0)
                {
                    textMesh = meshes[0];
                }

                if (textMesh == null)
                {
                    // The new child gets shadows turned off and copies every current serialized
                    // setting, so it matches before the first layout.
                    var textMeshGameObject = new GameObject("TextBox Text Mesh Renderer");
                    textMeshGameObject.transform.parent = transform;
                    var meshRenderer =
                        (MeshRenderer)textMeshGameObject.AddComponent(typeof(MeshRenderer));
                    meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                    meshRenderer.receiveShadows = false;
                    textMesh = (TextMesh)textMeshGameObject.AddComponent(typeof(TextMesh));
                    textMesh.color = color;
                    if (font != null)
                    {
                        textMesh.font = font;
                        meshRenderer.material = font.material;
                    }
                    textMesh.fontSize = (int)(fontSize * 4 * scaleFactor);
                    textMesh.characterSize = 0.1f / scaleFactor;
                    textMesh.fontStyle = fontStyle;
                    textMesh.color = color;
                }
            }
        }

        /// <summary>
        /// Maps the two alignment enums onto Unity's nine TextAnchor values. The final fallback is
        /// reached only for values outside the enums.
        /// </summary>
        private TextAnchor getTextAnchor()
        {
            switch (horizontalAlignment)
            {
                case HorizontalAlignment.Left:
                    switch (verticalAlignment)
                    {
                        case VerticalAlignment.Top:
                            return TextAnchor.UpperLeft;
                        case VerticalAlignment.Middle:
                            return TextAnchor.MiddleLeft;
                        case VerticalAlignment.Bottom:
                            return TextAnchor.LowerLeft;
                    }
                    break;
                case HorizontalAlignment.Center:
                    switch (verticalAlignment)
                    {
                        case VerticalAlignment.Top:
                            return TextAnchor.UpperCenter;
                        case VerticalAlignment.Middle:
                            return TextAnchor.MiddleCenter;
                        case VerticalAlignment.Bottom:
                            return TextAnchor.LowerCenter;
                    }
                    break;
                case HorizontalAlignment.Right:
                    switch (verticalAlignment)
                    {
                        case VerticalAlignment.Top:
                            return TextAnchor.UpperRight;
                        case VerticalAlignment.Middle:
                            return TextAnchor.MiddleRight;
                        case VerticalAlignment.Bottom:
                            return TextAnchor.LowerRight;
                    }
                    break;
            }
            return TextAnchor.UpperLeft;
        }

        /// <summary>
        /// Only the size changes, by deltaSize; deltaPosition is not used.
        /// </summary>
        public void Resize(Vector2 deltaSize, Vector2 deltaPosition)
        {
            if (deltaSize != Vector2.zero)
            {
                size += deltaSize;
                layoutDirty = true;
            }
        }

        private void LateUpdate()
        {
            // This relies on Start having created the mesh.
            if (layoutDirty)
            {
                UpdateLayout();
            }
            // Color is pushed every frame, whether or not layout ran, so the serialized field's
            // value reaches the mesh even when the setter is bypassed.
            textMesh.color = color;
        }

        private void UpdateLayout()
        {
            textMesh.anchor = getTextAnchor();

            // With the default anchor 0.5 and width 4, Left places the mesh at x -2 and Right at
            // +2, the box edges drawn by the gizmo. Center stays at 0.
            var xPosition = 0.0f;
            var yPosition = 0.0f;
            switch (horizontalAlignment)
            {
                case HorizontalAlignment.Left:
                    xPosition = size.x * -anchor.x;
                    break;
                case HorizontalAlignment.Center:
                    xPosition = 0.0f;
                    break;
                case HorizontalAlignment.Right:
                    xPosition = size.x * anchor.x;
                    break;
            }
            switch (verticalAlignment)
            {
                case VerticalAlignment.Top:
                    yPosition = size.y * anchor.y;
                    break;
                case VerticalAlignment.Middle:
                    // This small offset depends on font size and the mesh's line spacing, and is
                    // zero when lineSpacing is 1.
                    yPosition = fontSize * 2 * (1 - textMesh.lineSpacing) * 1.15f * 0.01f;
                    break;
                case VerticalAlignment.Bottom:
                    yPosition = size.y * -anchor.y + fontSize * 4 * (1 - textMesh.lineSpacing) * 1.15f * 0.01f;
                    break;
            }
            textMesh.transform.localPosition = new Vector3(xPosition, yPosition, 0);

            if (!wrap)
            {
                FitSingleLineInBox();
            }
            else
            {
                WrapText();
            }

            layoutDirty = false;
        }

        private void FitSingleLineInBox()
        {
            textMesh.text = text;
            // Scale is reset before measuring, so the bounds give the unsquished width.
            textMesh.transform.localScale = Vector3.one;
            // Bounds are in world space, so the box width is multiplied by this object's lossy x
            // scale before comparing.
            var ancestorScaling = transform.lossyScale.x;
            var childWidth = textMesh.GetComponent<Renderer>().bounds.size.x;
            var newLocalScaleX = 1.0f;
            if (childWidth > size.x * ancestorScaling)
            {
                // For example, with a 4-unit box at scale 1, 5-unit text gives 0.8, the default
                // MinSquish, and is kept. 6-unit text would need 0.67, so the scale is clamped to
                // 0.8 and the text truncated to fit 4 / 0.8 = 5 unscaled units, including the
                // ellipsis.
                newLocalScaleX = (size.x * ancestorScaling) / childWidth;
                if (newLocalScaleX < minSquish)
                {
                    newLocalScaleX = minSquish;
                    var lengthOfTextThatFits = lengthOfStringThatFits(text,
                                                                      "...",
                                                                      (size.x * ancestorScaling) / newLocalScaleX);
                    textMesh.text = text.Substring(0, lengthOfTextThatFits) + "...";
                    // The truncated text can be narrower than the space, so the scale is
                    // recomputed to fill the box but capped at 1 so it is not stretched.
                    newLocalScaleX = (size.x * ancestorScaling) / textMesh.GetComponent<Renderer>().bounds.size.x;
                    if (newLocalScaleX > 1)
                    {
                        newLocalScaleX = 1;
                    }
                }
                textMesh.transform.localScale = new Vector3(newLocalScaleX, 1, 1);
            }
        }

        /// <summary>
        /// Binary search over prefix length. lengthHigh holds the longest length known to fit
        /// (starting at 0), and lengthLow the longest still possible (starting at the full length).
        /// Each probe writes the prefix plus the optional ellipsis into the mesh and measures it,
        /// so the mesh is left holding the last probe, not the result. It returns 0 when even an
        /// empty prefix is too wide.
        /// </summary>
        private int lengthOfStringThatFits(string textToFit, string ellipsis, float maxWidth)
        {
            var lengthHigh = 0;
            var lengthLow = textToFit.Length;
            while (lengthHigh < lengthLow)
            {
                // Binary search to find as many characters we can fit
                // E.g. for "HelloWorld", we'll check "Hello" first, then "HelloWor".
                var lengthCandidate = (lengthHigh + lengthLow + 1) / 2;

                // Avoid cutting off surrogate pairs
                if (char.IsHighSurrogate(textToFit[lengthCandidate - 1]))
                {
                    // The candidate is moved off a high surrogate so a pair is not cut. It moves
                    // down if that stays above the known fit, otherwise up if that stays below the
                    // upper bound. Failing both, the search stops with the current answer.
                    if (lengthCandidate - 1 > lengthHigh)
                    {
                        lengthCandidate--;
                    }
                    else if (lengthCandidate + 1 < lengthLow)
                    {
                        lengthCandidate++;
                    }
                    else
                    {
                        break;
                    }
                }

                var textCandidate = textToFit.Substring(0, lengthCandidate);
                if (ellipsis != null)
                {
                    textCandidate += ellipsis;
                }
                textMesh.text = textCandidate;
                var newWidth = textMesh.GetComponent<Renderer>().bounds.size.x;
                if (newWidth > maxWidth)
                {
                    // Too wide, so this length and every longer one are ruled out.
                    lengthLow = lengthCandidate - 1;
                }
                else
                {
                    // It fits, so this becomes the best length so far.
                    lengthHigh = lengthCandidate;
                }
            }
            return lengthHigh;
        }

        private void WrapText()
        {
            // Wrapping never squishes, so widths are measured at full scale. Each regex match end
            // is a permitted break point, and lines are kept as index ranges into text and joined
            // at the end.
            textMesh.transform.localScale = new Vector3(1, 1, 1);
            var matches = regex.Matches(text);
            var ancestorScaling = textMesh.transform.lossyScale.x;

            var lines = new List<Line>();
            var lineStart = 0;
            var lastBreakingPos = 0;
            // The callback shares lines, lineStart and lastBreakingPos with the loop below. It is
            // called with each break point in increasing order and extends the current line
            // greedily.
            var processFunc = new MatchProcessor(new Action<int>((breakingPos) =>
            {
                // Explicit newlines before this break point close a line at once. The newline
                // itself is left out because the next line starts after it.
                for (var i = lastBreakingPos; i < breakingPos; i++)
                {
                    if (text[i] == '\n')
                    {
                        lines.Add(new Line(lineStart, i));
                        lineStart = i + 1;
                        lastBreakingPos = lineStart;
                    }
                }

                // This loads the current line up to this break point into the mesh for the width
                // check below.
                if (lineStart < breakingPos)
                {
                    textMesh.text = text.Substring(lineStart, breakingPos - lineStart);
                }

                // While the line is wider than the box in world units, it is ended at an earlier
                // point, and the remainder is measured again.
                while (lineStart < breakingPos
                       && textMesh.GetComponent<Renderer>().bounds.size.x > size.x * transform.lossyScale.x)
                {
                    // Break at the last word boundary if one lies on this line. A separating space
                    // or newline is skipped; after a hyphen or between CJK characters there is none.
                    if (lastBreakingPos > lineStart)
                    {
                        lines.Add(new Line(lineStart, lastBreakingPos));
                        // For example, in "ab cd" with the line starting at 0 and the last break
                        // at 2, the line is 0–2 and the next starts at 3, skipping the space.
                        // After "well-" the break follows the hyphen and nothing is skipped.
                        lineStart = lastBreakingPos + (char.IsWhiteSpace(text[lastBreakingPos]) ? 1 : 0);
                    }
                    else
                    {
                        // With no break point on this line, the chunk is split at the widest
                        // prefix that fits. The split takes at least one character so lineStart
                        // advances, and a lone high surrogate is kept with its pair.
                        var lengthOfTextThatFits = Mathf.Max(
                            lengthOfStringThatFits(text.Substring(lineStart, breakingPos - lineStart),
                                                   null,
                                                   (size.x) * ancestorScaling), 1);
                        if (lengthOfTextThatFits == 1 && char.IsHighSurrogate(text[lineStart]))
                        {
                            lengthOfTextThatFits++;
                        }
                        lines.Add(new Line(lineStart, lineStart + lengthOfTextThatFits));
                        lineStart += lengthOfTextThatFits;
                    }
                    if (breakingPos > lineStart)
                    {
                        textMesh.text = text.Substring(lineStart, breakingPos - lineStart);
                    }
                }

                // The last break point only moves forward, even after newlines reset it.
                if (lastBreakingPos < breakingPos)
                {
                    lastBreakingPos = breakingPos;
                }
            }));
            // Each match end is offered as a break point.
            foreach (Match match in matches)
            {
                processFunc(match.Index + match.Length);
            }
            // The text end is offered last, so trailing words and newlines after the final match
            // are processed.
            processFunc(text.Length);

            // What remains after the last closed line becomes the final line. No empty line is
            // added when the text ends with a newline.
            if (lineStart < lastBreakingPos)
            {
                lines.Add(new Line(lineStart, lastBreakingPos));
            }

            // Put newlines back in
            var finalText = string.Empty;
            // Lines are joined with single newlines, so the spaces skipped at breaks do not
            // reappear.
            foreach (var line in lines)
            {
                if (finalText.Length > 0)
                {
                    finalText += "\n";
                }
                finalText += text.Substring(line.start, line.end - line.start);
            }
            textMesh.text = finalText;
        }

        public void OnDrawGizmosSelected()
        {
            // Draws the box in local space. The anchor sets where the origin sits inside it: 0.5
            // centers the box on the origin, and 0 puts the origin at its lower-left corner.
            Gizmos.matrix = transform.localToWorldMatrix;
            Gizmos.DrawWireCube(new Vector3(size.x * (0.5f - anchor.x), size.y * (0.5f - anchor.y), 0),
                                new Vector3(size.x, size.y));
        }

        /// <summary>
        /// With no font set, the mesh's font is adopted. Otherwise the field's font overrides the
        /// mesh's. Every setting is then pushed and layout runs regardless of the dirty flag.
        /// </summary>
        public void UpdateForEditor()
        {
            findOrCreateTextMesh();
            if (textMesh != null)
            {
                if (font == null)
                {
                    font = textMesh.font;
                }
                else
                {
                    textMesh.font = font;
                }
                var textRenderer = textMesh.GetComponent<Renderer>();
                if (font != null)
                {
                    textRenderer.material = font.material;
                }
                textMesh.fontSize = (int)(fontSize * 4 * scaleFactor);
                textMesh.characterSize = 0.1f / scaleFactor;
                textMesh.fontStyle = fontStyle;
                textMesh.color = color;
                UpdateLayout();
            }
        }

        /// <summary>
        /// Reruns layout, then moves this object by the difference between the mesh's old and new
        /// local positions, so the text stays near where it was while the box moves around it.
        /// </summary>
        public void AlignToChildForEditor()
        {
            findOrCreateTextMesh();
            if (textMesh != null)
            {
                var previousPosition = textMesh.transform.localPosition;
                UpdateLayout();
                var offset = previousPosition - textMesh.transform.localPosition;
                transform.position += offset;
            }
        }

        // --- PRIVATE SECTION ---

        private class Line
        {
            /// <summary>
            /// Each Line is a range from start up to but excluding end within text. Newlines and
            /// skipped spaces fall outside these ranges.
            /// </summary>
            public readonly int start;
            public readonly int end;

            public Line(int start, int end)
            {
                this.start = start;
                this.end = end;
            }
        }

        private delegate void MatchProcessor(int breakingPos);

        /// <summary>
        /// Each match is a chunk whose end may break a line. It is built from optional leading
        /// punctuation, then a single punctuation mark, a single CJK ideograph or hiragana
        /// character (allowing a break after each), or a run of other characters excluding spaces,
        /// newlines, dashes and opening punctuation. An optional tail of spaces and closing, dash,
        /// connector or final punctuation keeps such marks on the line before a break.
        /// </summary>
        private static Regex regex =
            new Regex(@"(\p{P})*" // Optional leading symbols
                      + @"(\p{P}"
                      + @"|\p{IsCJKUnifiedIdeographs}"
                      + @"|\p{IsHiragana}"
                      + @"|([^\p{Pd}\p{Pi}\p{Ps} \n\p{IsCJKUnifiedIdeographs}\p{IsHiragana}])+)" // Words
                      + @"( *(\p{Pc}|\p{Pd}|\p{Pe}|\p{Pf})+)?"); // Optional trailing symbols (no starting symbols or spaces)

        [SerializeField]
        private Font font;

        [SerializeField]
        private string text = "Hello, world!";

        [SerializeField]
        private int fontSize = 24;

        [SerializeField]
        private float scaleFactor = 1.0f;

        [SerializeField]
        private FontStyle fontStyle;

        [SerializeField]
        private Vector2 size = new Vector2(4, 1);

        [SerializeField]
        private Vector2 anchor = new Vector2(0.5f, 0.5f);

        [SerializeField]
        private VerticalAlignment verticalAlignment = VerticalAlignment.Middle;

        [SerializeField]
        private HorizontalAlignment horizontalAlignment;

        [SerializeField]
        private bool wrap;

        /// <summary>
        /// The default lets text shrink to 80% width before it is truncated.
        /// </summary>
        [SerializeField]
        private float minSquish = 0.8f;

        [SerializeField]
        private Color color = Color.white;

        /// <summary>
        /// This stays null until findOrCreateTextMesh runs, which Start and the measuring
        /// properties do.
        /// </summary>
        private TextMesh textMesh;

        private bool layoutDirty;
    }
}
}
