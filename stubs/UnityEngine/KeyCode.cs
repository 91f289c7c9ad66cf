// Stand-in for the Unity engine's KeyCode: keyboard keys, mouse and joystick buttons, with the engine's numbers.
namespace UnityEngine
{
    public enum KeyCode
    {
        Return = 13,
        Escape = 27,
        Space = 32,
        A = 97,
        C = 99,
        D = 100,
        S = 115,
        W = 119,
        KeypadEnter = 271,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        LeftShift = 304,
        LeftControl = 306,
        LeftAlt = 308,
        Mouse0 = 323,
        Mouse1 = 324,
        Mouse2 = 325,
        JoystickButton0 = 330,
        JoystickButton1 = 331
    }
}
