/*
 * Owns the game's controllers and per-frame input handling. The constructor makes itself the
 * shared instance, creates four pad controllers and a keyboard controller, and declares the join
 * and pause actions with their bindings. Each Update advances every controller, drives the
 * free-fly camera while it is enabled, applies debug keys when they are switched on, and finally
 * stores this frame's mouse and keyboard state. Those stored states let the debug and camera code
 * detect a key's first frame down and the scroll wheel's change since the last frame.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using IndieEngine.Components;

namespace IndieEngine
{
    public class InputModule
    {
	    public const int MaxPlayers = 4;
        public const int JoinGameActionID = 736551;
        public const int PauseGameActionID= 736552;

        /// <summary>
        /// Set by each constructor call, so the last InputModule created is the one Get returns.
        /// </summary>
        private static InputModule instance;
        private KeyboardState previousKeyboardState;
        private MouseState previousMouseState;
        private bool wasFreeCameraActive = false;
        private Controller mainController = null;
        private PlayerIndex mainPlayerIndex;

        public bool DebugKeysEnabled { get; set; }

        public static InputModule Get
        {
            get { return instance; }
        }
        public Controller MainController
        {
            get { return mainController; }
            set { mainController = value; }
        }
        public PlayerIndex MainPlayerIndex
        {
            get { return mainPlayerIndex; }
            set { mainPlayerIndex = value; }
        }

        /// <summary>
        /// Indexed by the main player's PlayerIndex and written only at the end of applyDebugKeys,
        /// so pad edge detection compares against the last frame in which the debug keys ran.
        /// </summary>
        public GamePadState[] previousGamePadState = new GamePadState[MaxPlayers];
        
        
        
        /// <summary>
        /// Filled in the order Pad1 to Pad4, then Keyboard, which is also the order
        /// GetJoiningController searches.
        /// </summary>
        private Controller[] controllers = new Controller[(int)Controller.ControllerType.NumControllerTypes];
        public InputModule()
        {
            instance = this;
            controllers[0] = new Controller(Controller.ControllerType.Pad1);
            controllers[1] = new Controller(Controller.ControllerType.Pad2);
            controllers[2] = new Controller(Controller.ControllerType.Pad3);
            controllers[3] = new Controller(Controller.ControllerType.Pad4);
            controllers[4] = new Controller(Controller.ControllerType.Keyboard);

            {
                Controller.DeclareGameAction(JoinGameActionID);
                // Keyboard bindings are encoded as the Keyboard base code plus the key's value,
                // while pad bindings use their ControlKey code directly.
                Controller.AddControlEntry(JoinGameActionID, (int)Controller.ControlKey.Keyboard + (int)Keys.Space);
                Controller.AddControlEntry(JoinGameActionID, (int)Controller.ControlKey.PadA);
                // PadStart is bound to both join and pause, so that one input fires both actions.
                Controller.AddControlEntry(JoinGameActionID, (int)Controller.ControlKey.PadStart);
            }
            {
                Controller.DeclareGameAction(PauseGameActionID);
                Controller.AddControlEntry(PauseGameActionID, (int)Controller.ControlKey.Keyboard + (int)Keys.Escape);
                Controller.AddControlEntry(PauseGameActionID, (int)Controller.ControlKey.PadStart);
            }
            // On PC the keyboard controller at index 4 becomes the main controller for player one;
            // elsewhere mainController stays null until it is assigned.
            if (PlatformModule.IsPC)
            {
                Get.mainPlayerIndex = PlayerIndex.One;
                Get.mainController = controllers[4];
            }
        }
        
        /// <summary>
        /// Procesa los inputs del usuario. Esto lo hace en funcion de
        /// un tiempo.
        /// </summary>
        /// <param name="timeSpan">Diferencia entre frames</param>
        public void Update(System.TimeSpan timeSpan)
        {
            #region buttons
            for (int i = 0; i < controllers.Length; ++i)
            {
                controllers[i].update(timeSpan);
            }
            if (GraphicsModule.Get.IsFreeCameraActive)
            {
                UpdateFreeCamera(timeSpan);   
            }
            else
            {
                // Clearing this makes the next activation of the free camera re-centre the cursor
                // once.
                wasFreeCameraActive = false;
            }
            if (DebugKeysEnabled)
            {
                applyDebugKeys();
                applyBloomDebug();
            }
            // Mouse & Keyboard
            previousMouseState = Mouse.GetState();
            // The snapshots are taken after all the checks, so next frame's edge tests and scroll
            // delta compare against this frame.
            previousKeyboardState = Keyboard.GetState();
            #endregion
        }

        /// <summary>
        /// While a digit key from 1 to 6 is held, each frame scales one bloom setting by 1.01, or
        /// by 0.99 with LeftShift held. The change compounds: holding 1 for 60 frames multiplies
        /// BaseIntensity by about 1.82, and a setting at zero stays zero.
        /// </summary>
        private void applyBloomDebug()
        {
            KeyboardState keyboardState = Keyboard.GetState();
            GamePadState gamePadState = GamePad.GetState(MainPlayerIndex);

            if (keyboardState.IsKeyDown(Keys.D1))
            {
                if (keyboardState.IsKeyDown(Keys.LeftShift))
                {
                    GraphicsModule.Get.bloom.Settings.BaseIntensity *= 0.99f;
                }
                else
                {
                    GraphicsModule.Get.bloom.Settings.BaseIntensity *= 1.01f;
                }
            }

            if (keyboardState.IsKeyDown(Keys.D2))
            {
                if (keyboardState.IsKeyDown(Keys.LeftShift))
                {
                    GraphicsModule.Get.bloom.Settings.BaseSaturation *= 0.99f;
                }
                else
                {
                    GraphicsModule.Get.bloom.Settings.BaseSaturation *= 1.01f;
                }
            }

            if (keyboardState.IsKeyDown(Keys.D3))
            {
                if (keyboardState.IsKeyDown(Keys.LeftShift))
                {
                    GraphicsModule.Get.bloom.Settings.BloomIntensity *= 0.99f;
                }
                else
                {
                    GraphicsModule.Get.bloom.Settings.BloomIntensity *= 1.01f;
                }
            }

            if (keyboardState.IsKeyDown(Keys.D4))
            {
                if (keyboardState.IsKeyDown(Keys.LeftShift))
                {
                    GraphicsModule.Get.bloom.Settings.BloomSaturation *= 0.99f;
                }
                else
                {
                    GraphicsModule.Get.bloom.Settings.BloomSaturation *= 1.01f;
                }
            }

            if (keyboardState.IsKeyDown(Keys.D5))
            {
                if (keyboardState.IsKeyDown(Keys.LeftShift))
                {
                    GraphicsModule.Get.bloom.Settings.BlurAmount *= 0.99f;
                }
                else
                {
                    GraphicsModule.Get.bloom.Settings.BlurAmount *= 1.01f;
                }
            }
            if (keyboardState.IsKeyDown(Keys.D6))
            {
                if (keyboardState.IsKeyDown(Keys.LeftShift))
                {
                    GraphicsModule.Get.bloom.Settings.BloomThreshold *= 0.99f;
                }
                else
                {
                    GraphicsModule.Get.bloom.Settings.BloomThreshold *= 1.01f;
                }
            }
        }

        /// <summary>
        /// Q or the Back button acts on every frame it is held. The toggles fire only on the frame
        /// a key goes down, which is found by comparing with the stored previous state.
        /// </summary>
        private void applyDebugKeys()
        {
            KeyboardState keyboardState = Keyboard.GetState();
            GamePadState gamePadState = GamePad.GetState(MainPlayerIndex);

            if (keyboardState.IsKeyDown(Keys.Q) ||
                gamePadState.IsButtonDown(Buttons.Back))
            {
                IndieGame.Get.Finish();
            }
            if ((keyboardState.IsKeyDown(Keys.T) && !previousKeyboardState.IsKeyDown(Keys.T)) ||
                (gamePadState.IsButtonDown(Buttons.DPadUp) && !previousGamePadState[(int)MainPlayerIndex].IsButtonDown(Buttons.DPadUp)))
            {
                DebugComponent.Get.IsHidden = !DebugComponent.Get.IsHidden;
            }
            if (keyboardState.IsKeyDown(Keys.G) &&
            !previousKeyboardState.IsKeyDown(Keys.G))
            {
                DebugComponent.Get.DisplayCameraParameters = !DebugComponent.Get.DisplayCameraParameters;
            }

            if (keyboardState.IsKeyDown(Keys.Y) &&
            !previousKeyboardState.IsKeyDown(Keys.Y))
            {
                DebugComponent.Get.DrawD2Groups = !DebugComponent.Get.DrawD2Groups;
            }

            if (keyboardState.IsKeyDown(Keys.U))
            {
                IndieGame.Get.SpeedModifier *= 1.05f;
            }
            if (keyboardState.IsKeyDown(Keys.I))
            {
                IndieGame.Get.SpeedModifier *= 0.95f;
            }
            if (keyboardState.IsKeyDown(Keys.O))
            {
                IndieGame.Get.SpeedModifier = 0.25f;
            }
            if (keyboardState.IsKeyDown(Keys.L))
            {
                IndieGame.Get.SpeedModifier = 1f;
            }

            if (keyboardState.IsKeyDown(Keys.C) &&
            !previousKeyboardState.IsKeyDown(Keys.C))
            {
                GraphicsModule.Get.IsFreeCameraActive = !GraphicsModule.Get.IsFreeCameraActive;
            }

            GamePadButtons gamepadButtons = gamePadState.Buttons;

            // Pause toggles on the frame the main pad's right stick is pressed, or on the frame
            // the P key goes down.
            if ((gamepadButtons.RightStick == ButtonState.Pressed && previousGamePadState[(int)MainPlayerIndex].Buttons.RightStick == ButtonState.Released) ||
                (keyboardState.IsKeyDown(Keys.P) && !previousKeyboardState.IsKeyDown(Keys.P)))
            {
                IndieGame.Get.IsPaused = !IndieGame.Get.IsPaused;
            }

            // Stored only for the main player, the only pad the checks above read.
            previousGamePadState[(int)mainPlayerIndex] = gamePadState;
        }

        /// <summary>
        /// Turns the mouse offset from the viewport centre into camera motion and re-centres the
        /// cursor each frame, so the offset measured next frame is only new movement. Nothing moves
        /// while IndieGame's IsActive is false.
        /// </summary>
        public void UpdateFreeCamera(System.TimeSpan timeSpan)
        {
            MouseState mouseState = Mouse.GetState();
            if (!wasFreeCameraActive)
            {
                Mouse.SetPosition((int)GraphicsModule.Get.ViewportSize.X / 2, (int)GraphicsModule.Get.ViewportSize.Y / 2);
                wasFreeCameraActive = true;
            }
            Camera cam = GraphicsModule.Get.GetActiveCamera();

            if (IndieGame.Get.IsActive)
            {
                // Holding the right button slows every motion below to 5 percent.
                float speedModifier = 1f;
                if (mouseState.RightButton == ButtonState.Pressed)
                {
                    speedModifier = 0.05f;
                }
                // Built from the rotation before this frame's mouse turn, with X as yaw, Y as
                // pitch and Z as roll.
                Matrix rotationMatrix = Matrix.CreateFromYawPitchRoll(
                    cam.PosRotScaleComponent.Rotation.X, cam.PosRotScaleComponent.Rotation.Y, cam.PosRotScaleComponent.Rotation.Z);
                int xMovement = mouseState.X - (int)GraphicsModule.Get.ViewportSize.X / 2;
                int yMovement = mouseState.Y - (int)GraphicsModule.Get.ViewportSize.Y / 2;
                Mouse.SetPosition((int)GraphicsModule.Get.ViewportSize.X / 2, (int)GraphicsModule.Get.ViewportSize.Y / 2);

                if (mouseState.LeftButton != ButtonState.Pressed)
                {
                    // Each pixel turns 0.2 degrees, so 10 pixels to the right gives -2 degrees of
                    // yaw, or -0.1 degrees with the right button held.
                    cam.PosRotScaleComponent.Rotation += new Vector3(
                        -MathHelper.ToRadians(xMovement), -MathHelper.ToRadians(yMovement), 0) * 0.2f * speedModifier;
                    // Pitch is kept just inside plus or minus 90 degrees, so the camera never
                    // points straight up or down.
                    if (System.Math.Abs(cam.PosRotScaleComponent.Rotation.Y) >= MathHelper.PiOver2)
                    {
                        Vector3 rot = cam.PosRotScaleComponent.Rotation;
                        rot.Y = MathHelper.Clamp(rot.Y, -MathHelper.PiOver2 + 0.001f, MathHelper.PiOver2 - 0.001f);
                        cam.PosRotScaleComponent.Rotation = rot;
                    }
                }
                else
                {
                    // With the left button held, dragging pans along the camera's right and down
                    // axes at 0.1 units per pixel instead of turning.
                    cam.PosRotScaleComponent.Position += Vector3.Transform(Vector3.Right, rotationMatrix) * xMovement * 0.1f * speedModifier;
                    cam.PosRotScaleComponent.Position += Vector3.Transform(Vector3.Down, rotationMatrix) * yMovement * 0.1f * speedModifier;
                }

                // The change in the scroll wheel since last frame moves the camera forward at 0.03
                // units per wheel unit.
                cam.PosRotScaleComponent.Position += (mouseState.ScrollWheelValue - previousMouseState.ScrollWheelValue) *
                    Vector3.Transform(Vector3.Forward, rotationMatrix) * 0.03f * speedModifier;
            }

        }

        
        /// <summary>
        /// Always throws.
        /// </summary>
        public void ActivateDebugController()
        {
            throw new System.Exception("Debug only method used");
        }

        /// <summary>
        /// Returns the first controller, in array order, whose getBool for the join action is true
        /// when called with a second argument of true, or null when none is.
        /// </summary>
        public Controller GetJoiningController()
        {
            foreach (Controller controller in controllers)
            {
                if (controller.getBool(JoinGameActionID, true))
                {
                    return controller;
                }
            }
            return null;
        }
    }
}
