/*
 * On-screen panel of help text drawn over up to six stacked button backgrounds, plus a fading
 * "Saving progress..." label. Each Update shows one background per line counted in Text and hides
 * the text and backgrounds while the label is nearly opaque, then fades the label.
 */
using System;
using System.Linq;
using IndieEngine; using IndieEngine.Components;
using IndieEngine.Components.D2;
using Microsoft.Xna.Framework;

namespace GameSample
{
    public class ControlsInfo : D2Component
    {
        public D2Text Text { get; private set; }
        public Vector2 Position { get { return Root.Position; } set { Root.Position = value; } }

        public D2Image[] backgrounds;

        public D2Text SavingProgress;

        public ControlsInfo(GameObject owner) : base(owner, true)
        {
            backgrounds = new D2Image[6];
            // Rows are 39 pixels apart starting at y = -2, so row 5 sits at y = 193.
            for (int i = 0; i < backgrounds.Length; i++)
            {
                D2Image background = new D2Image(Root, TheGame.Get.Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("UI/Button_Background"));
                background.Position = new Vector2(-23, -2 + i * 39f);
                background.HorizontalAlignment = D2Element.HorizontalAlignmentType.Left;
                background.VerticalAlignment = D2Element.VerticalAlignmentType.Top;
                backgrounds[i] = background;
            }

            Text = new D2Text(Root);
            Text.FontSize = 0.56f;
            Text.TextHorizontalAlignment = D2Element.HorizontalAlignmentType.Left;
            Text.TextVerticalAlignment = D2Element.VerticalAlignmentType.Top;

            SavingProgress = new D2Text(Root, "Saving progress...");
            SavingProgress.FontSize = 0.8f;
            SavingProgress.TextHorizontalAlignment = D2Element.HorizontalAlignmentType.Right;
            SavingProgress.TextVerticalAlignment = D2Element.VerticalAlignmentType.Top;
            SavingProgress.AlphaModifier = 0;
        }

        public void Reset()
        {
            Text.SetText("");
            Position = Vector2.Zero;
        }

        public override void Update(TimeSpan timeSpan)
        {
            base.Update(timeSpan);

            UpdateBackgrounds();

            // Fades by 230 alpha per second, floored at zero before the byte cast. From 255, 0.1 s
            // leaves 232, and a full fade takes about 1.1 s.
            SavingProgress.AlphaModifier = (byte)MathHelper.Max(0, (int)(SavingProgress.AlphaModifier - timeSpan.TotalSecondsF() * 230));
            SavingProgress.Position = new Vector2(0, -10);
        }

        public void UpdateBackgrounds()
        {
            for (int i = 0; i < backgrounds.Length; i++)
            {
                // Background i shows only while Text.NewLinesCount exceeds i, so a count of 3
                // lights rows 0 to 2.
                backgrounds[i].AlphaModifier = (Text.NewLinesCount > i) ? (byte)255 : (byte)0;
            }

            // This runs before this frame's fade. From 255, the text stays hidden for about 15 /
            // 230 ≈ 0.065 s until the label drops below 240.
            if (SavingProgress.AlphaModifier >= 240)
            {
                Text.AlphaModifier = 0;
                for (int i = 0; i < backgrounds.Length; i++)
                {
                    backgrounds[i].AlphaModifier = 0;
                }
            }
            else
                Text.AlphaModifier = 255;
        }
    }
}
