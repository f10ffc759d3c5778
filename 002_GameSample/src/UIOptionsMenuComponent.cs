#region File Description
//-----------------------------------------------------------------------------
// UIOptionsMenuComponent
//-----------------------------------------------------------------------------
#endregion
#region Using directives
using System;
using IndieEngine;
using IndieEngine.Components;
using IndieEngine.Components.D2;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace GameSample
{
    /// <summary>
    /// Options screen built on the menu base class. Each setting row is a static label plus a value
    /// text, and only the value texts join the traversal list. The base class's selected index
    /// therefore maps straight to a row: 0 is sound and 1 is music. Left and right axis changes
    /// adjust the selected setting and then refresh the value texts.
    /// </summary>
    public class UIOptionsMenuComponent : UIMenuComponent
    {
        /// <summary>
        /// Sets the length of both text arrays, so it decides how many rows the constructor builds.
        /// </summary>
        private const int NumSettings = 2;

        /// <summary>
        /// Shared by every instance. LoadContent must run before the constructor, which hands this
        /// texture to the background image.
        /// </summary>
        public static Texture2D optionsBackground;

        public static void LoadContent()
        {
            optionsBackground = TheGame.Get.Content.Load<Texture2D>("menu/options_background");
        }

        private D2Text[] settingsTexts = new D2Text[NumSettings];
        private D2Text[] settingsValues = new D2Text[NumSettings];

        public UIOptionsMenuComponent(GameObject owner)
            : base(owner)
        {
            new D2Image(Root, UIOptionsMenuComponent.optionsBackground);

            SelectionSound = UIMainMenuComponent.selectionEffect;

            // Rows are stacked 70 units apart from y = -30, so row 0 sits at (15, -30) and row 1
            // at (15, 40). Each value text goes 150 units to the right of its label and uses the
            // same size and font scale.
            for (int i = 0; i < settingsTexts.Length; i++)
            {
                string tempText = null;
                if (i == 0)
                {
                    tempText = "Sound volume:";
                }
                if (i == 1)
                {
                    tempText = "Music volume:";
                }
                if (i == 2)
                {
                    tempText = "Vibrations:";
                }

                settingsTexts[i] = new D2Text(Root, tempText);
                settingsTexts[i].Size = new Vector2(500, 100);
                settingsTexts[i].TextHorizontalAlignment = D2Element.HorizontalAlignmentType.Center;
                settingsTexts[i].Position = new Vector2(15, -30 + i * 70);
                settingsTexts[i].FontSize = 0.7f;

                // Starts empty and shows nothing until UpdateValues fills it.
                settingsValues[i] = new D2Text(Root, "");
                settingsValues[i].Size = settingsTexts[i].Size;
                settingsValues[i].TextHorizontalAlignment = D2Element.HorizontalAlignmentType.Left;
                settingsValues[i].Position = settingsTexts[i].Position + new Vector2(150, 0);
                settingsValues[i].FontSize = 0.7f;

                // The order of registration sets the selection index that Update compares against,
                // so the value texts must be added in row order.
                AddToTraversionList(settingsValues[i]);

                settingsValues[i].SelectedAnimation = D2AnimationFactory.CreateBouncingSelectedAnimation();
                D2AnimationFactory.AddColorChangeSelectedAnimation(settingsValues[i].SelectedAnimation);

                settingsValues[i].DeselectedAnimation = D2AnimationFactory.CreateBouncingDeselectedAnimation();
                D2AnimationFactory.AddColorChangeDeselectedAnimation(settingsValues[i].DeselectedAnimation);
                
            }
        }

        /// <summary>
        /// Writes each volume as a rounded percentage, so a volume of 0.7 becomes "70%".
        /// ProcessText is called after editing Text so the displayed text matches the new contents.
        /// </summary>
        public void UpdateValues()
        {
            settingsValues[0].Text.Clear();
            settingsValues[0].Text.Append(Math.Round(SoundModule.Get.UserSoundVolume * 100));
            settingsValues[0].Text.Append("%");
            settingsValues[0].ProcessText();

            settingsValues[1].Text.Clear();
            settingsValues[1].Text.Append(Math.Round(MusicModule.Get.UserMusicVolume * 100));
            settingsValues[1].Text.Append("%");
            settingsValues[1].ProcessText();
        }

        public override void Update(TimeSpan timeSpan)
        {
            base.Update(timeSpan);
            // The sign of the returned change sets the direction. For example, -1 on the sound row
            // lowers the sound volume by 0.1.
            int change = InputModule.Get.MainController.GetAxisChange((int)MenuGameActionID.MoveX);
            if (change != 0)
            {
                if (selectedItem == 0)
                {
                    SoundModule.Get.UserSoundVolume += change * 0.1f;
                    // Plays the selection sound on every sound volume change; changing the music
                    // volume plays nothing here.
                    SoundModule.Get.playSingleSound(SelectionSound, 1f);
                }
                if (selectedItem == 1)
                {
                    MusicModule.Get.UserMusicVolume += change * 0.1f;
                }
                if (selectedItem == 2)
                {
                    // Toggles on any nonzero change, whatever its direction. When vibration ends
                    // up enabled, a vibration of strength 1 is sent to the main controller.
                    Controller.VibrationsEnabled = !Controller.VibrationsEnabled;
                    if (Controller.VibrationsEnabled)
                    {
                        InputModule.Get.MainController.SetVibration(1);
                    }
                }
                // Runs only when a change happened, so the texts are not rebuilt on frames without
                // input.
                UpdateValues();
            }
        }

        protected override void ProcessAction(string action)
        {
            // Forwards the back action to the owner, locks the main controller and returns, so the
            // base class never sees this action. All other actions go to the base.
            if (action.Equals("menu_back"))
            {
                owner.ProcessAction(action);
                InputModule.Get.MainController.Locked = true;
                return;
            }
            base.ProcessAction(action);
        }
    }
}
