/*
 * Game identifiers numbered from 1, so the default value 0 names no game.
 */
namespace ValraNix {

	public enum GameId {
		Puzzle = 1,
		Goat = 2,
	}
}
