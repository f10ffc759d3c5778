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
        LeftStick = Controller.ControlKey.PadLeftStick,
        Arrows = Controller.ControlKey.KeyboardArrows,
        // Read as buttons (getBool).
        RightTrigger = Controller.ControlKey.PadRightTrigger,
        A = Controller.ControlKey.Keyboard + (int)Keys.A,
        Q = Controller.ControlKey.Keyboard + (int)Keys.Q,
        W = Controller.ControlKey.Keyboard + (int)Keys.W,
        C = Controller.ControlKey.Keyboard + (int)Keys.C,
        Start = Controller.ControlKey.PadStart,
        // Read as axes (GetAxisChange): the arrow keys and the d-pad, one axis each.
        ArrowsLeftRight = Controller.ControlKey.KeyboardArrowsLeftRight,
        DPadAxisX = Controller.ControlKey.PadDirectionalAxisX,
        ArrowsUpDown = Controller.ControlKey.KeyboardArrowsUpDown,
        DPadAxisY = Controller.ControlKey.PadDirectionalAxisY,
    }
}
