/*
 * Enumerates three unlockable categories: powerups, player skins and level skins.
 */
using UnityEngine;

namespace Enums
{
	public enum UnlockType
	{
		Powerup,
		PlayerSkin,
		LevelSkin
	}
}
