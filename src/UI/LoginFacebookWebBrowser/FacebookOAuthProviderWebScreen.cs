/*
 * Modal Facebook login screen: a web view centered over a dimmed background, with a close button.
 * Awake adds the controller component, and Initialize then builds the children and subscribes the
 * view's token event to that controller, so Awake has to run first. Closing raises
 * UserCanceledEvent and then closes the screen. The view's Facebook app id comes from the Facebook
 * SDK settings.
 */
using System;
using NLog;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.Utils;
using UnityEngine;

namespace Sydenor.UI.LoginFacebookWebBrowser
{
	public class FacebookOAuthProviderWebScreen : BaseScreen
	{
		private FacebookOAuthProviderWebView view;

		public FacebookOAuthProviderScreenController ScreenController { get; private set; }
		
		private UIButton closeButton;

		private UIImage background;

		protected override void Awake()
		{
			base.Awake();
			// The controller must exist before Initialize, which subscribes its handler to the
			// view.
			ScreenController = gameObject.AddComponent<FacebookOAuthProviderScreenController>();
		}

		private WeakEvent<EventHandler> userCanceledEvent;

		public event EventHandler UserCanceledEvent
		{
			add { userCanceledEvent += value; }
			remove { userCanceledEvent -= value; }
		}

		protected override void Initialize()
		{
			base.Initialize();

			background = UIRect.Create<UIImage>(transform);
			background.Color = Colors.Black70;
			
			closeButton = ButtonFactory.Create(transform, style: ButtonStyle.Round, size: ButtonSize.Plain);
			closeButton.name = nameof(closeButton);
			closeButton.Size = new Vector2(48, 48);
			closeButton.Image.Size = new Vector2(32, 32);
			closeButton.Icon = Resources.Load<Sprite>("Images/Common/closeOverlay");
			closeButton.BackgroundColor = Colors.Clear;
			closeButton.OnClick.AddListener(CloseButtonOnClick);

			view = UIRect.Create<FacebookOAuthProviderWebView>(transform);
			// Tokens from the view reach outside listeners only through ScreenController's
			// AccessTokenProvidedEvent.
			view.AccessTokenProvidedEvent += ScreenController.AccessTokenProvidedEventViewHandling;
			
			log.Info("Using FB Id: " + Facebook.Unity.Settings.FacebookSettings.AppId);
			view.InitRequestParams(Facebook.Unity.Settings.FacebookSettings.AppId);
		}

		private void CloseButtonOnClick()
		{
			// Subscribers are told about the cancel before Close runs.
			userCanceledEvent.SafeInvoke(this, EventArgs.Empty, log);
			Close();
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			view.Layout(.5f, .5f, .5f, .5f, 0, 0, 0, 0);
			
			// The background covers the whole screen to dim what lies behind the dialog.
			background.Size = Size;
			background.Layout(.5f, .5f, .5f, .5f, 0, 0, 0, 0);

			closeButton.Layout(1, 0, 1, 0, 0, 10, 10, 0);

			// The view gets 60% of the screen's width and 70% of its height before centering. A
			// 1920 by 1080 screen gives 1152 by 756.
			view.Size = new Vector2(Size.x * 0.6f, Size.y * 0.7f);
			view.Layout(.5f, .5f, .5f, .5f, 0, 0, 0, 0);
		}
	}
}
