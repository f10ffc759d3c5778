/*
 * Maps numeric game-action IDs to physical inputs and reads them for one gamepad or for the
 * keyboard and mouse. Bindings are registered through the static AddControlEntry, which files each
 * pad key into one shared table and every other key into a second, both keyed by action ID. Each
 * Controller instance reads from the pad table or the keyboard table according to its
 * ControllerType. update must run once per frame: it moves the current states into the previous
 * slots and polls new ones, and the edge-detecting queries compare those two snapshots. Action
 * queries try the bound keys in registration order and return the first active result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace IndieEngine 
{
    public class Controller
    {
		/// <summary>
		/// Values 0 to 33 are the keys IsPadKey treats as pad input. Keyboard (45) is a base
		/// offset: any value at or above it encodes a raw XNA Keys value, as decoded in
		/// getBoolByControlKey.
		/// </summary>
		public enum ControlKey
		{
			PadA = 0,
			PadB = 1,
			PadX = 2,
			PadY = 3,
			PadLeftStick = 4,
			PadRightStick = 5,
			PadLeftStickButton = 6,
			PadRightStickButton = 7,
			PadDirectionalDown = 8,
			PadDirectionalUp = 9,
			PadDirectionalLeft = 10,
			PadDirectionalRight = 11,
			PadStart = 12,
			PadBack = 13,
			PadRightShoulder = 14,
			PadLeftShoulder = 15,
			PadRightTrigger = 16,
			PadLeftTrigger = 17,
			PadLeftStickLeft = 18,
			PadLeftStickRight = 19,
			PadLeftStickDown = 20,
			PadLeftStickUp = 21,
			PadRightStickLeft = 22,
			PadRightStickRight = 23,
			PadRightStickDown = 24,
			PadRightStickUp = 25,
			PadLeftStickAxisX = 26,
			PadLeftStickAxisY = 27,
			PadRightStickAxisX = 28,
			PadRightStickAxisY = 29,
			PadDirectionalAxisX = 30,
			PadDirectionalAxisY = 31,
			PadBumpersAxis = 32,
			PadTriggersAxis = 33,
			MouseDirection = 34,
			MouseLeftButton = 35,
			MouseRightButton = 36,
			MouseScroll = 37,
			KeyboardAD = 38,
			KeyboardWS = 39,
			KeyboardArrowsLeftRight = 40,
			KeyboardArrowsUpDown = 41,
			KeyboardWSAD = 42,
			KeyboardArrows = 43,
			Keyboard12 = 44,
			Keyboard = 45,
		}

        /// <summary>
        /// Pad1 to Pad4 share their numeric values with PlayerIndex One to Four, because update
        /// casts controllerType straight to PlayerIndex when polling and vibrating the pad.
        /// </summary>
        public enum ControllerType
        {
            Pad1 = 0,
            Pad2 = 1,
            Pad3 = 2,
            Pad4 = 3,
            Keyboard = 4,
            NumControllerTypes = 5
        }
		
		public ControllerType GetControllerType
		{
			get { return controllerType; }
		}
		
		/// <summary>
		/// These tables are static, so bindings are shared by every Controller. All four pads read
		/// the same pad table, and mouse keys are filed in the keyboard table.
		/// </summary>
		static Dictionary<int, List<int>> padControlConfig = new Dictionary<int, List<int>>();
		static Dictionary<int, List<int>> keyboardControlConfig = new Dictionary<int, List<int>>();
		
		
		ControllerType controllerType;
        /// <summary>
        /// Both pad states stay at their default values for a Keyboard controller, because update
        /// only polls the pad for pad types.
        /// </summary>
        GamePadState padState;
        GamePadState previousPadState;
		KeyboardState keyboardState;
        KeyboardState previousKeyboardState;
		MouseState mouseState;
		MouseState previousMouseState;

        /// <summary>
        /// The current rumble strength, applied to both motors. SetVibration raises it and update
        /// lowers it by 2 per second down to 0.
        /// </summary>
        float vibration = 0;
        /// <summary>
        /// Static switch shared by all pads. When it is false, update sends zero rumble each frame,
        /// but the stored vibration still decays.
        /// </summary>
        static bool vibrationsEnabled = true;

        public static bool VibrationsEnabled
        {
            get { return vibrationsEnabled; }
            set { vibrationsEnabled = value; }
        }
		
		
		public Controller(ControllerType controllerType)
		{
			this.controllerType = controllerType;
		}
		
		
		/// <summary>
		/// While set, every query returns false, 0 or Vector2.Zero. update clears it at the start
		/// of the next call, so setting it mutes input only until then.
		/// </summary>
		bool locked = false;

		public bool Locked
		{
			get { return locked; }
			set { locked = value; }
		}
		
		static List<PlayerIndex> playerIndices = new List<PlayerIndex>();
		static List<int> declaredGameActionIDs = new List<int>();// holds the used gameActions for debug
		/// <summary>
		/// Appends the four player indices, so each further call adds another four entries to the
		/// list.
		/// </summary>
		public static void LoadContent()
		{
			playerIndices.Add(PlayerIndex.One);
			playerIndices.Add(PlayerIndex.Two);
			playerIndices.Add(PlayerIndex.Three);
			playerIndices.Add(PlayerIndex.Four);
		}
		
		/// <summary>
		/// Exposes the list itself, so callers can reorder or replace the set of indices.
		/// </summary>
		public static List<PlayerIndex> PlayerIndices
		{
			get{ return playerIndices;}
			set{ playerIndices = value;}
		}
		
		
		
		/// <summary>
		/// Lets callers compare against the mouse state from before the last update, for example to
		/// compute cursor movement.
		/// </summary>
		public MouseState PreviousMouseState
		{
			get{ return previousMouseState;}
		}
		
		public static void DeclareGameAction(int gameActionID)
		{
			declaredGameActionIDs.Add(gameActionID);
		}
		
		/// <summary>
		/// Sorts the binding by key kind, not by controller. An action can hold several keys in
		/// each table, and duplicates are kept and checked twice.
		/// </summary>
		public static void AddControlEntry(int gameActionID, int controlKey)
		{
			var config = IsPadKey(controlKey) ? padControlConfig : keyboardControlConfig;
			if(!config.ContainsKey(gameActionID))
				config.Add(gameActionID, new List<int>());
			
			config[gameActionID].Add(controlKey);
		}
		
		
		/// <summary>
		/// Returns true for exactly the enum members 0 to 33. Mouse keys, keyboard combinations and
		/// raw keys at 45 and above return false.
		/// </summary>
		static bool IsPadKey(int key)
		{
			switch((ControlKey)key)
			{
			case ControlKey.PadA:
			case ControlKey.PadB:
			case ControlKey.PadX:
			case ControlKey.PadY:
			case ControlKey.PadLeftStick:
			case ControlKey.PadRightStick:
			case ControlKey.PadLeftStickButton:
			case ControlKey.PadRightStickButton:
			case ControlKey.PadDirectionalDown:
			case ControlKey.PadDirectionalUp:
			case ControlKey.PadDirectionalLeft:
			case ControlKey.PadDirectionalRight:
			case ControlKey.PadStart:
			case ControlKey.PadBack:
			case ControlKey.PadRightShoulder:
			case ControlKey.PadLeftShoulder:
			case ControlKey.PadRightTrigger:
			case ControlKey.PadLeftTrigger:
			case ControlKey.PadLeftStickLeft:
			case ControlKey.PadLeftStickRight:
			case ControlKey.PadLeftStickDown:
			case ControlKey.PadLeftStickUp:
			case ControlKey.PadRightStickLeft:
			case ControlKey.PadRightStickRight:
			case ControlKey.PadRightStickDown:
			case ControlKey.PadRightStickUp:
			case ControlKey.PadLeftStickAxisX:
			case ControlKey.PadLeftStickAxisY:
			case ControlKey.PadRightStickAxisX:
			case ControlKey.PadRightStickAxisY:
			case ControlKey.PadDirectionalAxisX:
			case ControlKey.PadDirectionalAxisY:
			case ControlKey.PadBumpersAxis:
			case ControlKey.PadTriggersAxis:
				return true;
			default:
				return false;
			}
		}
        /// <summary>
        /// Covers only the four pad indices. Any other value throws instead of falling back to
        /// Keyboard.
        /// </summary>
        public static ControllerType PlayerIndexToControllerType(PlayerIndex playerIndex)
        {
            switch (playerIndex)
            {
                case PlayerIndex.One: return ControllerType.Pad1;
                case PlayerIndex.Two: return ControllerType.Pad2;
                case PlayerIndex.Three: return ControllerType.Pad3;
                case PlayerIndex.Four: return ControllerType.Pad4;
                default: throw new Exception("Invalid PlayerIndex " + playerIndex);
            }
        }
		
		public bool getBool(int gameActionID)
		{
			return getBool(gameActionID, false);
		}
		
		/// <summary>
		/// Returns true while the action is pressed, or with thrust only the first frame that it is pressed.
		/// </summary>
		public bool getBool(int gameActionID, bool thrust)
		{
			// A Keyboard controller consults only keyboard and mouse bindings. Every pad type
			// consults the shared pad table.
			var config = controllerType == ControllerType.Keyboard ? keyboardControlConfig : padControlConfig;
			
			// The Dictionary indexer throws KeyNotFoundException when the action was never bound
			// in this table. An action bound with an empty list yields false.
			var list = config[gameActionID];
			for(int i = 0; i < list.Count; ++i)
			{
				var controlKey = list[i];
				if(!thrust)
				{
					if(getBoolByControlKey(controlKey))
					return true;
				}
				else
				{
					// Counts as a press only if the key is down now and was up at the previous
					// update. If any bound key has just gone down, the result is true.
					if(getBoolByControlKey(controlKey) && !getBoolByControlKey(controlKey, true))
						return true;
				}

			}
			
			return false;
		}
		
		public bool getBoolByControlKey(int controlKey)
		{
			return getBoolByControlKey(controlKey, false);
		}
		
		/// <summary>
		/// Sticks and triggers count as pressed at a magnitude of 0.5 or more. For example, a left
		/// stick X of -0.6 makes PadLeftStickLeft true, while -0.4 does not.
		/// </summary>
		public bool getBoolByControlKey(int controlKey, bool previousFrame)
		{
			if(locked)
				return false;
				
			// The pad snapshot is chosen up front, and mouse and keyboard cases pick their own
			// matching snapshot, so previousFrame works the same way for every kind of key.
			var state = previousFrame ? previousPadState : padState;
			
			switch((ControlKey)controlKey)
			{
			case ControlKey.PadA: return state.Buttons.A == ButtonState.Pressed;
			case ControlKey.PadB: return state.Buttons.B == ButtonState.Pressed;
			case ControlKey.PadX: return state.Buttons.X == ButtonState.Pressed;
			case ControlKey.PadY: return state.Buttons.Y == ButtonState.Pressed;
			case ControlKey.PadLeftStickButton: return state.Buttons.LeftStick == ButtonState.Pressed;
			case ControlKey.PadRightStickButton: return state.Buttons.RightStick == ButtonState.Pressed;
			case ControlKey.PadDirectionalDown: return state.DPad.Down == ButtonState.Pressed;
			case ControlKey.PadDirectionalUp: return state.DPad.Up == ButtonState.Pressed;
			case ControlKey.PadDirectionalLeft: return state.DPad.Left == ButtonState.Pressed;
			case ControlKey.PadDirectionalRight: return state.DPad.Right == ButtonState.Pressed;
			case ControlKey.PadStart: return state.Buttons.Start == ButtonState.Pressed;
			case ControlKey.PadBack: return state.Buttons.Back == ButtonState.Pressed;
			case ControlKey.PadRightShoulder: return state.Buttons.RightShoulder == ButtonState.Pressed;
			case ControlKey.PadLeftShoulder: return state.Buttons.LeftShoulder == ButtonState.Pressed;
			case ControlKey.PadLeftTrigger: return state.Triggers.Left >= 0.5f;
			case ControlKey.PadRightTrigger: return state.Triggers.Right >= 0.5f;
			case ControlKey.PadLeftStickLeft: return state.ThumbSticks.Left.X <= -0.5f;
			case ControlKey.PadLeftStickRight: return state.ThumbSticks.Left.X >= 0.5f;
			case ControlKey.PadLeftStickUp: return state.ThumbSticks.Left.Y >= 0.5f;
			case ControlKey.PadLeftStickDown: return state.ThumbSticks.Left.Y <= -0.5f;
			case ControlKey.PadRightStickLeft: return state.ThumbSticks.Right.X <= -0.5f;
			case ControlKey.PadRightStickRight: return state.ThumbSticks.Right.X >= 0.5f;
			case ControlKey.PadRightStickUp: return state.ThumbSticks.Right.Y >= 0.5f;
			case ControlKey.PadRightStickDown: return state.ThumbSticks.Right.Y <= -0.5f;
			// Mouse buttons read mouse state even on pad controllers, because update polls the
			// mouse for every controller type.
			case ControlKey.MouseLeftButton: var mstate1 = previousFrame ? previousMouseState : mouseState; 
				return mstate1.LeftButton == ButtonState.Pressed;
			case ControlKey.MouseRightButton: var mstate2 = previousFrame ? previousMouseState : mouseState; 
				return mstate2.RightButton == ButtonState.Pressed;
			default:
				// Enum members below 45 without a case, such as PadLeftStick, MouseScroll or
				// KeyboardWSAD, reach the throw below.
				if(controlKey >= (int)ControlKey.Keyboard)
				{
					// Keyboard keys are stored as Keyboard (45) plus the XNA Keys value, so
					// Keys.Space (32) is registered as control key 77 and Keyboard itself maps to
					// Keys.None.
					var keyboardKey = (Keys)(controlKey - (int)ControlKey.Keyboard);
					return previousFrame ?
						previousKeyboardState.IsKeyDown(keyboardKey):
						keyboardState.IsKeyDown(keyboardKey);
				}
				else
					throw new Exception("Invalid key "+ controlKey + " for getBool Controller method");
			}
		}
		
		
		/// <summary>
		/// Same edge test as getBool with thrust, but for one key rather than an action.
		/// </summary>
		public bool GetBoolThrustByControlKey(int controlKey)
		{
			return	getBoolByControlKey(controlKey, false) && !getBoolByControlKey(controlKey, true);
		}
		
		public int GetAxisChange(int gameActionID)
		{
			var config = controllerType == ControllerType.Keyboard ? keyboardControlConfig : padControlConfig;
			
			var list = config[gameActionID];
			for(int i = 0; i < list.Count; ++i)
			{
				var controlKey = list[i];
				// The first bound key reporting a step wins, so later bindings are not read in
				// that frame.
				int gottenResult = GetAxisChangeByControlKey(controlKey);
				if(gottenResult != 0)
					return gottenResult;

			}
			
			return 0;
		}
		
		/// <summary>
		/// Returns -1 or 1 when a finger slipped down or up
		/// </summary>
		public int GetAxisChangeByControlKey(int controlKey)
		{	
			if(locked)
				return 0;
			
			// Each case reports a step only on the frame the input crosses into a direction. For
			// example, left stick X moving from -0.2 to -0.7 gives -1, and holding -0.7 on the
			// next frame gives 0.
			switch((ControlKey)controlKey)
			{
			// The negative direction is tested first, so if both directions cross in the same
			// frame, the result is -1.
			case ControlKey.PadLeftStickAxisX: return padState.ThumbSticks.Left.X <= -0.5f && !(previousPadState.ThumbSticks.Left.X <= -0.5f) ? - 1 :
					(padState.ThumbSticks.Left.X >= 0.5f && !(previousPadState.ThumbSticks.Left.X >= 0.5f) ? 1 : 0);
			case ControlKey.PadLeftStickAxisY: return padState.ThumbSticks.Left.Y <= -0.5f && !(previousPadState.ThumbSticks.Left.Y <= -0.5f) ? - 1 :
					(padState.ThumbSticks.Left.Y >= 0.5f && !(previousPadState.ThumbSticks.Left.Y >= 0.5f) ? 1 : 0);
			case ControlKey.PadRightStickAxisX: return padState.ThumbSticks.Right.X <= -0.5f && !(previousPadState.ThumbSticks.Right.X <= -0.5f) ? - 1 :
					(padState.ThumbSticks.Right.X >= 0.5f && !(previousPadState.ThumbSticks.Right.X >= 0.5f) ? 1 : 0);
			case ControlKey.PadRightStickAxisY: return padState.ThumbSticks.Right.Y <= -0.5f && !(previousPadState.ThumbSticks.Right.Y <= -0.5f) ? - 1 :
					(padState.ThumbSticks.Right.Y >= 0.5f && !(previousPadState.ThumbSticks.Right.Y >= 0.5f) ? 1 : 0);
			
			case ControlKey.PadDirectionalAxisX: return padState.DPad.Left == ButtonState.Pressed && previousPadState.DPad.Left != ButtonState.Pressed  ? -1 :
				(padState.DPad.Right == ButtonState.Pressed && previousPadState.DPad.Right != ButtonState.Pressed  ? 1 : 0);
			case ControlKey.PadDirectionalAxisY: return padState.DPad.Down == ButtonState.Pressed && previousPadState.DPad.Down != ButtonState.Pressed  ? -1 :
				(padState.DPad.Up == ButtonState.Pressed && previousPadState.DPad.Up != ButtonState.Pressed  ? 1 : 0);

			case ControlKey.PadBumpersAxis: return padState.Buttons.LeftShoulder == ButtonState.Pressed && previousPadState.Buttons.LeftShoulder != ButtonState.Pressed  ? -1 :
				(padState.Buttons.RightShoulder == ButtonState.Pressed && previousPadState.Buttons.RightShoulder != ButtonState.Pressed  ? 1 : 0);
			// Triggers use a strict > 0.5 here, while getBoolByControlKey accepts exactly 0.5.
			case ControlKey.PadTriggersAxis: return padState.Triggers.Left > 0.5f && !(previousPadState.Triggers.Left > 0.5f) ? -1 :
				(padState.Triggers.Right > 0.5f && !(previousPadState.Triggers.Right > 0.5f)  ? 1 : 0);

			case ControlKey.KeyboardAD: return keyboardState.IsKeyDown(Keys.A) && !previousKeyboardState.IsKeyDown(Keys.A) ? -1 :
				(keyboardState.IsKeyDown(Keys.D) && !previousKeyboardState.IsKeyDown(Keys.D) ? 1 : 0);
			case ControlKey.KeyboardWS: return keyboardState.IsKeyDown(Keys.S) && !previousKeyboardState.IsKeyDown(Keys.S)  ? -1 :
				(keyboardState.IsKeyDown(Keys.W) && !previousKeyboardState.IsKeyDown(Keys.W) ? 1 : 0);
			case ControlKey.KeyboardArrowsLeftRight: return keyboardState.IsKeyDown(Keys.Left) && !previousKeyboardState.IsKeyDown(Keys.Left) ? -1 :
				(keyboardState.IsKeyDown(Keys.Right) && !previousKeyboardState.IsKeyDown(Keys.Right)  ? 1 : 0);
			case ControlKey.KeyboardArrowsUpDown: return keyboardState.IsKeyDown(Keys.Down) && !previousKeyboardState.IsKeyDown(Keys.Down) ? -1 :
				(keyboardState.IsKeyDown(Keys.Up) && !previousKeyboardState.IsKeyDown(Keys.Up) ? 1 : 0);
			case ControlKey.Keyboard12: return keyboardState.IsKeyDown(Keys.D1) && !previousKeyboardState.IsKeyDown(Keys.D1) ? -1 :
				(keyboardState.IsKeyDown(Keys.D2) && !previousKeyboardState.IsKeyDown(Keys.D2) ? 1 : 0);
			// Reports every frame in which the wheel value changes, not just an edge. A rise of
			// 120 gives -1 and a fall gives 1, whatever the size of the change.
			case ControlKey.MouseScroll: return -Math.Sign(mouseState.ScrollWheelValue - previousMouseState.ScrollWheelValue);
		
			default:
				throw new Exception("Invalid key "+ controlKey + " for getFloat Controller method");
			}
		}
		
		/// <summary>
		/// Returns the first nonzero value among the bound keys, or 0 if none is active.
		/// </summary>
		public float getFloat(int gameActionID)
		{
			var config = controllerType == ControllerType.Keyboard ? keyboardControlConfig : padControlConfig;
			
			var list = config[gameActionID];
			for(int i = 0; i < list.Count; ++i)
			{
				var controlKey = list[i];
				float gottenResult = getFloatByControlKey(controlKey);
				if(gottenResult != 0)
					return gottenResult;

			}
			
			return 0;
		}
		
		
		/// <summary>
		/// Only the two triggers give an analog value, the raw trigger reading from 0 to 1. Every
		/// other key throws.
		/// </summary>
		public float getFloatByControlKey(int controlKey)
		{
			if(locked)
				return 0;
			
			switch((ControlKey)controlKey)
			{
				
			case ControlKey.PadLeftTrigger: return padState.Triggers.Left;
			case ControlKey.PadRightTrigger: return padState.Triggers.Right;
			
			default:
				throw new Exception("Invalid key "+ controlKey + " for getFloat Controller method");
			}
		}
		
		/// <summary>
		/// Used for stick-like input per action. Each bound key is read in order until one gives a
		/// usable vector.
		/// </summary>
		public Vector2 getVector2(int gameActionID)
		{
			var config = controllerType == ControllerType.Keyboard ? keyboardControlConfig : padControlConfig;
			
			var list = config[gameActionID];
			for(int i = 0; i < list.Count; ++i)
			{
				var controlKey = list[i];
				Vector2 result = getVector2ByControlKey(controlKey);
				// Vectors of length 0.1 or less are treated as resting and the next binding is
				// tried. For example, a stick at (0.05, 0.05), with a length of about 0.07, is
				// skipped.
				if(result.Length() > 0.1f)
					return result;

			}			
			return Vector2.Zero;
		}
		
		public Vector2 getVector2ByControlKey(int controlKey)
		{
			if(locked)
				return Vector2.Zero; 
				
			switch((ControlKey)controlKey)
			{
			case ControlKey.PadLeftStick: return padState.ThumbSticks.Left;
			case ControlKey.PadRightStick: return padState.ThumbSticks.Right;

			// The y term is negated so that moving the cursor up gives a positive value, matching
			// the sticks and KeyboardWSAD.
			case ControlKey.MouseDirection: return new Vector2((mouseState.X / GraphicsModule.Get.ViewportSize.X - 0.5f) * 2f,
					-(mouseState.Y / GraphicsModule.Get.ViewportSize.Y - 0.5f) * 2f);
			
			// Opposite keys cancel, so A and D together give x = 0. Diagonals are not normalized:
			// W and D give (1, 1), with a length of about 1.41.
			case ControlKey.KeyboardWSAD: 
				float x = (keyboardState.IsKeyDown(Keys.A) ? -1 : 0) + (keyboardState.IsKeyDown(Keys.D) ? 1 : 0);
				float y = (keyboardState.IsKeyDown(Keys.W) ? 1 : 0) + (keyboardState.IsKeyDown(Keys.S) ? -1 : 0);
				return new Vector2(x, y);
			case ControlKey.KeyboardArrows: 
				float xx = (keyboardState.IsKeyDown(Keys.Left) ? -1 : 0) + (keyboardState.IsKeyDown(Keys.Right) ? 1 : 0);
				float yy = (keyboardState.IsKeyDown(Keys.Up) ? 1 : 0) + (keyboardState.IsKeyDown(Keys.Down) ? -1 : 0);
				return new Vector2(xx, yy);
			
			default:
				throw new Exception("Invalid key "+ controlKey + " for getVector2 Controller method");
			}
		}
		
		public virtual void update(TimeSpan timeSpan)
		{
			// Clearing the lock here means a lock set between updates lasts only until the next
			// update.
			if(Locked)
				Locked = false;
			
			// If the controller is the keyboard, there is no vibration. Otherwise, it updates the vibration
			if(controllerType != ControllerType.Keyboard)
			{
		        // The shift must come before the poll. Calling update twice in one frame would
		        // make both snapshots nearly equal and hide presses from the edge queries.
		        previousPadState = padState;
		        padState = GamePad.GetState((PlayerIndex)controllerType);
				// The decay is 2 per second. For example, a vibration of 1.0 fades to 0 after 0.5
				// seconds and is then clamped at 0.
				vibration -= 2.0f * timeSpan.TotalSecondsF();
				vibration = Math.Max(vibration, 0);
                if (VibrationsEnabled)
					GamePad.SetVibration((PlayerIndex)controllerType, vibration, vibration);
                else
                    GamePad.SetVibration((PlayerIndex)controllerType, 0, 0);
			}
			
			// Updates the keyboard
			previousKeyboardState = keyboardState; 
			// Keyboard and mouse are polled for every controller type, so pad controllers also
			// hold current keyboard and mouse snapshots.
			keyboardState = Keyboard.GetState();

			
			// Updates the mouse
			previousMouseState = mouseState;
			mouseState = Mouse.GetState();
        }

        /// <summary>
        /// Keyboard controllers ignore the call. The value is stored here and applied to the pad on
        /// the next update.
        /// </summary>
        public void SetVibration(float vibration)
        {
            if (controllerType != ControllerType.Keyboard)
            {
                // Only raises the level. A weaker request while a stronger rumble is still fading
                // is ignored, and the rumble keeps decaying from its current value.
                if (this.vibration < vibration)
                {
                    this.vibration = vibration;
                }
            }
        }
    }
}
