 /*
  * Pairs the OAuth2 token and the user profile returned when an account is created.
  */
 using Sydenor.Backend.Api.OAuth2;

 namespace Sydenor.Backend.User
 {
 	public class PostUserData
 	{
 		public OAuth2Token Token;
 		public UserData UserData;
 	}
 }
