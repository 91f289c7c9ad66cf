/*
 * Keeps one user's device sets apart from other users' by storing them under a key built from the
 * user id, through the storage passed to the base class.
 */
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.DeviceSet
{
    /// <summary>
    /// The device sets of one user.
    /// </summary>
    public class UserDeviceSetsDao : BaseDeviceSetsDao
    {
        private readonly int userId;

        public UserDeviceSetsDao(int userId, IStorageManager storage = null) : base(storage)
        {
            this.userId = userId;
        }

        protected override string StorageKey => StorageManager.CreateUserKey(userId, "devicesets");
    }
}
