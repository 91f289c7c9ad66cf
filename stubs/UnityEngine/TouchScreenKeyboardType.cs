// Stand-in for the Unity engine's TouchScreenKeyboardType: the kind of on-screen keyboard an input field asks for.
namespace UnityEngine
{
    public enum TouchScreenKeyboardType
    {
        EmailAddress = 7,
        DecimalPad = 11
    }
}
