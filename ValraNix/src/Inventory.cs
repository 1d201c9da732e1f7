/*
 * Typed view of an Inventory record that links a user to a GameItem through a pointer field.
 */
using Parse;

namespace ValraNix
{
	[ParseClassName("Inventory")]
	public class Inventory : ParseObject
	{
		public Inventory() : base()
		{
		}

		[ParseFieldName("User")]
		public ParseUser User
		{
			get { return GetProperty<ParseUser> ("User"); }
			set { SetProperty<ParseUser> (value, "User"); }
		}

		[ParseFieldName("GameItem")]
		public GameItem GameItem
		{
			get { return GetProperty<GameItem> ("GameItem"); }
			set { SetProperty<GameItem> (value, "GameItem"); }
		}
	}
}
