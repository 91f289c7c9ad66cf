/*
 * SportProfile is byte-sized and starts at 1, so default(SportProfile) matches no named member.
 * SportFlags combine bitwise.
 */
using System;

namespace Sydenor.Backend.User.Settings
{
    public enum SportProfile : byte
    {
        Cycling = 1,
        Running = 2,
        Default = Cycling
    }

    [Flags]
    public enum SportFlags
    {
        None = 0,
        Cycling = 1 << 0,
        Running = 1 << 1
    }
}
