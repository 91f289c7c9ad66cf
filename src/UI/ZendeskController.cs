/*
 * Opens the Zendesk support UI as an overlay and tears it down again. Awake instantiates a
 * configured copy of the Zendesk prefab. Update polls until the SDK reports it is initialised,
 * then sets an anonymous identity from the current user, opens support and turns off navigation,
 * sound and escape-to-close. While support is open the page is refreshed every 30 seconds. Once
 * the Zendesk canvas is hidden, the saved states are restored and the controller destroys itself,
 * and OnDestroy removes the instantiated Zendesk object.
 */
using System;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using Sydenor.Backend.Settings;
using Sydenor.Backend.User;
using Sydenor.UI;
using PeldaRia.Logging;
using PeldaRia.UI;
using PeldaRia.Utils.Clocks;
using Zendesk.Internal.Models.Common;
using Zendesk.UI;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Sounds;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Sydenor.UI {
    public class ZendeskController : MonoBehaviour {
        private static readonly NLogger Log = SydenorLogger.GetLogger();
        
        private static readonly TimeSpan RefreshInterval = TimeSpan.FromSeconds(30);

        private GameObject zendeskGo;
        private ZendeskMain zendesk;
        private bool isInit;
        private IUserManager userManager;
        private IClock clock;
        /// <summary>
        /// Clock time of the last page refresh, set when support opens and after each refresh.
        /// </summary>
        private TimeSpan lastRefreshed;
        /// <summary>
        /// Values saved by SetupNavigation(false) and written back by SetupNavigation(true).
        /// </summary>
        private bool navigationEnabledOnInit;
        private bool soundEnabledOnInit;
        private bool escapeEnabledOnInit;

        /// <summary>
        /// The isInit guard keeps the canvas from being read before support has been opened.
        /// </summary>
        private bool IsZendeskCanceled => isInit && !zendesk.zendeskUI.zendeskCanvas.activeSelf;

        private void Awake() {
	        userManager = IoC.Get<IUserManager>();
	        clock = IoC.Get<IClock>();
	        Initialize();
        }

        private void OnDestroy() {
	        Destroy(zendeskGo);
        }

        private void Initialize() {
	        isInit = false;

	        try {
		        GameObject prefab = Resources.Load<GameObject>("Zendesk/Zendesk");
		        // These fields are set on the loaded prefab before Instantiate, so the clone
		        // starts out with them.
		        prefab.GetComponent<ZendeskUI>().useZendeskUIButtons = false;
		        ZendeskMain main = prefab.GetComponent<ZendeskMain>();
		        main.appId = AppConfig.ZendeskAppId;
		        main.clientId = AppConfig.ZendeskClientId;
		        main.zendeskUrl = AppConfig.ZendeskUrl;
		        main.commonTags = GetCommonTags();
		        
		        zendeskGo = Instantiate(prefab);
		        zendesk = zendeskGo.GetComponent<ZendeskMain>();
	        }
	        catch (Exception e) {
		        Log.Error(e, $"Zendesk init failed: {e.Message}");
	        }
        }

        /// <summary>
        /// Adds a screen-specific tag when the parent screen's name is one of the listed ones. The
        /// result is always comma-joined and begins with sydenor_app.
        /// </summary>
        private string GetCommonTags() {
	        var tags = new System.Collections.Generic.List<string> {"sydenor_app"};
	        
	        var parentScreen = GetComponentInParent<UIScreen>();
	        // GetComponentInParent also checks this GameObject itself. Example: under a
	        // ScanDevicesScreenMobile screen the tags are sydenor_app,connect_sensor; with no
	        // screen or any other name the tags are only sydenor_app.
	        if (parentScreen == null) {
		        return String.Join(",", tags);
	        }

	        switch (parentScreen.name) {
		        case "CyclingPairedDevicesScreenDesktop":
		        case "CyclingPairedDevicesScreenMobile":
			        tags.Add("cycling_devices");
			        break;
		        case "ScanDevicesScreenDesktop":
		        case "ScanDevicesScreenMobile":
			        tags.Add("connect_sensor");
			        break;
	        }

	        return String.Join(",", tags);
        }

        private void Update() {
	        if (!isInit) {
		        if (zendesk.InitialisationStatus == InitialisationStatus.Initialised) {
			        var user = userManager.GetUser();
			        // The identity is set before ShowZendesk opens support.
			        zendesk.SetAnonymousIdentity(user.Email, user.Username);
			        ShowZendesk();
			        
			        lastRefreshed = clock.Now;
			        isInit = true;
		        }
	        }
	        else {
		        if (IsZendeskCanceled) {
			        SetupNavigation(true);
			        // SetupNavigation(true) runs first, so navigation, sound and escape get their
			        // saved values back before the controller is destroyed.
			        this.Destroy();
			        return;
		        }
			        
		        // Refreshes only once more than 30 seconds have passed; e.g. after a refresh at
		        // 100 s, the next one comes on the first frame where Now exceeds 130 s.
		        if (clock.Now - lastRefreshed > RefreshInterval) {
			        zendesk.zendeskUI.RefreshPage();
			        lastRefreshed = clock.Now;
		        }
	        }
        }

        private void ShowZendesk() {
	        try {
		        zendesk.zendeskUI.OpenSupport("");
		        // Navigation is switched off only after OpenSupport returns without throwing; on
		        // an exception it stays as it was.
		        SetupNavigation(false);
	        }
	        catch (Exception e) {
		        Log.Error(e, $"zendesk support problem:{e.Message}");
	        }
        }
        
        /// <summary>
        /// Call with false before true: false saves the current enabled states and switches them
        /// off, and true writes the saved states back. If true came first, the fields' default of
        /// false would turn all three off. UINavigation and UIScreen are looked up on this
        /// GameObject and the sounds controller anywhere in the scene; any of them may be missing
        /// and is then skipped.
        /// </summary>
        private void SetupNavigation(bool enabledNavigation)
        {
	        UINavigation uiNavigation = GetComponent<UINavigation>();
	        if (uiNavigation != null)
	        {
		        if (enabledNavigation)
		        {
			        uiNavigation.enabled = navigationEnabledOnInit;
		        }
		        else
		        {
			        navigationEnabledOnInit = uiNavigation.enabled;
			        uiNavigation.enabled = false;
			        uiNavigation.Deselect();
		        }
	        }

	        SoundsController sounds = FindObjectOfType<SoundsController>();
	        if (sounds != null)
	        {
		        if (enabledNavigation)
		        {
			        sounds.enabled = soundEnabledOnInit;
		        }
		        else
		        {
			        soundEnabledOnInit = sounds.enabled;
			        sounds.enabled = false;
		        }
	        }

	        UIScreen uiScreen = GetComponent<UIScreen>();
	        // Returning here only skips the escape setting, which is the last step.
	        if (uiScreen == null)
		        return;

	        if (enabledNavigation)
	        {
		        uiScreen.CloseOnEscape = escapeEnabledOnInit;
	        }
	        else
	        {
		        escapeEnabledOnInit = uiScreen.CloseOnEscape;
		        uiScreen.CloseOnEscape = false;
	        }
        }
    }
}
