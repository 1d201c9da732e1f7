/*
 * Typed view of a Currency record holding one user's two gem balances; the integer properties read
 * and write the stored fields named PuzzleGems and GoatGems, linked to the owner through User.
 */
using Parse;

namespace ValraNix
{
	[ParseClassName("Currency")]
	public class Currency : ParseObject
	{
		public Currency() : base()
		{
		}

		[ParseFieldName("User")]
		public ParseUser User
		{
			get { return GetProperty<ParseUser> ("User"); }
			set { SetProperty<ParseUser> (value, "User"); }
		}

		[ParseFieldName("PuzzleGems")]
		public int PuzzleGems
		{
			get { return GetProperty<int> ("PuzzleGems"); }
			set { SetProperty<int> (value, "PuzzleGems"); }
		}

		[ParseFieldName("GoatGems")]
		public int GoatGems
		{
			get { return GetProperty<int> ("GoatGems"); }
			set { SetProperty<int> (value, "GoatGems"); }
		}
	}
}
