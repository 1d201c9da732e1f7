/*
 * Enumerates four vertical movement states: rising, falling, constant, maintaining velocity.
 */
using UnityEngine;

namespace Enums
{
	public enum YDirection {
		Rising,
		Falling,
		Constant,
		MaintainVelocity,
	}

}
