/*
 * Combat overlay built from 2D primitives: a dimming backdrop, an enemy image, a bottom console
 * with the enemy name and health bar, and top-left player health and mana bars. Callers set bar
 * targets as fractions and push messages. Each Update eases the bars toward their targets and
 * slides, fades and trims console lines. LoadContent must run before the constructor, which reads
 * the console texture, and the newest instance is reachable through Get.
 */
using System;
using System.Collections.Generic;
using IndieEngine;
using IndieEngine.Components; using IndieEngine.Components.D2;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TheGame;

namespace GameSample
{
    /// <summary>
    ///  Combat UI. Allows for a message to be put in a console at the bottom of the screen.
    ///  Uses D2 primitives for rendering, that's why it needs to be nested in a D2Component.
    /// </summary>
    class UICombat : D2Component
    {
        /// <summary>
        /// Set in the constructor, so it refers to the most recently built instance.
        /// </summary>
        public static UICombat Get { get; private set; }

        public D2Image EnemyImage { get; private set; }

        /// <summary>
        /// Static and loaded by LoadContent. The constructor uses it, so that call has to come
        /// first.
        /// </summary>
        static Texture2D consoleTexture;
        public static void LoadContent()
        {
            consoleTexture = TheGame.Get.Content.Load<Texture2D>("UI/console");
        }

        D2Group consoleGroup;
        D2Image enemyHealthBar;
        Vector2 enemyHealthBarFullSize;
        D2Image playerHealthBar;
        D2Image playerManaBar;
        Vector2 playerBarFullSize;
        public D2Text enemyName;

        /// <summary>
        /// Console lines, newest first. Index i sets both a line's slide position and its fade.
        /// </summary>
        List<D2Text> consoleTexts = new List<D2Text>();

        /// <summary>
        /// Bar widths in pixels that Update eases toward. The Set methods write them from
        /// fractions.
        /// </summary>
        float targetHealthBarSize;
        float targetPlayerHealthBarSize;
        float targetPlayerManaBarSize;

        /// <summary>
        ///  Constructor.
        /// </summary>
        /// <param name="owner">A GameObject that will draw this component.</param>
        public UICombat(GameObject owner) : base(owner, true)
        {
            Get = this;

            D2Image img = new D2Image(Root, RenderTools.WhiteSquareTexture);
            // Full-screen black at alpha 180 dims the scene behind the combat UI.
            img.Size = new Vector2(1280, 720);
            img.AlignToCenter();
            img.Color = new Color(0, 0, 0, 180);

            EnemyImage = new D2Image(Root);
            EnemyImage.Position = new Vector2(0, -98);

            consoleGroup = new D2Group(Root);
            consoleGroup.HorizontalAlignment = D2Element.HorizontalAlignmentType.Center;
            consoleGroup.VerticalAlignment = D2Element.VerticalAlignmentType.Bottom;
            consoleGroup.Position = new Vector2(0, 90);

            D2Image consoleImage = new D2Image(consoleGroup, consoleTexture);
            consoleGroup.Size = consoleImage.Size;
            consoleImage.AlignToCenter();

            enemyHealthBar = new D2Image(consoleGroup, TheGame.Get.Content.Load<Texture2D>("UI/Enemy_HealthBar"));
            enemyHealthBar.HorizontalAlignment = D2Element.HorizontalAlignmentType.Left;
            enemyHealthBar.Position = new Vector2(408, -117);
            // Recorded as the 100 percent width that SetEnemyHP scales.
            enemyHealthBarFullSize = enemyHealthBar.Size;

            //  Background for the player health bar
            D2Image barBackground = new D2Image(Root, TheGame.Get.Content.Load<Texture2D>("UI/Bar"));
            barBackground.HorizontalAlignment = D2Element.HorizontalAlignmentType.Left;
            barBackground.VerticalAlignment = D2Element.VerticalAlignmentType.Top;

            //  Player health bar
            playerHealthBar = new D2Image(Root, TheGame.Get.Content.Load<Texture2D>("UI/Enemy_HealthBar"));
            playerHealthBar.HorizontalAlignment = D2Element.HorizontalAlignmentType.Left;
            playerHealthBar.VerticalAlignment = D2Element.VerticalAlignmentType.Top;
            playerHealthBar.Position = new Vector2(12, 10);
            // Both player bars share this 208 by 30 full size, so a fraction of 0.25 gives a
            // target width of 52.
            playerBarFullSize = new Vector2(208, 30);
            playerHealthBar.Size = playerBarFullSize;

            //  "Health"
            D2Text healthText = new D2Text(Root, "Health");
            healthText.AlignToLeftTop();
            healthText.Size = new Vector2(240, 47);
            healthText.SetFont("small");
            healthText.FontSize = 0.7f;
            healthText.AlphaModifier = 128;

            targetPlayerHealthBarSize = playerBarFullSize.X;

            Vector2 offsetY = new Vector2(0, 50);
            //  Background for player mana statistics bar
            D2Image barBackground2 = new D2Image(Root, TheGame.Get.Content.Load<Texture2D>("UI/Bar"));
            barBackground2.HorizontalAlignment = D2Element.HorizontalAlignmentType.Left;
            barBackground2.VerticalAlignment = D2Element.VerticalAlignmentType.Top;
            barBackground2.Position = offsetY;

            //  Player mana bar
            playerManaBar = new D2Image(Root, TheGame.Get.Content.Load<Texture2D>("UI/ManaBar"));
            playerManaBar.HorizontalAlignment = D2Element.HorizontalAlignmentType.Left;
            playerManaBar.VerticalAlignment = D2Element.VerticalAlignmentType.Top;
            // The mana row sits 50 pixels under the health row, at (12, 60).
            playerManaBar.Position = playerHealthBar.Position + offsetY;
            playerManaBar.Size = playerBarFullSize;

            targetPlayerManaBarSize = playerBarFullSize.X;

            //  "Mana"
            D2Text manaText = new D2Text(Root, "Mana");
            manaText.AlignToLeftTop();
            manaText.SetFont("small");
            manaText.Position = offsetY;
            manaText.Size = healthText.Size;
            manaText.FontSize = healthText.FontSize;
            manaText.AlphaModifier = healthText.AlphaModifier;

            enemyName = new D2Text(consoleGroup);
            enemyName.Position = new Vector2(0, -117.5f);
            enemyName.AlphaModifier = 128;
            enemyName.FontSize = 0.84f;
            enemyName.SetFont("small");

            // Starts fully transparent. The "show" set fades Root in and the "hide" set fades it
            // out.
            Root.AlphaModifier = 0;

            D2Animation fadeInAnimation = D2AnimationFactory.CreateFadeInAnimation();
            fadeInAnimation.Target = Root;
            AddAnimationToSet(fadeInAnimation, "show");

            D2Animation fadeOutAnimation = D2AnimationFactory.CreateFadeOutAnimation();
            fadeOutAnimation.Target = Root;
            AddAnimationToSet(fadeOutAnimation, "hide");
        }


        public override void Update(TimeSpan timeSpan)
        {
            base.Update(timeSpan);

            for (int i = 0; i < consoleTexts.Count; i++)
            {
                D2Text txt = consoleTexts[i];

                float moveDistance = 30;
                // Line i slides toward y = 30 × i: 0 for the newest line, 120 for the fifth.
                float targetPos = i * moveDistance;

                // Covers 10 percent of the remaining gap each frame, so the motion speed depends
                // on frame rate. From -30 toward 0, a line reaches -27 after one frame.
                txt.PositionModifier = new Vector2(0, MathHelper.Lerp(txt.PositionModifier.Y, targetPos, 0.1f));

                // Fade-in from the start offset: alpha is 255 × (1 + y / 30), which gives 0 at y =
                // -30 and 127 at y = -15.
                txt.AlphaModifier = (byte)(MathHelper.Clamp(1 - -txt.PositionModifier.Y / moveDistance, 0, 1) * 255);

                if (txt.AlphaModifier == 255)
                {
                    // Fade-out once fully shown: a line is opaque up to y = 120, half visible at
                    // 127.5 and gone by 135. Lines from index 5 on therefore end up invisible.
                    txt.AlphaModifier = (byte)(MathHelper.Clamp(1 - (txt.PositionModifier.Y - moveDistance * 4) / (moveDistance * 0.5f), 0, 1) * 255);
                }

                // Keeps at most seven lines. Index 7 is removed from the list and the console
                // group, and i-- rechecks index 7 so any further extras go too.
                if (i >= 7)
                {
                    consoleTexts.RemoveAt(7);
                    txt.Parent.RemoveChild(txt);

                    i--;
                }
            }

            // The bars approach their targets at a rate of 3 per second times the frame time,
            // once per frame.
            enemyHealthBar.Size = new Vector2(MathHelper.Lerp(enemyHealthBar.Size.X, targetHealthBarSize, timeSpan.TotalSecondsF() * 3f), enemyHealthBarFullSize.Y);
            // Height stays pinned at full size, so only the width animates. At 60 fps each step
            // covers 5 percent of the gap: 208 toward 104 gives 202.8 after one frame.
            playerHealthBar.Size = new Vector2(MathHelper.Lerp(playerHealthBar.Size.X, targetPlayerHealthBarSize, timeSpan.TotalSecondsF() * 3f), playerBarFullSize.Y);
            playerManaBar.Size = new Vector2(MathHelper.Lerp(playerManaBar.Size.X, targetPlayerManaBarSize, timeSpan.TotalSecondsF() * 3f), playerBarFullSize.Y);
        }

        public void SetEnemyHP(float hpPercentage)
        {
            // Negative input is raised to 0. Values above 1 are not capped and scale the width
            // past full.
            if (hpPercentage < 0) hpPercentage = 0;

            targetHealthBarSize = enemyHealthBarFullSize.X * hpPercentage;
        }

        public void SetPlayerHealth(float hpPercentage)
        {
            if (hpPercentage < 0) hpPercentage = 0;

            targetPlayerHealthBarSize = playerBarFullSize.X * hpPercentage;
        }

        public void SetPlayerMana(float manaPercentage)
        {
            if (manaPercentage < 0) manaPercentage = 0;

            targetPlayerManaBarSize = playerBarFullSize.X * manaPercentage;
        }

        public void addMessage(string message)
        {
            addMessage(message, Color.White);
        }

        /// <param name="color">Text color.</param>
        /// <param name="message">Combat message.</param>
        public void addMessage(string message, Color color)
        {
            D2Text text = new D2Text(consoleGroup, message);
            text.SetFont("small");
            text.FontSize = 0.75f;
            text.TextHorizontalAlignment = D2Element.HorizontalAlignmentType.Left;
            text.TextVerticalAlignment = D2Element.VerticalAlignmentType.Top;
            text.Position = new Vector2(75, 73);
            // Starts 30 pixels above its slot with alpha 0, so Update slides it down while fading
            // it in.
            text.PositionModifier = new Vector2(0, -30);
            text.ProcessText();
            text.Color = color;

            // Inserted at the front, which pushes every older line one slot, 30 pixels, further
            // down.
            consoleTexts.Insert(0, text);
        }

        /// <summary>
        ///  Clears the console.
        /// </summary>
        public void startCombat()
        {
            // Six empty lines push the older ones to index 6 and beyond, past the fade-out point.
            // Update drops each one once it reaches index 7.
            addMessage("");
            addMessage("");
            addMessage("");
            addMessage("");
            addMessage("");
            addMessage("");

            // Enemy health and mana targets go back to full; the player health target is left
            // unchanged.
            targetHealthBarSize = enemyHealthBarFullSize.X;
            targetPlayerManaBarSize = playerBarFullSize.X;
        }
    }
}
