/*
 * Connects the settings section to the user's data. Awake caches the view, the user manager and
 * the current user. Start fills the rows and sets up FTP and weight editing with bounds and save
 * callbacks. Edits arrive through SetWeight or SetFtp, which update the row text and save only
 * when the stored value differs, sending analytics only on a change. User-changed and
 * user-refreshed messages refill every row, and on desktop and tvOS a per-frame check closes a
 * row's editor once focus leaves it.
 */
using Caliburn.Micro;
using Sydenor.Backend.Analytics;
using Sydenor.Backend.User;
using Sydenor.Backend.Utils;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Units;
using Sydenor.Backend.LorvaVo;
using Sydenor.Backend.Storage;
using UnityEngine;
using UnityEngine.EventSystems;
using System;

namespace Sydenor.UI.UserProfile.Settings
{
	public class SettingsViewController : ViewController,
		IHandle<UserDataChangedMessage>, IHandle<UserRefreshedMessage>
	{
		private SettingsView view;
		
		private IUserManager userManager;
		private UserData user;
		
		private UserProfileScreenAnalytics analytics = new UserProfileScreenAnalytics();
		private PlatformType platform;

		#region INITIALIZATION
		
        protected override void Awake()
        {
            base.Awake();
            view = GetComponent<SettingsView>();
			
			userManager = IoC.Get<IUserManager>();
			user = userManager.GetUser();

			platform = PeldaRia.UI.Util.UIScreenUtil.Platform();
        }

		protected override void Start()
		{
			base.Start();
			UpdateUserData(user);
			
            // The same FTP bounds feed both the range check and the error text, so the message
            // quotes the limits the check uses.
            int min = UserData.MmdFtp.Min;
            int max = UserData.MmdFtp.Max;
            view.FtpItem.SetEditable(min, max, I18n.Other.Get("userProfileFtpErrorMessageFormat", min, max), SetFtp);

			// In the Lorvavo app the weight is managed by the Lorvavo account
			if (BuildConfig.IsLorvavoApp)
			{
				if (TgManager.IsB2BGuest())
				{
					view.WeightItem.SetEditDisabledWithError(I18n.Other.Get("yourWeightCannotBeChangedInLorvavoGuestAccountLabel"));
				}
				else 
				{
					view.WeightItem.SetEditDisabledWithError(I18n.Other.Get("yourWeightCanBeChangedInLorvavoAccountLabel"));
				}
			}
			else 
			{
				// Weight bounds come in the user's unit system, and the int cast truncates them to
				// whole numbers.
				min = (int)UserData.MmdWeight.GetMin(user.UnitSystem);
				max = (int)UserData.MmdWeight.GetMax(user.UnitSystem);
				view.WeightItem.SetEditable(min, max, I18n.Other.Get("userProfileWeightErrorMessageFormat", min, max), SetWeight);
			}
		}
		
		#endregion
		
		#region UPDATE

		protected void Update()
		{
			if (platform == PlatformType.Desktop || platform == PlatformType.TvOS)
			{
				SettingsItem.UpdateNavigationForTvOS();
			}
			
		}
		
		#endregion

		#region CONTENT

		public void SetWeight(double newValue)
		{
			// With English units the typed value is in pounds; converting it here keeps both the
			// view and the stored weight in kilograms.
			if (user.UnitSystem == UnitSystem.English)
			{
				newValue = UnitConverter.ConvertMass(newValue, Unit.Pound, Unit.Kilogram);
			}
			
			view.SetWeight(newValue, user.UnitSystem);
			
			// The callback compares as float and returns false for an unchanged value, so
			// analytics are sent only when the weight actually changes.
			userManager.SaveIf(u =>
			{
				if ((float)newValue == u.Weight)
				{
					return false;
				}

				u.Weight = (float)newValue;
				analytics.WeightEdits();
				analytics.Send();
				
				return true;
			});
		}
		
		public void SetFtp(double newValue)
		{
			// The cast truncates, so 250.7 becomes 250 in both the label and the comparison.
			view.SetFtp((int)newValue);

			userManager.SaveIf(u =>
			{
				if ((int)newValue == u.Ftp)
				{
					return false;
				}

				u.Ftp = (int)newValue;
				analytics.FtpEdits();
				analytics.Send();
				
				return true;
			});
		}
		
		private void UpdateUserData(UserData user)
		{
			// Null data is ignored and the rows keep their current text.
			if (user == null)
			{
				return;
			}

			this.user = user;
			view.SetUserName(user.Username);
			// If parsing fails, the date-of-birth row keeps whatever it showed before.
			if (TryParseDateOfBirth(out DateTime date))
			{
				view.SetDateOfBirth(date);
			}
			view.SetGender(user.Gender);
			view.SetWeight(user.Weight, user.UnitSystem);
			view.SetHeight(user.Height, user.UnitSystem);
			view.SetFtp(user.Ftp);
		}
		
		/// <summary>
		/// Parses the birth date of the cached user, which UpdateUserData sets just before calling
		/// this. Any exception is logged as a warning and reported as false with a default date.
		/// </summary>
		private bool TryParseDateOfBirth(out DateTime dateTime)
		{
			try
			{
				dateTime = DateTimeUtils.ParseDate(user.BirthDate);
				return true;
			}
			catch (Exception ex)
			{
				log.Warn(ex, $"Failed to parse date of birth for user {user.Id}, {ex.Message}");
				dateTime = default;
				return false;
			}
		}

		#endregion

		#region INTERACTION

		void IHandle<UserDataChangedMessage>.Handle(UserDataChangedMessage message)
		{
			// Messages that arrive after this controller is destroyed are dropped.
			if (IsDestroyed)
				return;
			UpdateUserData(message.Data);
		}
		
		void IHandle<UserRefreshedMessage>.Handle(UserRefreshedMessage message)
		{
			if (IsDestroyed)
				return;
			UpdateUserData(message.User);
		}

		#endregion
    }
}
