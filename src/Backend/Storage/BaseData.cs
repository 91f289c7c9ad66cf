using System;

namespace Sydenor.Backend.Storage
{
    /// <summary>
    /// Stored data that belongs to one id (a user, a route, ...).
    /// </summary>
    [Serializable]
    public class BaseData
    {
        public int Id;
    }
}
