/*
 * Maps a server-side Challenge record to typed properties: an owning user, an integer game
 * identifier and a free-form data string, each read and written through its named field.
 */
using Parse;

namespace ValraNix
{
	[ParseClassName("Challenge")]
	public class Challenge : ParseObject
	{
		public Challenge() : base()
		{
		}

		[ParseFieldName("Owner")]
		public ParseUser Owner
		{
			get { return GetProperty<ParseUser> ("Owner"); }
			set { SetProperty<ParseUser> (value, "Owner"); }
		}

		[ParseFieldName("GameId")]
		public int GameId
		{
			get { return GetProperty<int> ("GameId"); }
			set { SetProperty<int> (value, "GameId"); }
		}

		[ParseFieldName ("Data")]
		public string Data
		{
			get { return GetProperty<string> ("Data"); }
			set { SetProperty<string> (value, "Data"); }
		}
	}
}
