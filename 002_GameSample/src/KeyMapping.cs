using IndieEngine;
using Microsoft.Xna.Framework.Input;

namespace GameSample
{
    /// <summary>
    /// The inputs TheGame binds its actions to, as the engine's control keys: pad and axis keys are
    /// Controller.ControlKey values, a keyboard key is ControlKey.Keyboard plus its Keys value.
    /// </summary>
    public enum KeyMapping
    {
        // Read as a vector (getVector2).
        LeftStickX = Controller.ControlKey.PadLeftStick,
        RightControlX = Controller.ControlKey.KeyboardArrows,
        // Read as buttons (getBool).
        RightTrigger = Controller.ControlKey.PadRightTrigger,
        A = Controller.ControlKey.Keyboard + (int)Keys.A,
        Q = Controller.ControlKey.Keyboard + (int)Keys.Q,
        W = Controller.ControlKey.Keyboard + (int)Keys.W,
        C = Controller.ControlKey.Keyboard + (int)Keys.C,
        Start = Controller.ControlKey.PadStart,
        // Read as axes (GetAxisChange): the right and down ends of the arrow keys and the d-pad.
        ArrowRight = Controller.ControlKey.KeyboardArrowsLeftRight,
        DPadRight = Controller.ControlKey.PadDirectionalAxisX,
        ArrowDown = Controller.ControlKey.KeyboardArrowsUpDown,
        DPadDown = Controller.ControlKey.PadDirectionalAxisY,
    }
}
