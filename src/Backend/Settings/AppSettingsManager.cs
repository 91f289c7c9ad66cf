/*
 * Manages the single stored AppSettingsData. Init stores a starting copy if none exists, and Load
 * reads from AppSettingsDao on every call. Save and SaveIf load the settings, let the caller edit
 * them, store them and publish an AppSettingsChangedMessage on the UI thread. Changing an object
 * returned by Load stores nothing by itself; edits must go through Save or SaveIf.
 */
using System;
using Caliburn.Micro;
using JetBrains.Annotations;
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.Settings
{
    [UsedImplicitly]
    public class AppSettingsManager : IDataEditable<AppSettingsData>
    {
        private readonly IEventAggregator messenger;
        private readonly AppSettingsDao dao;

        public AppSettingsManager(IEventAggregator messenger)
        {
            this.messenger = messenger ?? throw new ArgumentNullException(nameof(messenger));
            this.dao = new AppSettingsDao();
        }
        
        /// <summary>
        /// Writes only when nothing is stored yet. Existing settings are kept, initialSettings is
        /// then ignored, and no change message is sent in either case.
        /// </summary>
        public void Init(AppSettingsData initialSettings = null)
        {
            var settings = Load();
            if (settings == null)
            {
                dao.Save(initialSettings ?? new AppSettingsData());
            }
        }

        /// <summary>
        /// The unconditional form of SaveIf: the callback's changes are always stored and
        /// announced.
        /// </summary>
        public void Save(Action<AppSettingsData> dataActions)
        {
            this.SaveIf(s =>
            {
                dataActions(s);
                return true;
            });
        }
        
        /// <summary>
        /// The callback edits the loaded settings and returns whether anything changed. Returning
        /// false skips both the write and the message, for example when a toggle already has the
        /// requested value.
        /// </summary>
        public void SaveIf(Func<AppSettingsData, bool> dataActionsFunc)
        {
            var settings = Load();
            if (dataActionsFunc(settings))
            {
                dao.Save(settings);
                this.messenger.PublishOnUIThread(new AppSettingsChangedMessage(settings));
            }
        }

        public AppSettingsData Load()
        {
            return dao.Load();
        }
    }
}
