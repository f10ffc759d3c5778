/*
 * Draws wrapped text inside the element's box. ProcessText splits the text into lines by width and
 * reruns whenever the text, font, shadow font, font size or size changes, since each can move a
 * wrap. PreUpdate copies the text, fonts, alignment and line ends into draw-only fields. Draw cuts
 * each line from that copy and places it by the text alignment, which is separate from the
 * element's alignment in its parent.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using IndieEngine.Components;

namespace IndieEngine.Components.UI
{
    public class UIText : UIElement
    {
        StringBuilder text = new StringBuilder();
        StringBuilder textDrawValue = new StringBuilder();
        float fontSize = 1;
        public float FontSize { get { return fontSize; } set{ fontSize = value; ProcessText();} }

        UIElement.HorizontalAlignmentType textHorizontalAlignment;
        UIElement.VerticalAlignmentType textVerticalAlignment;

        UIElement.HorizontalAlignmentType textHorizontalAlignmentDrawValue;
        UIElement.VerticalAlignmentType textVerticalAlignmentDrawValue;
        public override Vector2 Size
        {
            get
            {
                return base.Size;
            }
            set
            {
                base.Size = value;
                ProcessText();
            }
        }
        public UIElement.HorizontalAlignmentType TextHorizontalAlignment
        {
            get { return textHorizontalAlignment; }
            set { textHorizontalAlignment = value; }
        }
        public UIElement.VerticalAlignmentType TextVerticalAlignment
        {
            get { return textVerticalAlignment; }
            set { textVerticalAlignment = value; }
        }
        public StringBuilder Text { get { return text; } }
        SpriteFont font;
        public SpriteFont Font { get { return font; } set { font = value; ProcessText(); } }

        SpriteFont shadowFont;
        public SpriteFont ShadowFont { get { return shadowFont; } set { shadowFont = value; ProcessText(); } }

        private  SpriteFont fontDrawValue;
        private  SpriteFont shadowFontDrawValue;
        private  float fontSizeDrawValue;
        
        /// <summary>
        /// Each entry is the index of the character that ends a line, which is the space or newline
        /// it broke at and is not drawn, or text.Length for the last line; empty text leaves the
        /// list empty, so nothing is drawn.
        /// </summary>
        List<int> newLines = new List<int>();
        List<int> newLinesDrawValue = new List<int>();

        public UIText(UIGroup parent)
            : base(parent)
        {
            // Loads the font first, because ProcessText measures lines with it.
            SetFont("default");
        }

        public UIText(UIGroup parent, string text)
            : this(parent)
        {
            SetText(text);
        }

        public void SetText(string newText)
        {
            text.Clear();
            text.Append(newText);
            ProcessText();
        }

        public void SetFont(string fontName)
        {
            var pair = Fonts.GetFont(fontName);
            font = pair.Key;
            // A font entry without a shadow leaves the previous shadow font in place rather than
            // clearing it.
            if (pair.Value != null)
                shadowFont = pair.Value;
            ProcessText();
        }

        public override void PreUpdate()
        {
            base.PreUpdate();

            fontDrawValue = font;
            shadowFontDrawValue = shadowFont;

            textDrawValue.Clear();
            // A separate copy, so Draw keeps slicing text and line ends taken at the same moment
            // even if the text changes afterwards.
            textDrawValue.Append(text, 0, text.Length);

            fontSizeDrawValue = fontSize;

            newLinesDrawValue.Clear();
            for (int i = 0; i < newLines.Count; i++)
                newLinesDrawValue.Add(newLines[i]);

            textHorizontalAlignmentDrawValue = textHorizontalAlignment;
            textVerticalAlignmentDrawValue = textVerticalAlignment;
        }

        StringBuilder singleLine = new StringBuilder();
        StringBuilder singleLineDrawInstance = new StringBuilder();
        StringBuilder singleCharacterDrawInstance = new StringBuilder();

        public override void Draw()
        {
            if (isHiddenDrawValue)
                return;

            if (colorDrawValue.A == 0 || scaleDrawValue == 0)
                return;

            Profiler.start("UIText.Draw");
            // Starts one before the first character so each line begins right after the previous
            // line's end index; with line ends 5 and 8 for "aa bb cc", the slices are characters 0
            // to 4 ("aa bb") and 6 to 7 ("cc").
            int lowerBound = -1;
            for (int i = 0; i < newLinesDrawValue.Count; i++)
            {
                singleLineDrawInstance.Clear();
                singleLineDrawInstance.Append(textDrawValue, lowerBound + 1, newLinesDrawValue[i] - lowerBound - 1);

                Vector2 alignmentOffset = Vector2.Zero;

                if (textHorizontalAlignmentDrawValue == HorizontalAlignmentType.Center)
                    alignmentOffset += new Vector2(sizeDrawValue.X - fontDrawValue.MeasureString(singleLineDrawInstance).X * fontSizeDrawValue, 0) * scaleDrawValue * 0.5f;

                if (textHorizontalAlignmentDrawValue == HorizontalAlignmentType.Right)
                    alignmentOffset += new Vector2(sizeDrawValue.X - fontDrawValue.MeasureString(singleLineDrawInstance).X * fontSizeDrawValue, 0) * scaleDrawValue;

                // Vertical placement uses the whole block's height, which is line count times line
                // spacing times font size, so every line gets the same offset.
                if (textVerticalAlignmentDrawValue == VerticalAlignmentType.Center)
                    alignmentOffset += new Vector2(0, sizeDrawValue.Y - newLinesDrawValue.Count * fontDrawValue.LineSpacing * fontSizeDrawValue) * scaleDrawValue * 0.5f;

                if (textVerticalAlignmentDrawValue == VerticalAlignmentType.Bottom)
                    alignmentOffset += new Vector2(0, sizeDrawValue.Y - newLinesDrawValue.Count * fontDrawValue.LineSpacing * fontSizeDrawValue) * scaleDrawValue;

                Vector2 lineOffset = positionDrawValue + alignmentOffset + new Vector2(0, fontDrawValue.LineSpacing * fontSizeDrawValue * scaleDrawValue * i);

                // The shadow pass is drawn first, at the same color and position, so the main font
                // lands on top of it.
                if (shadowFontDrawValue != null)
                    GraphicsModule.Get.SpriteBatch.DrawString(shadowFontDrawValue, singleLineDrawInstance, lineOffset, colorDrawValue, 0, Vector2.Zero, fontSizeDrawValue * scaleDrawValue, SpriteEffects.None, 0);

                GraphicsModule.Get.SpriteBatch.DrawString(fontDrawValue, singleLineDrawInstance, lineOffset, colorDrawValue, 0, Vector2.Zero, fontSizeDrawValue * scaleDrawValue, SpriteEffects.None, 0);

                lowerBound = newLinesDrawValue[i];
            }
            Profiler.end("UIText.Draw");
        }

        /// <summary>
        /// Returns the index of the next space, newline or tab at or after startIndex, or
        /// text.Length when there is none.
        /// </summary>
        static int findFirstWhiteSpace(StringBuilder text, int startIndex)
        {
            for (int i = startIndex; i < text.Length; i++)
                if (text[i] == ' ' || text[i] == '\n' || text[i] == '\t')
                    return i;

            return text.Length;
        }

        /// <summary>
        /// Greedy word wrap: each pass adds words to singleLine until the measured width times
        /// fontSize reaches Size.X, a newline is met or the text ends. If "aa bb" fits a width that
        /// "aa bb cc" exceeds, the first pass records the space at 5 and the second starts at 6 and
        /// records 8, the text length.
        /// </summary>
        public void ProcessText()
        {
            newLines.Clear();

            int naiveSplit = 0;
            // Naive split for all elements over specific line length
            while (naiveSplit < text.Length)
            {
                singleLine.Clear();

                int end = naiveSplit;

                int i = naiveSplit;

                while (true)
                {
                    // A newline ends the line at its own index, and the next line starts after it.
                    if (text[i] == '\n')
                    {
                        end = i;
                        break;
                    }

                    end = i;
                    i = findFirstWhiteSpace(text, end + 1);

                    singleLine.Append(text, end, i - end);

                    // A word that pushes the line past the width ends the line at the gap before
                    // that word. The first word of a line always stays on it, however wide it is.
                    if (end > naiveSplit && font.MeasureString(singleLine).X * fontSize >= Size.X)
                        break;
                    else if (i == text.Length)
                    {
                        end = i;
                        break;
                    }
                }

                // Reaching the end of the text records text.Length as the last line end and stops.
                if (end == text.Length)
                {
                    newLines.Add(text.Length);
                    return;
                }

                naiveSplit = end + 1;

                newLines.Add(end);
            }
        }
    }
}
