/*
 * Workout screen shown while mandatory startup data loads. It switches between a loading indicator
 * and an error view that offers quit and retry. Retry is routed to the controller added in Awake,
 * and the error view starts hidden with the top bar hidden.
 */
namespace Sydenor.UI.Dashboard
{
	using Sydenor.UI.Workout.Common;
	using Sydenor.Utils;
	using PeldaRia.UI;
	using UnityEngine;

	public class MandatoryDataWaitingScreen : BaseWorkoutScreen
	{
		/// <summary>
		/// Subclasses read this view to reach its quit and retry buttons.
		/// </summary>
		protected MandatoryDataErrorView errorView;
		public MandatoryDataWaitingScreenController ScreenController { get; private set; }

		protected override void Awake()
		{
			base.Awake();
			ScreenController = AddComponent<MandatoryDataWaitingScreenController>();
		}

		protected override void Initialize()
		{
			base.Initialize();

			topBar.Hidden = true;

			errorView = UIRect.Create<MandatoryDataErrorView>(transform);
			errorView.QuitAction = () => ApplicationUtils.Quit();
			// Retry starts a new load, which calls ShowLoading again and hides this view.
			errorView.RetryAction = ScreenController.LoadMandatoryData;
			errorView.Hidden = true;
		}

		public virtual void ShowLoading()
		{
			errorView.Hidden = true;
			ShowLoadingIndicator(I18n.Other.Get("mandatoryDataLoading"));
		}

		public virtual void ShowRetry()
		{
			HideLoadingIndicator();
			errorView.Hidden = false;
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();
			// The error view covers the whole screen.
			errorView.Size = Size;
		}
	}
}
