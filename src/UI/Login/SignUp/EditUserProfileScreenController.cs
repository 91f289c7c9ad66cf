/*
 * Drives a sign-up profile screen: it watches username edits, asks the backend whether a name is
 * free, validates the form, and on submit sends the edited user and an account-activation request
 * before saving locally and moving on. Each username change restarts a half-second countdown in
 * Update, and once it runs out the check runs every frame. Its guards send a request only for text
 * of at least three characters that differs from the last text checked, and only when no request
 * is pending. ValidateInputData combines the field validator, the last availability result and an
 * age rule on the birth date. The country found by GetCountryCodeByIp and the one picked through
 * OnCountrySelected are both reported to analytics after a successful submit.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Newtonsoft.Json;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.Common.Misc;
using Sydenor.Backend.Common.Misc.Analytics;
using Sydenor.Backend.Common.Misc.GeoIp;
using Sydenor.Backend.Login;
using Sydenor.Backend.NetworkChecking;
using Sydenor.Backend.Storage;
using Sydenor.Backend.User;
using Sydenor.Backend.Utils;
using PeldaRia.Backend.Utils;
using PeldaRia.Utils.Units;
using Sydenor.UI.Common.Screens;
using UnityEngine;
using fastJSON;

namespace Sydenor.UI.Login.SignUp
{
    public class EditUserProfileScreenController : BaseScreenController
    {
        private EditUserProfileScreenBase screen;
        private IUserManager userManager;
        /// <summary>
        /// Countdown in seconds since the last username change; once it drops below zero it stays
        /// there until UsernameTextChanged resets it.
        /// </summary>
        private float timeout = 0.5f;
        /// <summary>
        /// Latest typed username; validateUsernameText holds the text last sent for checking, and
        /// usernameAvailability that request's answer.
        /// </summary>
        private string currentUsernameText = "";
        private string validateUsernameText = "";
        /// <summary>
        /// Starts true so a name that was never checked does not by itself fail ValidateInputData.
        /// </summary>
        private bool usernameAvailability = true;

        /// <summary>
        /// Pending availability request, kept so that a second request is not started while one is
        /// in flight.
        /// </summary>
        private Task<bool> validationTask;
        private string selectedCountry;
        /// <summary>
        /// Country code from the geo-IP lookup, sent with the selected country to analytics after
        /// submit.
        /// </summary>
        private string serverCountry;
        private MiscApiManager miscApiManager;
        private INetworkCheckingManager networkCheckingManager;
        /// <summary>
        /// Source for the running geo-IP lookup; CleanGeoIpCancellationTokenSource cancels it,
        /// disposes it and clears it.
        /// </summary>
        private CancellationTokenSource geoIpCancellationTokenSource;
        private ICountryCodeAnalytics countryCodeAnalytics;

        private const float TimeoutDuration = 0.5f;

        private EditProfileInputValidator EditProfileInputValidator { get; set; }

        /// <summary>
        /// The unit system selected on the screen decides how the typed weight is read, e.g. metric
        /// means the number is kilograms.
        /// </summary>
        public Unit WeightUnit => screen.GetUnits() == UnitSystem.Metric ? Unit.Kilogram : Unit.Pound;

        private const int UsernameValidationMinimumLength = 3;

        protected override void Awake()
        {
            base.Awake();
            userManager = IoC.Get<IUserManager>();
            miscApiManager = IoC.Get<MiscApiManager>();
            networkCheckingManager = IoC.Get<INetworkCheckingManager>();

            // Country analytics is created only if an event manager resolves, so every later use
            // checks it for null first.
            var analyticEventManager = IoC.Get<IAnalyticEventManager>();
            if (analyticEventManager != null)
            {
                countryCodeAnalytics = new CountryCodeAnalytics(analyticEventManager);
            }
        }

        protected override void Start()
        {
            base.Start();
            screen = GetScreen<EditUserProfileScreenBase>();
            // Passing delegates rather than values makes the weight range and message follow the
            // units selected at the moment of validation.
            EditProfileInputValidator = new EditProfileInputValidator(GetMinimumWeight, GetMaximumWeight, GetWeightErrorMessage);

            UserData userData = userManager.GetUser();
            screen.Set(userData.Gender);
        }

        /// <summary>
        /// Example: a change sets timeout to 0.5; frames of 0.2 s bring it to 0.3, 0.1, then -0.1,
        /// and from that frame on UsernameValidationCheck runs every frame.
        /// </summary>
        public void Update()
        {
            if (timeout >= 0)
            {
                timeout -= Time.deltaTime;
            }
            else
            {
                UsernameValidationCheck();
            }
        }

        private void UsernameValidationCheck()
        {
            if (currentUsernameText.Length < UsernameValidationMinimumLength)
            {
                return;
            }

            // there is pending validation - don't send new one
            if (validationTask != null && !validationTask.IsCompleted)
            {
                return;
            }

            // Text already checked: the unavailable state is shown again rather than asking the
            // server a second time.
            if (currentUsernameText.Equals(validateUsernameText))
            {
                if (!usernameAvailability)
                {
                    screen.UnavailableUsername();
                }
                return;
            }

            // Not awaited; the running request is tracked through validationTask and its result
            // lands in usernameAvailability.
            ValidateUsername();
        }

        private async Task ValidateUsername()
        {
            if (validationTask == null || validationTask.IsCompleted)
            {
                // The text is recorded before sending, so later checks treat it as handled even
                // while the answer is pending.
                validateUsernameText = currentUsernameText;
                var request = new ApiOperationUsernameAvailability(validateUsernameText);
                validationTask = request.SendAsync(false);
                usernameAvailability = await validationTask;
                // The component may be destroyed during the await, so the screen is not touched
                // afterwards.
                if (IsDestroyed)
                {
                    return;
                }
                if (!usernameAvailability)
                {
                    screen.UnavailableUsername();
                }
            }
        }

        public void UsernameTextChanged(string change)
        {
            currentUsernameText = change;
            timeout = TimeoutDuration;
        }

        public bool ValidateInputData()
        {
            var validations = new Dictionary<string, string>();

            string userName = screen.GetUserName();
            validations.Add("nickname", userName);

            // Commas become dots so "72,5" and "72.5" reach the validator in the same form; a null
            // weight stays null.
            string weight = screen.GetWeight()?.Replace(',', '.'); // support both decimal parsers
            validations.Add("weight", weight);

            string country = screen.CountrySelectionText;
            validations.Add("country", country);

            // The non-short-circuit & makes ValidateAll run even when the name is taken, so every
            // field gets validated before OnValidation shows the results.
            var isValidated = EditProfileInputValidator.ValidateAll(validations) & usernameAvailability;

            DateTime birthdate = screen.GetDateOfBirth();
            // A birth date of DateTime.MinValue counts as unset; otherwise the fifteenth birthday
            // must already lie before the current time.
            var isBirthdateValidated = isValidated & (birthdate != DateTime.MinValue
              && birthdate.AddYears(15) < DateTime.Now);

            screen.OnValidation(EditProfileInputValidator);

            return isBirthdateValidated;
        }

        /// <summary>
        /// The user update is sent first and activation second; any exception is logged and
        /// rethrown, so on failure nothing is saved locally and no navigation happens.
        /// </summary>
        public async Task SendAndActivateUserProfile()
        {
            // Edits go to a deep copy so the stored user changes only through Save after both
            // requests succeed.
            UserData newUserData = JSON.DeepCopy(userManager.GetUser());
            newUserData.Username = screen.GetUserName();
            newUserData.Gender = screen.GetGender();
            newUserData.UnitSystem = screen.GetUnits();
            // Weight is stored in kilograms whatever units the screen shows.
            newUserData.Weight = GetWeightInKilograms();
            newUserData.CountryCode = selectedCountry;
            newUserData.BirthDate = DateTimeUtils.FormatDateUtc(screen.GetDateOfBirth());

            try
            {
                var apiRequestUser = new ApiOperationPutUser(newUserData);
                await apiRequestUser.SendAsync(true);

                var accountActivateRequest = new ApiOperationActivateAccount();
                var activateResult = await accountActivateRequest.SendAsync(true);
                // The activation request's result becomes the AccountSet flag that is saved below.
                newUserData.AccountSet = activateResult;
            }
            catch (Exception e)
            {
                log.Warn("SendAndActivateUserProfile fail: " + e.Message);
                throw;
            }

            if (countryCodeAnalytics != null)
            {
                countryCodeAnalytics.SetCountryCodes(serverCountry, selectedCountry);
                countryCodeAnalytics.Send();
            }

            // Copies the edited fields onto the stored user inside the manager's save callback.
            userManager.Save(userData =>
            {
                userData.Username = newUserData.Username;
                userData.Gender = newUserData.Gender;
                userData.UnitSystem = newUserData.UnitSystem;
                userData.Weight = newUserData.Weight;
                userData.CountryCode = newUserData.CountryCode;
                userData.AccountSet = newUserData.AccountSet;
                userData.BirthDate = newUserData.BirthDate;
                userData.AccountSet = newUserData.AccountSet;
            });

            GetComponentInParent<UIController>()
                .NavigateToStartupScreen(userManager.LoggedUserInfo());
            // Cancels any geo-IP lookup still running once the profile has been submitted.
            CleanGeoIpCancellationTokenSource();
        }

        /// <summary>
        /// Any earlier lookup is cancelled and a fresh token source created; any failure,
        /// cancellation included, is logged and yields null, and the source is disposed in finally.
        /// </summary>
        public async Task<string> GetCountryCodeByIp()
        {
            CleanGeoIpCancellationTokenSource();
            geoIpCancellationTokenSource = new CancellationTokenSource();
            try
            {
                GeoIpData ipData = await miscApiManager.GetGeoIpData(geoIpCancellationTokenSource.Token);
                // A null response leaves serverCountry null as well.
                serverCountry = ipData?.CountryCode;
                return serverCountry;
            }
            catch (Exception e)
            {
                log.Warn(e, "Failed to retrieve GeoIpData - IP address was not retrieved");
                return null;
            }
            finally
            {
                CleanGeoIpCancellationTokenSource();
            }
        }

        /// <summary>
        /// Example: "us" is upper-cased to "US", whose region is not metric, so pounds are
        /// returned; a code RegionInfo rejects, or null, is caught and gives kilograms.
        /// </summary>
        public Unit GetWeightUnitByCountry(string countryCode)
        {
            try
            {
                RegionInfo regionInfo = new RegionInfo(countryCode.ToUpper());

                if (!regionInfo.IsMetric)
                {
                    return Unit.Pound;
                }
            }
            catch (Exception e)
            {
                log.Warn(e, $"Getting region info for country code {countryCode} failed");
                return Unit.Kilogram;
            }

            return Unit.Kilogram;
        }

        private float ParseWeight(string weight)
        {
            return ParserUtils.ParseFloat(weight);
        }

        private float GetWeightInKilograms()
        {
            // Example: 150 typed with imperial units is read as pounds and becomes about 68 kg.
            return (float) UnitConverter.ConvertMass(ParseWeight(screen.GetWeight()), WeightUnit, Unit.Kilogram);
        }

        /// <summary>
        /// The weight bounds depend on the units selected, so they change when the user switches
        /// units.
        /// </summary>
        private double GetMinimumWeight()
        {
            return UserData.MmdWeight.GetMin(screen.GetUnits());
        }

        private double GetMaximumWeight()
        {
            return UserData.MmdWeight.GetMax(screen.GetUnits());
        }

        private string GetWeightErrorMessage()
        {
            // Example: bounds of 30 and 300 give the localized prefix followed by " 30.0 - 300.0".
            return I18n.Other.Get("PleaseEnterValueBetween") + string.Format(" {0:0.0} - {1:0.0}", GetMinimumWeight(), GetMaximumWeight());
        }

        public void OnCountrySelected(string twoLetterCode)
        {
            selectedCountry = twoLetterCode;
        }

        /// <summary>
        /// Cancel comes before Dispose so a pending request is told to stop; clearing the field
        /// makes repeated calls do nothing.
        /// </summary>
        private void CleanGeoIpCancellationTokenSource()
        {
            if (geoIpCancellationTokenSource == null)
            {
                return;
            }
            geoIpCancellationTokenSource.Cancel();
            geoIpCancellationTokenSource.Dispose();
            geoIpCancellationTokenSource = null;
        }
    }
}
