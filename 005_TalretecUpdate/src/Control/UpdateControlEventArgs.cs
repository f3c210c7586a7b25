/*
 * Carries one update notification: its state, server result, optional message, and whether a user
 * caused it.
 */
using System;

namespace Talretec.Update.Control
{
	public class UpdateControlEventArgs
	{
		public UpdateControlEventArgs() {
			UserEvent = false;
		}
		public enum States {
			Prepare = 0,
			Progress,
			Error,
			Step,
			Success,
			Abort,
			Terminate,
			DeltaFail,
			Download,
			SelfUpdate,
			OnlySelfUpdate,
			OnlyLicenseRequestQuick,
			OnlyNewConfigurationsExist,
			OnlyLicenseRequestForESign,
		}
		public States State { get; set; }
		public UpdateServerResult Result { get; set; }
		/// <summary>
		/// Holds the payload EventManager sets: a progress fraction as a double, a DoUpdateStep, or
		/// a process id.
		/// </summary>
		public object Value { get; set; }
		public string Message { get; set; }
		public bool UserEvent { get; set; }
	}

}//namespace Talretec.Update.Control
