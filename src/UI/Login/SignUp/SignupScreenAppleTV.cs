/*
 * Apple TV signup screen, inheriting everything from the desktop variant.
 */
using UnityEngine;

namespace Sydenor.UI.Login.SignUp
{
    public class SignupScreenAppleTV : SignupScreenDesktop
    {
    }
}
