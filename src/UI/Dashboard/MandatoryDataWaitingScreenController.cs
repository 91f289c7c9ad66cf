/*
 * Loads mandatory user data when the screen starts and again on each retry, showing the loading
 * state first. Each attempt lasts at least two seconds. On failure the screen shows retry; on
 * success MandatoryDataRetrieved is invoked and then cleared.
 */
namespace Sydenor.UI.Dashboard
{
	using Caliburn.Micro;
	using Sydenor.Backend;
	using Sydenor.UI.Common.Screens;
	using System;
	using System.Threading.Tasks;
	using UnityEngine;

	public class MandatoryDataWaitingScreenController : BaseScreenController
	{
		/// <summary>
		/// Keeps the loading state on screen for at least this long, even when the data arrives
		/// sooner.
		/// </summary>
		private readonly static TimeSpan ScreenMinDuration = TimeSpan.FromSeconds(2);

		public Action<bool> MandatoryDataRetrieved { get; set; }

		private MandatoryDataWaitingScreen screen;
		private UserContainer userContainer;

		protected override void Awake()
		{
			base.Awake();
			screen = GetComponent<MandatoryDataWaitingScreen>();
			userContainer = IoC.Get<UserContainer>();
		}

		protected override void Start()
		{
			base.Start();
			LoadMandatoryData();
		}

		public void LoadMandatoryData()
		{
			// Starts loading without awaiting it, so Start and the retry button return at once.
			_ = InitMandatoryData();
		}

		private async Task InitMandatoryData()
		{
			screen.ShowLoading();

			var ready = userContainer.MandatoryDataInit(default);
			// Waits for both the load and the minimum delay. For example, a load that finishes in
			// 0.5 s still shows loading for 2 s, while a 3 s load is not lengthened.
			await Task.WhenAll(ready, Task.Delay(ScreenMinDuration));

			if (!ready.Result)
			{
				screen.ShowRetry();
			}
			else
			{
				MandatoryDataRetrieved?.Invoke(ready.Result);
				// Clearing the callback after the call means it fires at most once for each
				// assignment.
				MandatoryDataRetrieved = null;
			}
		}
	}
}
