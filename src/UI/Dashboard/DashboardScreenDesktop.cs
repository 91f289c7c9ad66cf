/*
 * Drives the desktop dashboard by sliding a content strip, laid out at twice the screen width,
 * between the route dashboard and the events dashboard, creating the target view on demand and
 * destroying the other once the slide finishes. It also owns a UINavigation component and rebuilds
 * its whole graph of selectable controls in UpdateNavigation, which runs after view switches, page
 * changes, data changes and dialog closes. UpdateNavigation picks one builder: the top dialog, the
 * tutorial, the start indicator, the route dashboard or the events dashboard. Each builder adds
 * nodes only for controls currently shown and links them with null-coalescing fallbacks, so a
 * missing control is skipped and the next present one takes its place.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Event;
using Sydenor.Backend.TrialChallenge.Model;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.User.Subscription;
using Sydenor.Backend.User.Subscription.TrialExtension;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Route;
using Sydenor.UI.Dashboard.Challenge;
using Sydenor.UI.Dashboard.Event;
using Sydenor.UI.Dashboard.RecommendedRoutes;
using Sydenor.UI.Dashboard.Tutorial;
using Sydenor.UI.Dashboard.UpcomingEvents;
using Sydenor.UI.Dialog;
using Sydenor.UI.Dialog.Marketing;
using Sydenor.UI.Subscription;
using PeldaRia.UI;
using PeldaRia.Utils.Clocks;
using UnityEngine;

namespace Sydenor.UI.Dashboard {
	public class DashboardScreenDesktop: DashboardScreenBase {
		
		/// <summary>
		/// Last challenge page seen by the page-view listener; starts at 0 and is compared with
		/// CurrentPage so navigation is rebuilt only when the page actually changes, not on every
		/// value change.
		/// </summary>
		private int currentChallengePage;
		/// <summary>
		/// Same role as currentChallengePage, for the recommended routes page view.
		/// </summary>
		private int currentRecommendationPage;

		/// <summary>
		/// Navigation is null until Initialize has run, so UpdateNavigation and the dialog
		/// overrides depend on Initialize having been called first.
		/// </summary>
		public UINavigation Navigation { get; private set; }

		/// <summary>
		/// Base initialization runs first, then the navigation component is attached to this
		/// screen's GameObject.
		/// </summary>
		protected override void Initialize() {
			base.Initialize();
			Navigation = this.AddComponent<UINavigation>();
		}
		
		protected virtual EventsDashboardViewDesktop CreateOnlineRacesDashboardView() {
			return UIRect.Create<EventsDashboardViewDesktop>(Content.transform);
		}
		
		/// <summary>
		/// Finds the events dashboard among Content's children rather than caching it, so it
		/// returns null once DestroyRaceDashboard has removed it.
		/// </summary>
		public override EventsDashboardViewBase GetOnlineRacesDashboardView() {
			return Content.GetComponentInChildren<EventsDashboardViewDesktop>();
		}

		protected override TutorialViewBase CreateTutorialView() {
			return UIRect.Create<TutorialViewDesktop>(transform);
		}

		public override void ShowRouteDashboard(bool immediate = false) {
			base.ShowRouteDashboard(immediate);

			RouteDashboardViewDesktop routeDashboard = GetOrCreateRouteDashboardView();
			Color bgColor = BackgroundImage.Color;
			// The background is transparent when the controller's map is loaded and opaque
			// otherwise.
			bgColor.a = Controller.Map.MapLoaded ? 0f : 1f;
			Vector2 position = Content.Position;
			// x = 0 is the strip position that shows the route dashboard; ShowEventDashboard uses
			// the opposite offset.
			position.x = 0f;

			// The immediate path applies the end state at once and runs the same cleanup that the
			// animated path runs on completion.
			if (immediate) {
				BackgroundImage.Color = bgColor;
				Content.Position = position;
				CurrentView = routeDashboard.transform;
				
				DestroyRaceDashboard();
				UpdateNavigation();
				return;
			}
			
			AnimateDashboardChange(routeDashboard, position, bgColor, () => {
				DestroyRaceDashboard();
				UpdateNavigation();
			});
		}

		/// <summary>
		/// The view is marked inactive before Destroy, since Unity destroys the object only at the
		/// end of the frame and the view would otherwise still count as active until then.
		/// </summary>
		private void DestroyRaceDashboard() {
			EventsDashboardViewBase eventsDashboardView = GetOnlineRacesDashboardView();
			if (eventsDashboardView != null) {
				eventsDashboardView.Active = false;
				Destroy(eventsDashboardView.gameObject);
			}
		}

		public override void ShowEventDashboard() {
			base.ShowEventDashboard();

			EventsDashboardViewBase eventsDashboardView = GetOrCreateEventDashboardView();
			Color bgColor = BackgroundImage.Color;
			bgColor.a = 1f;
			Vector2 position = Content.Position;
			// Content is twice the screen width (LayoutChildren), so this slides it left by one
			// screen; for a 1920-wide screen Content is 3840 wide and x becomes -1920.
			position.x = -Content.Width / 2f;
			
			// The route dashboard stays alive during the slide and is only removed in the
			// completion callback, so both halves are visible while moving.
			AnimateDashboardChange(eventsDashboardView, position, bgColor, () => {
				RouteDashboardViewBase routeDashboardView = Content.GetComponentInChildren<RouteDashboardViewBase>();
				if (routeDashboardView != null) {
					routeDashboardView.Active = false;
					Destroy(routeDashboardView.gameObject);
				}
				UpdateNavigation();
			});
		}

		protected override void LayoutChildren() {
			// The strip must hold two screen-wide halves for the offsets used in
			// ShowRouteDashboard and ShowEventDashboard to line up.
			Content.Size = new Vector2(Width * 2f, Height);
			base.LayoutChildren();
		}

		/// <summary>
		/// Reuses an existing route dashboard so repeated switches do not stack copies; only a
		/// newly created one is wired to the controller.
		/// </summary>
		private RouteDashboardViewDesktop GetOrCreateRouteDashboardView() {
			var routeDashboard = Content.GetComponentInChildren<RouteDashboardViewDesktop>();
			if (routeDashboard != null) {
				return routeDashboard;
			}

			routeDashboard = UIRect.Create<RouteDashboardViewDesktop>(Content.transform);
			ConnectRouteDashboardController(routeDashboard);
			
			return routeDashboard;
		}

		/// <summary>
		/// After the base wiring, the desktop-only parts (challenges, recommendations, trial
		/// detail) are hooked so their changes trigger a navigation rebuild.
		/// </summary>
		protected override void ConnectRouteDashboardController(RouteDashboardViewBase routeDashboard) {
			base.ConnectRouteDashboardController(routeDashboard);
			ConnectChallengesToController(routeDashboard);
			ConnectRecommendedRoutesToController(routeDashboard);
			ConnectTrialViewToController(routeDashboard);
		}
		
		protected override void ConnectChallengesToController(RouteDashboardViewBase routeDashboard) {
			ChallengesViewDesktop challengesView = ((RouteDashboardViewDesktop) routeDashboard).ChallengesView;
			challengesView.StartTrialChallenge = Controller.StartTrialChallenge;
			// Data changes rebuild navigation only while the route dashboard is the current view
			// or none is set yet, so background updates do not replace the events dashboard's
			// graph.
			routeDashboard.ChallengesView.DataChanged = () => {
				if (CurrentView == routeDashboard.transform || CurrentView == null) {
					UpdateNavigation();
				}
			};
			challengesView.PageView.OnValueChanged.AddListener(v => {
				// Navigation is rebuilt before the new page is stored; for example moving from
				// page 0 to 1 rebuilds once, and further value changes on page 1 do nothing.
				if (currentChallengePage != challengesView.PageView.CurrentPage) {
					UpdateNavigation();
					currentChallengePage = challengesView.PageView.CurrentPage;
				}
			});
		}

		private void ConnectRecommendedRoutesToController(RouteDashboardViewBase routeDashboard) {
			RecommendedRoutesViewDesktop recommendedRoutesView = ((RouteDashboardViewDesktop)routeDashboard).RecommendedRoutesView;
			// A route dashboard without a recommendations view gets no hooks, and
			// GetRecommendationNodes later returns nulls for it.
			if (recommendedRoutesView == null) {
				return;
			}
			
			recommendedRoutesView.DataChanged = () => {
				if (CurrentView == routeDashboard.transform || CurrentView == null) {
					UpdateNavigation();
				}
			};
			recommendedRoutesView.PageView.OnValueChanged.AddListener(v => {
				if (currentRecommendationPage != recommendedRoutesView.PageView.CurrentPage) {
					UpdateNavigation();
					currentRecommendationPage = recommendedRoutesView.PageView.CurrentPage;
				}
			});
		}

		private void ConnectTrialViewToController(RouteDashboardViewBase routeDashboard) {
			// Only a trial route detail view gets the callback, letting it request a rebuild when
			// its buttons change.
			if (((RouteDashboardViewDesktop)routeDashboard).RouteDetailView is not RouteDetailTrialView detailTrialView) {
				return;
			}
			detailTrialView.UpdateNavigation = UpdateNavigation;
		}

		protected EventsDashboardViewBase GetOrCreateEventDashboardView() {
			EventsDashboardViewBase eventsDashboardView = GetOnlineRacesDashboardView();
			if (eventsDashboardView != null) {
				return eventsDashboardView;
			}
			
			// A new events dashboard is linked to the dashboard controller in both directions
			// before it is used, and the refresh attempt time is stamped with the clock's current
			// time.
			eventsDashboardView = CreateOnlineRacesDashboardView();
			eventsDashboardView.Controller.DashboardController = Controller;
			Controller.OnlineRacesDashboardViewController = eventsDashboardView.Controller;
			eventsDashboardView.transform.localPosition = Vector3.zero;

			eventsDashboardView.EventDetailView.ShowStartList = Controller.ShowStartList;
			Controller.LastRefreshOnlineRacesAttempt = Clock.Now;
			
			return eventsDashboardView;
		}

		/// <summary>
		/// CurrentView is set immediately rather than on completion, so DataChanged handlers that
		/// fire during the half-unit animation already see the target view.
		/// </summary>
		private void AnimateDashboardChange(Component component, Vector2 position, Color color, Action animationCompletedAction) {
			BackgroundImage.SetColorAnimated(color);
			Content.SetPositionAnimated(position, 0.5f, animationCompletedAction);
			CurrentView = component.transform;
		}
		
		/// <summary>
		/// The base creates the dialog; if it did, it is given this screen's navigation so its
		/// buttons are reachable by keyboard or controller.
		/// </summary>
		public override void ShowProductNewsDialog(ProductNewsDialogViewModel viewModel) {
			base.ShowProductNewsDialog(viewModel);
			if (productNewsDialog != null) {
				productNewsDialog.SetNavigation(Navigation);
			}
		}

		/// <summary>
		/// After the dialog closes, the graph is rebuilt for whatever is now on top; the other
		/// dialog close handlers below do the same.
		/// </summary>
		protected override void ProductNewsDialogOnClosed(MarketingDialogBase newsDialog) {
			base.ProductNewsDialogOnClosed(newsDialog);
			UpdateNavigation();
		}

		public override void ShowLimitedAccessDialog(LimitedAccessType limitedAccessType) {
			base.ShowLimitedAccessDialog(limitedAccessType);
			if (limitedAccessDialog != null) {
				limitedAccessDialog.SetNavigation(Navigation);
			}
		}
		
		public override void ShowExtendedTrialDialog(ExtendTrialApiGatewayOperationResult result) {
			base.ShowExtendedTrialDialog(result);
			if (extendedTrialDialog != null) {
				extendedTrialDialog.SetNavigation(Navigation);
			}
		}

		protected override void LimitedAccessDialogOnClosed(MarketingDialogBase newsDialog) {
			base.LimitedAccessDialogOnClosed(newsDialog);
			UpdateNavigation();
		}

		protected override MarketingDialogBase CreateMarketingDialog() {
			return UIRect.Create<MarketingDialogDesktop>();
		}

		protected override void ExtendedTrialDialogOnClosed(IconMarketingDialog dialog) {
			base.ExtendedTrialDialogOnClosed(dialog);
			UpdateNavigation();
		}

		/// <summary>
		/// Rebuilds nothing while navigation is disabled or another screen is above this one, so
		/// stale graphs are left untouched until the next call.
		/// </summary>
		public override void UpdateNavigation() {
			if (!Navigation.enabled) {
				return;
			}
			
			if (!IsOnTop) {
				return;
			}
			
			if (dialogsView.IsAnyDialogDisplayed) {
				// Dialog types are tested in this order and the first match wins; any other dialog
				// type on top throws. Each dialog builder calls UpdateTopology itself.
				BaseDialog topDialog = dialogsView.GetDialog();
				if (topDialog is SubscriptionDialog) {
					CreateSubscriptionDialogNavigation();
				} else if (topDialog is RacePasswordDialog) {
					CreateRacePasswordDialogNavigation();
				} else if (topDialog is TwoButtonDialog) {
					CreateTwoButtonDialogNavigation();
				} else if (topDialog is InfoDialog) {
					CreateInfoDialogNavigation();
				} else {
					throw new Exception($"Unexpected dialog type on dashboard - {topDialog.GetType()}");
				}
			} else if (Tutorial != null && Tutorial.Active) {
				CreateTutorialNavigation();
				Navigation.UpdateTopology();
			} else if (CreateStartIndicatorNavigation() || CreateTutorialNavigation() || CreateRouteNavigation() || CreateRaceNavigation()) {
				Navigation.UpdateTopology();
			}
		}

		/// <summary>
		/// Returns false when there is no live, active tutorial or when neither of its two views is
		/// showing, leaving the current graph unchanged.
		/// </summary>
		private bool CreateTutorialNavigation() {
			if (Tutorial == null || Tutorial.IsDestroyed() || !Tutorial.Active) {
				return false;
			}
		
			Navigation.Deselect();
			Navigation.Clear();

			Node next;
			if (Tutorial.InfoView.Active) {
				next = Navigation.Add(Tutorial.InfoView.NextButton.ButtonComponent);
				Node skip = Navigation.Add(Tutorial.InfoView.SkipButton.ButtonComponent);

				// In the info view Skip sits to the left of Next, so the two are linked only
				// horizontally and Next is the default selection.
				next.Left(skip);
				skip.Right(next);
				
				Navigation.Default = next;
			} else if (Tutorial.FinalView.Active) {
				next = Navigation.Add(Tutorial.FinalView.NextButton.ButtonComponent);
				Navigation.Default = next;
			} else {
				return false;
			}

			return true;
		}

		/// <summary>
		/// An info dialog offers a single main button, which becomes the only node and the default.
		/// </summary>
		private void CreateInfoDialogNavigation() {
			Navigation.Deselect();
			Navigation.Clear();

			var dialog = dialogsView.GetDialog<InfoDialog>();
			Node okButton = Navigation.Add(dialog.MainButton.ButtonComponent);
			Navigation.Default = okButton;
			
			Navigation.UpdateTopology();
		}

		private void CreateRacePasswordDialogNavigation() {
			Navigation.Deselect();
			Navigation.Clear();

			var dialog = dialogsView.GetDialog<RacePasswordDialog>();
			Node input = Navigation.Add(dialog.PasswordInput.InputFieldComponent);
			Node confirm = Navigation.Add(dialog.MainButton.ButtonComponent);
			Node cancel = Navigation.Add(dialog.RightButton.ButtonComponent);

			// The password field sits above both buttons; confirm and cancel are side by side and
			// both lead back up to the input, which is selected first.
			input.Down(confirm);
			confirm.Up(input).Right(cancel);
			cancel.Up(input).Left(confirm);
			
			Navigation.Default = input;
			Navigation.UpdateTopology();
		}

		private void CreateSubscriptionDialogNavigation() {
			Navigation.Deselect();
			Navigation.Clear();

			// The close button is added before the null check, so if no SubscriptionDialog is
			// found the graph holds only that node, with no default set and no topology update.
			Node closeButton = Navigation.Add(dialogsView.CloseButton.ButtonComponent);
			
			var dialog = dialogsView.GetDialog<SubscriptionDialog>();
			if (dialog == null) {
				return;
			}
			
			Node purchaseButton = Navigation.Add(dialog.MainButton.ButtonComponent);
			// The restore button is optional; the ?? fallbacks below route around it, for example
			// with restore hidden in the vertical layout, purchase goes down to terms and terms
			// goes up to purchase.
			Node restoreButton = dialog.RestorePurchaseButton.Active ? Navigation.Add(dialog.RestorePurchaseButton.ButtonComponent) : null;
			Node termsButton = Navigation.Add(dialog.TermsOfUseButton.ButtonComponent);
			Node privacyButton = Navigation.Add(dialog.PrivacyPolicyButton.ButtonComponent);
			
			closeButton.Down(purchaseButton);
			// In the vertical layout restore sits between purchase and the terms/privacy row;
			// otherwise terms, privacy and restore share a row below purchase.
			if (dialog.IsVerticalLayout) {
				purchaseButton.Up(closeButton).Down(restoreButton ?? termsButton);
				restoreButton?.Down(termsButton).Up(purchaseButton);
				termsButton.Right(privacyButton).Up(restoreButton ?? purchaseButton);
				privacyButton.Left(termsButton).Up(restoreButton ?? purchaseButton);
			} else {
				purchaseButton.Up(closeButton).Down(restoreButton ?? termsButton);
				restoreButton?.Up(purchaseButton).Left(privacyButton);
				termsButton.Up(purchaseButton).Right(privacyButton);
				privacyButton.Up(purchaseButton).Right(restoreButton).Left(termsButton);
			}
			
			Navigation.Default = closeButton;
			Navigation.UpdateTopology();
		}
		
		private void CreateTwoButtonDialogNavigation() {
			Navigation.Deselect();
			Navigation.Clear();

			Node closeButton = Navigation.Add(dialogsView.CloseButton.ButtonComponent);
			
			var dialog = dialogsView.GetDialog<TwoButtonDialog>();
			Node leftButton = Navigation.Add(dialog.MainButton.ButtonComponent);
			Node rightButton = Navigation.Add(dialog.RightButton.ButtonComponent);
			
			// The main button sits left of the right button, both under the dialog's close button;
			// the main button is the default selection.
			closeButton.Down(leftButton);
			leftButton.Right(rightButton).Up(closeButton);
			rightButton.Left(leftButton).Up(closeButton);
			
			Navigation.Default = leftButton;
			Navigation.UpdateTopology();
		}

		/// <summary>
		/// Returns false when no route dashboard exists or it is hidden, so UpdateNavigation can
		/// fall through to the race dashboard. Otherwise it clears and rebuilds the whole route
		/// graph.
		/// </summary>
		private bool CreateRouteNavigation() {
			var routeDashboard = transform.GetComponentInChildren<RouteDashboardViewDesktop>();
			if (routeDashboard == null || routeDashboard.HiddenInHierarchy) {
				return false;
			}
			Navigation.Clear();

			RouteDetailViewBase routeDetailView = routeDashboard.RouteDetailView;
			ChallengesViewDesktop challengesView = routeDashboard.ChallengesView;
			RecommendedRoutesViewDesktop recommendedRoutesView = routeDashboard.RecommendedRoutesView;
			UpcomingEventsViewBase upcomingEventsView = routeDashboard.UpcomingEventsView;
			
			(Node connect, Node settings, Node subscription, Node menu, Node type, Node sportProfile) = GetBaseNodes();
			(Node routeDownload, Node selectRoute, Node watch, 
				Node previousButton, Node nextButton, 
				Node shortRoutes, Node mediumRoutes, Node longRoutes, Node myRoute) = GetRouteNodes(routeDetailView);
			(Node challengesPrevious, Node challengesNext, Node joinChallenge, Node detailChallenge)
				= GetChallengesNodes(challengesView);
			(Node recommendedPrevious, Node recommendedNext, Node recommendedRoute)
				= GetRecommendationNodes(recommendedRoutesView, routeDashboard);
			Node workout = Navigation.Add(WorkoutButton.ButtonComponent);
			Node startButton = Navigation.Add(routeDashboard.StartButton.ButtonComponent);

			type.PushToEnd();
			Navigation.Default = startButton;

			// Fallback chains pick the nearest present challenge control, ending in top-bar
			// buttons; with no challenges shown, left resolves to connect and right to
			// routeDownload, subscription or menu. Both are used only for cycling.
			Node challengeNavigationLeft = challengesNext ?? joinChallenge ?? detailChallenge ?? challengesPrevious ?? connect;
			Node challengeNavigationRight = challengesPrevious ?? detailChallenge ?? joinChallenge ?? challengesNext ?? routeDownload ?? subscription ?? menu;
			
			// Stays null for sport profiles other than running and cycling, in which case
			// subscription and menu get a null down neighbour.
			Node routeRight = null;
			if (Controller.SelectedSportProfile == SportProfile.Running) {
				connect.Down(routeDownload ?? selectRoute);
				settings.Down(routeDownload ?? selectRoute);
				
				routeDownload?.Right(watch).Down(selectRoute).Up(connect);
				watch?.Left(routeDownload).Up(settings).Down(selectRoute);
				selectRoute?.Down(startButton).Up(routeDownload ?? settings);
				type.Left(startButton).Right(sportProfile ?? type).Down(menu).Up(menu);
				startButton.Left(sportProfile ?? type).Right(type).Down(settings).Up(selectRoute);
				sportProfile?.Left(type).Right(startButton).Down(connect).Up(selectRoute);

				routeRight = type;
			} else if (Controller.SelectedSportProfile == SportProfile.Cycling) {
				routeRight = SetCyclingDashboardNavigation(connect, settings, menu, type, sportProfile, routeDownload, selectRoute,
					joinChallenge, detailChallenge, recommendedPrevious, recommendedNext, recommendedRoute,
					workout, watch, startButton, challengeNavigationLeft, challengeNavigationRight,
					previousButton, nextButton, shortRoutes, mediumRoutes, longRoutes, myRoute);
			}
			// These run after either profile branch, so for connect and settings they set the down
			// and up directions again with the wider fallback chain that also covers the trial
			// length buttons.
			connect.Left(menu).Right(settings).Down(shortRoutes ?? routeDownload ?? selectRoute).Up(sportProfile ?? startButton);
			settings.Left(connect).Right(subscription ?? menu).Down(myRoute ?? longRoutes ?? routeDownload ?? selectRoute).Up(startButton);
			subscription?.Left(settings).Right(menu).Down(routeRight).Up(type);
			menu.Left(subscription ?? settings).Right(connect).Down(routeRight).Up(type);

			// Edge targets for the challenge card: its left and right wrap out to the trial paging
			// or length buttons, falling back to the route buttons.
			Node challengeLeft = previousButton ?? shortRoutes ?? routeDownload ?? selectRoute;
			Node challengeRight = nextButton ?? myRoute ?? longRoutes ?? watch;
			Node challengeDown = startButton;
			Node challengeUp = subscription ?? menu;

			// Previous and next wrap around: previous goes left to challengeRight and next goes
			// right to challengeLeft, so horizontal movement leaves the card at the far side.
			challengesPrevious?.Left(challengeRight).Right(challengesNext ?? challengeLeft).Down(detailChallenge ?? joinChallenge ?? startButton).Up(settings);
			challengesNext?.Left(challengesPrevious ?? challengeRight).Right(challengeLeft).Down(joinChallenge ?? detailChallenge ?? startButton).Up(challengeUp);
			joinChallenge?.Left(detailChallenge ?? challengesPrevious ?? challengeRight).Right(challengesNext ?? challengeLeft).Down(challengeDown).Up(challengesNext ?? challengeUp);
			detailChallenge?.Left(challengesPrevious ?? challengeRight).Right(joinChallenge ?? challengesNext ?? challengeLeft).Down(challengeDown).Up(challengesNext ?? challengeUp);
			
			Node recommendationLeft = sportProfile;
			Node recommendationRight = type;
			Node recommendationDown = startButton;
			Node recommendationUp = selectRoute;
			// The recommendation card sits between the sport profile toggle on the left and the
			// training type toggle on the right, with Start below it.
			recommendedPrevious?.Left(recommendationLeft).Right(recommendedNext ?? recommendationRight).Down(recommendedRoute).Up(detailChallenge ?? recommendationUp);
			recommendedNext?.Left(recommendedPrevious ?? recommendationLeft).Right(recommendationRight).Down(recommendedRoute).Up(recommendationUp);
			recommendedRoute?.Left(recommendedPrevious ?? recommendationLeft).Right(recommendedNext ?? recommendationRight).Down(recommendationDown).Up(recommendedNext ?? recommendationUp);

			if (Controller.SelectedSportProfile == SportProfile.Cycling) {
				// Only the cycling dashboard shows upcoming events; the route area's boundary
				// nodes are packed into a box, the events view adds its own nodes to the same
				// Navigation and returns its box, and the two boxes' matching edges are linked
				// below.
				var routeNavigationBox = new Node.NavBox(detailChallenge ?? joinChallenge ?? challengesPrevious ?? challengesNext ?? challengeUp,
					workout ?? type, startButton, recommendedNext ?? recommendedRoute);
				var eventNavigationBox = upcomingEventsView.Navigation(Navigation, routeNavigationBox);
				// Lets the upcoming events view request a full rebuild when its content changes.
				upcomingEventsView.NavigationNeedsUpdate = UpdateNavigation;
				
				routeNavigationBox.Top?.Down(eventNavigationBox.Top);
				routeNavigationBox.Bottom?.Up(eventNavigationBox.Bottom);
				routeNavigationBox.Left?.Right(eventNavigationBox.Left);
				joinChallenge?.Down(eventNavigationBox.Top);
				type?.Up(eventNavigationBox.Bottom);
				workout?.Up(eventNavigationBox.Bottom);
			}
			
			return true;
		}

		/// <summary>
		/// Wires the cycling layout and returns the node that subscription and menu move down to:
		/// the join or detail challenge button if present, else the recommended route, else the
		/// type toggle.
		/// </summary>
		private static Node SetCyclingDashboardNavigation(Node connect, Node settings, Node menu, Node type, Node sportProfile, 
				Node routeDownload, Node routeChange, Node challengeJoin, Node challengeDetail, 
				Node recommendationPrev, Node recommendationNext, Node recommendedRoute,
				Node workout, Node watch, Node start, Node leftFromRoute, Node rightFromRoute,
				Node trialLeft, Node trialRight, Node trialShort, Node trialMedium, Node trialLong, Node trialMyRoute) {
			// For example, with no challenge buttons but a recommendation shown, both
			// respectiveChallengeNode and upFromType resolve to recommendedRoute.
			Node respectiveChallengeNode = challengeJoin ?? challengeDetail ?? recommendedRoute ?? type;
			Node upFromType = recommendedRoute ?? challengeJoin ?? challengeDetail ?? menu;

			// trialShort is non-null only when the route detail is a trial view (see
			// GetRouteNodes); the test goes through Node's conversion to bool. This branch puts
			// the trial paging and length buttons between the top bar and the route buttons.
			if (trialShort) {
				trialLeft?.Left(leftFromRoute).Right(trialShort).Up(trialShort ?? trialMedium ?? connect).Down(routeDownload ?? routeChange);
				trialShort?.Left(trialLeft ?? leftFromRoute).Right(trialMedium).Up(connect).Down(trialLeft ?? routeDownload ?? routeChange);
				trialMedium?.Left(trialShort).Right(trialLong).Up(settings).Down(trialLeft ?? routeDownload ?? routeChange);
				trialLong?.Left(trialMedium).Right(trialMyRoute ?? trialRight).Up(settings).Down(trialRight ?? watch ?? routeChange);
				trialMyRoute?.Left(trialLong).Right(trialRight ?? rightFromRoute).Up(settings).Down(trialRight ?? watch ?? routeChange);
				trialRight?.Left(trialMyRoute ?? trialLong).Right(rightFromRoute).Up(trialLong ?? trialMedium ?? settings).Down(watch ?? routeChange);
				routeDownload?.Up(trialShort).Left(trialLeft ?? leftFromRoute);
				watch?.Up(trialRight ?? trialLeft).Right(trialRight);
			} else {
				routeDownload?.Up(connect).Left(leftFromRoute);
				watch?.Up(settings).Right(rightFromRoute);
			}

			// These links apply in both branches: download and watch sit side by side above the
			// change-route button.
			routeDownload?.Right(watch).Down(routeChange);
			watch?.Left(routeDownload).Down(routeChange);
			routeChange?.Left(leftFromRoute).Right(rightFromRoute).Down(recommendedRoute ?? sportProfile).Up(routeDownload ?? trialLeft ?? trialRight ?? connect);
			start.Left(sportProfile ?? type).Right(workout ?? type).Down(settings).Up(recommendedRoute ?? routeChange);
			workout?.Left(start).Right(type).Up(upFromType).Down(menu);
			type.Left(workout ?? start).Right(sportProfile).Down(menu).Up(upFromType);
			sportProfile?.Left(type).Right(start).Down(connect).Up(recommendedRoute ?? routeChange);
			
			return respectiveChallengeNode;
		}

		/// <summary>
		/// Returns false when the events dashboard is missing or hidden; otherwise it rebuilds the
		/// graph for the current list page, filter row, event detail and action buttons.
		/// </summary>
		private bool CreateRaceNavigation() {
			var eventsDashboard = (EventsDashboardViewDesktop)GetOnlineRacesDashboardView();
			if (eventsDashboard == null || eventsDashboard.HiddenInHierarchy) {
				return false;
			}
			Navigation.Clear();
			
			// The current page of the lists page view is assumed to be an OnlineRacesListView; the
			// cast throws if it is another page type.
			var eventsView = (OnlineRacesListView)eventsDashboard.ListsPageView.GetCurrentPage();

			(Node connect, Node settings, Node subscription, Node menu, Node type, Node sportProfile) = GetBaseNodes();
			(Node eventDetailStartList, Node eventDetailWatch) = GetRaceDetailNodes(eventsDashboard);
			Node eventRouteDetailDownload = GetRouteDetailNode(eventsDashboard);
			Node event60 = Navigation.Add(eventsDashboard.TitleInvisibleButton.ButtonComponent);
			(Node filterStartSort, Node filterLengthSort, Node filterAscending, Node filterDescending, Node filterSearch, Node filterSearchInput) = GetFilterNodes(eventsDashboard);
			Node createRace = GetCreateRaceNode(eventsDashboard);

			(List<Node> eventsNodes, Node listStart, Node listEnd) = Sydenor.UI.Common.Navigation.NavigationNodesFactory.GetListNodes(Navigation, eventsView);
			
			Node eventStart = GetStartNode(eventsDashboard);
			Node workout = Navigation.Add(WorkoutButton.ButtonComponent);

			type.PushToEnd();

			// Top-bar buttons go down into the event detail column or, if it is empty, to the
			// action button or the title button; up wraps to the action button or the type toggle.
			Node detailNavigationLeft = eventDetailStartList ?? eventRouteDetailDownload ?? eventStart ?? event60;
			Node detailNavigationRight = eventStart ?? type;
			connect.Left(menu).Right(settings).Down(detailNavigationLeft).Up(detailNavigationRight);
			settings.Left(connect).Right(subscription ?? menu).Down(detailNavigationLeft).Up(detailNavigationRight);
			subscription?.Left(settings).Right(menu).Down(event60).Up(type);
			menu.Left(subscription ?? settings).Right(connect).Down(event60).Up(type);
			type.Left(workout ?? eventStart ?? sportProfile).Right(sportProfile ?? eventStart).Down(menu).Up(createRace ?? listEnd ?? filterSearchInput);
			workout?.Left(eventStart ?? sportProfile).Right(type).Down(menu).Up(createRace ?? listEnd ?? filterSearchInput);
			sportProfile?.Left(type).Right(eventStart ?? type).Down(menu).Up(eventRouteDetailDownload ?? connect);
			// Moving down out of the list goes to create race, then the action button, then the
			// type toggle; an empty list makes the filter row go straight to that target.
			Node listDownNavigation = createRace ?? eventStart ?? type;
			Node listUpNavigation = listStart ?? listDownNavigation;
			event60.Left(null).Right(null).Down(filterSearchInput).Up(subscription ?? menu);
			// The filter row runs left to right: start sort, length sort, ascending, descending,
			// search input, search, then the subscription or menu button; every filter goes down
			// into the list and up to the title button.
			filterStartSort.Left(eventDetailStartList).Right(filterLengthSort).Down(listUpNavigation).Up(event60);
			filterLengthSort.Left(filterStartSort).Right(filterAscending).Down(listUpNavigation).Up(event60);
			filterAscending.Left(filterLengthSort).Right(filterDescending).Down(listUpNavigation).Up(event60);
			filterDescending.Left(filterAscending).Right(filterSearchInput).Down(listUpNavigation).Up(event60);
			filterSearchInput.Left(filterDescending).Right(filterSearch).Down(listUpNavigation).Up(event60);
			filterSearch.Left(filterSearchInput).Right(subscription ?? menu).Down(listUpNavigation).Up(event60);
			NavigationNodesFactory.CreateListNavigation(eventsNodes, eventDetailStartList, subscription ?? menu, listDownNavigation, filterSearchInput);
			createRace?.Left(eventStart ?? type).Right(type).Down(eventStart ?? type).Up(listEnd ?? filterSearchInput);
			
			// Below the start list and watch buttons comes the route download button, then the
			// action button, then the type toggle.
			Node routeDetailSelectDhe = eventRouteDetailDownload ?? eventStart ?? type;
			eventDetailStartList?.Left(eventDetailWatch).Right(listStart ?? filterStartSort).Down(routeDetailSelectDhe).Up(settings);
			eventDetailWatch?.Left(connect).Right(eventDetailStartList).Down(routeDetailSelectDhe).Up(settings);
			eventRouteDetailDownload?.Left(connect).Right(listEnd ?? filterStartSort).Down(eventStart ?? type).Up(eventDetailStartList ?? settings);
			eventStart?.Left(sportProfile ?? type).Right(workout ?? type).Down(settings).Up(createRace ?? listEnd ?? eventRouteDetailDownload ?? eventDetailStartList ?? filterSearchInput);

			// The first list entry is selected by default; with an empty list the title button,
			// then menu, is used.
			Navigation.Default = listStart ?? event60 ?? menu;

			return true;
		}

		/// <summary>
		/// While the start indicator is visible, its cancel button is the only navigable control
		/// and is the default.
		/// </summary>
		private bool CreateStartIndicatorNavigation() {
			if (startIndicator.HiddenInHierarchy) {
				return false;
			}
			
			Navigation.Clear();
			Node cancel = Navigation.Add(startIndicator.cancelButton.ButtonComponent);
			Navigation.Default = cancel;
			
			return true;
		}

		/// <summary>
		/// Adds the top-bar and bottom toggle nodes shared by both dashboards; subscription is null
		/// when its button is inactive and sportProfile is null when there is no sport profile
		/// toggle bar.
		/// </summary>
		private (Node connect, Node settings, Node subscription, Node menu, Node type, Node sportProfile) GetBaseNodes() {
			Node connect = Navigation.Add(currentValuesView.ButtonComponent);
			Node settings = Navigation.Add(userView.ButtonComponent, "HighlightParent");
			Node subscription = SubscriptionButton.Active ? Navigation.Add(SubscriptionButton.ButtonComponent) : null;
			Node menu = Navigation.Add(menuButton.ButtonComponent);
			Node type = Navigation.Add(TrainingTypeToggleBar.SelectableComponent);
			Node sportProfile = SportProfileToggleBar == null ? null : Navigation.Add(SportProfileToggleBar.SelectableComponent);

			return (connect, settings, subscription, menu, type, sportProfile);
		}

		/// <summary>
		/// Route detail buttons are added only when active in the hierarchy. Trial views add paging
		/// and length buttons, where previous, next and my-route depend on being active and short,
		/// medium and long are always added; other views return nulls for all six.
		/// </summary>
		private (Node routeDownload, Node selectRoute, Node watch,
				Node previousButton, Node nextButton,
				Node shortRoutes, Node mediumRoutes, Node longRoutes, Node myRoute) GetRouteNodes(RouteDetailViewBase routeDetailView) {
			Node routeDownload = routeDetailView.DownloadButton.ActiveInHierarchy ? Navigation.Add(routeDetailView.DownloadButton.ButtonComponent) : null;
			Node watch = routeDetailView.WatchButton.ActiveInHierarchy ? Navigation.Add(routeDetailView.WatchButton.ButtonComponent) : null;
			Node selectRoute = routeDetailView.SelectRouteButton.ActiveInHierarchy ? Navigation.Add(routeDetailView.SelectRouteButton.ButtonComponent) : null;
			
			if (routeDetailView is RouteDetailTrialView trialView) {
				Node previousButton = trialView.PreviousButton.Active ? Navigation.Add(trialView.PreviousButton.ButtonComponent) : null;
				Node nextButton = trialView.NextButton.Active ? Navigation.Add(trialView.NextButton.ButtonComponent) : null;
				Node shortRoutes = Navigation.Add(trialView.ShortRoutesButton.ButtonComponent);
				Node mediumRoutes = Navigation.Add(trialView.MediumRoutesButton.ButtonComponent);
				Node longRoutes = Navigation.Add(trialView.LongRoutesButton.ButtonComponent);
				Node myRoute = trialView.MyRouteButton.Active ? Navigation.Add(trialView.MyRouteButton.ButtonComponent) : null;

				return (routeDownload, selectRoute, watch, previousButton, nextButton, shortRoutes, mediumRoutes, longRoutes, myRoute);
			}
			
			return (routeDownload, selectRoute, watch, null, null, null, null, null, null);
		}

		/// <summary>
		/// Returns all nulls when the view is missing, has no pages or is inactive; otherwise it
		/// adds paging buttons and the current page's join and detail buttons if they are active in
		/// the hierarchy.
		/// </summary>
		private (Node challengesPrevious, Node challengesNext, Node joinChallenge, Node detailChallenge)
				GetChallengesNodes(ChallengesViewDesktop challengesView) {
			if (challengesView == null || challengesView.PageView.PageCount <= 0 || !challengesView.Active) {
				return (null, null, null, null);
			}
			
			Node challengesPrevious = challengesView.PreviousButton.ActiveInHierarchy ? Navigation.Add(challengesView.PreviousButton.ButtonComponent) : null;
			Node challengesNext = challengesView.NextButton.ActiveInHierarchy ? Navigation.Add(challengesView.NextButton.ButtonComponent) : null;
			
			// The current page is assumed to be a ChallengeView; the cast throws for any other
			// page type.
			var challengeView = (ChallengeView)challengesView.PageView.GetCurrentPage();
			Node joinButton = challengeView.JoinButton.ActiveInHierarchy ? Navigation.Add(challengeView.JoinButton.ButtonComponent) : null;
			Node detailButton = challengeView.DetailButton.ActiveInHierarchy ? Navigation.Add(challengeView.DetailButton.ButtonComponent) : null;

			return (challengesPrevious, challengesNext, joinButton, detailButton);
		}
		
		/// <summary>
		/// Same pattern as GetChallengesNodes: all nulls when nothing can be shown, otherwise the
		/// active paging buttons plus the current page's route button, which is always added.
		/// </summary>
		private (Node recommendationsPrevious, Node recommendationsNext, Node recommendation)
				GetRecommendationNodes(RecommendedRoutesViewDesktop recommendedRoutesView, RouteDashboardViewBase routeDashboardView) {
			if (recommendedRoutesView == null || recommendedRoutesView.PageView.PageCount <= 0 || !recommendedRoutesView.Active) {
				return (null, null, null);
			}
			
			Node recommendationsPrevious = recommendedRoutesView.PreviousButton.ActiveInHierarchy ? Navigation.Add(recommendedRoutesView.PreviousButton.ButtonComponent) : null;
			Node recommendationsNext = recommendedRoutesView.NextButton.ActiveInHierarchy ? Navigation.Add(recommendedRoutesView.NextButton.ButtonComponent) : null;
            var recommendedRouteView = (RecommendedRouteViewBase)recommendedRoutesView.PageView.GetCurrentPage();
            Node recommendedRouteButton = Navigation.Add(recommendedRouteView.RouteButton);

			return (recommendationsPrevious, recommendationsNext, recommendedRouteButton);
		}

		private Node GetStartNode(EventsDashboardViewDesktop view) {
			if (!view.ActionButton.ActiveInHierarchy) {
				return null;
			}
			return Navigation.Add(view.ActionButton.ButtonComponent);
		}
		
		/// <summary>
		/// The create-race button is added unless its object has been destroyed; active state is
		/// not checked here.
		/// </summary>
		private Node GetCreateRaceNode(EventsDashboardViewDesktop view) {
			if (!view.CreateEventButton.IsDestroyed()) {
				return Navigation.Add(view.CreateEventButton.ButtonComponent);
			}

			return null;
		}
	
		/// <summary>
		/// All six filter controls are always added, so the race graph can link them without null
		/// checks.
		/// </summary>
		private (Node startSort, Node lengthSort, Node ascending, Node descending, Node search, Node searchInput)
				GetFilterNodes(EventsDashboardViewDesktop view) {
			Node startSort = Navigation.Add(view.FilterView.StartSortButton.ButtonComponent);
			Node lengthSort = Navigation.Add(view.FilterView.LengthSortButton.ButtonComponent);
			Node ascending = Navigation.Add(view.FilterView.AscendingButton.ButtonComponent);
			Node descending = Navigation.Add(view.FilterView.DescendingButton.ButtonComponent);
			Node search = Navigation.Add(view.FilterView.SearchButton.ButtonComponent);
			Node searchInput = Navigation.Add(view.FilterView.SearchInput.InputFieldComponent);

			return (startSort, lengthSort, ascending, descending, search, searchInput);
		}

		private Node GetRouteDetailNode(EventsDashboardViewDesktop view) {
			if (!view.RouteDetailView.DownloadButton.ActiveInHierarchy) {
				return null;
			}
			
			return Navigation.Add(view.RouteDetailView.DownloadButton.ButtonComponent);
		}
		
		/// <summary>
		/// The start list and watch buttons of the event detail are added only when active in the
		/// hierarchy, otherwise null.
		/// </summary>
		private (Node eventDetailStartList, Node eventDetailWatch) GetRaceDetailNodes(EventsDashboardViewBase view) {
			Node eventDetailStartList = view.EventDetailView.StartListButton.ActiveInHierarchy ? Navigation.Add(view.EventDetailView.StartListButton.ButtonComponent) : null;
			Node eventDetailWatch = view.EventDetailView.WatchButton.ActiveInHierarchy ? Navigation.Add(view.EventDetailView.WatchButton.ButtonComponent) : null;

			return (eventDetailStartList, eventDetailWatch);
		}
	}
}
