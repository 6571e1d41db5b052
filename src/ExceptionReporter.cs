/*
 * Listens to every Unity log message and sends those whose type is in reportTypes as crash reports
 * through WebClient. Types in crashTypes are treated as fatal: the handler schedules a local
 * notification and quits the application. This happens after the report completes, or at once if
 * that type is not reported.
 */
using UnityEngine;
using TCG.Webservice;
using IXBERO.Core;
using IXBERO.Localization;

namespace TCG
{
	public sealed class ExceptionReporter : MonoBehaviourSingleton<ExceptionReporter>
	{
		public bool reportInEditorMode;

		public LogType[] reportTypes =
			new LogType[] { LogType.Assert, LogType.Error, LogType.Exception };

		public LogType[] crashTypes = new LogType[] { LogType.Exception };

		protected override void Awake ()
		{
			base.Awake ();
            Application.logMessageReceived += HandleLog;
		}

		protected override void OnDestroy ()
		{
			base.OnDestroy ();
			Application.logMessageReceived -= HandleLog;
		}

		public string crashNotificationKey = "notification.crashed";

		void HandleLog (string logString, string stackTrace, LogType type)
		{
			bool isCrash = System.Array.IndexOf(crashTypes, type) != -1;
			if (isCrash) {
				// Unhooks on the first crash so that logs raised while reporting and quitting are
				// not handled again.
				Application.logMessageReceived -= HandleLog;
			}

			if (System.Array.IndexOf (reportTypes, type) != -1) {
				if (type != LogType.Exception) {
					// For non-exception types, the current stack trace of this handler replaces
					// the one Unity passed in.
					stackTrace = System.Environment.StackTrace;
				}
				// Only crashes pass NotifyAndExit as the completion callback; plain errors are
				// reported and play goes on.
				WebClient.Instance.SendCrashReport (logString, stackTrace, isCrash, isCrash ? NotifyAndExit : (System.Action<WWWResult>)null);
			}
			else if (isCrash) {
				NotifyAndExit (null);
			}
		}

		void NotifyAndExit (WWWResult www)
		{
			IXBERO.Native2.NativeBindings.Instance.ScheduleLocalNotification(1, "notification.crashed".Key().Translate(), string.Empty, true, false, 0);
			Application.Quit();
		}

	}
}
