/*
 * Turns a finished Parse task into success or failure callbacks, retrying when the server reports
 * rate limiting. A caller creates a WithResult or WithoutResult delegate holding the callbacks,
 * then passes the completed task and an optional retry method to HandleComplete. When a failed
 * task's exceptions include RequestLimitExceeded, the delegate waits with exponential back-off on
 * a background task and hands itself back to the retry method. Any other failure runs the failure
 * callback.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Parse;
using UnityEngine;

namespace ValraNix
{
	internal abstract class ParseTaskDelegate<T>
	{
		protected const float BASE_NUMERATOR_FOR_BACK_OFF = 2f;
		protected const float DENOMINATOR_FOR_BACK_OFF = 2f;
		protected const float MILLISECONDS_IN_SECOND = 1000f;
		/// <summary>
		/// Lives on the instance across HandleComplete calls, so each retry through the same
		/// delegate lengthens the next wait.
		/// </summary>
		protected int _numberOfAttempts;

		private readonly HashSet<int> RETRY_ERROR_CODES = new HashSet<int>
		{
			(int)ParseException.ErrorCode.RequestLimitExceeded
		};

		protected Task<T> _task;
		protected Action<ParseTaskDelegate<T>> _retryMethod;
		protected Action _failureCallback;

		protected abstract void HandleSuccess();

		internal void HandleComplete(Task<T> task, Action<ParseTaskDelegate<T>> retryMethod = null)
		{
			_task = task;
			_retryMethod = retryMethod;
			CheckSuccess();
		}

		protected void CheckSuccess()
		{
			if (_task.WasSuccessful())
			{
				HandleSuccess();
			}
			else
			{
				HandleFailure();
			}
		}

		protected void HandleFailure()
		{
			if (ShouldRetry())
			{
				WaitAndRetry();
			}
			else
			{
				HandleError();
			}
		}

		protected bool ShouldRetry()
		{
			// A canceled task can have no exception; it then counts as a plain, non-retryable
			// failure.
			if (_task.Exception == null)
			{
				return false;
			}
			foreach (var exception in _task.Exception.InnerExceptions)
			{
				// A non-Parse exception arrives here as null, and reading its Code throws inside
				// the try, so it counts as non-retryable. One matching inner exception is enough
				// to retry.
				if (ParseExceptionMeetsRetryCriteria(exception as ParseException))
				{
					return true;
				}
			}
			return false;
		}

		private bool ParseExceptionMeetsRetryCriteria(ParseException parseException)
		{
			try
			{
				Debug.Log(parseException.Code + " " + parseException.Data);
				return RETRY_ERROR_CODES.Contains((int)parseException.Code);
			}
			catch
			{
				return false;
			}
		}

		protected void WaitAndRetry()
		{
			Task.Run(() =>
			{
				// Blocks a thread-pool thread for the back-off period, not the thread that called
				// HandleComplete.
				Thread.Sleep(CalculateBackoffTimeInMilliseconds());
				Retry();
			});
		}

		protected int CalculateBackoffTimeInMilliseconds()
		{
			// Gives 2^n / 2 seconds: 500 ms before the first retry (n = 0), then 1000 ms, then
			// 2000 ms, doubling each time.
			return (int)(Mathf.Pow(BASE_NUMERATOR_FOR_BACK_OFF, _numberOfAttempts) / DENOMINATOR_FOR_BACK_OFF * MILLISECONDS_IN_SECOND);
		}

		protected void Retry()
		{
			_numberOfAttempts++;
			// The retry method receives this same delegate, now carrying the incremented attempt
			// count.
			_retryMethod.SafeInvoke(this);
		}

		protected void HandleError()
		{
			_failureCallback.SafeInvoke();
		}
	}

	internal class ParseTaskDelegateWithoutResult<T> :  ParseTaskDelegate<T>
	{
		protected Action _successCallback;

		protected ParseTaskDelegateWithoutResult() { }

		internal static ParseTaskDelegateWithoutResult<T> Create(Action successCallback, Action failureCallback = null)
		{
			return new ParseTaskDelegateWithoutResult<T>
			{
				_successCallback = successCallback,
				_failureCallback = failureCallback
			};
		}

		protected override void HandleSuccess()
		{
			_successCallback.SafeInvoke();
		}
	}

	internal class ParseTaskDelegateWithResult<T> : ParseTaskDelegate<T>
	{
		protected Action<T> _successCallback;

		protected ParseTaskDelegateWithResult () { }

		public static ParseTaskDelegateWithResult<T> Create(Action<T> successCallback, Action failureCallback = null)
		{
			return new ParseTaskDelegateWithResult<T>
			{
				_successCallback = successCallback,
				_failureCallback = failureCallback
			};
		}
		
		protected override void HandleSuccess()
		{
			// Result is read only after WasSuccessful has confirmed the task completed without
			// fault or cancellation.
			_successCallback.SafeInvoke(_task.Result);
		}
	}
}
