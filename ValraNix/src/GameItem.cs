/*
 * Typed view of a GameItem record: a name, an attributes string, the game identifier it belongs to
 * and an Enabled flag; GameItemManager selects items by the last two fields.
 */
using Parse;

namespace ValraNix
{
	[ParseClassName("GameItem")]
	public class GameItem : ParseObject
	{
		public GameItem() : base()
		{
		}

		[ParseFieldName("Name")]
		public string Name
		{
			get { return GetProperty<string> ("Name"); }
			set { SetProperty<string> (value, "Name"); }
		}

		[ParseFieldName("Attributes")]
		public string Attributes
		{
			get { return GetProperty<string> ("Attributes"); }
			set { SetProperty<string> (value, "Attributes"); }
		}

		[ParseFieldName("GameId")]
		public int GameId
		{
			get { return GetProperty<int> ("GameId"); }
			set { SetProperty<int> (value, "GameId"); }
		}

		[ParseFieldName("Enabled")]
		public bool Enabled
		{
			get { return GetProperty<bool> ("Enabled"); }
			set { SetProperty<bool> (value, "Enabled"); }
		}
	}
}
