/*
 * Runs actions queued from any thread on the main Unity thread. Initialize creates a lock-guarded
 * queue and then a persistent GameObject whose coroutine checks that queue every frame.
 * EnqueueActionToRunInMainUnityThread adds to the queue. Each frame the coroutine moves all queued
 * actions into a private batch and runs them in order.
 */
namespace ValraNix {

	using System;
	using System.Collections;
	using System.Collections.Generic;

	using UnityEngine;

	internal static class UnityThreadInvocationHandler {
		#region Fields
		private static GameObject _coroutineGameObject;
		private static Queue<Action> _queuedActions;
		#endregion

		// The engine refuses to add the bare MonoBehaviour type; the coroutine runs on this empty script.
		private class InvocationHost : MonoBehaviour { }

		#region Initialization
		/// <summary>
		/// The queue is created first because the coroutine and every enqueue lock on it, and
		/// locking a null field throws.
		/// </summary>
		internal static void Initialize() {
			InitializeQueuedActions();
			CreateCoroutineObject();
			StartInvocationRoutineOnCoroutineObject();
		}

		private static void CreateCoroutineObject() {
			_coroutineGameObject = new GameObject();
			// Keeps the host object, and with it the coroutine, alive across scene loads.
			GameObject.DontDestroyOnLoad(_coroutineGameObject);
		}
		
		private static void StartInvocationRoutineOnCoroutineObject() {
			MonoBehaviour scriptHost = _coroutineGameObject.AddComponent<InvocationHost>();
			scriptHost.StartCoroutine(WaitAndInvoke());
		}

		private static void InitializeQueuedActions() {
			_queuedActions = new Queue<Action>();
		}
		#endregion

		#region Actions
		private static IEnumerator WaitAndInvoke() {
			while(true) {
				if(ActionsAreQueued()) {
					InvokeQueuedActions();
				}
				// Yielding null resumes on the next frame, so the queue is drained at most once
				// per frame.
				yield return null;
			}
		}

		private static bool ActionsAreQueued() {
			bool actionsAreQueued = false;
			lock(_queuedActions) {
				actionsAreQueued = (_queuedActions.Count > 0);
			}
			return actionsAreQueued;
		}

		private static void InvokeQueuedActions() {
			Queue<Action> queueOfActionsToInvoke;
			
			// Emptying into a fresh queue under the lock lets the actions run outside it, so other
			// threads are not blocked while they run. Actions enqueued meanwhile wait for the next
			// frame.
			queueOfActionsToInvoke = MoveActionsToNewQueue();
			InvokeActions(queueOfActionsToInvoke);
		}

		private static Queue<Action> MoveActionsToNewQueue() {
			Queue<Action> newQueue = new Queue<Action>();
			
			lock(_queuedActions) {
				while(_queuedActions.Count > 0) {
					newQueue.Enqueue(_queuedActions.Dequeue());
				}
			}
			
			return newQueue;
		}
		
		private static void InvokeActions(IEnumerable<Action> actionsToInvoke) {
			if(actionsToInvoke != null) {
				foreach(var actionToInvoke in actionsToInvoke) {
					// An exception here is logged; the rest of this batch and the coroutine go on.
					try { actionToInvoke(); } catch(Exception exception) { Debug.LogException(exception); }
				}
			}
		}
		#endregion

		internal static void EnqueueActionToRunInMainUnityThread(Action action) {
			// A null action is dropped rather than queued.
			if(action != null) {
				lock(_queuedActions) {
					_queuedActions.Enqueue(action);
				}
			}
		}
	}
}
