// Stand-in for the client of the sign-in service, which is not here: it signs no one in, and gives
// the login name and access token that its settings hold. They start as the user of this machine
// and no token; the example sets them from its command line.
using System;

namespace TorsaNix.Foundation
{
	public class OAuthGateSteam
	{
		public UserDetails UserDetails = new UserDetails { LoginName = Environment.UserName };

		public string AccessToken;
	}

	public class UserDetails
	{
		public string LoginName;
	}
}
