/*
 * Reports item selection in the UIListView on the same GameObject. Awake subscribes ItemSelected
 * to OnItemSelected, and OnDestroy unsubscribes it. On each selection the shared event gets an
 * interaction id built from the common id plus section and row, and content from a caller-supplied
 * function, and is then sent. The three-argument Init must run first. The plain two-argument
 * override, and the base Init(analyticsId) that calls it, throw until a function has been stored.
 */
using System;
using AiUnity.NLog.Core;
using PeldaRia.Logging;
using PeldaRia.UI.ListView;

namespace Sydenor.UI.RemoteAnalytics
{
    public class AnalyticsInteractionComponentList : AnalyticsInteractionComponentBase
    {
        private static readonly NLogger Log = SydenorLogger.GetLogger();

        private UIListView listView;
        private Func<int, int, string> getSelectedItemContentIdFnc;
        private string commonInteractionId;

        public IInteractionAnalyticEvent Init(
            string interactionId, 
            string uiId, 
            Func<int, int, string> getSelectedContentIdFnc)
        {
            // The function is stored before base.Init runs. base.Init is a non-virtual call, so
            // the override's check is bypassed here.
            getSelectedItemContentIdFnc = getSelectedContentIdFnc ??
                                          throw new ArgumentNullException(nameof(getSelectedContentIdFnc));
            commonInteractionId = interactionId;
            
            return base.Init(interactionId, uiId);
        }
        
        /// <summary>
        /// After the three-argument Init, this override can re-initialise the ids, but it leaves
        /// commonInteractionId as the three-argument call set it.
        /// </summary>
        public override IInteractionAnalyticEvent Init(string interactionId, string uiId)
        {
            if (getSelectedItemContentIdFnc == null)
            {
                throw new ArgumentException($"Fnc: {nameof(getSelectedItemContentIdFnc)} is null. " +
                                            $"Please use: {nameof(AnalyticsInteractionComponentList)}.{nameof(Init)}(interactionId, uiId, getSelectedContentIdFnc) method");
            }

            return base.Init(interactionId, uiId);
        }
        
        public IInteractionAnalyticEvent Init(Model.AnalyticsComponentButtonId analyticsId, Func<int, int, string> getSelectedContentIdFnc)
        {
            if (analyticsId == null)
                throw new ArgumentNullException(nameof(analyticsId));
            
            return Init(analyticsId.InteractionId, analyticsId.UiId, getSelectedContentIdFnc);
        }

        protected override void Awake()
        {
            base.Awake();

            listView = GetComponent<UIListView>();

            if (listView == null)
            {
                throw new NullReferenceException($"ListView not found {gameObject.name} {typeof(AnalyticsInteractionComponentList)}");
            }
            
            listView.OnItemSelected.AddListener(ItemSelected);
        }

        private void ItemSelected(int section, int row)
        {
            try
            {
                // This overwrites the value that Init set. Example: common id "Item" with section
                // 0 and row 3 gives "App_CTA_Item[0,3]".
                InteractionEventDataCollector.WithInteractionId($"{AnalyticPrefixCta}{commonInteractionId}[{section},{row}]");
                // The callback receives section and row and returns the content id of the selected
                // item.
                InteractionEventDataCollector.WithContent(getSelectedItemContentIdFnc.Invoke(section, row));
                InteractionEventDataCollector.SendAsync();
            }
            catch (Exception e)
            {
                Log.Warn(e, $"Cannot creates and sends interaction analytics event, cause: {e.Message}");
            }
        }

        /// <summary>
        /// listView is null when Awake threw before it was assigned, so there is nothing to
        /// unsubscribe.
        /// </summary>
        private void OnDestroy()
        {
            if (listView == null)
                return;
            
            listView.OnItemSelected.RemoveListener(ItemSelected);
        }
    }
}
