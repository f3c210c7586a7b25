/*
 * Holds one process-wide EventManager that turns progress counts, update steps and results into
 * UpdateControlEventArgs and hands them to the single Notify event. The static helpers change the
 * shared counters on that instance, so SetMaxProgress must come before progress is raised.
 * EnableEvent can silence every notification without detaching handlers.
 */
using System;


namespace Talretec.Update.Control
{
	internal class EventManager
	{
		#region Instance
		static EventManager m_this = new EventManager();
		public static EventManager GetInstance() {
			return m_this;
		}
		#endregion //Instance
		#region Public member
		/// <summary>
		/// Also resets the count, so a new progress run starts at zero.
		/// </summary>
		public static void SetMaxProgress(int max) {
			m_this.m_maxProgress = max;
			m_this.m_currentProgress = 0;
		}

		/// <summary>
		/// With raise set, the count is rebuilt from zero through RaiseNotifyProgress, so it is
		/// clamped to the maximum and a Progress event fires. Otherwise the count is stored
		/// unclamped and nothing fires.
		/// </summary>
		public static void SetCurrentProgress(int current, bool raise) {
			if (raise == false) {
				m_this.m_currentProgress = current;
				return;
			}
			m_this.m_currentProgress = 0;
			RaiseNotifyProgress(current);
		}

		public static void RaiseNotifyProgress() {
			RaiseNotifyProgress(1);
		}
		/// <summary>
		/// Value is the clamped fraction done: with max 200, adding 50 twice gives 100 and 0.5, and
		/// any overshoot reports 1.0. A max of zero yields a NaN or infinite double, because the
		/// division is floating point.
		/// </summary>
		public static void RaiseNotifyProgress(int add) {
			UpdateControlEventArgs e = new UpdateControlEventArgs();
			m_this.m_currentProgress+=add;
			if (m_this.m_maxProgress < m_this.m_currentProgress) {
				m_this.m_currentProgress = m_this.m_maxProgress;
			}

			e.Result = UpdateServerResult.OK;
			e.State = UpdateControlEventArgs.States.Progress;
			e.Value = (1.0*m_this.m_currentProgress)/m_this.m_maxProgress;
			m_this.RaiseNotifyEvent(e);
		}
		
		public static void RaiseNotifyNextStep(Talretec.Update.DoUpdateStep step) {
			UpdateControlEventArgs e = new UpdateControlEventArgs();

			e.Result = UpdateServerResult.OK;
			e.State = UpdateControlEventArgs.States.Step;
			e.Value = step;
			m_this.RaiseNotifyEvent(e);
		}

		public static void RaiseNotifyExecuteProcessId(int processId) {
			UpdateControlEventArgs e = new UpdateControlEventArgs();

			e.Result = UpdateServerResult.OK;
			e.State = UpdateControlEventArgs.States.Step;
			e.Value = processId;
			m_this.RaiseNotifyEvent(e);
		}
		#endregion //Public member

		#region Public
		private bool m_enable = true;
		public void EnableEvent(bool enable) {
			m_enable = enable;
		}
		public bool IsEnableEvent() {
			return m_enable;
		}
		public delegate void Event_Notify(UpdateControlEventArgs e);
		public event Event_Notify Notify;

		/// <summary>
		/// Returns false when nobody subscribed or events are disabled.
		/// </summary>
		public bool RaiseNotifyEvent(UpdateControlEventArgs e) {
			if (Notify != null &&
				m_enable == true) {
				Notify(e);
				return true;
			}
			return false;
		}
		public bool RaiseNotifyEvent(UpdateServerResult result, UpdateControlEventArgs.States state) {
			UpdateControlEventArgs e = new UpdateControlEventArgs();
			e.Result = result;
			e.State = state;
			return RaiseNotifyEvent(e);
		}
		public bool RaiseNotifyEvent(UpdateServerResult result, UpdateControlEventArgs.States state, bool userEvent) {
			UpdateControlEventArgs e = new UpdateControlEventArgs();
			e.Result = result;
			e.State = state;
			e.UserEvent = userEvent;
			return RaiseNotifyEvent(e);
		}
		#endregion //Public

		#region Private Region
		private EventManager() {

		}

		int m_maxProgress;
		int m_currentProgress;
		#endregion //Private

	}
}//namespace Talretec.Update.Control
