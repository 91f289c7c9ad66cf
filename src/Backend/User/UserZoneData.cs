/*
 * One zone: its colour and the threshold GetZone compares values against.
 */
using System;

namespace Sydenor.Backend.User
{
    [Serializable]
    public class UserZoneData
    {
        public string Color;
        public int Value;
    }
}
