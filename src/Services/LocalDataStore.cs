/*
 * Stores the app's local data in a SQLite database through sqlite-net, mostly scoped by session
 * id, and offers read, upsert and delete operations over it. Construction gets a connection from
 * the ISqLite source, migrates older table layouts, creates missing tables and prunes calendar,
 * leave and payslip rows outside a retention window. Most writes run in their own transaction on
 * the one shared connection and report failure through a false or 0 result rather than an
 * exception; the session delete and access-right save rethrow instead. Most upserts match an
 * incoming model to a stored row by a natural key, copy the stored Id onto the model and update,
 * or insert when nothing matches. Deleting a document record, directly or through an attachment,
 * leave or session, raises DocumentInfoDeleting before the row goes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using MivoTro.Constants;
using MivoTro.EventArguments;
using MivoTro.Interfaces;
using MivoTro.Models;
using MivoTro.Utility;
using SQLite;
using MivoTro.Enums;
using System.Collections;
using MivoTro.ExtensionMethods;

namespace MivoTro.Services
{
	/// <summary>
	/// Every member works on the single _database connection, so a transaction begun in one member
	/// also covers any calls made on that connection before it ends; PerformLeaveMaintenance
	/// depends on this when it calls DeleteLeaveApplication inside its own transaction.
	/// </summary>
	public class LocalDataStore : IDataStore
	{
		#region Database Extras

		/// <summary>
		/// Raised with a document id before that document record is deleted, by DeleteDocumentInfo
		/// and once per document by DeleteSessionInfo, so handlers can still read the record.
		/// Subscriptions are held by _documentInfoDeletingEvent rather than a plain delegate field.
		/// </summary>
		public event EventHandler<DataModelDeletedEventArgs<string>> DocumentInfoDeleting
		{
			add { _documentInfoDeletingEvent.Add(value); }
			remove { _documentInfoDeletingEvent.Remove(value); }
		}

		/// <summary>
		/// Holds the DocumentInfoDeleting handlers; the deletion paths that notify listeners call
		/// RaiseEvent on it.
		/// </summary>
		private WeakEvent<DataModelDeletedEventArgs<string>>.Source _documentInfoDeletingEvent = new WeakEvent<DataModelDeletedEventArgs<string>>.Source();

		/// <summary>
		/// The one connection used by every member; it is null after ReleaseConnection until
		/// InitializeDatabase runs again.
		/// </summary>
		SQLiteConnection _database;
		/// <summary>
		/// Kept so InitializeDatabase can open a fresh connection after the previous one has been
		/// closed.
		/// </summary>
		ISqLite _sqlLite;

		#endregion

		/// <summary>
		/// Opens a connection to the database and creates the tables in the database if they don't exist
		/// </summary>
		public LocalDataStore(ISqLite sqlLite)
		{
			_sqlLite = sqlLite;
			// Initialisation runs synchronously here, so migrations and maintenance have finished
			// before the store is used.
			InitializeDatabase();
		}

		private static Object _padlock = new Object();

        /// <summary>
        /// Can be called again to reopen the database, because any existing connection is closed
        /// and disposed first. The order matters: TryUpdateDatabase decides whether a migration is
        /// due by checking whether the AccessRight and LeaveAttachment tables exist, so it must run
        /// before CreateLocalTables creates them, and maintenance runs last on the current schema.
        /// </summary>
        public void InitializeDatabase ()
        {
            if (_database != null)
            {
                _database.Close();
                _database.Dispose();
                _database = null;
            }
            // Create the connection to the database. 
            _database = _sqlLite.GetConnection();
			TryUpdateDatabase();
            // Check to see if the correct tables already exist in the database
            // If they do then the database has already been initialized, otherwise create them
            CreateLocalTables();

			// Perform the initial maintainence tasks
			var oldDate = DateTime.Now.AddYears(GlobalConstant.DATA_RETENTION_PREVIOUS_YEARS);
			// Both bounds are the current time plus a number of years taken from GlobalConstant;
			// calendar and payslip rows outside the range, and finished leave ending before the
			// first bound, are pruned.
			var newDate = DateTime.Now.AddYears(GlobalConstant.DATA_RETENTION_UPCOMING_YEARS);
			// Each maintenance step has its own transaction and returns false instead of throwing,
			// so a failure in one does not stop the others or the constructor.
			PerformCalendarMaintenance(oldDate, newDate);
			PerformLeaveMaintenance(oldDate, newDate);
			PerformPayslipMaintenance(oldDate, newDate);
		}

        /// <summary>
        /// sqlite-net creates a table that is missing and adds columns missing from an existing
        /// one, so this can run on every start-up; CreateFlags.None keeps the default mapping.
        /// </summary>
        public void CreateLocalTables()
        {
            _database.CreateTable<AccessRight>(CreateFlags.None);
            _database.CreateTable<LeaveType>(CreateFlags.None);
            _database.CreateTable<LeaveReason>(CreateFlags.None);
			_database.CreateTable<AllowAttachDocument>(CreateFlags.None);
            _database.CreateTable<UserCalendar>(CreateFlags.None);
            _database.CreateTable<LeaveApplication>(CreateFlags.None);
            _database.CreateTable<LeaveAttachment>(CreateFlags.None);
            _database.CreateTable<LeaveException>(CreateFlags.None);
            _database.CreateTable<Payslip>(CreateFlags.None);
            _database.CreateTable<Preferences>(CreateFlags.None);
            _database.CreateTable<DeviceRegistration>(CreateFlags.None);
            _database.CreateTable<UserContactDetails>(CreateFlags.None);
            _database.CreateTable<UserPersonalDetails>(CreateFlags.None);
            _database.CreateTable<DocumentRecord>(CreateFlags.None);
            _database.CreateTable<SessionInfo>(CreateFlags.None);
            _database.CreateTable<EmployeeOccupationInfo>(CreateFlags.None);
            _database.CreateTable<EmployeePhoto>(CreateFlags.None);
            _database.CreateTable<InboxLeave>(CreateFlags.None);
            _database.CreateTable<InboxCancelledLeave>(CreateFlags.None);
            _database.CreateTable<InboxLeaveAttachment>(CreateFlags.None);
        }

		/// <summary>
		/// Migrates two older layouts in place, each inside its own transaction that is rolled back
		/// on any error, leaving the old data as it was. A failed migration is not reported;
		/// CreateLocalTables then creates the new table empty.
		/// </summary>
		private void TryUpdateDatabase()
		{
			// Move the old access rights into the general access rights table if needed
			if (_database.IsTableExist<UserAccessRight>() && !_database.IsTableExist<AccessRight>())
			{
				var database = _database;
				try
				{
					database.BeginTransaction();
					database.CreateTable<AccessRight>();

					// Each UserAccessRight row becomes two AccessRight rows, one for the Leave
					// module from CreateLeave and one for the Payslip module from ViewPayslip.
					var oldAccessRights = database.Table<UserAccessRight>();
					foreach (var oldAccessRight in oldAccessRights)
					{
						database.Insert(new AccessRight
						{
							SessionId = oldAccessRight.SessionId,
							ModuleName = "Leave",
							Access = ConvertOldVipAccessRightsToGeneralAccessRights(oldAccessRight.CreateLeave)
						});
						database.Insert(new AccessRight
						{
							SessionId = oldAccessRight.SessionId,
							ModuleName = "Payslip",
							Access = ConvertOldVipAccessRightsToGeneralAccessRights(oldAccessRight.ViewPayslip)
						});
					}

					// The drop is inside the transaction, so a rollback restores the old table
					// along with removing any AccessRight rows already written.
					database.DropTable<UserAccessRight>();
					database.Commit();
				}
				catch
				{
					database.Rollback();
				}
			}

			// Update the leave attachment structures if needed
			if (!_database.IsTableExist<LeaveAttachment>())
			{
				// The old layout is recognised by LeaveApplication still having both the
				// AttachmentId and AttachmentSent columns; its rows are then read through the
				// LeaveApplicationOld model, which carries those two values.
				var leaveAppItems = _database.GetTableColumnNames<LeaveApplication>();
				if (leaveAppItems.Contains("AttachmentId") && leaveAppItems.Contains("AttachmentSent"))
				{
					try
					{
						_database.BeginTransaction();

						_database.CreateTable<LeaveAttachment>();
						foreach (var leave in _database.Table<LeaveApplicationOld>())
						{
							// Leaves without an attachment id, and leaves whose attachment id has
							// no DocumentRecord, get no LeaveAttachment row; for the rest the
							// document name is copied from the record found.
							if (leave.AttachmentId == null)
								continue;

							var doc = _database.Table<DocumentRecord>().FirstOrDefault(d => d.Id == leave.AttachmentId);
							if (doc == null)
								continue;

							_database.Insert(new LeaveAttachment
							{
								SessionId = leave.SessionId,
								LeaveApplicationId = leave.Id,
								DocumentId = leave.AttachmentId,
								AttachmentSent = leave.AttachmentSent,
								AttachmentDeleted = false,
								DocumentName = doc.Name,
							});
						}

						_database.Commit();
					}
					catch
					{
						_database.Rollback();
					}
				}
			}
		}

		/// <summary>
		/// Maps the old integer codes: 1 gives Full, 2 gives Read, and any other value, such as 0,
		/// gives None.
		/// </summary>
		private static AccessRightFlags ConvertOldVipAccessRightsToGeneralAccessRights(int accessRight)
		{
			switch (accessRight)
			{
				case 1:
					return AccessRightFlags.Full;
				case 2:
					return AccessRightFlags.Read;
				default:
					return AccessRightFlags.None;
			}
		}

        /// <summary>
        /// Closes and disposes the connection and clears the field; InitializeDatabase has to run
        /// again before other members can be used.
        /// </summary>
        public void ReleaseConnection() {
            if (_database != null)
            {
                _database.Close();
                _database.Dispose();
                _database = null;
            }
        }

        #region IDataStore implementation
        /// <summary>
        /// Inserts one model in its own transaction and returns what sqlite-net's Insert returns,
        /// the number of rows added; on any error the transaction is rolled back and 0 is returned,
        /// so callers see failure only through the result.
        /// </summary>
        public int InsertData<T> (T modelT) where T : class
		{
            int rowId = 0;
            try {
                _database.BeginTransaction ();
                rowId = _database.Insert (modelT);
                _database.Commit ();
            } catch (Exception ex) {
                _database.Rollback ();
            }
            return rowId;

		}


		/// <summary>
		/// Inserts the whole sequence atomically: either every item is added and the count
		/// returned, or the rollback leaves the table unchanged and 0 is returned. The true
		/// argument asks sqlite-net to run the batch in a transaction, which nests inside the one
		/// begun here.
		/// </summary>
		public int InsertData<T>(IEnumerable<T> modelT)  where T: class
		{
            int insertCount = 0;
            try {
                _database.BeginTransaction ();
                insertCount = _database.InsertAll (modelT, true);
                _database.Commit ();
            } catch (Exception ex) {
                _database.Rollback ();
            }
            return insertCount;
		}

        #region Weird Code

		/// <summary>
		/// Deletes every object in the sequence by its primary key in one transaction, returning
		/// false and deleting nothing if any delete throws. The items may be of different model
		/// types, since each goes through the non-generic Delete.
		/// </summary>
		public bool DeleteData(IEnumerable dataModels)
		{
			try
			{
				_database.BeginTransaction();
				foreach (var dataModel in dataModels)
					_database.Delete(dataModel);
				_database.Commit();
				return true;
			}
			catch (Exception)
			{
				_database.Rollback();
				return false;
			}
		}

		/// <summary>
		/// Single-object form of the delete above, with the same all-or-nothing result.
		/// </summary>
		public bool DeleteData(Object dataModel)
		{
			try
			{
				_database.BeginTransaction();
				_database.Delete(dataModel);
				_database.Commit();
				return true;
			}
			catch (Exception)
			{
				_database.Rollback();
				return false;
			}
		}
        #endregion

		/// <summary>
		/// Upserts reasons keyed by session, leave type and reason id in two phases. First each
		/// item is looked up on its own, with Task.Yield after each so the method returns to its
		/// caller after the first lookup and the rest of the loop continues as queued work; a match
		/// copies the stored Id onto the incoming model so UpdateAll targets that row. Then all
		/// updates and inserts are written in one transaction, and any error returns false.
		/// </summary>
		public async Task<bool> SaveLeaveReasonsAsync(IEnumerable<LeaveReason> reasonList)
		{
			try
			{
				var updateList = new List<LeaveReason>();
				var insertList = new List<LeaveReason>();
				foreach (var reason in reasonList)
				{
					var temp = _database.Table<LeaveReason>().Where(x => x.SessionId == reason.SessionId &&
					                                                     x.LeaveTypeId == reason.LeaveTypeId &&
					                                                     x.LeaveReasonId == reason.LeaveReasonId).FirstOrDefault();
					if (temp != null)
					{
						reason.Id = temp.Id;
						updateList.Add(reason);
					}
					else
					{
						insertList.Add(reason);
					}
					await Task.Yield();
				}

				_database.BeginTransaction();
				if (updateList.Count > 0)
					_database.UpdateAll(updateList);
				if (insertList.Count > 0)
					_database.InsertAll(insertList);
				_database.Commit();
				return true;
			}
			catch (Exception)
			{
				_database.Rollback();
				return false;
			}
		}

		/// <summary>
		/// Same two-phase upsert as SaveLeaveReasonsAsync, keyed by session and CalendarDayId.
		/// </summary>
		public async Task<bool> SaveCalendarEntriesAsync(IEnumerable<UserCalendar> calendarlist)
		{
			try
			{
				var updateList = new List<UserCalendar>();
				var insertList = new List<UserCalendar>();
				foreach (var cal in calendarlist)
				{
					var temp = _database.Table<UserCalendar>().Where(x => x.SessionId == cal.SessionId
					                                                      && x.CalendarDayId == cal.CalendarDayId)
					                    .FirstOrDefault();
					if (temp != null)
					{
						cal.Id = temp.Id;
						updateList.Add(cal);
					}
					else
					{
						insertList.Add(cal);
					}
					await Task.Yield();
				}

				_database.BeginTransaction();
				if (updateList.Count > 0)
					_database.UpdateAll(updateList);
				if (insertList.Count > 0)
					_database.InsertAll(insertList);
				_database.Commit();
				return true;
			}
			catch (Exception)
			{
				_database.Rollback();
				return false;
			}
		}

		/// <summary>
		/// Replaces the stored exceptions per session and reference number: rows matching any
		/// incoming pair are deleted, then the whole list is inserted, all in one transaction. A
		/// null or empty list returns true without touching the table. Example: two incoming items
		/// for reference R1 first clear every stored R1 row for that session, then both are
		/// inserted.
		/// </summary>
		public bool SaveLeaveApplicationException(IEnumerable<LeaveException> exceptionList)
		{
			try
			{
				if (exceptionList == null || !exceptionList.Any())
					return true;

				_database.BeginTransaction();

				foreach (var exMsg in exceptionList)
				{
					_database.Table<LeaveException>().Delete(x => x.SessionId == exMsg.SessionId && x.ReferenceNumber == exMsg.ReferenceNumber);
				}

				_database.InsertAll(exceptionList);
				_database.Commit();
				return true;
			}
			catch (Exception)
			{
				_database.Rollback();
				return false;
			}
		}

		/// <summary>
		/// Upserts by the record's string Id, which is required: a null Id throws
		/// ArgumentNullException and an empty one ArgumentException, both naming the documentRecord
		/// parameter. The existence check and the write share one transaction, and false is
		/// returned after a rollback.
		/// </summary>
		public bool SaveDocumentInfo(DocumentRecord documentRecord)
		{
			if (documentRecord.Id == null)
				throw new ArgumentNullException("documentRecord");
			if (documentRecord.Id.Length <= 0)
				throw new ArgumentException("String cannot be empty", "documentRecord");

			try
			{
				_database.BeginTransaction();
				if (_database.Table<DocumentRecord>().Any(d => d.Id == documentRecord.Id))
					_database.Update(documentRecord);
				else
					_database.Insert(documentRecord);
				_database.Commit();
				return true;
			}
			catch
			{
				_database.Rollback();
				return false;
			}
		}

		public DocumentRecord GetDocumentInfo(string documentId)
		{
			// Returns null when no record has that id.
			return _database.Table<DocumentRecord>().FirstOrDefault(d => d.Id == documentId);
		}

		/// <summary>
		/// The event is raised before the row is deleted so handlers can still load the record. An
		/// unknown id returns false and raises no event.
		/// </summary>
		public bool DeleteDocumentInfo(string documentId)
		{
			if (_database.Table<DocumentRecord>().Any(d => d.Id == documentId))
			{
				_documentInfoDeletingEvent.RaiseEvent(this, new DataModelDeletedEventArgs<string>(documentId));
				return _database.Delete<DocumentRecord>(documentId) > 0;
			}
			return false;
		}

		/// <summary>
		/// Upserts the session by its Id, which must not be null or whitespace or an
		/// ArgumentException is thrown. The result is true only when a new session was inserted; an
		/// update returns false, as does a rolled-back failure, so the value alone does not
		/// separate those two cases.
		/// </summary>
		public bool SaveSessionInfo(SessionInfo sessionInfo)
		{
			if (String.IsNullOrWhiteSpace(sessionInfo.Id))
				throw new ArgumentException("Invalid session ID", "sessionInfo");

			try
			{
				_database.BeginTransaction();
				var dbEntry = GetSessionInfo(sessionInfo.Id);
				if (dbEntry == null)
					_database.Insert(sessionInfo);
				else
					_database.Update(sessionInfo);
				_database.Commit();
				return dbEntry == null;
			}
			catch
			{
				_database.Rollback();
				return false;
			}
		}

		/// <summary>
		/// Every session row is loaded and copied into a BasicInfo holding only the id, provider,
		/// company name and user name.
		/// </summary>
		public IList<SessionInfo.BasicInfo> GetAllSessionBasicInfo()
		{
			return _database.Table<SessionInfo>()
				.Select(s => new SessionInfo.BasicInfo() {
					Id = s.Id,
					Provider = s.Provider,
					CompanyName = s.CompanyName,
					UserName = s.UserName,
				})
				.ToList();
		}

		public int GetAllSessionCount()
		{
			return _database.Table<SessionInfo>().Count();
		}

		public SessionInfo GetSessionInfo(string sessionId)
		{
			return _database.Table<SessionInfo>().FirstOrDefault(s => s.Id == sessionId);
		}

		/// <summary>
		/// Removes a session and everything stored under it in one transaction: rows of each
		/// session-scoped table, then its document records, then the SessionInfo row itself. Unlike
		/// most writers here it rethrows after rolling back. Returns true only when the session row
		/// existed.
		/// </summary>
		public bool DeleteSessionInfo(string sessionId, bool includeDependencies = true)
		{
			try
			{
				_database.BeginTransaction();
				_database.Table<AccessRight>().Delete(d => d.SessionId == sessionId);
				_database.Table<UserCalendar>().Delete(d => d.SessionId == sessionId);
				_database.Table<EmployeeOccupationInfo>().Delete(d => d.SessionId == sessionId);
				_database.Table<LeaveApplication>().Delete(d => d.SessionId == sessionId);
				_database.Table<LeaveAttachment>().Delete(d => d.SessionId == sessionId);
				_database.Table<LeaveException>().Delete(d => d.SessionId == sessionId);
				_database.Table<LeaveReason>().Delete(d => d.SessionId == sessionId);
				_database.Table<AllowAttachDocument>().Delete(d => d.SessionId == sessionId);
				_database.Table<LeaveType>().Delete(d => d.SessionId == sessionId);
				_database.Table<Payslip>().Delete(d => d.SessionId == sessionId);
				_database.Table<UserContactDetails>().Delete(d => d.SessionId == sessionId);
				_database.Table<UserPersonalDetails>().Delete(d => d.SessionId == sessionId);
				_database.Table<InboxLeave>().Delete(d => d.SessionId == sessionId);
				_database.Table<InboxCancelledLeave>().Delete(d => d.SessionId == sessionId);
				_database.Table<EmployeePhoto>().Delete(d => d.SessionId == sessionId);
				_database.Table<InboxLeaveAttachment>().Delete(d => d.SessionId == sessionId);

				// The ids are materialised with ToArray before the event is raised for each
				// document; a failing handler is ignored so one document cannot block the session
				// delete. The records are then removed in a single statement.
				foreach (var docId in _database.Table<DocumentRecord>().Where(d => d.SessionId == sessionId).ToArray().Select(d => d.Id))
				{
					try
					{
						_documentInfoDeletingEvent.RaiseEvent(this, new DataModelDeletedEventArgs<string>(docId));
					}
					catch
					{
					}
				}
				_database.Table<DocumentRecord>().Delete(d => d.SessionId == sessionId);
				var result = _database.Delete<SessionInfo>(sessionId) > 0;
				_database.Commit();
				return result;
			}
			catch
			{
				_database.Rollback();
				throw;
			}
		}

		/// <summary>
		/// Updates by primary key in its own transaction and returns false after a rollback. An
		/// Update that matches no row does not throw, so it still returns true.
		/// </summary>
		public bool UpdateData(Object dataModel)
		{
			var result = false;
			try
			{
				_database.BeginTransaction();
				_database.Update(dataModel);
				_database.Commit();
				result = true;
			}
			catch (Exception)
			{
				_database.Rollback();
			}
			return result;

		}

		public DeviceRegistration GetDeviceRegistration()
		{
			// Returns the first stored registration, or null when none exists.
			return _database.Table<DeviceRegistration>().FirstOrDefault();
		}

		/// <summary>
		/// Upserts by DeviceId and returns the row's Id: the stored Id on update, or the Id
		/// sqlite-net assigns on insert. The lookup runs before the transaction begins; errors are
		/// rolled back and not rethrown.
		/// </summary>
		public int SaveDeviceRegistration(DeviceRegistration deviceRegistration)
		{
			var response = 0;
			try
			{
				var temp = _database.Table<DeviceRegistration>()
									  .Where(x => x.DeviceId == deviceRegistration.DeviceId)
										.FirstOrDefault();
                _database.BeginTransaction();
				if (temp != null)
				{
					deviceRegistration.Id = temp.Id;
					response = temp.Id.Value;
					_database.Update(deviceRegistration);
				}
				else
				{
					_database.Insert(deviceRegistration);
					response = deviceRegistration.Id.Value;
				}
				_database.Commit();
            }
			catch
			{
                _database.Rollback();
			}
			return response;
		}

		/// <summary>
		/// Upserts personal details keyed by session and user id, returning the stored Id on update
		/// or the inserted row's Id; errors are rolled back and not rethrown.
		/// </summary>
		public int SaveEmployeeBasicInfo(UserPersonalDetails empBasicInfo)
		{
			var result = 0;
			try
			{
				var temp = _database.Table<UserPersonalDetails>()
									    .Where(x => x.SessionId == empBasicInfo.SessionId
                                                 && x.UserId == empBasicInfo.UserId)
									    .FirstOrDefault();
                
                _database.BeginTransaction();
				if (temp != null)
				{
					result = temp.Id;
					empBasicInfo.Id = temp.Id;
					_database.Update(empBasicInfo);
				}
				else
				{
                    _database.Insert(empBasicInfo);
                    result = empBasicInfo.Id;
				}
                _database.Commit();
                return result;
            }
            catch (Exception)
			{
                _database.Rollback();
                return result;
			}
		}

		/// <summary>
		/// Keeps one contact row per session: any stored row for the session is overwritten with
		/// the incoming model. The returned Id follows the same rule as SaveEmployeeBasicInfo.
		/// </summary>
		public int SaveEmployeeContactDetails(UserContactDetails contactDetails)
		{
			var result = 0;
			try
			{
				var temp = _database.Table<UserContactDetails>()
									.Where(x => x.SessionId == contactDetails.SessionId)
									.FirstOrDefault();
                _database.BeginTransaction();
				if (temp != null)
				{
					result = temp.Id;
					contactDetails.Id = temp.Id;
					_database.Update(contactDetails);
				}
				else
				{
                    _database.Insert(contactDetails);
                    result = contactDetails.Id;
				}
                _database.Commit();
                return result;
            }
            catch (Exception)
			{
                _database.Rollback();
                return result;
			}
		}

		/// <summary>
		/// Same one-row-per-session upsert as the contact details, applied to the photo.
		/// </summary>
		public int SaveEmployeePhoto(EmployeePhoto employeePhoto)
		{
			var result = 0;
			try
			{
				var temp = _database.Table<EmployeePhoto>()
									.Where(x => x.SessionId == employeePhoto.SessionId)
									.FirstOrDefault();
                _database.BeginTransaction();
				if (temp != null)
				{
					result = temp.Id;
					employeePhoto.Id = temp.Id;
					_database.Update(employeePhoto);
				}
				else
				{
                    _database.Insert(employeePhoto);
                    result = employeePhoto.Id;
				}
                _database.Commit();
                return result;
            }
            catch (Exception)
			{
                _database.Rollback();
                return result;
			}
		}

		public EmployeePhoto GetEmployeePhoto(string sessionId)
		{
			// Returns null when the session has no photo.
			return _database.Table<EmployeePhoto>().FirstOrDefault(x => x.SessionId == sessionId);
		}

		/// <summary>
		/// Single-item upsert keyed by session and LeaveTypeId. Id is nullable here, so .Value
		/// reads the stored or newly assigned key; that key is returned, or 0 when the error is
		/// caught before it is read.
		/// </summary>
		public int SaveLeaveTypeAndBalance(LeaveType leaveType)
		{
			var successId = 0;
			try
			{
				var result = _database.Table<LeaveType>()
					.Where(x => x.SessionId == leaveType.SessionId && x.LeaveTypeId == leaveType.LeaveTypeId)
					.FirstOrDefault();
                _database.BeginTransaction();
				if (result != null)
				{
					successId = result.Id.Value;
					leaveType.Id = result.Id;
					_database.Update(leaveType);
				}
				else
				{
                    _database.Insert(leaveType);
                    successId = leaveType.Id.Value;
				}
                _database.Commit();
            }
			catch (Exception)
			{
                _database.Rollback();
			}
			return successId;
		}

		/// <summary>
		/// Batch form of SaveLeaveTypeAndBalance, using the two-phase lookup-then-write pattern of
		/// SaveLeaveReasonsAsync.
		/// </summary>
		public async Task<bool> SaveLeaveTypesAndBalancesAsync(IEnumerable<LeaveType> leaveTypes)
		{
			try
			{
				var updateList = new List<LeaveType>();
				var insertList = new List<LeaveType>();
				foreach(var leaveType in leaveTypes)
				{
					var result = _database.Table<LeaveType>()
										.Where(x => x.SessionId == leaveType.SessionId && x.LeaveTypeId == leaveType.LeaveTypeId)
										.FirstOrDefault();
					if (result != null)
					{
						leaveType.Id = result.Id;
						updateList.Add(leaveType);
					}
					else
					{
						insertList.Add(leaveType);
					}
					await Task.Yield();
				}

				_database.BeginTransaction();
				if (updateList.Count > 0)
					_database.UpdateAll(updateList);
				if (insertList.Count > 0)
					_database.InsertAll(insertList);
				_database.Commit();
				return true;
			}
			catch
			{
				_database.Rollback();
				return false;
			}
		}

		public UserPersonalDetails GetEmployeeBasicInfo(string sessionId)
		{
			return _database.Table<UserPersonalDetails>().FirstOrDefault(x => x.SessionId == sessionId);
		}

		public UserContactDetails GetEmployeeContactDetails(string sessionId)
		{
			return _database.Table<UserContactDetails>().FirstOrDefault(x => x.SessionId == sessionId);
		}

		public LeaveAttachment GetLeaveAttachment(int attachmentId)
		{
			// Returns null when no attachment has that id.
			return _database.Table<LeaveAttachment>().FirstOrDefault(x => x.Id == attachmentId);
		}

		/// <summary>
		/// Changes only the sent flag, and only when it differs: the updated attachment is
		/// returned, while null means either that no such attachment exists or that the flag
		/// already had that value. The update runs outside an explicit transaction.
		/// </summary>
		public LeaveAttachment MarkLeaveAttachmentSent(int leaveAttachmentId, bool attachmentSent)
		{
			var leaveAttachment = _database.Table<LeaveAttachment>().FirstOrDefault(x => x.Id == leaveAttachmentId);
			if (leaveAttachment != null && leaveAttachment.AttachmentSent != attachmentSent)
			{
				leaveAttachment.AttachmentSent = attachmentSent;
				_database.Update(leaveAttachment);
				return leaveAttachment;
			}
			return null;
		}

		/// <summary>
		/// Returns a deferred sqlite-net query that runs each time it is enumerated, so it reflects
		/// the table at that moment.
		/// </summary>
		public IEnumerable<LeaveAttachment> GetLeaveAttachments(int leaveId)
		{
			return _database.Table<LeaveAttachment>().Where(d => d.LeaveApplicationId == leaveId);
		}

		/// <summary>
		/// Deletes the linked document record first through DeleteDocumentInfo, so
		/// DocumentInfoDeleting is raised, and ignores any error there; the attachment row is
		/// deleted even if that step failed or there was no document id.
		/// </summary>
		public void DeleteLeaveAttachment(int leaveAttachmentId)
		{
			var attachmentDetails = _database.Table<LeaveAttachment>().FirstOrDefault(d => d.Id == leaveAttachmentId);
			if (attachmentDetails != null && attachmentDetails.DocumentId.NotNullNorEmpty())
			{
				try
				{
					DeleteDocumentInfo(attachmentDetails.DocumentId);
				}
				catch { }
			}
			_database.Delete<LeaveAttachment>(leaveAttachmentId);
		}

		public IList<LeaveException> GetEmployeeLeaveException(string sessionId, string referenceNumber)
		{
			return _database.Table<LeaveException>().Where(x => x.SessionId == sessionId && x.ReferenceNumber == referenceNumber).ToList();
		}

		public LeaveType GetLeaveTypeAndBalancesByLeaveTypeId(string sessionId, int leaveTypeId)
		{
			return _database.Table<LeaveType>()
			                .Where(x => x.SessionId == sessionId && x.LeaveTypeId == leaveTypeId)
			                .FirstOrDefault();
		}

		public IList<LeaveType> GetEmployeeLeaveTypesWithBalances(string sessionId)
		{
			return _database.Table<LeaveType>().Where(x => x.SessionId == sessionId).ToList();
		}

		public IList<LeaveReason> GetLeaveReasonByLeaveType(string sessionId, int leaveTypeId)
		{
			return _database.Table<LeaveReason>()
			                .Where(x => x.SessionId == sessionId && x.LeaveTypeId == leaveTypeId)
			                .ToList();
		}

		public LeaveReason GetLeaveReasonById(string sessionId, int leaveTypeId, int leaveTypeReasonId)
		{
			return _database.Table<LeaveReason>()
			                .Where(x => x.SessionId == sessionId && x.LeaveTypeId == leaveTypeId && x.LeaveReasonId == leaveTypeReasonId)
			                .FirstOrDefault();
		}

		/// <summary>
		/// Marked obsolete with the error flag set, so any call is a compile-time error. The body
		/// reads the AllowAttachDocument table and gives false when no matching row exists.
		/// </summary>
		[Obsolete("Allow attachment flags has been merged into LeaveType model", true)]
		public bool GetCanAttachDocument(string sessionId, int employeeId, int leaveTypeId, bool isApplication)
		{
			return _database.Table<AllowAttachDocument>()
				.FirstOrDefault(x => x.SessionId == sessionId && x.EmployeeId == employeeId &&
								     x.LeaveTypeId == leaveTypeId && x.IsApplication == isApplication)
				?.CanAttach ?? false;
		}

		/// <summary>
		/// Also a compile-time error to call. Inserts a flag row for the session, employee, leave
		/// type and application kind, or updates CanAttach on the existing row.
		/// </summary>
		[Obsolete("Allow attachment flags has been merged into LeaveType model", true)]
		public void SetCanAttachDocument(string sessionId, int employeeId, int leaveTypeId, bool isApplication, bool canAttach)
		{
			var attachDocFlag = _database.Table<AllowAttachDocument>()
			                        .FirstOrDefault(x => x.SessionId == sessionId && x.EmployeeId == employeeId &&
			                                             x.LeaveTypeId == leaveTypeId && x.IsApplication == isApplication);
			if (attachDocFlag == null)
			{
				_database.Insert(new AllowAttachDocument
				{
					SessionId = sessionId,
					EmployeeId = employeeId,
					LeaveTypeId = leaveTypeId,
					IsApplication = isApplication,
					CanAttach = canAttach,
				});
				return;
			}
			attachDocFlag.CanAttach = canAttach;
			_database.Update(attachDocFlag);
		}

		public IList<UserCalendar> GetCalendarByUser(string sessionId)
		{
			return _database.Table<UserCalendar>().Where(x => x.SessionId == sessionId).ToList();
		}

		public IList<LeaveApplication> GetEmployeeLeaveHistoryForSync(string sessionId)
		{
			// Only applications in the ApplicationSuccess or ApplicationWarning state are
			// returned.
			return _database.Table<LeaveApplication>().Where(x => x.SessionId == sessionId && (x.State == LeaveStatus.ApplicationSuccess || x.State == LeaveStatus.ApplicationWarning)).ToList();
		}

		public IList<LeaveApplication> GetEmployeeLeaveHistoryAll(string sessionId)
		{
			return _database.Table<LeaveApplication>().Where(x => x.SessionId == sessionId).ToList();
		}

		public IList<LeaveApplication> GetEmployeeLeaveWorkingHistory(string sessionId)
		{
			// Returns applications flagged IsLocal; SaveLeaveApplicationAsync keeps this flag from
			// the stored row, so batch updates do not clear it.
			return _database.Table<LeaveApplication>().Where(x => x.SessionId == sessionId && x.IsLocal == true).ToList();
		}

		public IList<LeaveApplication> GetEmployeeCancelledLeave(string sessionId)
		{
			return _database.Table<LeaveApplication>().Where(x => x.SessionId == sessionId && x.State == LeaveStatus.Cancelled).ToList();
		}

		/// <summary>
		/// Obsolete without the error flag, so calls still compile, with a warning.
		/// </summary>
		[Obsolete("Use GetEmployeePayslip(int id)")]
		public Payslip GetEmployeePayslipByDbId(string sessionId, int id)
		{
			return _database.Table<Payslip>().Where(x => x.SessionId == sessionId && x.Id == id).FirstOrDefault();
		}

		public Payslip GetEmployeePayslip(int payslipId)
		{
			return _database.Table<Payslip>().FirstOrDefault(payslip => payslip.Id == payslipId);
		}

        public IEnumerable<Payslip> GetEmployeePayslips(string sessionId)
        {
            // Deferred query, run again on each enumeration.
            return _database.Table<Payslip>().Where(x => x.SessionId == sessionId);
        }

		/// <summary>
		/// Two-phase batch upsert keyed by session, PayslipID and PayslipType, so the same
		/// PayslipID with a different type is stored as a separate row.
		/// </summary>
		public async Task<bool> SaveEmployeePayslipsAsync(IEnumerable<Payslip> payslips)
		{
			try
			{
				var updateList = new List<Payslip>();
				var insertList = new List<Payslip>();
				foreach(var payslip in payslips)
				{
					var result = _database.Table<Payslip>()
										.Where(x => x.SessionId == payslip.SessionId && x.PayslipID == payslip.PayslipID && x.PayslipType == payslip.PayslipType)
										.FirstOrDefault();
					if (result != null)
					{
						payslip.Id = result.Id;
						updateList.Add(payslip);
					}
					else
					{
						insertList.Add(payslip);
					}
					await Task.Yield();
				}

				_database.BeginTransaction();
				if (updateList.Count > 0)
					_database.UpdateAll(updateList);
				if (insertList.Count > 0)
					_database.InsertAll(insertList);
				_database.Commit();
				return true;
			}
			catch
			{
				_database.Rollback();
				return false;
			}
		}

		/// <summary>
		/// Single payslip upsert with the same key as SaveEmployeePayslipsAsync, run without an
		/// explicit transaction. Returns 0 for a null payslip or on any error, otherwise the stored
		/// or newly inserted row's Id.
		/// </summary>
		public int SaveEmployeePayslip(Payslip payslip)
		{
			if (payslip == null)
				return 0;

			try
			{
				var result = 0;
				var temp = _database.Table<Payslip>()
					                    .Where(x => x.SessionId == payslip.SessionId && x.PayslipID == payslip.PayslipID && x.PayslipType == payslip.PayslipType)
					                    .FirstOrDefault();
				if (temp != null)
				{
					result = temp.Id;
					payslip.Id = temp.Id;
					_database.Update(payslip);
				}
				else
				{
					_database.Insert(payslip);
					result = payslip.Id;
				}
				return result;
			}
			catch
			{
				return 0;
			}

		}

		/// <summary>
		/// Compile-time error to call; it reads the old UserAccessRight table, which
		/// TryUpdateDatabase can drop.
		/// </summary>
		[Obsolete("Use GetAccessRights", true)]
		public int GetLeaveCreationAccessRight(string sessionId)
		{
			var userAccessRight = _database.Table<UserAccessRight>()
			                               .Where(x => x.SessionId == sessionId)
			                               .FirstOrDefault();
			if (userAccessRight != null)
				return userAccessRight.CreateLeave;
			return 0;
		}

		/// <summary>
		/// Returns null when the session has no row for the module, which differs from a stored
		/// AccessRightFlags.None.
		/// </summary>
		public AccessRightFlags? GetAccessRights(string sessionId, string moduleName)
		{
			return _database.Table<AccessRight>().FirstOrDefault(d => d.SessionId == sessionId && d.ModuleName == moduleName)?.Access;
		}

		/// <summary>
		/// Upserts one module's rights for a session with the lookup inside the transaction; errors
		/// are rolled back and then rethrown.
		/// </summary>
		public void SaveAccessRights(string sessionId, string moduleName, AccessRightFlags accessRights)
		{
			try
			{
				_database.BeginTransaction();

				var existing = _database.Table<AccessRight>().FirstOrDefault(d => d.SessionId == sessionId && d.ModuleName == moduleName);
				if (existing != null)
				{
					existing.Access = accessRights;
					_database.Update(existing);
				}
				else
				{
					_database.Insert(new AccessRight
					{
						SessionId = sessionId,
						ModuleName = moduleName,
						Access = accessRights,
					});
				}

				_database.Commit();
			}
			catch
			{
				_database.Rollback();
				throw;
			}
		}

		/// <summary>
		/// Compile-time error to call; reads ViewPayslip from the old UserAccessRight table and
		/// gives 0 when the session has no row.
		/// </summary>
		[Obsolete("Use GetAccessRights", true)]
		public int GetViewPayslipAccessRight(string sessionId)
		{
			var userAccessRight = _database.Table<UserAccessRight>()
			                               .Where(x => x.SessionId == sessionId)
			                               .FirstOrDefault();
			if (userAccessRight != null)
				return userAccessRight.ViewPayslip;
			return 0;
		}

		/// <summary>
		/// Compile-time error to call; returns the session's old UserAccessRight row or null.
		/// </summary>
		[Obsolete("Use GetAccessRights", true)]
		public UserAccessRight GetUserAccessRight(string sessionId)
		{
			return _database.Table<UserAccessRight>()
			                .Where(x => x.SessionId == sessionId)
			                .FirstOrDefault();
		}

		/// <summary>
		/// Compile-time error to call; upserts the old per-session UserAccessRight row and returns
		/// its Id, or 0 after a rolled-back failure.
		/// </summary>
		[Obsolete("Use GetAccessRights", true)]
		public int SaveUserAccessRight(UserAccessRight userAccessRight)
		{
			var result = 0;
			try
			{
				var temp = _database.Table<UserAccessRight>()
				    				.Where(x => x.SessionId == userAccessRight.SessionId)
				    				.FirstOrDefault();
				_database.BeginTransaction();
				if (temp != null)
				{
					userAccessRight.Id = temp.Id;
					_database.Update(userAccessRight);
					result = userAccessRight.Id;
				}
				else
				{
					_database.Insert(userAccessRight);
					result = userAccessRight.Id;
				}
				_database.Commit();
			}
			catch
			{
				_database.Rollback();
			}
			return result;
		}

		/// <summary>
		/// Upserts an application matched by session, reference number and Id. A non-null
		/// attachments argument replaces the application's attachment rows: existing ones are
		/// deleted without touching their document records, then each given attachment is stamped
		/// with the application's Id and session and inserted. A null argument leaves stored
		/// attachments as they are. Errors are rolled back and not rethrown.
		/// </summary>
		public int SaveLeaveApplication(LeaveApplication leaveApplication, IEnumerable<LeaveAttachment> attachments)
		{
			var result = 0;
			try
			{
				var temp = _database.Table<LeaveApplication>()
				                    .Where(x => x.SessionId == leaveApplication.SessionId &&
			                                    x.ReferenceNumber == leaveApplication.ReferenceNumber &&
				                                x.Id == leaveApplication.Id)
									.FirstOrDefault();
				_database.BeginTransaction();
				if (temp != null)
				{
					leaveApplication.Id = temp.Id;
					result = temp.Id;
					_database.Update(leaveApplication);
					if (attachments != null)
						_database.Table<LeaveAttachment>().Delete(d => d.LeaveApplicationId == result);
				}
				else
				{
					_database.Insert(leaveApplication);
					result = leaveApplication.Id;
				}
				if (attachments != null)
				{
					foreach (var attachment in attachments)
					{
						// Runs after Insert, so leaveApplication.Id already holds the key assigned
						// to a new row.
						attachment.LeaveApplicationId = leaveApplication.Id;
						attachment.SessionId = leaveApplication.SessionId;
					}
					_database.InsertAll(attachments);
				}
				_database.Commit();
			}
			catch
			{
				_database.Rollback();
			}
			return result;
		}

		/// <summary>
		/// Batch upsert keyed by session, reference number and LeaveTransactionID rather than Id.
		/// The stored IsLocal value is kept on update and new rows get IsLocal false, so only
		/// applications created on the device carry the flag.
		/// </summary>
		public async Task<bool> SaveLeaveApplicationAsync(IEnumerable<LeaveApplication> leaveApplications)
		{
			try
			{
				var updateList = new List<LeaveApplication>();
				var insertList = new List<LeaveApplication>();
				foreach (var leave in leaveApplications)
				{
					var temp = _database.Table<LeaveApplication>().FirstOrDefault(x => x.SessionId == leave.SessionId &&
						                                                                   x.ReferenceNumber == leave.ReferenceNumber &&
						                                                                   x.LeaveTransactionID == leave.LeaveTransactionID);
					if (temp != null)
					{
						leave.Id = temp.Id;
						leave.IsLocal = temp.IsLocal;
						updateList.Add(leave);
					}
					else
					{
						leave.IsLocal = false;
						insertList.Add(leave);
					}
					await Task.Yield();
				}

				_database.BeginTransaction();
				if (updateList.Count > 0)
					_database.UpdateAll(updateList);
				if (insertList.Count > 0)
					_database.InsertAll(insertList);
				_database.Commit();
				return true;
			}
			catch
			{
				_database.Rollback();
				return false;
			}
		}

		public IEnumerable<LeaveApplication> GetLeaveApplications(string sessionId)
		{
			// Deferred query, run again on each enumeration.
			return _database.Table<LeaveApplication>().Where(d => d.SessionId == sessionId);
		}

		public LeaveApplication GetLeaveApplication(int leaveId)
		{
			return _database.Table<LeaveApplication>().FirstOrDefault(d => d.Id == leaveId);
		}

		public LeaveApplication GetLeaveApplication(string sessionId, string referenceNumber, int leaveTransactionId)
		{
			return _database.Table<LeaveApplication>().Where(x => x.SessionId == sessionId &&
			                                                       x.ReferenceNumber == referenceNumber &&
			                                                       x.LeaveTransactionID == leaveTransactionId).FirstOrDefault();
		}

		/// <summary>
		/// Deletes each attachment of the leave through DeleteLeaveAttachment, which also removes
		/// linked document records, ignoring individual failures; then deletes the application and
		/// returns whether a row was removed.
		/// </summary>
		public bool DeleteLeaveApplication(int leaveId)
		{
			foreach (var leaveAttachmentId in _database.Table<LeaveAttachment>().Where(d => d.LeaveApplicationId == leaveId).Select(d => d.Id))
			{
				try
				{
					DeleteLeaveAttachment(leaveAttachmentId);
				}
				catch { }
			}
			return _database.Delete<LeaveApplication>(leaveId) > 0;
		}

		/// <summary>
		/// One occupation row per session, upserted like the contact details; returns the row Id.
		/// </summary>
		public int SaveEmployeeWorkHours(EmployeeOccupationInfo workHours)
		{
			var result = 0;
			try
			{
				var temp = _database.Table<EmployeeOccupationInfo>().Where(x => x.SessionId == workHours.SessionId).FirstOrDefault();
				_database.BeginTransaction();
				if (temp != null)
				{
					workHours.Id = temp.Id;
					result = temp.Id;
					_database.Update(workHours);
				}
				else
				{
					_database.Insert(workHours);
					result = workHours.Id;
				}
				_database.Commit();
			}
			catch
			{
				_database.Rollback();
			}
			return result;
		}

		public EmployeeOccupationInfo GetEmployeeWorkHours(string sessionId)
		{
			return _database.Table<EmployeeOccupationInfo>().Where(x => x.SessionId == sessionId).FirstOrDefault();
		}

		/// <summary>
		/// Prunes finished leave whose EndDate is before fromDate; applications in Draft,
		/// ApplicationError, Applying or Cancelling are kept whatever their dates. Each pruned
		/// application goes through DeleteLeaveApplication, so attachments and document records go
		/// with it, and its exceptions for the same session and reference are deleted too, all in
		/// one transaction. Example: a leave in ApplicationSuccess that ended a day before fromDate
		/// is removed; a draft from years earlier is not.
		/// </summary>
		public bool PerformLeaveMaintenance(DateTime fromDate, DateTime toDate)
		{
			try
			{
				var applications = _database.Table<LeaveApplication>()
				                            .Where(d => d.EndDate < fromDate
				                                        && d.State != LeaveStatus.Draft && d.State != LeaveStatus.ApplicationError && d.State != LeaveStatus.Applying && d.State != LeaveStatus.Cancelling)
				                            .ToList();

				_database.BeginTransaction();
				foreach (var leave in applications)
				{
					DeleteLeaveApplication(leave.Id);
					_database.Table<LeaveException>().Delete(d => d.SessionId == leave.SessionId && d.ReferenceNumber == leave.ReferenceNumber);
				}
				_database.Commit();
				return true;
			}
			catch
			{
				_database.Rollback();
			}
			return false;
		}

		/// <summary>
		/// Deletes calendar days before fromDate or after toDate in one statement; days falling
		/// exactly on either bound are kept.
		/// </summary>
		public bool PerformCalendarMaintenance(DateTime fromDate, DateTime toDate)
		{
			try
			{
				_database.BeginTransaction();
				_database.Table<UserCalendar>().Delete(d => d.Date < fromDate || d.Date > toDate);
				_database.Commit();
				return true;
			}
			catch
			{
				_database.Rollback();
			}
			return false;
		}

		/// <summary>
		/// Removes payslips outside the period window unless their document is Downloaded and still
		/// linked. Example: a payslip dated before fromDate with status Downloaded and a LocalDocId
		/// is kept with its document; with any other status both go. Documents are deleted first,
		/// outside the transaction and ignoring every error, and they bypass DeleteDocumentInfo, so
		/// DocumentInfoDeleting is not raised for them.
		/// </summary>
		public bool PerformPayslipMaintenance(DateTime fromDate, DateTime toDate)
		{
			try
			{
				// Remove the linked document records before the payslips are removed
				try
				{
					foreach (var docId in (_database.Table<Payslip>().Where(d => d.Period < fromDate || d.Period > toDate).
						Where(d => d.LocalDocStatus != PayslipLocalDocStatus.Downloaded && d.LocalDocId != null)
						.Select(payslip => payslip.LocalDocId)))
					{
						try
						{
							_database.Table<DocumentRecord>().Delete(doc => doc.Id == docId);
						}
						catch {}
					}
				}
				catch {}

				_database.BeginTransaction();
				_database.Table<Payslip>().Delete(d => (d.Period < fromDate || d.Period > toDate)
					&& (d.LocalDocStatus != PayslipLocalDocStatus.Downloaded || d.LocalDocId == null));
				_database.Commit();
				return true;
			}
			catch
			{
				_database.Rollback();
			}
			return false;
		}

		/// <summary>
		/// Upserts by session and Id; a model whose Id matches no stored row for that session is
		/// inserted.
		/// </summary>
		public bool SaveInboxLeave(InboxLeave inboxLeave)
		{
			try
			{
				var existing = _database.Table<InboxLeave>().Where(x => x.SessionId == inboxLeave.SessionId && x.Id == inboxLeave.Id).FirstOrDefault();
				_database.BeginTransaction();
				if (existing != null)
				{
					inboxLeave.Id = existing.Id;
					_database.Update(inboxLeave);
				}
				else
				{
					_database.Insert(inboxLeave);
				}
				_database.Commit();
				return true;
			}
			catch (Exception)
			{
				_database.Rollback();
				return false;
			}
		}

		/// <summary>
		/// Keyed by session and WorkflowBOID, so on update the incoming Id is replaced by the
		/// stored one.
		/// </summary>
		public bool SaveInboxCancelledLeave(InboxCancelledLeave cancelledLeave)
		{
			try
			{
				var existing = _database.Table<InboxCancelledLeave>()
					                    .Where(x => x.SessionId == cancelledLeave.SessionId && x.WorkflowBOID == cancelledLeave.WorkflowBOID)
					                    .FirstOrDefault();
				_database.BeginTransaction();
				if (existing != null)
				{
					cancelledLeave.Id = existing.Id;
					_database.Update(cancelledLeave);
				}
				else
				{
					_database.Insert(cancelledLeave);
				}
				_database.Commit();
				return true;
			}
			catch (Exception)
			{
				_database.Rollback();
				return false;
			}
		}

		/// <summary>
		/// Two-phase batch upsert keyed by session and Id, following the same pattern as
		/// SaveLeaveReasonsAsync.
		/// </summary>
		public async Task<bool> SaveInboxLeaveEnteriesAsync(IEnumerable<InboxLeave> inboxLeaves)
		{
			try
			{
				var updateList = new List<InboxLeave>();
				var insertList = new List<InboxLeave>();
				foreach (var leave in inboxLeaves)
				{
					var result = _database.Table<InboxLeave>()
										.Where(x => x.SessionId == leave.SessionId && x.Id == leave.Id)
										.FirstOrDefault();
					if (result != null)
					{
						leave.Id = result.Id;
						updateList.Add(leave);
					}
					else
					{
						insertList.Add(leave);
					}
					await Task.Yield();
				}

				_database.BeginTransaction();
				if (updateList.Count > 0)
					_database.UpdateAll(updateList);
				if (insertList.Count > 0)
					_database.InsertAll(insertList);
				_database.Commit();
				return true;
			}
			catch (Exception)
			{
				_database.Rollback();
				return false;
			}
		}

		/// <summary>
		/// Two-phase batch upsert keyed by session and WorkflowBOID.
		/// </summary>
		public async Task<bool> SaveInboxCancelledLeaveEnteriesAsync(IEnumerable<InboxCancelledLeave> inboxCancelledLeaves)
		{
			try
			{
				var updateList = new List<InboxCancelledLeave>();
				var insertList = new List<InboxCancelledLeave>();
				foreach (var leave in inboxCancelledLeaves)
				{
					var result = _database.Table<InboxCancelledLeave>()
										.Where(x => x.SessionId == leave.SessionId && x.WorkflowBOID == leave.WorkflowBOID)
										.FirstOrDefault();
					if (result != null)
					{
						leave.Id = result.Id;
						updateList.Add(leave);
					}
					else
					{
						insertList.Add(leave);
					}
					await Task.Yield();
				}

				_database.BeginTransaction();
				if (updateList.Count > 0)
					_database.UpdateAll(updateList);
				if (insertList.Count > 0)
					_database.InsertAll(insertList);
				_database.Commit();
				return true;
			}
			catch (Exception)
			{
				_database.Rollback();
				return false;
			}
		}

		public IEnumerable<InboxLeave> GetInboxLeaveEnteries(string sessionId)
		{
			return _database.Table<InboxLeave>().Where(x => x.SessionId == sessionId);
		}

		public IEnumerable<InboxCancelledLeave> GetInboxCancelledLeaveEnteries(string sessionId)
		{
			return _database.Table<InboxCancelledLeave>().Where(x => x.SessionId == sessionId);
		}

		public InboxLeave GetInboxLeave(int leaveId)
		{
			return _database.Table<InboxLeave>().FirstOrDefault(x => x.Id == leaveId);
		}

		public InboxCancelledLeave GetInboxCancelledLeave(int cancelledLeaveId)
		{
			return _database.Table<InboxCancelledLeave>().FirstOrDefault(x => x.Id == cancelledLeaveId);
		}

		/// <summary>
		/// Attachments are materialised with ToArray before any is deleted, and each goes through
		/// DeleteInboxAttachment so linked document records go too; failures are ignored and the
		/// leave row is deleted regardless.
		/// </summary>
		public bool DeleteInboxLeave(int leaveId)
		{
			// First remove all the attachments associated with the leave
			foreach (var inboxAttachment in _database.Table<InboxLeaveAttachment>().Where(d => d.InboxLeaveId == leaveId).ToArray())
			{
				try
				{
					DeleteInboxAttachment(inboxAttachment.Id);
				}
				catch { }
			}

			return _database.Delete<InboxLeave>(leaveId) > 0;
		}

		/// <summary>
		/// Only the cancelled-leave row is removed; returns whether one matched.
		/// </summary>
		public bool DeleteInboxCancelLeave(int leaveId)
		{
			return _database.Table<InboxCancelledLeave>().Delete(d => d.Id == leaveId) > 0;
		}

		/// <summary>
		/// Upsert keyed by session, InboxLeaveId and SourceDocId, without an explicit transaction;
		/// returns 0 for null input or any error, otherwise the row Id.
		/// </summary>
		public int SaveInboxLeaveAttachment(InboxLeaveAttachment inboxAttachment)
		{
			if (inboxAttachment == null)
				return 0;
			try
			{
				var result = 0;
				var temp = _database.Table<InboxLeaveAttachment>()
									.Where(x => x.SessionId == inboxAttachment.SessionId && x.InboxLeaveId == inboxAttachment.InboxLeaveId && x.SourceDocId == inboxAttachment.SourceDocId)
									.FirstOrDefault();
				if (temp != null)
				{
					result = temp.Id;
					inboxAttachment.Id = temp.Id;
					_database.Update(inboxAttachment);
				}
				else
				{
					_database.Insert(inboxAttachment);
					result = inboxAttachment.Id;
				}
				return result;
			}
			catch
			{
				return 0;
			}
		}

		/// <summary>
		/// Two-phase batch upsert with the same key as SaveInboxLeaveAttachment.
		/// </summary>
		public async Task<bool> SaveInboxLeaveAttachmentsAsync(IEnumerable<InboxLeaveAttachment> inboxAttachments)
		{
			try
			{
				var updateList = new List<InboxLeaveAttachment>();
				var insertList = new List<InboxLeaveAttachment>();
				foreach (var attachment in inboxAttachments)
				{
					var result = _database.Table<InboxLeaveAttachment>()
										.Where(x => x.SessionId == attachment.SessionId && x.InboxLeaveId == attachment.InboxLeaveId && x.SourceDocId == attachment.SourceDocId)
										.FirstOrDefault();
					if (result != null)
					{
						attachment.Id = result.Id;
						updateList.Add(attachment);
					}
					else
					{
						insertList.Add(attachment);
					}
					await Task.Yield();
				}

				_database.BeginTransaction();
				if (updateList.Count > 0)
					_database.UpdateAll(updateList);
				if (insertList.Count > 0)
					_database.InsertAll(insertList);
				_database.Commit();
				return true;
			}
			catch (Exception)
			{
				_database.Rollback();
				return false;
			}
		}

		/// <summary>
		/// Deferred query, filtered by session and inbox leave, run again on each enumeration.
		/// </summary>
		public IEnumerable<InboxLeaveAttachment> GetInboxLeaveAttachments(string sessionId, int inboxLeaveId)
		{
			return _database.Table<InboxLeaveAttachment>()
							.Where(x => x.SessionId == sessionId && x.InboxLeaveId == inboxLeaveId);
		}

		/// <summary>
		/// Works like DeleteLeaveAttachment for inbox attachments, but reports whether the
		/// attachment row was deleted.
		/// </summary>
		public bool DeleteInboxAttachment(int inboxAttachmentId)
		{
			var attachmentDetails = _database.Table<InboxLeaveAttachment>().FirstOrDefault(d => d.Id == inboxAttachmentId);
			if (attachmentDetails != null && attachmentDetails.DocumentId.NotNullNorEmpty())
			{
				try
				{
					DeleteDocumentInfo(attachmentDetails.DocumentId);
				}
				catch { }
			}
			return _database.Delete<InboxLeaveAttachment>(inboxAttachmentId) > 0;
		}

		public InboxLeaveAttachment GetInboxLeaveAttachment(int inboxLeaveAttachmentId)
		{
			// SingleOrDefault throws if more than one row has the id and returns null when none
			// does.
			return _database.Table<InboxLeaveAttachment>().SingleOrDefault(x => x.Id == inboxLeaveAttachmentId);
		}

		#endregion
	}
}
