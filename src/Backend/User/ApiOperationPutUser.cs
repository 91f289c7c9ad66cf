 /*
  * Sends the given UserData as a PUT to "/user/profile", turning its fields into string
  * parameters, and reads the reply as a long through JsonConvertor.ParseLong.
  */
 using System;
 using System.Collections.Generic;
 using System.Net.Http;
 using Sydenor.Backend.Api;
 using Sydenor.Backend.Http;

 namespace Sydenor.Backend.User
 {
	 internal class ApiOperationPutUser : ApiOperation<long>
	 {
		 private readonly UserData user;
	
		 public ApiOperationPutUser(UserData user) : base()
		 {
			 this.user = user ?? throw new ArgumentNullException(nameof(user));
		 }
	
		 protected override HttpMethod HttpMethod
		 {
			 get { return HttpMethod.Put; }
		 }
	
		 protected override string Uri
		 {
			 get { return "/user/profile"; }
		 }
	
		 protected override void SetUpParameters(IDictionary<string, string> p)
		 {
			 p["username"] = user.Username;
			 p["email"] = user.Email;
			 // Any gender other than Male is sent as "female", and any unit system other than
			 // Metric is sent as "english-US".
			 p["sex"] = user.Gender == UserGender.Male ? "male" : "female";
			 p["units"] = user.UnitSystem == PeldaRia.Utils.Units.UnitSystem.Metric ? "metric" : "english-US";
			 p["weight"] = user.Weight.Format();
			 p["height"] = user.Height.Format();
			 p["ftp"] = user.Ftp.Format();
			 p["countryid"] = user.CountryCode;
			 p["skincolor"] = user.SkinColor;
			 p["jersey_id"] = user.JerseyId.Format();
			 p["jersey_color"] = user.JerseyColor;
			 // birthdate is left out when null rather than sent empty, and the tutorial flags are
			 // sent as "1" or "0".
			 if (user.BirthDate != null)
			 {
				 p["birthdate"] = user.BirthDate;
			 }
			 p["tutorial_completed"] = user.DashboardTutorialCompleted ? "1" : "0";
			 p["ride_tutorial_completed"] = user.RideTutorialCompleted ? "1" : "0";
		 }
	
		 protected override long ParseResult(object obj)
		 {
			 return JsonConvertor.ParseLong(obj);
		 }
	 }
 }
