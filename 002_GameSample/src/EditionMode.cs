/*
 * Runs an in-game level editor that works on the grid cell under the mouse. Each Draw call casts a
 * ray from the cursor onto the z = 0 plane, snaps the hit point to a cell center in itemWorld and
 * draws a half-transparent block preview there. Update reads the cell from the latest Draw to add
 * or remove elements of the selected type, cycles that type, and scrolls the camera. After any
 * edit it refreshes element directions, backs up the level XML and saves over it. It also cycles
 * the respawn checkpoint and drives an on-screen timer, so Initialize must run before Update
 * because UpdateTimer writes to the text it creates.
 */
using System;
using System.Collections.Generic;
using IndieEngine;
using IndieEngine.Common;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

using IndieEngine.GraphicsModule;
using IndieEngine.Components;

namespace GameSample
{
	public class EditionMode : GameObject, DrawableCustom3D
	{
		/// <summary>
		/// Snapped cell center under the cursor, written by Draw and read by Update; X and Y always
		/// end in .5 and Z is the ray's hit on z = 0.
		/// </summary>
		Vector3 itemWorld;
		Level.ElementType currentElementType;

		/// <summary>
		/// Player position seen on the last frame, so the camera only re-centers vertically when
		/// the player has moved.
		/// </summary>
		Vector3 playerPosition;

		public EditionMode()
			: base()
		{
			// Registering here makes the graphics module call Draw, which is what keeps itemWorld
			// current.
			GraphicsModule.Get.AddDrawableCustom3D(this);
		}

        /// <summary>
        /// A negative value means the timer is off, and zero or more is the elapsed time it shows.
        /// </summary>
        public double timerTime = -1;
        public double checkpointTime = -1;
        private bool editorWindowMoved;

        private D2Component ui;
        private D2.D2Text timer;

        /// <summary>
        /// Builds the UI root and the centered timer text that UpdateTimer fills in and hides or
        /// shows.
        /// </summary>
        public void Initialize()
        {
            ui = new D2Component(this, true);
            timer = new D2.D2Text(ui.Root);
            timer.TextHorizontalAlignment = D2.D2Element.HorizontalAlignmentType.center;
            timer.TextVerticalAlignment = D2.D2Element.VerticalAlignmentType.center;
        }

		public void RunEditorForm()
		{
		}

		public void CloseEditorForm()
		{
		}

		public override void Update(TimeSpan timeSpan)
		{
			base.Update(timeSpan);


			// Holding the cursor more than 40 pixels above the window, or below its bottom edge,
			// scrolls the camera target at 5 units per second.
			if (Mouse.GetState().Position().Y < -40)
				Level.Get.cameraTarget += new Vector3(0, 5 * timeSpan.TotalSecondsF(), 0);
			if (Mouse.GetState().Position().Y > GraphicsModule.Get.ViewportSize.Y)
				Level.Get.cameraTarget -= new Vector3(0, 5 * timeSpan.TotalSecondsF(), 0);

			// The 0.001 threshold ignores float jitter, so manual scrolling is kept until the
			// player really moves.
			if ((playerPosition - Level.Get.Players[0].Position).Length() > 0.001f)
			{
				Level.Get.cameraTarget.Y = Level.Get.Players[0].Position.Y;
				playerPosition = Level.Get.Players[0].Position;
			}

			// Starts as true after a pause, so the level is also re-processed and saved on that
			// frame.
			bool update = TheGame.Get.wasPaused;


			// With Left Control held, Action places a new element of the selected type at the
			// cursor cell, or removes the elements there if Left Shift is also held.
			if (InputModule.Get.MainController.getBool((int)InputRelation.Action, true))
			{
				KeyboardState keyboardState = Keyboard.GetState();
				//Update or create block
				if (keyboardState.IsKeyDown(Keys.LeftControl))
				{

					if (!Keyboard.GetState().IsKeyDown(Keys.LeftShift))
					{
						Element element = Level.Get.CreateElementByType(currentElementType);

						element.basePosition = itemWorld;

						// Initialize, add, Reset and then flushing the queue make the new element
						// live in the level on this same frame.
						element.Initialize();
						Level.Get.AddElement(element);
						element.Reset();
						Level.Get.ProcessQueuedElements();
						update = true;
					}
					else
					{
						Level.Get.RemoveElements(itemWorld);
						Level.Get.ProcessQueuedElements();
						update = true;
					}
				}
				else
				{
					List<AdvancedElement> elements = Level.Get.GetElements(itemWorld);
					int count = elements.Count;
				}
			}

			// If Right and Left are both pressed, Left wins with -1, and the axis change from
			// PowerSelection is added on top.
			int change = 0;
			if (InputModule.Get.MainController.getBool((int)InputRelation.Right, true))
				change = 1;
			if (InputModule.Get.MainController.getBool((int)InputRelation.Left, true))
				change = -1;

			change += InputModule.Get.MainController.GetAxisChange((int)InputRelation.PowerSelection);

			if (change != 0)
			{
				// Wraps over ten types, 0 to 9: type 9 with change +1 gives 10, which becomes 0,
				// and type 0 with -1 gives -1, which becomes 9.
				int e = (int)currentElementType;
				e += change;
				if (e >= 10)
					e = 0;
				if (e < 0)
					e = 9;
				currentElementType = (Level.ElementType)e;
			}

			DebugComponent.Get.DevelopmentText = currentElementType.ToString();

			// Directions depend on neighbouring elements, so every element is refreshed after any
			// add or remove.
			if (update)
				foreach (AdvancedElement element in Level.Get.advancedElements)
				{
					element.UpdateDirection();
				}


			{
				if (update)
				{
					// Before each save the current file is copied into LevelBackup under a
					// tick-count name, so every edit keeps a separate copy. File.Copy throws if
					// the source file does not exist.
					string filename = "../../../Content/" + (TheGame.Get.IsBonusLevel ? "Level_bonus.xml" : "Level.xml");
					System.IO.File.Copy(filename, "../../../Content/LevelBackup/"
						+ DateTime.Now.Ticks.ToString() + ".xml");
					Level.Get.SaveToFile(filename);
				}

				if (InputModule.Get.MainController.getBool((int)InputRelation.RespawnOnEditMode, true))
				{
					// Moves to the checkpoint after the current one in element order. For
					// checkpoints C1, C2, C3 with C2 current it picks C3. If C3 is current, or
					// none is, the loop ends without a match and it wraps to C1.
					bool foundCurrentCheckpoint = false;
					Checkpoint fistCheckpoint = null;
					foreach (AdvancedElement element in Level.Get.advancedElements)
					{
						if (element is Checkpoint)
						{
							if (fistCheckpoint == null)
								fistCheckpoint = element as Checkpoint;

							if (foundCurrentCheckpoint)
							{
								fistCheckpoint = element as Checkpoint;
								break;
							}

							if (Level.Get.currentCheckpoint == element)
								foundCurrentCheckpoint = true;
						}
					}

					// Stays null when the level has no checkpoint.
					Level.Get.currentCheckpoint = fistCheckpoint;
					TheGame.Get.RespawnPlayer();
				}

				UpdateTimer(timeSpan.TotalSeconds);
			}
		}

        public void UpdateTimer(double time)
        {
            // The H key acts on the press edge only: it is down now but was not down in the
            // previous frame.
            if (InputModule.Get.MainController.getBoolByControlKey((int)Controller.ControlKey.Keyboard + (int)Keys.H) &&
                !InputModule.Get.MainController.getBoolByControlKey((int)Controller.ControlKey.Keyboard + (int)Keys.H, true))
            {
                // H toggles the timer: stopping it also resets checkpointTime, and starting it
                // counts from zero.
                if (timerTime >= 0)
                {
                    timerTime = -1;
                    timer.IsHidden = true;
                    checkpointTime = -1;
                }
                else
                {
                    timerTime = 0;
                    timer.IsHidden = false;
                }
            }

            // Adds the frame's seconds and rebuilds the text on every frame while the timer runs.
            if (timerTime >= 0)
            {
                timerTime += time;
                timer.Text.Clear();
                CommonTools.AddTimeToString(timer.Text, (float)timerTime);
                timer.ProcessText();
            }
        }

		public void Draw(IndieEngine.DrawParameters drawParameters)
		{
			// The hit with the z = 0 plane is the cell the editor acts on.
			Ray r = CalculateCursorRay(drawParameters.projectionMatrix, drawParameters.viewMatrix);

			Plane p = new Plane(Vector3.UnitZ, 0);

			float? inte = r.Intersects(p);
			itemWorld = r.Position + r.Direction * inte.Value;

			// Shifting by 0.5, rounding and shifting back snaps to half-integers: x = 2.3 gives
			// Round(2.8) = 3, then 2.5, and x = -0.7 gives Round(-0.2) = 0, then -0.5.
			itemWorld = new Vector3(
				(float)Math.Round(itemWorld.X + 0.5f) - 0.5f,
				(float)Math.Round(itemWorld.Y + 0.5f) - 0.5f,
				itemWorld.Z);

			if (!drawParameters.isRenderingShadowMap)
			{
				Level.Get.FindComponentByType<PosRotScaleComponent>().Position = itemWorld;
				Level.Get.FindComponentByType<PosRotScaleComponent>().Rotation = Vector3.Zero;

                // The preview reuses block model 0 of the level, so transparency is turned on only
                // for this draw and restored to fully opaque afterwards.
                Level.Get.basicBlockModelComponent[0].Transparency = 0.5f;
                Level.Get.basicBlockModelComponent[0].EnableTransparency = true;
                drawParameters.transparencyMode = DrawParameters.TransparencyMode.DefaultTransparency;
                Level.Get.basicBlockModelComponent[0].draw(drawParameters);
                Level.Get.basicBlockModelComponent[0].EnableTransparency = false;
                Level.Get.basicBlockModelComponent[0].Transparency = 1f;
			}
		}

		public Ray CalculateCursorRay(Matrix projectionMatrix, Matrix viewMatrix)
		{
			// Unprojecting the cursor at depth 0 (near plane) and depth 1 (far plane) gives two
			// world points, and the ray runs from the near one along their normalized difference.
			Vector3 nearPoint = new Vector3(Mouse.GetState().Position(), 0);
			Vector3 farPoint = new Vector3(Mouse.GetState().Position(), 1);

			Vector3 nearPointIntersection;
			Vector3 farPointIntersection;
			Vector3 result;

			Viewport viewport = TheGame.Get.GraphicsDevice.Viewport;

			nearPointIntersection = viewport.Unproject(nearPoint, projectionMatrix, viewMatrix, Matrix.Identity);
			farPointIntersection = TheGame.Get.GraphicsDevice.Viewport.Unproject(farPoint, projectionMatrix, viewMatrix, Matrix.Identity);
			result = farPointIntersection - nearPointIntersection;
			result.Normalize();

			return new Ray(nearPointIntersection, result);
		}
	}
}
