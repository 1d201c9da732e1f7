namespace ValraNix {

	using System;

	/// <summary>
	/// Invokes a delegate only when it is set: callbacks and events are often left null.
	/// </summary>
	internal static class ActionExtensions {

		internal static void SafeInvoke(this Action action) {
			if(action != null) action();
		}

		internal static void SafeInvoke<T1>(this Action<T1> action, T1 arg1) {
			if(action != null) action(arg1);
		}

		internal static void SafeInvoke<T1, T2>(this Action<T1, T2> action, T1 arg1, T2 arg2) {
			if(action != null) action(arg1, arg2);
		}

		internal static void SafeInvoke<T1, T2, T3>(this Action<T1, T2, T3> action, T1 arg1, T2 arg2, T3 arg3) {
			if(action != null) action(arg1, arg2, arg3);
		}

		internal static void SafeInvoke<T1, T2, T3, T4>(this Action<T1, T2, T3, T4> action, T1 arg1, T2 arg2, T3 arg3, T4 arg4) {
			if(action != null) action(arg1, arg2, arg3, arg4);
		}
	}
}
