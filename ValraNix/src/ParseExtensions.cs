using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Parse;
using UnityEngine;

namespace ValraNix
{
	internal static class ParseExtensions {
		/// <summary>
		/// Matches on ObjectId alone. Two unsaved objects with null ids therefore match.
		/// </summary>
		internal static bool ContainsParseObject<T> (this List<T> list, T parseObject) where T : ParseObject
		{
			return  list.Exists(element => element.ObjectId == parseObject.ObjectId);
		}

		internal static bool EqualsParseObject (this ParseObject self, ParseObject other) {
			return self.ObjectId == other.ObjectId;
		}

		/// <summary>
		/// Appends only objects whose ObjectId is not already present. Existing entries are kept.
		/// The same list is mutated and returned.
		/// </summary>
		internal static List<T> UpdateParseObjectList<T>(this List<T> originalList, IEnumerable<T> objectsToAdd) where T : ParseObject
		{		
			foreach (var objectToAdd in objectsToAdd) 
			{
				if (!originalList.ContainsParseObject(objectToAdd))
				{
					originalList.Add(objectToAdd);
				}
			}
			return originalList;
		}

		internal static List<T> AddOrReplaceParseObjectToList<T>(this List<T> originalList, T objectToAdd)  where T : ParseObject
		{
			if (!originalList.ContainsParseObject(objectToAdd))
			{
				originalList.Add(objectToAdd);
			}
			else
			{
				// Removes every entry with this ObjectId, so duplicates collapse into one. The
				// replacement is then appended at the end.
				originalList.RemoveAll(n => n.ObjectId == objectToAdd.ObjectId);
				originalList.Add(objectToAdd);
			}

			return originalList;
		}

		// Extension method to see if a task was successfully completed
		internal static bool WasSuccessful<T>(Task<T> task)
		{
			return WasSuccessful(task as Task); // Call our other extension method
		}

		// Extension method to see if a task was successfully completed
		// (not if canceled or abandoned by throwing an exception)
		internal static bool WasSuccessful(this Task task)
		{
			bool result;
			try
			{
				// Faulted and canceled tasks also report IsCompleted, so both are excluded
				// explicitly.
				result = task.IsCompleted && !(task.IsFaulted || task.IsCanceled);
			}
			catch (Exception exception)
			{
				Debug.LogError(exception.Message);
				result = false;
			}
			
			return result;
		}
	}
}
