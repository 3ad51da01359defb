/*
 * Sends usage events to the Firebase analytics service for sessions, local PIN changes, leave
 * requests, payslips, inbox actions and page activations. Each method fills its event parameters
 * through a builder callback. These parameters include counts, attachment presence and online
 * status, read from the data store, the connection status service and the session service. Every
 * method swallows all exceptions and returns early on null input or a missing record. As a result,
 * analytics never interrupts the caller, but an event can be dropped without notice.
 */
namespace MivoTro.Services
{
	using System;
	using System.Linq;
	using ExtensionMethods;
	using Interfaces;
	using Models;

	public class AnalyticEvents : IAnalyticEvents
	{
		/// <summary>
		/// The data store, connection status and active session are read each time an event is
		/// logged, not cached at construction.
		/// </summary>
		private readonly IFirebaseAnalyticService _analytic;
		private readonly IDataStore _dataStore;
		private readonly IServerConnectionStatusService _serverConnection;
		private readonly ISessionService _sessionService;

		public AnalyticEvents(IFirebaseAnalyticService analytic, IDataStore dataStore,
			IServerConnectionStatusService serverConnection, ISessionService sessionService)
		{
			_analytic = analytic;
			_dataStore = dataStore;
			_serverConnection = serverConnection;
			_sessionService = sessionService;
		}

		/// <summary>
		/// Logs nothing when the info is null. SessionCount is read inside the callback, so it
		/// reflects the store at the moment the callback runs.
		/// </summary>
		public void RegisterSession(ISessionRegistrationInfo registrationInfo)
		{
			try
			{
				if (registrationInfo == null) return;

				_analytic.LogEvent("Session_registered", paramBuilder =>
				{
					paramBuilder
						.AddParam("ServiceProvider", registrationInfo.Provider)
						.AddParam("SessionCount", _dataStore.GetAllSessionCount());
				});
			}
			catch
			{
				/* ignored */
			}
		}

		/// <summary>
		/// The bootstrapper's SessionChanged handler calls this, passing a previousProvider that
		/// has gone through NullToEmpty.
		/// </summary>
		public void ChangeSession(string currentProvider, string previousProvider)
		{
			try
			{
				_analytic.LogEvent("Session_changed", paramBuilder =>
				{
					paramBuilder
						.AddParam("CurrentProvider", currentProvider)
						.AddParam("PreviousProvider", previousProvider)
						.AddParam("SessionCount", _dataStore.GetAllSessionCount());
				});
			}
			catch
			{
				/* ignored */
			}
		}

		public void RemoveSession(string providerName)
		{
			try
			{
				_analytic.LogEvent("Session_removed", paramBuilder =>
				{
					paramBuilder
						.AddParam("ServiceProvider", providerName)
						.AddParam("SessionCount", _dataStore.GetAllSessionCount());
				});
			}
			catch
			{
				/* ignored */
			}
		}

		/// <summary>
		/// The event is attributed to the active session's provider. With no active session, or a
		/// null provider, nothing is logged.
		/// </summary>
		public void LocalPinSet()
		{
			try
			{
				var providerName = _sessionService.ActiveSession?.Provider;

				if (providerName == null) return;

				_analytic.LogEvent("LocalPin_set", paramBuilder =>
				{
					paramBuilder
						.AddParam("ServiceProvider", providerName)
						.AddParam("SessionCount", _dataStore.GetAllSessionCount());
				});
			}
			catch
			{
				/* ignored */
			}
		}

		/// <summary>
		/// Same guard as LocalPinSet: no active session provider means no event.
		/// </summary>
		public void LocalPinRemove()
		{
			try
			{
				var providerName = _sessionService.ActiveSession?.Provider;
				
				if (providerName == null) return;

				_analytic.LogEvent("LocalPin_removed", paramBuilder =>
				{
					paramBuilder
						.AddParam("ServiceProvider", providerName)
						.AddParam("SessionCount", _dataStore.GetAllSessionCount());
				});
			}
			catch
			{
				/* ignored */
			}
		}

		/// <summary>
		/// HasAttachment is true when the data store holds at least one attachment for leave.Id.
		/// OnlineStatus is the text returned by the connection status's ToString.
		/// </summary>
		public void LeaveApplication(LeaveApplication leave, bool isResubmit)
		{
			try
			{
				if (leave == null) return;

				_analytic.LogEvent("Leave_applied", paramBuilder =>
				{
					paramBuilder
						.AddParam("Type", leave.Description)
						.AddParam("HasAttachment", _dataStore.GetLeaveAttachments(leave.Id).Any())
						.AddParam("IsResubmit", isResubmit)
						.AddParam("OnlineStatus", _serverConnection.Status.ToString());
				});
			}
			catch
			{
				/* ignored */
			}
		}

		/// <summary>
		/// Unlike LeaveApplication, this sends no attachment or resubmit flag, only type and online
		/// status.
		/// </summary>
		public void LeaveCancellation(LeaveApplication leave)
		{
			try
			{
				if (leave == null) return;

				_analytic.LogEvent("Leave_cancelled", paramBuilder =>
				{
					paramBuilder
						.AddParam("Type", leave.Description)
						.AddParam("OnlineStatus", _serverConnection.Status.ToString());
				});
			}
			catch
			{
				/* ignored */
			}
		}

		/// <summary>
		/// nameof makes the first argument the literal text "PayslipViewRange", so renaming the
		/// method changes what is logged.
		/// </summary>
		public void PayslipViewRange(string viewedRangeChoice)
		{
			try
			{
				_analytic.LogSelectContent(nameof(PayslipViewRange), viewedRangeChoice);
			}
			catch
			{
				/* ignored */
			}
		}

		/// <summary>
		/// The payslip is looked up by id; an id with no stored payslip logs nothing. Period is
		/// added through AddDateParam rather than AddParam.
		/// </summary>
		public void PayslipDownload(int payslipId)
		{
			try
			{
				var payslip = _dataStore.GetEmployeePayslip(payslipId);

				if (payslip == null) return;

				_analytic.LogEvent("Payslip_downloaded", paramBuilder =>
				{
					paramBuilder
						.AddParam("Type", payslip.PayslipType)
						.AddParam("PayRun", payslip.PayRun)
						.AddDateParam("Period", payslip.Period);
				});
			}
			catch
			{
				/* ignored */
			}
		}

		/// <summary>
		/// Same lookup and parameters as PayslipDownload, under a different event name.
		/// </summary>
		public void PayslipDelete(int payslipId)
		{
			try
			{
				var payslip = _dataStore.GetEmployeePayslip(payslipId);

				if (payslip == null) return;

				_analytic.LogEvent("Payslip_deleted", paramBuilder =>
				{
					paramBuilder
						.AddParam("Type", payslip.PayslipType)
						.AddParam("PayRun", payslip.PayRun)
						.AddDateParam("Period", payslip.Period);
				});
			}
			catch
			{
				/* ignored */
			}
		}

		/// <summary>
		/// Same lookup and parameters again, logged as a view event.
		/// </summary>
		public void PayslipView(int payslipId)
		{
			try
			{
				var payslip = _dataStore.GetEmployeePayslip(payslipId);

				if (payslip == null) return;

				_analytic.LogEvent("Payslip_viewed", paramBuilder =>
				{
					paramBuilder
						.AddParam("Type", payslip.PayslipType)
						.AddParam("PayRun", payslip.PayRun)
						.AddDateParam("Period", payslip.Period);
				});
			}
			catch
			{
				/* ignored */
			}
		}

		/// <summary>
		/// ItemCount is added by a callback on top of the method name and the action choice, for
		/// example an action on 3 items sends ItemCount 3.
		/// </summary>
		public void InboxAppliedLeave(string actionChoice, int itemCount)
		{
			try
			{
				_analytic.LogSelectContent(nameof(InboxAppliedLeave), actionChoice, paramBuilder =>
				{
					paramBuilder.AddParam("ItemCount", itemCount);
				});
			}
			catch
			{
				/* ignored */
			}
		}

		public void InboxAppliedLeaveDetails(string actionChoice)
		{
			try
			{
				_analytic.LogSelectContent(nameof(InboxAppliedLeaveDetails), actionChoice);
			}
			catch
			{
				/* ignored */
			}
		}

		public void InboxCancelledLeave(string actionChoice, int itemCount)
		{
			try
			{
				_analytic.LogSelectContent(nameof(InboxCancelledLeave), actionChoice, paramBuilder =>
				{
					paramBuilder.AddParam("ItemCount", itemCount);
				});
			}
			catch
			{
				/* ignored */
			}
		}

		public void InboxCancelledLeaveDetails(string actionChoice)
		{
			try
			{
				_analytic.LogSelectContent(nameof(InboxCancelledLeaveDetails), actionChoice);
			}
			catch
			{
				/* ignored */
			}
		}

		/// <summary>
		/// Here the page name itself is the first argument and the second is empty, unlike the
		/// other select-content calls, which pass nameof.
		/// </summary>
		public void ActivatePage(string pageName)
		{
			try
			{
				_analytic.LogSelectContent(pageName, string.Empty);
			}
			catch
			{
				/* ignored */
			}
		}
	}
}
