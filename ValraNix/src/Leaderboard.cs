/*
 * Typed view of a Leaderboard score entry: the user, an integer score, the game identifier and an
 * integer Type that LeaderboardManager uses to group entries into separate boards.
 */
using System;
using Parse;

namespace ValraNix
{
	[ParseClassName("Leaderboard")]
	public class Leaderboard : ParseObject
	{
		public Leaderboard() : base()
		{
		}

		[ParseFieldName("User")]
		public ParseUser User
		{
			get { return GetProperty<ParseUser> ("User"); }
			set { SetProperty<ParseUser> (value, "User"); }
		}

		[ParseFieldName("Score")]
		public int Score
		{
			get { return GetProperty<int> ("Score"); }
			set { SetProperty<int> (value, "Score"); }
		}

		[ParseFieldName("GameId")]
		public int GameId
		{
			get { return GetProperty<int> ("GameId"); }
			set { SetProperty<int> (value, "GameId"); }
		}

		[ParseFieldName("Type")]
		public int Type
		{
			get { return GetProperty<int> ("Type"); }
			set { SetProperty<int> (value, "Type"); }
		}
	}
}
