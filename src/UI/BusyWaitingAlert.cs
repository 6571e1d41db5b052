/*
 * An alert the user cannot dismiss; HideAfter runs the given coroutine on this component and hides
 * the alert when it finishes.
 */
using System.Collections;
using IXBERO.AlertSystem;

namespace TCG.UI
{
	public class BusyWaitingAlert : Alert
	{
		public BusyWaitingAlert()
		{
		}

		public override bool Cancellable
		{
			get
			{
				return false;
			}
		}

		public void HideAfter(IEnumerator enumerator)
		{
			this.StartCoroutine(this.Run(enumerator));
		}

		private IEnumerator Run(IEnumerator enumerator)
		{
			yield return enumerator;
			this.Hide();
		}
	}
}
