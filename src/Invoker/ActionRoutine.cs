/*
 * Coroutine bodies that call an action after a delay in seconds, on the next frame, or repeatedly;
 * nothing runs until a Unity coroutine host starts them.
 */
namespace Invoker
{
	using System;
	using System.Collections;

	using UnityEngine;

	public static class ActionRoutine
	{
		#region Public methods

		public static IEnumerator InvokeAction(Action method, float time)
		{
			yield return new WaitForSeconds(time);
			method();
		}

		public static IEnumerator InvokeActionNextFrame(Action method)
		{
			yield return null;
			method();
		}

		public static IEnumerator InvokeActionRepeating(Action method, float repeatRate)
		{
			// The first call also waits repeatRate, so a rate of 2 calls the action at 2, 4, 6
			// seconds and so on.
			return InvokeActionRepeating(method, repeatRate, repeatRate);
		}

		public static IEnumerator InvokeActionRepeating(Action method, float time, float repeatRate)
		{
			yield return new WaitForSeconds(time);
			// Never ends on its own; it stops only when its host stops it.
			while (true)
			{
				method();
				yield return new WaitForSeconds(repeatRate);
			}
		}

		#endregion Public methods
	}
}
