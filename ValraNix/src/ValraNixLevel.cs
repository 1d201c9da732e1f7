/*
 * Common shape of a per-user, numbered level record stored in Parse.
 */
namespace ValraNix {

	using Parse;

	public interface ValraNixLevel<T> where T : ParseObject {
		ParseUser User { get; set; }
		int LevelNumber { get; set; }
		void CopyValuesFromLevel(T other);
	}
}
