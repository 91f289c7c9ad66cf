/*
 * Builds and lays out the shared dashboard screen: background, menu and subscription buttons, a
 * companion-app status icon, a route/event toggle joined to a workouts button, an optional
 * sport-profile toggle, a current-values panel, a user panel, a content area, a dialog layer and a
 * waiting indicator. A DashboardScreenController attached in Awake holds the state that drives the
 * view, such as the selected sport profile, build config and map, and receives every user action.
 * Subclasses supply the tutorial, marketing dialog, events view and challenge wiring, and fill in
 * the navigation and dashboard-switching hooks. LayoutChildren positions everything, and Update
 * fades the background toward an alpha chosen from the selected tab and the map state.
 */
using fastJSON;
using Sydenor.Backend.Career.Levels;
using Sydenor.Backend.Network;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Settings;
using Sydenor.Backend.LorvaVo;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.User.Subscription;
using Sydenor.Backend.User.Subscription.TrialExtension;
using Sydenor.UI.Common;
using Sydenor.UI.Common.CurrentValues;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Dashboard.Event;
using Sydenor.UI.Dashboard.Tutorial;
using Sydenor.UI.Device;
using Sydenor.UI.Dialog;
using Sydenor.UI.Dialog.Marketing;
using Sydenor.UI.Factories;
using Sydenor.UI.RemoteAnalytics;
using Sydenor.UI.Subscription;
using PeldaRia.UI;
using PeldaRia.UI.FlashMessage;
using PeldaRia.UI.ToggleBar;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using I18n = Sydenor.I18n;

namespace Sydenor.UI.Dashboard
{
	public abstract class DashboardScreenBase : BaseScreen
	{
		private const string MenuButtonIconPath 			= "Images/Icons/icon-cog";
		private const string CompanionAppButtonIconPath 	= "Images/Icons/icon-companion";

		/// <summary>
		/// Created once, on the first HandleSubscriptionTg call that needs it, and reused
		/// afterwards, so its text is fixed by that first call.
		/// </summary>
		private UIFlashMessage tgSubscriptionFlashMessage;
		
		//Local dialogs
		protected MarketingDialogBase productNewsDialog;
		/// <summary>
		/// Each marketing dialog field is assigned when its dialog is shown and set back to null by
		/// the matching close handler; IsProductNewsViewDisplayed relies on productNewsDialog
		/// following that rule.
		/// </summary>
		protected MarketingDialogBase limitedAccessDialog;
		protected IconMarketingDialog extendedTrialDialog;

		public UIRawImage BackgroundImage
		{ get; private set; }

		public UIRect Content
		{ get; private set; }
		
		//Buttons
		protected User.UserView userView;
		public UIButton SubscriptionButton
		{ get; private set; }

		public UIToggleBar TrainingTypeToggleBar
		{ get; private set; }

		public UIToggleBar SportProfileToggleBar
		{ get; private set; }

		public UIView WorkoutsEventsRouteSwitchHolder
		{ get; private set; }
		public UIButton WorkoutButton
		{ get; private set; }
		protected CurrentValuesViewBase currentValuesView;
		protected UIWaitingIndicatorView startIndicator;
		protected UIButton menuButton;
		protected UIImageView companionAppStatusImageView;

		/// <summary>
		/// Attached in Awake; DisplayName, Initialize and almost every handler below read it, so
		/// none of them can run before Awake.
		/// </summary>
		protected DashboardScreenController Controller
		{ get; set; }
		
		/// <summary>
		/// Cleared at the start of every LayoutChildren pass and set again one frame later by
		/// SetDashboardLayoutCompleteInNextFrame.
		/// </summary>
		public bool DashboardLayoutComplete
		{ get; private set; }

		/// <summary>
		/// Update recomputes this every frame, so a value set from outside lasts only until the
		/// next Update.
		/// </summary>
		public float TargetBackgroundAlpha
		{ get; set; }
		
		public Transform CurrentView
		{ get; protected set; }

		protected DialogsView dialogsView;

		public TutorialViewBase Tutorial
		{ get; private set; }
		#region Properties

		public override string DisplayName
		{
			get 
			{
				// Only Cycling gets the cycling label; Running and any other profile fall through
				// to the running label.
				switch ( Controller.SelectedSportProfile )
				{
					case SportProfile.Cycling: 	{ return I18n.General.Get( "cyclingLabel" ).ToUpper(); }
					default: 					{ return I18n.General.Get( "runningLabel" ).ToUpper(); }
				}
			}
		}

		/// <summary>
		/// Reads startIndicator, which exists only after Initialize has run.
		/// </summary>
		public bool IsProgressIndicatorDisplayed => startIndicator.Active;

		public bool IsProductNewsViewDisplayed
		{
			get { return productNewsDialog != null; }
		}

		#endregion

		public void StartProgress()
		{
			Controller.ShowProgress( null );
		}

		public void StopProgress()
		{
			Controller.HideProgress();
		}

		#region BaseScreen
		protected override void Awake()
		{
			// init controller
			// Make sure to Awake it before the other inits
			base.Awake();

			// Initialize binds listeners to this controller's methods and reads its BuildConfig
			// and SelectedSportProfile, so the component must be attached before Initialize runs.
			Controller = this.AddComponent<DashboardScreenController>();
		}

		protected override void Initialize()
		{
			// init view
			base.Initialize();

			BackgroundImage = UIRect.Create<UIRawImage>( transform, "BackgroundImage" );
			BackgroundImage.Texture = Resources.Load<Texture>( "Images/Backgrounds/background_login" );

			menuButton = ButtonFactory.CreateBlack( transform, null, Resources.Load<Sprite>( MenuButtonIconPath ), ButtonSize.Plain, ButtonStyle.Round );
			// Shows the cog icon at half its native pixel size.
			menuButton.Image.Size = menuButton.Image.NativeSize / 2f;
			menuButton.name = "menuButton";
			menuButton.OnClick.AddListener( Controller.ShowMenu );

			SubscriptionButton = ButtonFactory.CreateYellow( transform );
			SubscriptionButton.name = "SubscriptionButton";
			SubscriptionButton.GetAnalytics().Init( "Dashboard_SubscriptionButton", "DashboardScreen_SubscriptionButton" );
			// Starts hidden; SetSubscription decides later whether it appears and what it does.
			SubscriptionButton.Hidden = true;

			companionAppStatusImageView = UIRect.Create<UIImageView>( transform );
			companionAppStatusImageView.name = "companionAppStatusImageView";
			companionAppStatusImageView.Sprite = Resources.Load<Sprite>( CompanionAppButtonIconPath );
			companionAppStatusImageView.Size = menuButton.Size;
			companionAppStatusImageView.Insets = new Insets( 10f );
			// Uses the largest possible radius so the corners round fully, whatever size the icon
			// ends up with.
			companionAppStatusImageView.SetCornerRadius( float.MaxValue );
			companionAppStatusImageView.BackgroundColor = Colors.Black;
			companionAppStatusImageView.Color = Colors.Gray;
			// Stays hidden until SetCompanionAppConnectionStatus reports Connected or
			// Disconnected.
			companionAppStatusImageView.Hidden = true;
			
			#region workouts - events - route switch

			WorkoutsEventsRouteSwitchHolder = UIRect.Create<UIView>( transform );
			
			WorkoutButton = ButtonFactory.CreateBlack( WorkoutsEventsRouteSwitchHolder.transform, I18n.Dashboard.Get( "workoutButton" ) );
			WorkoutButton.name = "WorkoutButton";

			// The button's colors are a struct, so they have to be copied, edited and assigned
			// back; editing the copy alone would change nothing on the button.
			var colors = WorkoutButton.ButtonComponent.colors;

			colors.highlightedColor = Colors.Black;
			colors.selectedColor = Colors.Black;

			WorkoutButton.ButtonComponent.colors = colors;
				
			WorkoutButton.LeftInset = 20f;
			WorkoutButton.RightInset = 20f;

			WorkoutButton.MinWidth = 100f;
			WorkoutButton.SetPreferredWidth();
			
			// Rounds one side by half the height and leaves the other side square; the toggle bar
			// below uses the opposite pattern, so together they form one pill. For example, a
			// height of 60 gives a radius of 30.
			WorkoutButton.CornerRadius  = new Vector4( WorkoutButton.Height / 2f, 0f, 0f, WorkoutButton.Height / 2f );

			WorkoutButton.OnClick.AddListener( Controller.ShowWorkouts );

			// ChangeTrainingType casts the selected index to DashboardTrainingType, and Update
			// treats index 0 as the route tab, so the order of these labels has to match Route
			// first, then OnlineRace.
			TrainingTypeToggleBar = ToggleBarFactory.Create( WorkoutsEventsRouteSwitchHolder.transform, new[]{
				I18n.Dashboard.Get( "trainingTypeRoute" ),
				I18n.Dashboard.Get( "trainingTypeEvent" ),
			} );
			TrainingTypeToggleBar.name = "TrainingTypeToggleBar";
			TrainingTypeToggleBar.SelectedIndex = 0;
			TrainingTypeToggleBar.Inset = 40f;
			TrainingTypeToggleBar.Width = 200f;
			TrainingTypeToggleBar.OnValueChanged.AddListener( ChangeTrainingType );
			TrainingTypeToggleBar.CornerRadius  = new Vector4( 0f, TrainingTypeToggleBar.Height / 2f, TrainingTypeToggleBar.Height / 2f, 0f );
			
			// Reapplies the workouts button visibility and the toggle's corner shape for the
			// current sport profile, which can override the corners set just above.
			UpdateTrainingTypeToggle();

			#endregion
			
			// Builds that report IsLorvavoApp get no sport-profile toggle, so
			// SportProfileToggleBar stays null there; LayoutChildren checks for that.
			if ( !Controller.BuildConfig.IsLorvavoApp )
			{
            	SportProfileToggleBar = ToggleBarFactory.Create( transform, new[]{
					I18n.General.Get( "cyclingLabel" ),
					I18n.General.Get( "runningLabel" ),
				} );
				SportProfileToggleBar.name = "SportProfileToggleBar"; 
				SportProfileToggleBar.Inset = 24f;
				SportProfileToggleBar.Width = 228f; 
				// Index 0 maps to Cycling and 1 to Running, matching the label order above; any
				// other index throws.
				SportProfileToggleBar.OnValueChanged.AddListener( i =>
				{
					switch ( i )
					{
						case 0: { Controller.SelectedSportProfile = SportProfile.Cycling; break; }
						case 1: { Controller.SelectedSportProfile = SportProfile.Running; break; }
						default: { throw new ArgumentOutOfRangeException(); }
					} 
				});
			}

			// Must come after Controller is available, because the sport profile chooses which
			// current-values view is created.
			CreateCurrentValuesView();

			userView = UIRect.Create<User.UserView>( transform );
			userView.Size = new Vector2( 368, 96f );
			userView.UserViewClicked += Controller.ShowUserSettings;
			userView.GetAnalytics().Init( "Dashboard_ShowUserSettings", "DashboardScreen_UserView" );
			
			Content = UIRect.Create<UIRect>( transform, "Content" );

			dialogsView = UIRect.Create<DialogsView>( transform );
			dialogsView.AllowsCloseOfOverlay = true;
			dialogsView.RaycastTarget = false;
			// Every change in the number of open dialogs reaches NumberOfDialogsChanged, which by
			// default calls UpdateNavigation.
			dialogsView.NumberOfDialogsChanged = NumberOfDialogsChanged;
			dialogsView.Z = -10000f;
				
			startIndicator = UIRect.Create<UIWaitingIndicatorView>( transform );
			startIndicator.Z = -500f;
			startIndicator.SetTarget( this );
		}
		#endregion

		public virtual void InitTutorial()
		{
			// Selects the route tab first, because the tutorial steps below point at parts of the
			// route dashboard.
			TrainingTypeToggleBar.SelectedIndex = 0;
			// Passing true also finds an inactive route dashboard; without one, the method returns
			// early and Tutorial stays null.
			var routeDashboard = Content.GetComponentInChildren<RouteDashboardViewBase>(true);
			if ( routeDashboard == null )
				return;

			Tutorial = CreateTutorialView();
			// When the last step finishes, the view is hidden, navigation is refreshed, the
			// controller is told, and the view is destroyed. Once it is destroyed, Unity's
			// equality check makes Tutorial compare equal to null, and OnEscape handles the back
			// button again.
			Tutorial.Controller.TutorialCompletedAction = () =>
			{
				Tutorial.Active = false;
				UpdateNavigation();
				Controller.TutorialCompleted();
				Destroy( Tutorial.gameObject );
			};
			// Targets are given as lambdas, so each step looks up its view when it is shown rather
			// than now. Cycling adds six steps in all; Running adds four, because it skips
			// challenges and upcoming events and uses the events-only text for the switch holder.
			Tutorial.Controller.AddTutorialStep( new TutorialStep( () => userView,
				I18n.Dashboard.Get( "tutorialUserProfileTitle" ),
				I18n.Dashboard.Get( "tutorialUserProfileDescription" ) ) );
			Tutorial.Controller.AddTutorialStep( new TutorialStep( () => routeDashboard.RouteDetailView,
				I18n.Dashboard.Get( "tutorialRoutesTitle" ),
				I18n.Dashboard.Get( "tutorialRoutesDescription" ) ) );
			if ( Controller.SelectedSportProfile == SportProfile.Cycling )
			{
				Tutorial.Controller.AddTutorialStep( new TutorialStep( () => routeDashboard.ChallengesView,
					I18n.Dashboard.Get( "tutorialChallengesTitle" ),
					I18n.Dashboard.Get( "tutorialChallengesDescription" ) ) );
			}

			if ( Controller.SelectedSportProfile == SportProfile.Cycling )
			{
				Tutorial.Controller.AddTutorialStep( new TutorialStep( () => routeDashboard.UpcomingEventsView,
					I18n.Dashboard.Get( "tutorialUpcomingEventsTitle" ),
					I18n.Dashboard.Get( "tutorialUpcomingEventsDescription" ) ) );
			}

			if ( Controller.SelectedSportProfile == SportProfile.Cycling )
			{
				Tutorial.Controller.AddTutorialStep( new TutorialStep( () => WorkoutsEventsRouteSwitchHolder, 
					I18n.Dashboard.Get( "tutorialEventsWorkoutsTitle" ),
					I18n.Dashboard.Get( "tutorialEventsWorkoutsDescription" ) ) );
			}
			else
			{
				Tutorial.Controller.AddTutorialStep( new TutorialStep( () => WorkoutsEventsRouteSwitchHolder, 
					I18n.Dashboard.Get( "tutorialEventsTitle" ),
					I18n.Dashboard.Get( "tutorialEventsDescription" ) ) );
			}
			
			// Added after every sport-specific step and has no target and no text.
			Tutorial.Controller.AddTutorialStep( new TutorialStep( null, string.Empty, string.Empty ) );
			// Navigation is refreshed on every step change, and again in the completion action.
			Tutorial.Controller.TutorialStepAction = UpdateNavigation;

			// Built inactive; this method only prepares the tutorial and does not start it.
			Tutorial.Active = false;

			// Requests a layout pass so that LayoutChildren sizes and centres the new tutorial on
			// the screen.
			NeedsLayoutChildren = true;
		}

		protected virtual void NumberOfDialogsChanged()
		{
			UpdateNavigation();
		}
		
		public void UpdateDashboardView()
		{
			// Unlike InitTutorial, this lookup skips inactive objects, so a hidden route dashboard
			// is left untouched.
			var routeDashboard = Content.GetComponentInChildren<RouteDashboardViewBase>();

			if ( routeDashboard == null )
				return;
			
			routeDashboard.UpdateView();
			// ConnectWatchButton clears earlier listeners first, so calling this repeatedly never
			// stacks click handlers.
			ConnectWatchButton( routeDashboard );
			routeDashboard.RouteDetailView.Controller.DialogsView = dialogsView;
			routeDashboard.RouteDetailView.Controller.ChangeRouteAction = Controller.ShowChangeRoute;
		}

		public void RefreshDashboardView()
		{
			var routeDashboard = Content.GetComponentInChildren<RouteDashboardViewBase>();

			if ( routeDashboard == null )
				return;

			routeDashboard.RefreshView();
		}
		
		public void ResetChallenges()
		{
			var routeDashboard = Content.GetComponentInChildren<RouteDashboardViewBase>();

			if ( routeDashboard == null )
				return;

			// Rebuilds the challenge view first, then lets the subclass wire the new challenges to
			// the controller.
			routeDashboard.RefreshChallengeView();
			ConnectChallengesToController( routeDashboard );
		}

		public void SetCompanionAppConnectionStatus( CompAppState connectionStatus )
		{
			var hidden = false;
			var color = Colors.Gray;
			
			// Connected shows green and Disconnected shows red. Unknown and NotRegistered hide the
			// icon, and any other value leaves it visible and gray.
			switch ( connectionStatus )
			{
				case CompAppState.Connected:					{ color = Colors.Green; break; }
				case CompAppState.Disconnected:					{ color = Colors.Red;   break; }
				case CompAppState.Unknown: 
				case CompAppState.NotRegistered:				{ hidden = true; color = Colors.Gray;  break; }
			}
			
			companionAppStatusImageView.Hidden = hidden;
			companionAppStatusImageView.Color = color;
		}

		public void UpdateTrainingTypeToggle()
		{
			switch ( Controller.SelectedSportProfile )
			{
				case SportProfile.Cycling: 
				{ 
					ShowWorkoutsButton(); 
					break; 
				}
				case SportProfile.Running: 
				{ 
					HideWorkoutsButton(); 
					break; 
				}
				// Only Cycling and Running are supported; any other profile throws.
				default: { throw new ArgumentOutOfRangeException( nameof( Controller.SelectedSportProfile ) ); }
			}
			
			// With the workouts button beside it, the toggle rounds only the side away from the
			// button. Without the button, the toggle rounds every corner. For example, a height of
			// 60 gives a radius of 30.
			void ShowWorkoutsButton()
			{
				WorkoutButton.Hidden = false;
				TrainingTypeToggleBar.CornerRadius  = new Vector4( 0f, TrainingTypeToggleBar.Height / 2f, TrainingTypeToggleBar.Height / 2f, 0f );
			}
			
			void HideWorkoutsButton()
			{
				WorkoutButton.Hidden = true;
				TrainingTypeToggleBar.SetCornerRadius( TrainingTypeToggleBar.Height / 2f );
			}
		}

		public void CreateCurrentValuesView()
		{
			// Destroys the previous view so that a profile switch replaces it rather than adding a
			// second one. Unity delays destruction until the end of the frame, so both views exist
			// until then.
			if ( currentValuesView != null ) 
				Destroy( currentValuesView.gameObject );
			
			switch ( Controller.SelectedSportProfile )
			{
				case SportProfile.Cycling: 
				{ 
					currentValuesView = UIRect.Create<CurrentValuesViewCycling>( transform );
					break; 
				}
				case SportProfile.Running: 
				{ 
					currentValuesView = UIRect.Create<CurrentValuesViewRunning>( transform );
					break; 
				}
				default: { throw new ArgumentOutOfRangeException( nameof( Controller.SelectedSportProfile ) ); }
			}
			// The new view's connect-trainer action opens the devices screen.
			currentValuesView.ConnectTrainerAction = Controller.ShowDevicesScreen;

			NeedsLayoutChildren = true;
		}
		
		protected virtual void ConnectRouteDashboardController( RouteDashboardViewBase routeDashboard )
		{
			// Gives the screen controller a reference to this route dashboard's controller before
			// wiring buttons and actions to it.
			Controller.RouteDashboardController = routeDashboard.Controller;
			
			var startButton = routeDashboard.StartButton;
			
			startButton.OnClick.AddListener( () =>
			{
				// Disables the start button while StartTraining runs and enables it again
				// afterwards, even if the call throws. The IsDestroyed check covers the case where
				// the call tore down the button.
				startButton.Interactable = false;
				
				try
				{
					Controller.StartTraining();
				}
				finally
				{
					if ( !startButton.IsDestroyed() )
						startButton.Interactable = true;
				}
			} );
			
			routeDashboard.Controller.SetRouteAction = Controller.SetRoute;

			routeDashboard.UpdateView();
			
			routeDashboard.RouteDetailView.Controller.DialogsView = dialogsView;
			routeDashboard.RouteDetailView.Controller.ChangeRouteAction = Controller.ShowChangeRoute;
			
			ConnectWatchButton( routeDashboard );
		}

		private void ConnectWatchButton( RouteDashboardViewBase routeDashboard )
		{
			if ( routeDashboard.RouteDetailView == null )
				return;
			var watchButton = routeDashboard.RouteDetailView.WatchButton;
			if ( watchButton == null )
				return;
			
			// Removes earlier handlers, because both UpdateDashboardView and
			// ConnectRouteDashboardController call this method on the same button.
			watchButton.OnClick.RemoveAllListeners();

			// The button stays disabled for the whole await, so repeated taps cannot start a
			// second watch session while one is pending; it is enabled again afterwards unless it
			// was destroyed.
			watchButton.OnClick.AddListener( async () =>
			{
				watchButton.Interactable = false;
				
				try
				{
					await Controller.StartWatching( null );
				}
				finally
				{
					if ( !watchButton.IsDestroyed() )
						watchButton.Interactable = true;
				}
			} );
		}
		
		/// <summary>
		/// These hooks do nothing by default; ChangeTrainingType calls them when the route/event
		/// toggle changes, and subclasses override them.
		/// </summary>
		public virtual void ShowRouteDashboard( bool immediate = false ) { }
		
		public virtual void ShowEventDashboard() { }
		
		protected abstract TutorialViewBase CreateTutorialView();
		
		public abstract Event.EventsDashboardViewBase GetOnlineRacesDashboardView();

		protected abstract void ConnectChallengesToController( RouteDashboardViewBase routeDashboard );

		#region Dialogs
		
		public virtual void ShowProductNewsDialog( ProductNewsDialogViewModel viewModel )
		{
			// With a null model nothing is shown, and productNewsDialog keeps its previous value.
			if ( viewModel == null )
				return;
			
			productNewsDialog = CreateMarketingDialog();
			// The dialog is shown first, and its data and button callbacks are set afterwards.
			ShowDialog( productNewsDialog );

			productNewsDialog.SetData( viewModel );
			// The primary button runs the controller's handler and then closes the dialog. The
			// secondary button only calls the controller and leaves the dialog open. Closing calls
			// the controller, hides the dialog and clears the field.
			productNewsDialog.PrimaryButton = ProductNewsDialogOnPrimaryButtonClick;
			productNewsDialog.SecondaryButton = ProductNewsDialogOnSecondaryButtonClick;
			productNewsDialog.CloseButton = ProductNewsDialogOnClosed;
		}

		protected abstract MarketingDialogBase CreateMarketingDialog();

		public virtual void ShowLimitedAccessDialog( LimitedAccessType limitedAccessType )
		{
			// The content is built from the access type; the primary button calls the controller
			// and then closes, and the close button only hides the dialog.
			var viewModel = BasicMarketingDialogViewModel.CreateLimitedAccessDialog( limitedAccessType );
			limitedAccessDialog = CreateMarketingDialog();
			ShowDialog( limitedAccessDialog );
			
			limitedAccessDialog.SetData( viewModel );
			limitedAccessDialog.PrimaryButton = LimitedAccessDialogOnPrimaryButtonClick;
			limitedAccessDialog.CloseButton = LimitedAccessDialogOnClosed;
		}

		public virtual void ShowExtendedTrialDialog( ExtendTrialApiGatewayOperationResult result )
		{
			var viewModel = BasicMarketingDialogViewModel.CreateExtendedTrialDialog( result );
			// Created directly rather than through CreateMarketingDialog. Its Success flag comes
			// from the result and is set before the data.
			extendedTrialDialog = UIRect.Create<IconMarketingDialog>();
			ShowDialog( extendedTrialDialog );
			
			extendedTrialDialog.Success = result.Success;

			extendedTrialDialog.SetData( viewModel );
			extendedTrialDialog.PrimaryButton = ExtendedTrialDialogOnPrimaryButtonClick;
			extendedTrialDialog.CloseButton = ExtendedTrialDialogOnClosed;
		}
		
		private void ProductNewsDialogOnPrimaryButtonClick( MarketingDialogBase dialog )
		{
			Controller.ProductNewsDialogOnPrimaryButtonClick( dialog );
			ProductNewsDialogOnClosed( dialog );
		}
		
		private void ProductNewsDialogOnSecondaryButtonClick( MarketingDialogBase dialog )
		{
			Controller.ProductNewsDialogOnSecondaryButtonClick( dialog );
		}
		
		protected virtual void ProductNewsDialogOnClosed( MarketingDialogBase dialog )
		{
			Controller.ProductNewsDialogOnClosed( dialog );
			HideDialog( dialog );
			productNewsDialog = null;
		}

		private void LimitedAccessDialogOnPrimaryButtonClick( MarketingDialogBase dialog )
		{
			Controller.LimitedAccessDialogOnPrimaryButtonClick( dialog );
			LimitedAccessDialogOnClosed( dialog );
		}

		protected virtual void LimitedAccessDialogOnClosed( MarketingDialogBase dialog )
		{
			HideDialog( dialog );
			limitedAccessDialog = null;
		}

		/// <summary>
		/// The primary button only closes this dialog; nothing is reported to the controller.
		/// </summary>
		private void ExtendedTrialDialogOnPrimaryButtonClick( IconMarketingDialog dialog )
		{
			ExtendedTrialDialogOnClosed( dialog );
		}

		protected virtual void ExtendedTrialDialogOnClosed( IconMarketingDialog dialog )
		{
			HideDialog( dialog );
			extendedTrialDialog = null;
		}
		#endregion

		#region user info/switch view
		public void SetUserData( UserData userData )
		{
			// userData must not be null; only the name and avatar address are passed on.
			userView.SetUserData( userData.Username, userData.AvatarUrl );
		}
		#endregion
		
		public void SetCareerData( CareerMainLevelData careerMainLevelData, int currentCareerLevel )
		{
			// A null level hides the career info instead of showing empty values.
			if ( careerMainLevelData == null )
			{
				userView.HideCareerInfo( true );
				return;
			}
			userView.SetCareerData( careerMainLevelData.BadgeData.Url,
			                       currentCareerLevel,
			                       careerMainLevelData.Title,
			                       careerMainLevelData.GetColor() );
		}

		public void LayoutUserViewChildrenIfNeeded()
		{
			userView.LayoutChildrenIfNeeded();
		}
		public void SetSubscription( UserSubscriptionData subscription, TgSubscriptionStatusData tgSubscription )
		{
			// When CheckSubscription is off, nothing changes, so the button keeps its state, which
			// is hidden after Initialize.
			if ( !AppConfig.CheckSubscription ) return;
			
			// This first pass sets up the button for the sport profile. HandleSubscriptionRegular
			// then repeats the same setup for builds without IsLorvavoApp, while
			// HandleSubscriptionTg hides the button for builds with it.
			SubscriptionButton.OnClick.RemoveAllListeners();

			switch ( Controller.SelectedSportProfile )
			{
				case SportProfile.Cycling:
				{
					// For cycling, a paid subscription hides the button. Otherwise the button
					// opens the platform's subscription flow, with trial text if the user has a
					// trial and upgrade text if not.
					if ( subscription.HasSubscription() )
					{
						SubscriptionButton.Hidden = true;
					}
					else
					{
						SubscriptionButton.Active = true;
						SubscriptionButton.OnClick.AddListener( Controller.ShowSubscriptionByPlatform );

						if ( subscription.HasTrial() )
							SubscriptionButton.Text = I18n.Dashboard.Get( "subscriptionButtonTrialText" );
						else
							SubscriptionButton.Text = I18n.Dashboard.Get( "subscriptionButtonUpgradeText" );
						
						SubscriptionButton.SetPreferredWidth();
					}
					break;
				}
				// For running, the button always shows the beta text and opens the running page,
				// whatever the subscription status.
				case SportProfile.Running:
				{
					SubscriptionButton.Active = true;
					SubscriptionButton.Text = I18n.Dashboard.Get( "subscriptionButtonFreeRunningBetaText" );
					SubscriptionButton.OnClick.AddListener( Controller.ShowRunningKbPage );
					SubscriptionButton.SetPreferredWidth();
					break;
				}
			}

			SubscriptionButton.NeedsLayoutChildren = true;

			if ( Controller.BuildConfig.IsLorvavoApp )
			{
				HandleSubscriptionTg( subscription, tgSubscription );
			}
			else
			{
				HandleSubscriptionRegular( subscription );
			}
			
			NeedsLayoutChildren = true;
		}
		
		private void HandleSubscriptionRegular( UserSubscriptionData subscription )
		{
			SubscriptionButton.OnClick.RemoveAllListeners();
			
			switch ( Controller.SelectedSportProfile )
			{
				case SportProfile.Cycling:
				{
					if ( subscription.HasSubscription() )
					{
						SubscriptionButton.Hidden = true;
					}
					else
					{
						SubscriptionButton.Active = true;
						SubscriptionButton.OnClick.AddListener( Controller.ShowSubscriptionByPlatform );

						if ( subscription.HasTrial() )
							SubscriptionButton.Text = I18n.Dashboard.Get( "subscriptionButtonTrialText" );
						else
							SubscriptionButton.Text = I18n.Dashboard.Get( "subscriptionButtonUpgradeText" );
						
						SubscriptionButton.SetPreferredWidth();
						NeedsLayoutChildren = true;
					}
					break;
				}
				case SportProfile.Running:
				{
					SubscriptionButton.Active = true;
					SubscriptionButton.Text = I18n.Dashboard.Get( "subscriptionButtonFreeRunningBetaText" );
					SubscriptionButton.OnClick.AddListener( Controller.ShowRunningKbPage );
					SubscriptionButton.SetPreferredWidth();
					NeedsLayoutChildren = true;
					break;
				}
			}

			SubscriptionButton.NeedsLayoutChildren = true;

			if ( Content != null )
				UpdateNavigation();
		}
		
		private void HandleSubscriptionTg( UserSubscriptionData subscription, TgSubscriptionStatusData tgSubscription )
		{
			var limitedAccessType = subscription.GetLimitedAccessType();
			// The error flash message appears only when the Tg subscription is inactive and the
			// user's subscription reports some limited access. In every case the button ends up
			// hidden.
			if ( !tgSubscription.SubscriptionActive )
			{
				if ( limitedAccessType != LimitedAccessType.None )
				{
					if ( tgSubscriptionFlashMessage == null )
						tgSubscriptionFlashMessage = FlashMessageFactory.CreateError( tgSubscription.TgLoginStatus.GetLimitedAccessMessage() );
					
					tgSubscriptionFlashMessage.Show();
				}
			}
			
			SubscriptionButton.Hidden = true;

			// Content exists only after Initialize, so navigation is refreshed only once the
			// screen has been built.
			if ( Content != null )
				UpdateNavigation();
		}

		public void ShowSubscriptionDialog( string localizedPrice )
		{
			dialogsView.AllowsCloseOfOverlay = true;
			var dialog = dialogsView.ShowDialog<SubscriptionDialog>();

			// A non-empty price uses the text that includes the price; a null or empty price falls
			// back to the generic text.
			dialog.SetSubscribeButtonText( !string.IsNullOrEmpty( localizedPrice ) ? I18n.Dashboard.Get( "subscribeForPriceDialogText", localizedPrice ) : I18n.Dashboard.Get( "subscribeDialogText" ) );
			dialog.MainButtonClickAction = () =>
			{
				Controller.PurchaseSubscription();

				dialog.Hide();
			};

			// The restore-purchase button appears only on iOS and tvOS builds; on every other
			// platform it is hidden.
			if ( Controller.BuildConfig.IsIOs || Controller.BuildConfig.IsTvOs )
			{
				dialog.ShowRestoreButton( true );
				dialog.RestorePurchaseClickAction = () =>
				{
					Controller.RestoreSubscription();
					
					dialog.Hide();
				};
			}
			else
			{
				dialog.ShowRestoreButton( false );
			}

			// On iOS and Android the legal actions open the pages. On tvOS they show the address
			// in a flash message at the bottom for 6 seconds. On any other platform the actions
			// are left unset.
			if ( Controller.BuildConfig.IsIOs || Controller.BuildConfig.IsAndroid )
			{
				dialog.TermsOfUseAction = () => { UIUtils.OpenUrl( "https://legal.example/terms-of-use" ); };
				dialog.PrivacyPolicyAction = () => { UIUtils.OpenUrl( "https://legal.example/privacy-policy" ); };
			}
			else if ( AppConfig.TvOsOrEditorTvOs )
			{
				dialog.TermsOfUseAction = () =>
				{
					FlashMessageFactory.Create( I18n.Dashboard.Get( "subscriptionTermOfUseText", "https://legal.example/terms-of-use" ), FlashMessageType.Info, FlashMessageLocation.Bottom, 6f ).Show();
				};
				dialog.PrivacyPolicyAction = () =>
				{
					FlashMessageFactory.Create( I18n.Dashboard.Get( "subscriptionPrivacyPolicyText", "https://legal.example/privacy-policy" ), FlashMessageType.Info, FlashMessageLocation.Bottom, 6f ).Show();
				};
			}
		}

		public RacePasswordDialog ShowRacePasswordDialog()
		{
			RacePasswordDialog dialog;

			// Reuses a password dialog that is already open instead of opening a second one.
			if ( dialogsView.IsDialogDisplayed<RacePasswordDialog>() )
				dialog = dialogsView.GetDialog<RacePasswordDialog>();
			else
				dialog = dialogsView.ShowDialog<RacePasswordDialog>();
			
			dialog.Modal = true;
			// Stops a tap on the overlay from dismissing the password dialog;
			// ShowSubscriptionDialog sets this back to true.
			dialogsView.AllowsCloseOfOverlay = false;
			
			return dialog;
		}
		
		protected override void Update()
		{
			base.Update();

			// Only the route tab with a loaded map gives a target of 0. The route tab without a
			// map, or with a map still loading, gives 1, and any other tab also gives 1.
			TargetBackgroundAlpha = TrainingTypeToggleBar.SelectedIndex == 0 ? Controller.Map == null ? 1f : Controller.Map.MapLoaded ? 0f : 1f : 1f;

			// Moves the alpha 0.05 per frame toward the target, so a full fade from 1 to 0 takes
			// 20 frames. Since the target is always 0 or 1, the clamping is what makes the exact
			// equality test succeed: repeated 0.05 steps may not land exactly on 0 or 1.
			if ( BackgroundImage.Color.a == TargetBackgroundAlpha ) return;
			{
				var color = BackgroundImage.Color;
					color.a += TargetBackgroundAlpha > BackgroundImage.Color.a ? 0.05f : -0.05f;
				
				if ( color.a < 0f ) color.a = 0f;
				if ( color.a > 1f ) color.a = 1f;

				BackgroundImage.Color = color;
			}
		}
		
		protected override void LayoutChildren()
		{
			// Cleared here and set again one frame after this pass by the coroutine started below.
			DashboardLayoutComplete = false;
			
			base.LayoutChildren();
		
			UIUtils.SetImageSizeToFill( BackgroundImage, Width, Height );
			BackgroundImage.Center = Size / 2f;

			menuButton.SetScale( Controller.GetUIScale() );
			menuButton.Layout( 1f, 0f, 1f, 0f, 0f, 10f, 10f, 0f );
			
			#region workouts - events - route switch
			TrainingTypeToggleBar.SetPreferredWidth();
			// The holder spans the toggle plus the workouts button, less 2 units of overlap. For
			// example, a toggle width of 200 and a button width of 120 give 318, while a hidden
			// button gives 200.
			WorkoutsEventsRouteSwitchHolder.Width = TrainingTypeToggleBar.Width + (WorkoutButton.Hidden ? 0f : WorkoutButton.Width - 2f);
			WorkoutsEventsRouteSwitchHolder.Height = TrainingTypeToggleBar.Height;
			WorkoutsEventsRouteSwitchHolder.Right = Width - 11f;
			WorkoutsEventsRouteSwitchHolder.Bottom = Height - 35f;

			TrainingTypeToggleBar.Right = WorkoutsEventsRouteSwitchHolder.Width;
			TrainingTypeToggleBar.CenterY = WorkoutsEventsRouteSwitchHolder.Height / 2f;
			WorkoutButton.CenterY = TrainingTypeToggleBar.CenterY;
			// Puts the button 2 units over the toggle's left edge, matching the 2 subtracted from
			// the holder width.
			WorkoutButton.Right = TrainingTypeToggleBar.Left + 2f;
			#endregion
			
			if ( SportProfileToggleBar != null )
				SportProfileToggleBar.Layout( 0f, 1f, 0f, 1f, 11f, 0f, 0f, 35f );

			// The margin is derived from menuButton.Left, so the menu button has to be laid out
			// before this line.
			SubscriptionButton.Layout( 1f, 0f, 1f, 0f, 0f, 10f, Width - menuButton.Left + 10f, 0f );
			companionAppStatusImageView.CenterY = menuButton.CenterY;
			// Sits 10 units left of the subscription button, or 10 units left of the menu button
			// when the subscription button is hidden; both must already be laid out.
			companionAppStatusImageView.Right = ( SubscriptionButton.Hidden ? menuButton.Left : SubscriptionButton.Left ) - 10f;
			
			userView.Layout( 0.5f, 0f, 0.5f, 0f, 0f, 10f, 0f, 0f );
			currentValuesView.Layout( 0f, 0f, 0f, 0f, 10f, 10f, 0f, 0f );
			
			dialogsView.Size = Size;
			
			// Every layout pass starts its own coroutine, and each one sets the flag one frame
			// later.
			StartCoroutine( SetDashboardLayoutCompleteInNextFrame() );

			if ( Tutorial != null )
			{
				Tutorial.Size = Size;
				Tutorial.Center = Size /2f;
			}
		}

		private IEnumerator SetDashboardLayoutCompleteInNextFrame()
		{
			yield return null;
			DashboardLayoutComplete = true;
		}

		public override void OnEscape()
		{
			// back button is not handled if this screen view is not on top
			if ( !IsOnTop )
				return;
			
			// back button is not handled if the tutorial is active
			if ( Tutorial != null )
				return;
			
			// on escape, any opened dialog needs to be closed first
			if ( dialogsView.IsAnyDialogDisplayed )
			{
				// Only the race password dialog receives the escape; when other dialogs are open,
				// the escape is ignored.
				var racePasswordDialog = dialogsView.GetDialog<RacePasswordDialog>();
				if ( racePasswordDialog != null )
				{
					racePasswordDialog.OnEscape();
				}
			}
			else
			{
				// if the progress indicator is showing, cancel it
				if ( !startIndicator.Hidden )
				{
					// While the indicator is showing, escape cancels the pending start instead of
					// opening the menu.
					Controller.CancelStart();
				}
				else
				{
					// default action is show menu view
					Controller.ShowMenu();
				}
			}
		}
		
		#region Progress indicator dynamic content
		
		public void SetProgressLabel( string progressLabel, float value = 0f )
		{
			startIndicator.SetLabel( progressLabel, value );
		}
		
		public virtual void ShowWaitingIndicator( UnityEngine.Events.UnityAction cancelAction )
		{
			startIndicator.Show( cancelAction );
			// Makes the cancel button the selected object of the event system. SetAsLastSibling
			// then draws the indicator after its siblings, which puts it on top of them.
			startIndicator.cancelButton.ButtonComponent.Select();
			startIndicator.SetAsLastSibling();
		}
		
		public virtual void HideWaitingIndicator()
		{
			startIndicator.Hide();
		}
		#endregion
		
		/// <summary>
		/// Does nothing by default. It is called when the dialog count changes, on every tutorial
		/// step, when the tutorial completes, and after subscription handling, and subclasses
		/// override it.
		/// </summary>
		public virtual void UpdateNavigation() { }

		private void ChangeTrainingType( int trainingType )
		{
			// The toggle index is cast straight to the enum, so index 0 must be Route and index 1
			// OnlineRace; any other value throws.
			switch ( ( DashboardTrainingType )trainingType )
			{
				case DashboardTrainingType.Route:
				{
					ShowRouteDashboard();
					break;
				}

				case DashboardTrainingType.OnlineRace:
				{
					ShowEventDashboard();
					break;
				}

				default:
					throw new ArgumentOutOfRangeException( nameof( trainingType ), trainingType, null );
			}
		}
	}
}
