/*
 * Drives one player's slot on the setup screen: the slot starts on a Join prompt with input
 * disabled, PlayerJoined binds a controller and shows the female and male figures, and picking one
 * switches the slot to Ready with IsFemale set. When GenderSelection is off, joining picks female
 * at once. Update watches that controller's Back action to undo Ready, and with GenderSelection
 * off it also leaves the slot through menu_back, which reports controller_left_ plus the index to
 * the owner, locks the controller and drops it. Enter and Left let the owner reset the visuals.
 */
using System;
using IndieEngine;
using IndieEngine.Components;
using IndieEngine.Components.D2;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace GameSample
{
	public class UIPlayerSetupMenu : UIMenuComponent
	{
		private static Texture2D maleTexture, femaleTexture, tick;
		/// <summary>
		/// All images and texts of a slot share one D2Group; the textures are static, so
		/// LoadContent must run before the first slot is built.
		/// </summary>
		private D2Image femaleImage, maleImage, buttonA, tickImage;
		private D2Text join, ready;
        /// <summary>
        /// Slot number: picks the group's screen position and the controller_left_ suffix reported
        /// to the owner.
        /// </summary>
        private int index;
		public bool GenderSelection
		{
			get;
			set;
		}
		public bool IsReady
		{
			get;
			set;
		}
		public bool IsFemale
		{
			get;
			set;
		}
		public static void LoadContent ()
		{
			maleTexture = TheGame.Get.Content.Load<Texture2D> ("menu/male_icon");
			femaleTexture = TheGame.Get.Content.Load<Texture2D> ("menu/female_icon");
			tick = TheGame.Get.Content.Load<Texture2D> ("menu/tick");
		}
		public UIPlayerSetupMenu (GameObject owner, int index) : base (owner)
		{
			this.SelectionSound = UIMainMenuComponent.selectionEffect;
			this.index = index;
			D2Group group = new D2Group (Root);
			group.Size = new Vector2 (300, 200);
			// Only slots 0 and 1 get a position here, 240 units apart on x; any other index keeps
			// the group's default position.
			if (index == 0) {
				group.Position = new Vector2 (-410, -60);
			}
			if (index == 1) {
				group.Position = new Vector2 (-170, -60);
			}
			// Traversal is vertical over the two figures added below, female first.
			this.traversionAxis = TraversionAxis.Vertical;
			buttonA = new D2Image (group, UIMenu.buttonA);
			join = new D2Text (group, "Join");
			join.Position = new Vector2 (0, 70);


            femaleImage = new D2Image(group, femaleTexture);
            femaleImage.Position = new Vector2(-100, 0);
            femaleImage.Scale = .5f;
            AddToTraversionList(femaleImage);
            femaleImage.SelectedAnimation = D2AnimationFactory.CreateBouncingSelectedAnimation();
            femaleImage.DeselectedAnimation = D2AnimationFactory.CreateBouncingDeselectedAnimation();
            // Accept is the same action the male image uses, so whichever image is selected when
            // it is pressed decides the action.
            femaleImage.AddOnKeyPressedAction((int)MenuGameActionID.Accept, "female");
            femaleImage.IsHidden = true;

            maleImage = new D2Image(group, maleTexture);
            maleImage.Position = new Vector2(100, 0);
            maleImage.Scale = .5f;
            AddToTraversionList(maleImage);
            maleImage.SelectedAnimation = D2AnimationFactory.CreateBouncingSelectedAnimation();
            maleImage.DeselectedAnimation = D2AnimationFactory.CreateBouncingDeselectedAnimation();
            maleImage.AddOnKeyPressedAction((int)MenuGameActionID.Accept, "male");
            maleImage.IsHidden = true;

            tickImage = new D2Image(group, tick);
			tickImage.IsHidden = true;
			tickImage.Scale = .8f;

			ready = new D2Text (group, "Ready");
			ready.Position = new Vector2 (0, 70);
			ready.IsHidden = true;

			// Input stays off until PlayerJoined supplies a controller.
			ControlEnabled = false;
		}
        protected override void ProcessAction (string action)
        {
            // Picking a figure locks this slot's input and switches it to the Ready state; Update
            // re-enables it on Back.
            if (action.Equals("male") ||
                action.Equals("female"))
            {
                this.ControlEnabled = false;
                maleImage.IsHidden = true;
                femaleImage.IsHidden = true;
                tickImage.IsHidden = false;
                ready.IsHidden = false;
                IsReady = true;
                if (action.Equals("male"))
                {
                    IsFemale = false;
                }
                else
                {
                    IsFemale = true;
                }
            }
            else if (action.Equals("menu_back"))
            {
                maleImage.IsHidden = true;
                femaleImage.IsHidden = true;
                join.IsHidden = false;
                buttonA.IsHidden = false;
                // Indices 0 to 3 each send their own controller_left_ message, so the owner learns
                // which slot was vacated from the suffix.
                if (index == 0)
                {
                    owner.ProcessAction("controller_left_0");
                }
                if (index == 1)
                {
                    owner.ProcessAction("controller_left_1");
                }
                if (index == 2)
                {
                    owner.ProcessAction("controller_left_2");
                }
                if (index == 3)
                {
                    owner.ProcessAction("controller_left_3");
                }
                ControlEnabled = false;
                // The controller is locked before the reference is cleared; after this, Update's
                // null check skips the Back test.
                this.Controller.Locked = true;
                Controller = null;
            }
            else
            {
                // Everything else goes to the base menu first and is then forwarded unchanged to
                // the owner.
                base.ProcessAction(action);
                owner.ProcessAction(action);
            }
		}
        public void PlayerJoined(Controller controller)
        {
            this.Controller = controller;
            this.ControlEnabled = true;
            join.IsHidden = true;
            buttonA.IsHidden = true;
            maleImage.IsHidden = false;
            femaleImage.IsHidden = false;
            // True is the default, which is also what the automatic pick below produces when
            // GenderSelection is off.
            IsFemale = true;
            // Without gender selection the slot goes straight to Ready via the female action,
            // hiding the figures just shown.
            if (!GenderSelection)
            {
                this.ProcessAction("female");
            }
        }
        public override void Update(TimeSpan timeSpan)
        {
            base.Update(timeSpan);
            // Back undoes Ready. Without gender selection there is no choice to return to,
            // so it leaves the slot entirely via menu_back.
            if (Controller != null && Controller.getBool((int)MenuGameActionID.Back, true) )
            {
                // Input is re-enabled and both figures return, reversing what the male/female
                // branch of ProcessAction hid and disabled.
                this.ControlEnabled = true;
                ready.IsHidden = true;
                tickImage.IsHidden = true;
                maleImage.IsHidden = false;
                femaleImage.IsHidden = false;
                IsReady = false;
                if (!GenderSelection)
                {
                    this.ProcessAction("menu_back");
                }
            }

        }
		/// <summary>
		/// Clears the Ready and figure visuals only; Join, ControlEnabled and the controller are
		/// left as they are.
		/// </summary>
		public void Left ()
		{
			tickImage.IsHidden = true;
			ready.IsHidden = true;
			maleImage.IsHidden = true;
			femaleImage.IsHidden = true;
		}
		/// <summary>
		/// Puts the slot back on its Join prompt with input off; Enabled is set true while
		/// ControlEnabled waits for PlayerJoined.
		/// </summary>
		public void Enter ()
		{
			ControlEnabled = false;
			Enabled = true;
			join.IsHidden = false;
			buttonA.IsHidden = false;
		}
	}
}
