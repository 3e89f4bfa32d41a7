/*
 * Pulls a shared object from the server according to its type, rebuilds its worksheet from the
 * returned detail and snippet files, then registers it locally and queues background subscribe and
 * save actions. Most branches follow one path: API.pull, pick the detail and snippet file names,
 * ProcessSheetUpdate fills lists passed by ref, SyncTables applies the snippet, and
 * ApplyOnDispatcherThread consumes those lists. restoreResponse is set only for full-sheet pulls
 * so the catch blocks can restore tables if a step fails before PullSheetData finishes. After the
 * switch, a read-write VIEW is pushed back as a new ORIGINAL and resubscribed, and the sheet is
 * protected last.
 */
using System;
using System.Collections.Generic;
using BELLERO.Client;
using BELLERO.Client.Common;
using NetOffice.ExcelApi;
using NetOffice.ExcelApi.Enums;
using Excel = NetOffice.ExcelApi;
namespace SheetExport
{
    internal partial class BackgroundSync
    {
        /// <summary>
        /// Loads a subscribed object by its type, rebuilds its sheet, registers it and queues
        /// subscription. Returns -1 when validation fails or on any error other than
        /// LanlerioException, which is rethrown; returns 0 otherwise.
        /// </summary>
        public static int SynchronizeObject(BELLERO.Client.BELLEROObj obj)
            {
// Declared outside the try so both catch blocks can hand them to RestoreTables.
Dictionary<string, Table> tables = null;
PullResponse restoreResponse = null;
try {
Logger.Info(@"Subscribing object [" + obj.id);
// A -1 from validation ends the call before anything is pulled or changed.
if (ValidateRangeExport(obj, null, false, 0) == - 1)
{
        return - 1;}
string inner = null;
// These two lists and itemsAreLocked are filled by ProcessSheetUpdate through ref and applied
// later by ApplyOnDispatcherThread, so they must outlive the switch branch that fills them.
List<NamedReference> itemsToHideFormulaAndFormatting = new List<NamedReference>();
List<NamedReference> itemsToRemoveObjects = new List<NamedReference>();
bool itemsAreLocked = true;
// idPush takes the detail file name and idPushFilters the snippet file name; if several names
// match, the last one in the list wins, and each stays null when none matches.
string idPush = null, idPushFilters = null;
ValidateTargetRange(obj);
switch (obj.type) {
	case ObjType.ORIGINAL: case ObjType.COEDIT: {
		var r0 = API.pull(obj, true, true, true);
		tables = new Dictionary<string, Table>();
		foreach (var f in r0.optionalFileName) {
			// Suffix test by length, e.g. "a.detail.json" has 13 characters, so Substring(1) gives
			// ".detail.json" and matches.
			if(f.Substring(f.Length - 12).Equals(@".detail.json") || f.Substring(f.Length - 13).Equals(@".details.json")) {
			idPush = f; 
			}
			if(f.Substring(f.Length - 13).Equals(@".snippet.json")) { 
			idPushFilters = f;
			}
		}
		// Only a full-sheet pull arms restoreResponse, so a failure on an interval object does not
		// restore tables.
		if(obj.partialType == PartialType.FULL_SHEET) restoreResponse = r0;
		ProcessSheetUpdate(obj, idPush, tables, ref itemsToHideFormulaAndFormatting, ref itemsToRemoveObjects, ref itemsAreLocked, true, true, true);
		// The snippet is applied only when the pull returned one.
		if (idPushFilters != null)SyncTables(obj, tables, idPushFilters);
		// For an interval table, a list object is added only when no existing one already encloses
		// the interval.
		if (obj.is_table && obj.partialType == PartialType.INTERVAL) { 
		var found = false;
		if ((obj.ws).ListObjects.Count > 0) {
			var exactInterval = obj.GetRange();
			foreach(var l in (obj.ws).ListObjects) {
			// Interval already covered when an existing list object's range encloses the
			// interval. Then no list object is created.
			var lr = ((ListObject)l).Range;
			var ir = (Excel.Range)exactInterval;
			// Ends are compared exclusively: a list at row 2 with 10 rows ends at 12, an interval
			// at row 3 with 5 rows ends at 8, so 2 <= 3 and 12 >= 8 mark it enclosed.
			if(lr.Row <= ir.Row && lr.Column <= ir.Column && lr.Row + lr.Rows.Count >= ir.Row + ir.Rows.Count && lr.Column + lr.Columns.Count >= ir.Column + ir.Columns.Count) {
			found = true;
			break;
			}
			}
			// The COM wrapper for the interval is released once the scan is done.
			if (exactInterval != null)
				((NetOffice.COMObject)exactInterval).Dispose();
		}
		if (!found) {
			if (obj.has_headers) {
				// xlYes makes Excel treat the interval's first row as the header row.
				var createList = (obj.ws).ListObjects.Add(XlListObjectSourceType.xlSrcRange, (obj.ws).get_Range((obj.ws).Cells[obj.firstRow, obj.firstCol], (obj.ws).Cells[obj.firstRow + obj.rows - 1, obj.firstCol + obj.cols - 1]), null, XlYesNoGuess.xlYes);
				if (obj.tableStyle != null) {
					if (obj.tableStyle != "") {
						// A style name Excel rejects is ignored and the table keeps its default
						// style.
						try {
							createList.TableStyle = obj.tableStyle;
						}
						catch {
						}
					}
				}
			}
			else { 
				var createList = (obj.ws).ListObjects.Add(XlListObjectSourceType.xlSrcRange,(obj.ws).get_Range((obj.ws).Cells[obj.firstRow, obj.firstCol], (obj.ws).Cells[obj.firstRow + obj.rows - 1, obj.firstCol + obj.cols - 1]), null, XlYesNoGuess.xlNo);
				// On Excel 2007 the header row is hidden explicitly for tables without headers.
				if (Core.is2007) { 
					createList.ShowHeaders = false;
				}
				if (obj.tableStyle != null) {
					if (obj.tableStyle != "") {
						try {
							createList.TableStyle = obj.tableStyle;
						}
						catch {
						}
					}
				}

				// The top row of the interval, across the object's columns, is deleted with cells
				// below shifted up.
				var copies = (obj.ws).get_Range((obj.ws).Cells[obj.firstRow, obj.firstCol], (obj.ws).Cells[obj.firstRow, obj.firstCol + obj.cols - 1]);
				copies.Delete(XlDeleteShiftDirection.xlShiftUp);
				if (copies != null)
					((NetOffice.COMObject)copies).Dispose();
			}
		} }

		// PullSheetData writes the cell data; only a result of 0 advances sequenceNumber below.
		var result = PullSheetData(obj, r0, true, tables, true, true);
		// Once data is written, later failures no longer trigger a table restore.
		restoreResponse = null;
		if(obj.partialType == PartialType.FULL_SHEET)
			RestoreTables(obj, tables, r0, true);
		ApplyOnDispatcherThread(obj, itemsToHideFormulaAndFormatting, itemsToRemoveObjects, itemsAreLocked, true);
		if (result == 0) {
			obj.sequenceNumber = r0.seqNum;
		}
		// Registration in the shared object list happens under its lock, as do the save after the
		// switch and the VIEW registration further down.
		lock (BELLEROObj.BELLEROObjListLocker) { 
		BELLEROObj.AddBELLEROObjListInternal(obj);
		}
		// Only read-write objects get an empty delta list keyed by localId.
		if (obj.getPermission() == ViewPermissionType.READ_WRITE) {
			lock (Core.memoryDelta) { 
			Core.memoryDelta.Add(obj.localId, new List<FileBlob>());
			}
		}
		// The subscribe request is serialized to JSON and queued before the save action;
		// TriggerBackgroundThreadActions then starts processing both.
		inner = Newtonsoft.Json.JsonConvert.SerializeObject(new ClientSubscribeRequest(BELLEROGetType.SUBSCRIBE, obj.id, obj.view_server, obj.type));

		Core.AddAction(new Core.ActionBELLERO(BELLEROGetType.SUBSCRIBE, inner));
		Core.AddAction(new Core.ActionBELLERO(BELLEROGetType.SAVE_BELLERO, obj));
		Core.TriggerBackgroundThreadActions();
		break; }
	// VIEW skips PullSheetData, sets sequenceNumber unconditionally, and is registered after the
	// switch instead of here.
	case ObjType.VIEW: {
		var r1 = API.pull(obj, true, true, true);
		tables = new Dictionary<string, Table>();
		foreach (var f in r1.optionalFileName) {
			if (f.Substring(f.Length - 12).Equals(@".detail.json") || f.Substring(f.Length - 13).Equals(@".details.json")) {
				idPush = f; 
			}
			if (f.Substring(f.Length - 13).Equals(@".snippet.json")) { 
				idPushFilters = f;
			}
		}
		ProcessSheetUpdate(obj, idPush, tables, ref itemsToHideFormulaAndFormatting, ref itemsToRemoveObjects, ref itemsAreLocked, true, true, true);
		if (idPushFilters != null)SyncTables(obj, tables, idPushFilters);
		if (obj.is_table) {
			// On a full sheet, a list object whose address contains "$A$1", e.g. "$A$1:$D$20",
			// counts as the existing table and no new one is added.
			if(obj.partialType == PartialType.FULL_SHEET) { 
			if ((obj.ws).ListObjects.Count > 0) { 	
				bool createList = true;
				foreach (var l in (obj.ws).ListObjects) {
				if (((ListObject)l).Range.Address.Contains("$A$1")) { 
				createList= false;
				if (Core.is2007 && !((ListObject)l).ShowHeaders) { 
					((ListObject)l).ShowHeaders = true;
				}
				break;
				}
				}
				// The new list object spans A1 to row rows, column cols.
				if (createList) { 
				if(obj.has_headers) 
				 (obj.ws).ListObjects.Add(XlListObjectSourceType.xlSrcRange, (obj.ws).get_Range((obj.ws).Cells[1, 1], (obj.ws).Cells[obj.rows, obj.cols]), null, XlYesNoGuess.xlYes);
				else 
				 (obj.ws).ListObjects.Add(XlListObjectSourceType.xlSrcRange, (obj.ws).get_Range((obj.ws).Cells[1, 1], (obj.ws).Cells[obj.rows, obj.cols]), null, XlYesNoGuess.xlNo);
				}
			}
			else {
				// With no list objects at all, the sheet's used range becomes the table.
				if(obj.has_headers)  
				(obj.ws).ListObjects.Add(XlListObjectSourceType.xlSrcRange, (obj.ws).UsedRange, null, XlYesNoGuess.xlYes);
				else 
				(obj.ws).ListObjects.Add(XlListObjectSourceType.xlSrcRange, (obj.ws).UsedRange, null, XlYesNoGuess.xlNo);
			
			}			
			}
			else if( obj.partialType == PartialType.INTERVAL) { 
			var found = false;
			if ((obj.ws).ListObjects.Count > 0) {
			// The interval range is built here from firstRow, firstCol, rows and cols.
			var exactInterval = (obj.ws).get_Range((obj.ws).Cells[obj.firstRow, obj.firstCol], (obj.ws).Cells[obj.firstRow + obj.rows - 1, obj.firstCol + obj.cols - 1]);
			foreach(var l in (obj.ws).ListObjects) {
			var lr = ((ListObject)l).Range;
			var ir = (Excel.Range)exactInterval;
			if(lr.Row <= ir.Row && lr.Column <= ir.Column && lr.Row + lr.Rows.Count >= ir.Row + ir.Rows.Count && lr.Column + lr.Columns.Count >= ir.Column + ir.Columns.Count){
			found = true;
			break;
			}
			}
			if (exactInterval != null)
				((NetOffice.COMObject)exactInterval).Dispose();
			}
			if (!found){ 
				if (obj.has_headers) {
					var createList = (obj.ws).ListObjects.Add(XlListObjectSourceType.xlSrcRange,(obj.ws).get_Range((obj.ws).Cells[obj.firstRow, obj.firstCol], (obj.ws).Cells[obj.firstRow + obj.rows - 1, obj.firstCol + obj.cols - 1]), null, XlYesNoGuess.xlYes);
					if (obj.tableStyle != null) {
						if (obj.tableStyle != "") {
							try {
								createList.TableStyle = obj.tableStyle;
							}
							catch {
							}
						}
					}
				}
				else {
					var createList = (obj.ws).ListObjects.Add(XlListObjectSourceType.xlSrcRange,(obj.ws).get_Range((obj.ws).Cells[obj.firstRow, obj.firstCol], (obj.ws).Cells[obj.firstRow + obj.rows - 1, obj.firstCol + obj.cols - 1]), null, XlYesNoGuess.xlNo);
					if (Core.is2007) { 
						createList.ShowHeaders = false;
					}
					if (obj.tableStyle != null) {
						if (obj.tableStyle != "") {
							try {
								createList.TableStyle = obj.tableStyle;
							}
							catch {
							}
						}
					}

					var copies = (obj.ws).get_Range((obj.ws).Cells[obj.firstRow, obj.firstCol], (obj.ws).Cells[obj.firstRow, obj.firstCol + obj.cols - 1]);
					copies.Delete(XlDeleteShiftDirection.xlShiftUp);
					if (copies != null)
						((NetOffice.COMObject)copies).Dispose();
				}
			} }
		}
	ApplyOnDispatcherThread(obj, itemsToHideFormulaAndFormatting, itemsToRemoveObjects, itemsAreLocked, true);
	obj.sequenceNumber = r1.seqNum;
	obj.needUpdate = NeedUpdate.NONE;
	break; }
	// A snapshot processes only the first detail file, uses no tables, is not registered or
	// subscribed, and is only queued for saving.
	case ObjType.SNAPSHOT: {
		var r2 = API.pull(obj, true, true, true);
		foreach (var f in r2.optionalFileName) {
			if(f.Substring(f.Length - 12).Equals(@".detail.json") || f.Substring(f.Length - 13).Equals(@".details.json")) {
				ProcessSheetUpdate(obj, f, null, ref itemsToHideFormulaAndFormatting, ref itemsToRemoveObjects, ref itemsAreLocked, true, true, true);
				break;
			}
		}
	ApplyOnDispatcherThread(obj, itemsToHideFormulaAndFormatting, itemsToRemoveObjects, itemsAreLocked, true);
	Core.AddAction(new Core.ActionBELLERO(BELLEROGetType.SAVE_BELLERO, obj));
	Core.TriggerBackgroundThreadActions();
	break; }
	case ObjType.COEDIT_VIEW: case ObjType.COEDIT_ORIGINAL: {
		// isAutomatic follows the type: true for COEDIT_VIEW, false for COEDIT_ORIGINAL.
		if (obj.type == ObjType.COEDIT_VIEW) obj.isAutomatic = true;
		if (obj.type == ObjType.COEDIT_ORIGINAL) obj.isAutomatic = false;
		var r3 = API.pull(obj, true, true, true);
		tables = new Dictionary<string, Table>();
		foreach (var f in r3.optionalFileName) {
			if(f.Substring(f.Length - 12).Equals(@".detail.json") || f.Substring(f.Length - 13).Equals(@".details.json")) {
			idPush = f; 
			}
			if(f.Substring(f.Length - 13).Equals(@".snippet.json")) { 
			idPushFilters = f;
			}
		}
		if(obj.partialType == PartialType.FULL_SHEET) restoreResponse = r3;
		ProcessSheetUpdate(obj, idPush, tables, ref itemsToHideFormulaAndFormatting, ref itemsToRemoveObjects, ref itemsAreLocked, true, true, true);
		if (idPushFilters != null)SyncTables(obj, tables, idPushFilters);
		var result = PullSheetData(obj, r3, true, tables, true, true);
		restoreResponse = null;
		if(obj.partialType == PartialType.FULL_SHEET)
			RestoreTables(obj, tables, r3, true);
		ApplyOnDispatcherThread(obj, itemsToHideFormulaAndFormatting, itemsToRemoveObjects, itemsAreLocked, true);
		if (result == 0) {
			obj.sequenceNumber = r3.seqNum;
		}
		lock (BELLEROObj.BELLEROObjListLocker) { 
		BELLEROObj.AddBELLEROObjListInternal(obj);
		}
		// Coedit objects get a delta list regardless of permission.
		lock (Core.memoryDelta) { 
		Core.memoryDelta.Add(obj.localId, new List<FileBlob>());
		}
		// For a coedit original, the current user's view among obj.coedit.views is looked up after
		// RefreshCoeditViews; without one, the workbook is pushed to create a view, otherwise the
		// existing view is adopted.
		if (obj.type == ObjType.COEDIT_ORIGINAL) {
			obj.coedit = new LockSharing(obj.id, obj.view_server, null);
			BELLERO.Client.API.RefreshCoeditViews(obj);
			LockSharingView v = null;
			foreach (var l in obj.coedit.views) {
				if (l.user_id.Equals(Configurator.config.id)) {
					v = l;
					break;
				}
			}
			if (v == null) {  
			ResponsePutData rpd1 = BuildPutData(obj, true);

			byte[] content1 = ExportWorkbookBytes(obj);

			PushResponse rr1 = API.push(obj, content1, rpd1);
			// From here obj.id and view_server point at the user's view, not the pulled object.
			obj.id = rr1.viewId;
			obj.view_server = rr1.viewServer;
			Core.AddAction(new Core.ActionBELLERO(BELLEROGetType.SAVE_SHARED_INFO, obj));
			}
			else {
				obj.id = v.id;
				obj.view_server = v.viewserver;
			}
		}
		ClientSubscribeRequest csr;
		// A coedit original subscribes to the sharing id and server, not to its own view id.
		if (obj.type == ObjType.COEDIT_ORIGINAL) {
			csr = new ClientSubscribeRequest(BELLEROGetType.SUBSCRIBE, obj.coedit.sharing_id, obj.coedit.sharing_viewserver, obj.type);
		}
		else {
			csr = new ClientSubscribeRequest(BELLEROGetType.SUBSCRIBE, obj.id, obj.view_server, obj.type);
		}
		inner = Newtonsoft.Json.JsonConvert.SerializeObject(csr);

		Core.AddAction(new Core.ActionBELLERO(BELLEROGetType.SUBSCRIBE, inner));
		Core.AddAction(new Core.ActionBELLERO(BELLEROGetType.SAVE_BELLERO, obj));
		Core.TriggerBackgroundThreadActions();
		break; }
	// An unknown type throws; the general catch logs it and returns -1.
	default: {
		Logger.Error("[ObjectProcessor]");
		throw new Exception("Invalid object type when loading the object");
	}
}
lock (BELLEROObj.BELLEROObjListLocker) { 
BELLEROObj.SaveBELLEROObjListInternal(obj);
}
GC.Collect();
// A read-write VIEW becomes an ORIGINAL: the type changes before BuildPutData, the pushed copy
// replaces id and server, and the old pair is passed to API.eventForm.
if(obj.type == ObjType.VIEW)  {
if (obj.getPermission() == ViewPermissionType.READ_WRITE)
 {
	var i = obj.id;
	var v = obj.view_server;
	obj.type = ObjType.ORIGINAL;
	obj.readOnlyMode = false;
	var rpd1 = BuildPutData(obj, true);
	byte[] content1 = ExportWorkbookBytes(obj);
	PushResponse rr1 = API.push(obj, content1, rpd1);
	obj.id = rr1.viewId;
	obj.view_server = rr1.viewServer;
	obj.encrypted = rr1.isEncrypt;
	// The next free number minus one is stored, e.g. 8 gives 7.
	obj.sequenceNumber = rr1.nextSeqNumAvailable - 1;
	API.eventForm(obj, i, v);
	
		inner = Newtonsoft.Json.JsonConvert.SerializeObject(new ClientSubscribeRequest(BELLEROGetType.SUBSCRIBE, obj.id, obj.view_server, obj.type));
		Core.AddAction(new Core.ActionBELLERO(BELLEROGetType.SUBSCRIBE, inner));
		Core.TriggerBackgroundThreadActions();
 }
 // Every VIEW reaching here is registered, whatever its permission.
 lock (BELLEROObj.BELLEROObjListLocker) { 
	BELLEROObj.AddBELLEROObjListInternal(obj);
	}
	lock (Core.memoryDelta) { 
	obj.needUpdate = NeedUpdate.NONE;
	Core.memoryDelta.Add(obj.localId, new List<FileBlob>());
	}
}
// Sheet protection runs only after all content and tables are in place.
ProtectSheetOnDispatcher(obj);
        }
    catch(LanlerioException mi){
		// A LanlerioException restores the tables when restoreResponse is still set and is
		// rethrown to the caller.
		if (restoreResponse != null) RestoreTables(obj, tables, restoreResponse, true);
		throw mi;}
    catch (Exception mi) { 
		if (restoreResponse != null) RestoreTables(obj, tables, restoreResponse, true);
		Logger.Error("[ObjectProcessor]", mi);
		Logger.Error("[ObjectProcessor] Inner exception: " + mi.InnerException);
       return -1;
 }

        return 0;
        }
    }
}
