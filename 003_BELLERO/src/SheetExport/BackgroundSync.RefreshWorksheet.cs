/*
 * Refreshes Excel views, whether of the whole workbook or of one worksheet, by pulling their data
 * from the server and writing it into the sheet. For each view the flow is: pull, move the Excel
 * tables of a full-sheet view onto holding worksheets (ExtractTables), write the pulled data
 * (PullSheetData), then put the tables back (RestoreTables). Excel work is run directly on the
 * dispatcher thread or handed to Core.Dispatch. Some HTTP protocol-error statuses drop or skip a
 * view; any other exception is logged and rethrown, ending the refresh. The queued
 * GET_SHEET_NO_META actions are started only by Core.TriggerBackgroundThreadActions after the
 * loop.
 */
namespace SheetExport
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Linq;
	using System.Net;
	using System.Threading;
	using System.Windows.Forms;
	using NetOffice;
	using NetOffice.ExcelApi;
	using BELLERO.Client;
	using BELLERO.Client.Common;

	internal partial class BackgroundSync
	{
		/// <summary>
		/// Refreshes every view of the workbook not flagged errorChart, without taking
		/// BELLEROObjListLocker. Any nonzero PullSheetData result counts as failure here, whereas
		/// RefreshWorksheet fails only on -1. The sheet active at entry is activated again at the
		/// end, because adding holding worksheets in ExtractTables can change the active sheet.
		/// </summary>
		public static void RefreshWorkbook2(Workbook wb)
		{
			Worksheet ws = (Worksheet)wb.ActiveSheet;

			Logger.Info(StringResources.GetResourceString(49358));
			// Counts only views actually attempted; it feeds the final log line.
			int objectCount = 0;
			foreach (BELLEROObj belleRoObj in BELLEROObj.GetWbObjListInternal(wb))
			{
				if (belleRoObj.errorChart)
				{
					continue;
				}
				objectCount++;
				try
				{
					// The sheet is unprotected before anything is written; the finally block
					// protects it again even when the pull throws or the view is dropped by
					// continue.
					UnprotectSheetOnDispatcher(belleRoObj);
					Dictionary<string, Table> tableToUpdate = null;
					PullResponse pullResponse = null;
					try
					{
						// The pull comes before table collection, so a failed pull leaves
						// tableToUpdate null and nothing needs restoring.
						pullResponse = API.pull(belleRoObj, storeData: true, traceChanges: true);
						if (belleRoObj.partialType == PartialType.FULL_SHEET)
						{
							tableToUpdate = new Dictionary<string, Table>();
							// The map is keyed by each table's original name and is filled before
							// PullSheetData overwrites the sheet.
							CollectFullSheetTables(belleRoObj, tableToUpdate);
						}
						int result = PullSheetData(belleRoObj, pullResponse, false, tableToUpdate, true, true);
						if (belleRoObj.partialType == PartialType.FULL_SHEET)
						{
							// Runs before the result check so the tables return to the sheet even
							// when the write reports failure.
							RestoreTables(belleRoObj, tableToUpdate, pullResponse, backup: true);
						}
						if (result != 0)
						{
							Logger.Error(StringResources.GetResourceString(49393));
							throw new LanlerioException(Strings.GENERIC_NEW_ERROR);
						}
						// The sequence number advances only after a successful write, so a failed
						// refresh pulls from the old number next time.
						belleRoObj.sequenceNumber = pullResponse.seqNum;
						Core.AddAction(new Core.ActionBELLERO(BELLEROGetType.GET_SHEET_NO_META, belleRoObj));
					}
					catch (Exception ex2)
					{
						// RestoreTables empties the map, so entries left mean tables still on holding sheets.
						if (tableToUpdate != null && tableToUpdate.Count > 0)
						{
							RestoreTables(belleRoObj, tableToUpdate, pullResponse, backup: true);
						}
						// Statuses 450, 459 and 460 are handled alike: the view goes through
						// HandleDeletedView and the loop moves to the next view.
						if (ex2 is WebException && ((WebException)ex2).Status == WebExceptionStatus.ProtocolError && ((HttpWebResponse)((WebException)ex2).Response).StatusCode == (HttpStatusCode)450)
						{
							HandleDeletedView(belleRoObj, true);
							continue;
						}
						if (ex2 is WebException && ((WebException)ex2).Status == WebExceptionStatus.ProtocolError && ((HttpWebResponse)((WebException)ex2).Response).StatusCode == (HttpStatusCode)459)
						{
							HandleDeletedView(belleRoObj, true);
							continue;
						}
						if (ex2 is WebException && ((WebException)ex2).Status == WebExceptionStatus.ProtocolError && ((HttpWebResponse)((WebException)ex2).Response).StatusCode == (HttpStatusCode)460)
						{
							HandleDeletedView(belleRoObj, true);
							continue;
						}
						Logger.Error(StringResources.GetResourceString(49450), ex2);
						// The outer catch logs again and rethrows, so one failing view stops the
						// remaining views and skips TriggerBackgroundThreadActions.
						throw ex2;
					}
					finally
					{
						ProtectSheetOnDispatcher(belleRoObj);
					}
				}
				catch (Exception ex3)
				{
					Logger.Error(StringResources.GetResourceString(49509), ex3);
					throw ex3;
				}
			}
			Core.TriggerBackgroundThreadActions();
			ws.Activate();
			Logger.Info(StringResources.GetResourceString(49566) + objectCount + StringResources.GetResourceString(49627));
		}

		/// <summary>
		/// Same per-view sequence as RefreshWorkbook2, but holds BELLEROObjListLocker for the whole
		/// loop. Only -1 is a failure; any other nonzero result leaves sequenceNumber unchanged yet
		/// still queues the GET_SHEET_NO_META action.
		/// </summary>
		public static void RefreshWorksheet(Worksheet ws)
		{
			Logger.Info(StringResources.GetResourceString(49358));
			int objectCount = 0;
			lock (BELLEROObj.BELLEROObjListLocker)
			{
				foreach (BELLEROObj belleRoObj in BELLEROObj.GetWsObjListInternal(ws))
				{
					if (belleRoObj.errorChart)
					{
						continue;
					}
					objectCount++;
					try
					{
						UnprotectSheetOnDispatcher(belleRoObj);
						Dictionary<string, Table> tableToUpdate = null;
						PullResponse pullResponse = null;
						try
						{
							pullResponse = API.pull(belleRoObj, storeData: true, traceChanges: true);
							if (belleRoObj.partialType == PartialType.FULL_SHEET)
							{
								tableToUpdate = new Dictionary<string, Table>();
								CollectFullSheetTables(belleRoObj, tableToUpdate);
							}
							int result = PullSheetData(belleRoObj, pullResponse, false, tableToUpdate, true, true);
							if (belleRoObj.partialType == PartialType.FULL_SHEET)
							{
								RestoreTables(belleRoObj, tableToUpdate, pullResponse, backup: true);
							}
							if (result == -1)
							{
								Logger.Error(StringResources.GetResourceString(49662));
								throw new LanlerioException(Strings.GENERIC_NEW_ERROR);
							}
							// The icon is updated only on 2007 with a user control present, and
							// only for a fully successful write.
							if (Core.is2007 && Addin.myUserControl != null && result == 0)
							{
								SetIconState(belleRoObj, StringResources.GetResourceString(49729), false);
							}
							if (result == 0)
							{
								belleRoObj.sequenceNumber = pullResponse.seqNum;
							}
							Core.AddAction(new Core.ActionBELLERO(BELLEROGetType.GET_SHEET_NO_META, belleRoObj));
						}
						catch (Exception ex2)
						{
							// RestoreTables empties the map, so entries left mean tables still on holding sheets.
							if (tableToUpdate != null && tableToUpdate.Count > 0)
							{
								RestoreTables(belleRoObj, tableToUpdate, pullResponse, backup: true);
							}
							// Every exception except status 462 sets the icon with this resource
							// string, before the status checks decide whether to continue or
							// rethrow.
							if (Core.is2007 && Addin.myUserControl != null && (!(ex2 is WebException) || ((WebException)ex2).Status != WebExceptionStatus.ProtocolError || ((HttpWebResponse)((WebException)ex2).Response).StatusCode != (HttpStatusCode)462))
							{
								SetIconState(belleRoObj, StringResources.GetResourceString(31305), false);
							}
							if (ex2 is WebException && ((WebException)ex2).Status == WebExceptionStatus.ProtocolError && ((HttpWebResponse)((WebException)ex2).Response).StatusCode == (HttpStatusCode)450)
							{
								HandleDeletedView(belleRoObj, true);
								continue;
							}
							if (ex2 is WebException && ((WebException)ex2).Status == WebExceptionStatus.ProtocolError && ((HttpWebResponse)((WebException)ex2).Response).StatusCode == (HttpStatusCode)459)
							{
								HandleDeletedView(belleRoObj, true);
								continue;
							}
							if (ex2 is WebException && ((WebException)ex2).Status == WebExceptionStatus.ProtocolError && ((HttpWebResponse)((WebException)ex2).Response).StatusCode == (HttpStatusCode)460)
							{
								HandleDeletedView(belleRoObj, true);
								continue;
							}
							// Status 462 skips the view quietly: no icon change, no log, no
							// HandleDeletedView.
							if (ex2 is WebException && ((WebException)ex2).Status == WebExceptionStatus.ProtocolError && ((HttpWebResponse)((WebException)ex2).Response).StatusCode == (HttpStatusCode)462)
							{
								continue;
							}
							Logger.Error(StringResources.GetResourceString(49742), ex2);
							throw ex2;
						}
						finally
						{
							ProtectSheetOnDispatcher(belleRoObj);
						}
					}
					catch (Exception ex3)
					{
						Logger.Error(StringResources.GetResourceString(49509), ex3);
						throw ex3;
					}
				}
				Core.TriggerBackgroundThreadActions();
				Logger.Info(StringResources.GetResourceString(49566) + objectCount + StringResources.GetResourceString(49627));
			}
		}

		/// <summary>
		/// Refreshes the sheet's views after user confirmation. Returns -1 as soon as the user
		/// declines or range validation fails, otherwise 0. Views with a nonzero permission are
		/// skipped unless they are MERGE or MERGE_S, as are versioning and errorChart views. This
		/// path does not unprotect or reprotect the sheet.
		/// </summary>
		public static int RefreshWorksheetInteractive(Worksheet ws)
		{
			Logger.Info(StringResources.GetResourceString(49811));
			int objectCount = 0;
			lock (BELLEROObj.BELLEROObjListLocker)
			{
				foreach (BELLEROObj belleRoObj in BELLEROObj.GetWsObjListInternal(ws))
				{
					Dictionary<string, Table> tableToUpdate = null;
					PullResponse pullResponse = null;
					List<NamedReference> itemsToHideFormulaAndFormatting = new List<NamedReference>();
					List<NamedReference> itemsToRemoveObjects = new List<NamedReference>();
					bool itemsAreLocked = true;
					if (belleRoObj.getPermission() != 0)
					{
						if (belleRoObj.type != ObjType.MERGE && belleRoObj.type != ObjType.MERGE_S)
						{
							continue;
						}
					}
					if (belleRoObj.isVersioning || belleRoObj.errorChart)
					{
						continue;
					}
					// Returning -1 here leaves views refreshed earlier in the loop refreshed, with
					// their actions queued but not triggered.
					bool hasChanges = DetectChanges(belleRoObj, false);
					if (hasChanges)
					{
						CustomMessageBox customMessageBox = new CustomMessageBox(Strings.WARNING_REFRESH_CONTAINS_DATA2SEND, Strings.MSGBOX_TITLE, MessageBoxButtons.YesNo, SystemIcons.Question.ToBitmap());
						DialogResult ret = customMessageBox.ShowDialog();
						// The decision is read from the dialog field of the message box.
						if (customMessageBox.dialog != DialogResult.Yes)
						{
							return -1;
						}
					}
					objectCount++;
					try
					{
						Range range = belleRoObj.GetRange();
						// objectCount is the 1-based position of this view among the views actually
						// being refreshed.
						if (ValidateRangeExport(belleRoObj, range, false, objectCount) == -1)
						{
							// Selecting the range shows the user the view that failed validation.
							range.Select();
							return -1;
						}
						pullResponse = API.pull(belleRoObj, storeData: true, traceChanges: true);
						if (belleRoObj.partialType == PartialType.FULL_SHEET)
						{
							tableToUpdate = new Dictionary<string, Table>();
							CollectFullSheetTables(belleRoObj, tableToUpdate);
						}
						string text = null;
						string text2 = null;
						// Classifies the optional file names by suffix: text takes a name whose
						// last 12 or 13 characters match either of two resources, text2 one whose
						// last 13 characters match a third. A later match overwrites an earlier
						// one.
						foreach (string item in pullResponse.optionalFileName)
						{
							if (item.Substring(item.Length - 12).Equals(StringResources.GetResourceString(41964)) || item.Substring(item.Length - 13).Equals(StringResources.GetResourceString(41989)))
							{
								text = item;
							}
							if (item.Substring(item.Length - 13).Equals(StringResources.GetResourceString(29194)))
							{
								text2 = item;
							}
						}
						// ProcessSheetUpdate fills itemsToHideFormulaAndFormatting, itemsToRemoveObjects
						// and itemsAreLocked. These are applied only after the pulled data and the
						// tables are in place. text is null when no file name matched.
						ProcessSheetUpdate(belleRoObj, text, tableToUpdate, ref itemsToHideFormulaAndFormatting, ref itemsToRemoveObjects, ref itemsAreLocked, true, false, true);
						// SyncTables runs while the tables still sit on their holding sheets,
						// between ProcessSheetUpdate and PullSheetData.
						if (text2 != null)
						{
							SyncTables(belleRoObj, tableToUpdate, text2);
						}
						int result = PullSheetData(belleRoObj, pullResponse, false, tableToUpdate, true, true);
						if (belleRoObj.partialType == PartialType.FULL_SHEET)
						{
							RestoreTables(belleRoObj, tableToUpdate, pullResponse, backup: true);
						}
						// Applied after the tables are restored and before the result check, so
						// the hide, remove and lock steps happen even when the write returned -1.
						ApplyOnDispatcherThread(belleRoObj, itemsToHideFormulaAndFormatting, itemsToRemoveObjects, itemsAreLocked, true);
						if (result == -1)
						{
							Logger.Error(StringResources.GetResourceString(49846));
							throw new LanlerioException(Strings.GENERIC_NEW_ERROR);
						}
						if (Core.is2007 && Addin.myUserControl != null && result == 0)
						{
							SetIconState(belleRoObj, StringResources.GetResourceString(49729), false);
						}
						if (result == 0)
						{
							belleRoObj.sequenceNumber = pullResponse.seqNum;
						}
						Core.AddAction(new Core.ActionBELLERO(BELLEROGetType.GET_SHEET_NO_META, belleRoObj));
					}
					catch (Exception ex2)
					{
						// RestoreTables empties the map, so entries left mean tables still on holding sheets.
						if (tableToUpdate != null && tableToUpdate.Count > 0)
						{
							RestoreTables(belleRoObj, tableToUpdate, pullResponse, backup: true);
						}
						if (Core.is2007 && Addin.myUserControl != null && (!(ex2 is WebException) || ((WebException)ex2).Status != WebExceptionStatus.ProtocolError || ((HttpWebResponse)((WebException)ex2).Response).StatusCode != (HttpStatusCode)462))
						{
							SetIconState(belleRoObj, StringResources.GetResourceString(31305), false);
						}
						if (ex2 is WebException && ((WebException)ex2).Status == WebExceptionStatus.ProtocolError && ((HttpWebResponse)((WebException)ex2).Response).StatusCode == (HttpStatusCode)450)
						{
							HandleDeletedView(belleRoObj, true);
							continue;
						}
						if (ex2 is WebException && ((WebException)ex2).Status == WebExceptionStatus.ProtocolError && ((HttpWebResponse)((WebException)ex2).Response).StatusCode == (HttpStatusCode)459)
						{
							HandleDeletedView(belleRoObj, true);
							continue;
						}
						if (ex2 is WebException && ((WebException)ex2).Status == WebExceptionStatus.ProtocolError && ((HttpWebResponse)((WebException)ex2).Response).StatusCode == (HttpStatusCode)460)
						{
							HandleDeletedView(belleRoObj, true);
							continue;
						}
						if (ex2 is WebException && ((WebException)ex2).Status == WebExceptionStatus.ProtocolError && ((HttpWebResponse)((WebException)ex2).Response).StatusCode == (HttpStatusCode)462)
						{
							continue;
						}
						Logger.Error(StringResources.GetResourceString(49903), ex2);
						throw ex2;
					}
				}
				Core.TriggerBackgroundThreadActions();
				Logger.Info(StringResources.GetResourceString(49566) + objectCount + StringResources.GetResourceString(49627));
			}
			return 0;
		}

		/// <summary>
		/// On the dispatcher thread ExtractTables runs directly with autoresize true; from any
		/// other thread it is dispatched with autoresize false. ExtractTables logs and swallows its
		/// own errors, so a partial extraction leaves the tables already moved in the map.
		/// </summary>
		public static void CollectFullSheetTables(BELLEROObj so, Dictionary<string, Table> tableToUpdate)
		{
			try
			{
				if (Thread.CurrentThread == Core.dispatcher.Thread)
				{
					ExtractTables(so, tableToUpdate, true);
				}
				else
				{
					Core.Dispatch(extractTablesDelegate, so, tableToUpdate, false);
				}
			}
			catch (Exception ex)
			{
				Logger.Error(StringResources.GetResourceString(49962), ex);
				throw ex;
			}
		}

		/// <summary>
		/// Does nothing for views that are not FULL_SHEET. Excel animations are turned off for the
		/// duration and turned back on in the finally block.
		/// </summary>
		public static void ExtractTables(BELLEROObj so, Dictionary<string, Table> tableToUpdate, bool autoresize)
		{
			try
			{
				if (so.partialType != PartialType.FULL_SHEET)
				{
					return;
				}
				Core.DisableAllExcelAnimations();
				DeleteNonDropDownShapes(so, autoresize);
				// ToList takes a snapshot, because each Cut moves a table out of this sheet's
				// ListObjects while the loop runs.
				foreach (ListObject item in ((_Worksheet)so.ws).ListObjects.ToList<ListObject>())
				{
					// Each table gets its own new worksheet and is pasted at cell A1 there.
					Worksheet worksheet = (Worksheet)((_Workbook)((_Worksheet)so.ws).Parent).Worksheets.Add();
					List<CustomFilter> list = new List<CustomFilter>();
					AutoFilter autoFilter = item.AutoFilter;
					if (autoFilter != null)
					{
						Filters filters = autoFilter.Filters;
						// Filters are 1-based, so Field i is the table column the filter applies
						// to. Criteria2 is read on its own because it can throw, which leaves it
						// null. A filter whose other reads throw is left out of the list.
						for (int i = 1; i <= filters.Count; i++)
						{
							CustomFilter customFilter = new CustomFilter();
							Filter filter = null;
							try
							{
								customFilter.Field = i;
								filter = filters[i];
								customFilter.Criteria1 = filter.Criteria1;
								customFilter.Operator = filter.Operator;
								try
								{
									customFilter.Criteria2 = filter.Criteria2;
								}
								catch
								{
									customFilter.Criteria2 = null;
								}
								list.Add(customFilter);
							}
							catch
							{
							}
							finally
							{
								if (filter != null)
								{
									((COMObject)filter).Dispose();
								}
							}
						}
						if (filters != null)
						{
							((COMObject)filters).Dispose();
						}
						// The criteria are copied into list first, because ShowAllData clears the
						// filtering and shows every row before the move.
						autoFilter.ShowAllData();
						((COMObject)autoFilter).Dispose();
					}
					string localName = item.Name;
					string name = item.Name;
					// When tablesName knows the Excel name, the stored local and original names
					// are used; otherwise the Excel name serves for both. A duplicate original
					// name makes Add throw, which ends extraction with the earlier tables already
					// moved.
					if (so.tablesName.TryGetValue(item.Name, out var value))
					{
						localName = value.localName;
						name = value.originalName;
					}
					// Row, column and size are read before the Cut, while item.Range still points
					// at the source sheet.
					Table value2 = new Table(localName, name, item.Range.Row, item.Range.Column, item.Range.Rows.Count, item.Range.Columns.Count, worksheet, list, true);
					tableToUpdate.Add(name, value2);
					item.Range.Cut(((_Worksheet)worksheet).Cells[1, 1]);
				}
				Logger.Info(StringResources.GetResourceString(50035));
			}
			catch (Exception ex)
			{
				Logger.Error(StringResources.GetResourceString(49962), ex);
			}
			finally
			{
				Core.EnableAllExcelAnimations();
			}
		}

		/// <summary>
		/// Runs ApplyPullResponse directly on the dispatcher thread and dispatches
		/// restoreTablesDelegate from other threads. A rethrown failure inside a refresh try
		/// reaches its catch, which calls RestoreTables again while entries remain.
		/// </summary>
		public static void RestoreTables(BELLEROObj so, Dictionary<string, Table> tableToUpdate, PullResponse pr, bool backup = true)
		{
			try
			{
				if (Thread.CurrentThread == Core.dispatcher.Thread)
				{
					ApplyPullResponse(so, tableToUpdate, pr, backup);
					return;
				}
				object data = Core.Dispatch(restoreTablesDelegate, so, tableToUpdate, pr, backup);
			}
			catch (Exception ex)
			{
				Logger.Error(StringResources.GetResourceString(49962), ex);
				throw ex;
			}
		}
	}
}
