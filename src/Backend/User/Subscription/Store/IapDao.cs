/*
 * Persists a single receipt string under one storage key; saving rejects null, and deleting the
 * receipt is the same as removing everything this DAO stores.
 */
using System;
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.User.Subscription.Store
{
    public class IapDao : BaseDao
	{
		private const string StorageKey = "str";

		public string LoadReceipt()
		{
			return storage.LoadString(StorageKey);
		}

		public void SaveReceipt(string receipt)
		{
			if (receipt == null)
			{
				throw new ArgumentNullException(nameof(receipt));
			}
			storage.SaveString(StorageKey, receipt);
		}

		public void DeleteReceipt()
		{
			RemoveAll();
		}

		public override void RemoveAll()
		{
			storage.Delete(StorageKey);
		}
	}
}
