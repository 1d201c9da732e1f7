namespace ValraNix {

	using Parse;
	
	/// <summary>
	/// Maps to the "PuzzleLevel" class in Parse; it must be registered with RegisterSubclass before
	/// queries return this type.
	/// </summary>
	[ParseClassName("PuzzleLevel")]
	public class PuzzleLevel : ParseObject, ValraNixLevel<PuzzleLevel> {
		
		#region Constructor

		public PuzzleLevel() {

		}

		#endregion

		#region Properties

		[ParseFieldName("User")]
		public ParseUser User {
			get { return GetProperty<ParseUser>("User"); }
			set { SetProperty<ParseUser>(value, "User"); }
		}

		[ParseFieldName("LevelNumber")]
		public int LevelNumber {
			get { return GetProperty<int>("LevelNumber"); }
			set { SetProperty<int>(value, "LevelNumber"); }
		}

		[ParseFieldName("Stars")]
		public int Stars {
			get { return GetProperty<int>("Stars"); }
			set { SetProperty<int>(value, "Stars"); }
		}

		[ParseFieldName("Score")]
		public int Score {
			get { return GetProperty<int>("Score"); }
			set { SetProperty<int>(value, "Score"); }
		}

		#endregion

		#region Public Functions

		/// <summary>
		/// Copies the object id too, so saving this instance afterwards targets the same stored row
		/// as the source level; a source not yet stored (no object id) leaves this instance's own id.
		/// </summary>
		public void CopyValuesFromLevel(PuzzleLevel level) {
			User = level.User;
			ObjectId = level.ObjectId ?? ObjectId;
			LevelNumber = level.LevelNumber;
			Stars = level.Stars;
			Score = level.Score;
		}

		#endregion
	}
}
