/*
 * Extension overloads for actions of zero to four arguments that defer a call to the main Unity
 * thread. Each one wraps the action and its arguments in a closure and enqueues it with
 * UnityThreadInvocationHandler, which runs it on a later frame.
 */
namespace ValraNix {

	using System;

	internal static class UnityInvocationActionExtensions {

		#region Public Functions

		/// <summary>
		/// Returns at once and the action runs on a later frame, so UnityThreadInvocationHandler
		/// must already be initialized.
		/// </summary>
		internal static void InvokeInMainUnityThread(this Action action) {
			UnityThreadInvocationHandler.EnqueueActionToRunInMainUnityThread(() => {
				action.SafeInvoke();
			});
		}

		/// <summary>
		/// The argument values are captured when this is called. A referenced object is delivered
		/// as it stands when the action finally runs.
		/// </summary>
		internal static void InvokeInMainUnityThread<T1>(this Action<T1> action, T1 arg1) {
			UnityThreadInvocationHandler.EnqueueActionToRunInMainUnityThread(() => {
				action.SafeInvoke(arg1);
			});
		}

		internal static void InvokeInMainUnityThread<T1, T2>(this Action<T1, T2> action, T1 arg1, T2 arg2) {
			UnityThreadInvocationHandler.EnqueueActionToRunInMainUnityThread(() => {
				action.SafeInvoke(arg1, arg2);
			});
		}

		internal static void InvokeInMainUnityThread<T1, T2, T3>(this Action<T1, T2, T3> action, T1 arg1, T2 arg2, T3 arg3) {
			UnityThreadInvocationHandler.EnqueueActionToRunInMainUnityThread(() => {
				action.SafeInvoke(arg1, arg2, arg3);
			});
		}

		internal static void InvokeInMainUnityThread<T1, T2, T3, T4>(this Action<T1, T2, T3, T4> action, T1 arg1, T2 arg2, T3 arg3, T4 arg4) {
			UnityThreadInvocationHandler.EnqueueActionToRunInMainUnityThread(() => {
				action.SafeInvoke(arg1, arg2, arg3, arg4);
			});
		}

		#endregion
}
}
