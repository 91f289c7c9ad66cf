/*
 * Builds a POST to "/user/profile" that creates an account and reads back both the new OAuth2
 * token pair and the parsed profile into one PostUserData. The constructor fills fixed defaults
 * for sport, country, sex and birth date, and callers can overwrite the public fields before the
 * parameters are set up.
 */
using Sydenor.Backend.Api;
using Sydenor.Backend.Api.OAuth2;
using Sydenor.Backend.Http;
using System.Collections.Generic;
using System.Net.Http;

namespace Sydenor.Backend.User
{
	internal class ApiOperationPostUser : ApiOperation<PostUserData>
	{
		public string UserName;
		public string Email;
		public string Password;
		public int SportId;
		public string CountryId;
		public string Sex;
		public string Firstname;
		public string Lastname;
		public string BirthDate;

		public ApiOperationPostUser(string userName, string email, string password)
			: base()
		{
			UserName = userName;
			Email = email;
			Password = password;
			SportId = 19;
			CountryId = "us";
			Sex = "male";
			BirthDate = "1987-01-01";
		}

		protected override HttpMethod HttpMethod
		{
			get { return HttpMethod.Post; }
		}

		protected override string Uri
		{
			get { return "/user/profile"; }
		}

		protected override void SetUpParameters(IDictionary<string, string> p)
		{
			p["username"] = UserName;
			p["email"] = Email;
			p["password"] = Password;
			p["sportid"] = SportId.Format();
			p["countryid"] = CountryId;
			p["sex"] = Sex;
			// Firstname and Lastname stay null unless a caller assigns them after construction.
			p["firstname"] = Firstname;
			p["lastname"] = Lastname;
			p["birthdate"] = BirthDate;
			p["subscriptionversion"] = "2";
		}

		protected override PostUserData ParseResultObject(IDictionary<string, object> json)
		{
			PostUserData result = new PostUserData();

			// The reply nests the token under "accesstoken" and the profile under "userprofile",
			// so each part is read separately.
			IDictionary<string, object> userTokenJson = json.GetJsonObject("accesstoken");
			result.Token = new OAuth2Token
			{
				AccessToken = userTokenJson.GetString("access_token"),
				RefreshToken = userTokenJson.GetString("refresh_token"),
			};

			IDictionary<string, object> userData = json.GetJsonObject("userprofile");
			result.UserData = UserDataFactory.ParseUser(userData);
			return result;
		}
	}
}
