/*
 * Stores CustomerCareContactData as JSON in the storage inherited from BaseDao, under a key built
 * from "misc" and the lower-cased data type name. Save and load both set UseUTCDateTime to false,
 * so LastUpdate is written and read with the same date setting. RemoveAll deletes one key for each
 * MiscDaoDataType value.
 */
using System;
using fastJSON;
using JetBrains.Annotations;
using Sydenor.Backend.Common.Misc.CustomerCare;
using Sydenor.Backend.Storage;
using PeldaRia.Utils;

namespace Sydenor.Backend.Common.Misc
{
    public class MiscDao : BaseDao
    {
        private const string StorageBaseKey = "misc";

        /// <summary>
        /// Returns null when nothing is stored; MiscApiManager checks for that before using
        /// LastUpdate.
        /// </summary>
        [CanBeNull]
        public CustomerCareContactData LoadCustomerCareContact()
        {
            return storage.LoadJson<CustomerCareContactData>(GetKey(MiscDaoDataType.CustomerCareContact),
                p => p.UseUTCDateTime = false);
        }

        public void Save(CustomerCareContactData settings)
        {
            storage.SaveJson(GetKey(MiscDaoDataType.CustomerCareContact), settings,
                p => p.UseUTCDateTime = false);
        }
        
        public override void RemoveAll()
        {
            EnumUtils<MiscDaoDataType>.GetValues().ForEach(t =>
            {
                storage.Delete(GetKey(t));
            });
        }

        /// <summary>
        /// For example, CustomerCareContact becomes "customercarecontact", which
        /// StorageManager.CreateKey combines with "misc".
        /// </summary>
        internal static string GetKey(MiscDaoDataType dataType)
        {
            return StorageManager.CreateKey(StorageBaseKey, dataType.ToString().ToLower());
        }
    }
}
