/*
 * Runs one end-to-end scenario of the sheet sync add-in and returns a TestCaseResult whose failure
 * fields are filled only when a step fails. It swaps in test credentials and logs in over
 * PipeBridge, opens an embedded workbook from a temp file, publishes file and chat views from
 * fixed ranges, and imports server copies of them back onto the same sheet. It then alternates
 * cell edits, worksheet sync or refresh, and push commands, checking each object's sync tree
 * status after every step. A single-pass do/while lets any failed check break out early. The catch
 * and the normal exit both close the workbook, delete the temp file, restore the saved credentials
 * and log in again.
 */
using System;
namespace SheetExport {

	using BELLERO.Client;
	using System.IO;
	using NetOffice.ExcelApi;
	using System.Collections.Generic;
	using BELLERO.Client.Common;
	using System.Threading;
	using System.Reflection;
	using Newtonsoft.Json;

	internal partial class ExcelSyncScenarios { 
/// <summary>
/// Every return statement hands back the same testResult; callers tell pass from fail by whether
/// failureType and failureMessage were set, which happens when the workbook does not open, on any
/// exception inside the try, and when retVal ends true.
/// </summary>
public TestCaseResult RunSync() {
// Stays empty until the temp file is created, so the cleanup code deletes a file only if the run
// got that far.
String excelPath="";
NetOffice.ExcelApi.Workbook uploadTestWorkbook=null;
// Inverted flag: false means every check so far matched; each check stores the negated result of
// checkTreeViewNodeStatus, so true means a mismatch and leads to the failure fields at the end.
bool retVal=false;
bool oldAlerts=true;
// Declared outside the try so the normal exit can dispose the last list fetched inside the loop.
BELLEROObjList wsObjList=null;

TestCaseResult testResult = new TestCaseResult(MethodBase.GetCurrentMethod());

// Event handlers are detached while all workbooks close so closing does not trigger them, then
// reattached before the new blank workbook is added and activated.
Core.RemoveAllEvents();
Core.application.Workbooks.Close();
Core.AddAllEvents();

(Core.application.Workbooks.Add(1)).Activate();

// The current credentials are saved here and written back on the catch and normal exits, each
// followed by a fresh login, so the scenario leaves the add-in signed in as before.
String oldPassword = BELLERO.Client.Common.Configurator.config.password;
String oldUser = BELLERO.Client.Common.Configurator.config.user_name;
String oldEmail = BELLERO.Client.Common.Configurator.config.email;
String oldId = BELLERO.Client.Common.Configurator.config.id;

// The configured password holds the encrypted form; DecryptString below turns it back into plain
// text for the login payload.
BELLERO.Client.Common.Configurator.config.password = StringResources.GetResourceString(60429);
BELLERO.Client.Common.Configurator.config.user_name = StringResources.GetResourceString(60494);
BELLERO.Client.Common.Configurator.config.email = StringResources.GetResourceString(60494);
BELLERO.Client.Common.Configurator.config.id = StringResources.GetResourceString(64111);
String jsonServiceRequest = JsonConvert.SerializeObject(new BELLERO.Client.Common.ClientLogin(StringResources.GetResourceString(64184), "", 80, true, false, false, "", false, BELLERO.Client.Common.Configurator.config.user_name, BELLERO.Client.Common.CommonUtil.DecryptString(BELLERO.Client.Common.Configurator.config.password), "", 0, "", "", new BELLERO.Client.Common.Culture(null), false));

// A reply starting with the text of resource 11327 is treated as a serialized error and handed to
// Error.DeserializeException; any other reply is taken as a successful login.
String retVal2 = PipeBridge.SendRequest(BELLERO.Client.Common.BELLEROGetType.LOGIN_USER, jsonServiceRequest);

if (retVal2.StartsWith(StringResources.GetResourceString(11327))) BELLERO.Client.Common.Error.DeserializeException(retVal2);

try {
retVal=false;

// Captured so DisplayAlerts can be set back to this value on both exits.
oldAlerts = Core.application.DisplayAlerts;

// GetTempFileName creates an empty file and returns its path; WriteAllBytes then overwrites it
// with the embedded workbook bytes.
excelPath=System.IO.Path.GetTempFileName();
File.WriteAllBytes(excelPath, EmbeddedResources.Taskpane01);

// The third argument is Excel's ReadOnly flag, so the workbook opens editable and the cell writes
// below are allowed.
uploadTestWorkbook = Core.application.Workbooks.Open(excelPath, Type.Missing, false);

// This early return reports the open failure with its own pair of resource messages.
if (uploadTestWorkbook == null) {
testResult.failureType=StringResources.GetResourceString(64573);
testResult.failureMessage=StringResources.GetResourceString(64763);
return testResult;
}

// do/while(false) runs once; each break jumps straight to the shared cleanup after the try, with
// retVal deciding pass or fail.
do {
NetOffice.ExcelApi.Worksheet sheet = uploadTestWorkbook.Worksheets[1] as NetOffice.ExcelApi.Worksheet;
// Cells take (row, column). localTestRangeODD is rows 3-7 by columns 2-4 (5x3), remoteTestRange
// rows 3-8 by columns 8-10 (6x3), localTestRangeEVEN rows 19-24 by columns 5-7 (6x3),
// remoteTestRange2 rows 19-25 by columns 11-13 (7x3).
NetOffice.ExcelApi.Range localTestRangeODD = sheet.Range(sheet.Cells[3, 2], sheet.Cells[7, 4]);
NetOffice.ExcelApi.Range remoteTestRange = sheet.Range(sheet.Cells[3, 8], sheet.Cells[8, 10]);
NetOffice.ExcelApi.Range localTestRangeEVEN = sheet.Range(sheet.Cells[19, 5], sheet.Cells[24, 7]);
NetOffice.ExcelApi.Range remoteTestRange2 = sheet.Range(sheet.Cells[19, 11], sheet.Cells[25, 13]);

// Shown for the run and hidden again on both exits.
Addin.ctp.Visible = true;

// DateTime.Now is appended so each run publishes under a fresh name, which the later description
// lookups match on.
String name1 = StringResources.GetResourceString(64828) + DateTime.Now;
UserObj user = new BELLERO.Client.UserObj(BELLERO.Client.Common.Configurator.config.id, BELLERO.Client.Common.Configurator.config.email, BELLERO.Client.Common.Configurator.config.user_name);

BELLEROObj apiAccessObj1;
// The file view publishes localTestRangeODD as both range arguments in EDIT state; apiAccessObj1
// is reused as the out target for every publish.
int sentFile1 = BackgroundSync.PublishView(BELLERO.Client.Common.ObjType.FILE, user, BELLERO.Client.Common.Configurator.config.user_name, name1, localTestRangeODD, localTestRangeODD, false, false, out apiAccessObj1, null, null, BELLERO.Client.Common.ViewState.EDIT, null);
// Index 0 is taken as the file just published and index 1 below as the chat, so the sheet's
// internal list must hold them in publish order with nothing ahead of them.
BELLEROObj fileObj = BELLERO.Client.BELLEROObj.GetWsObjListInternal(sheet)[0];

String name2 = StringResources.GetResourceString(64843) + DateTime.Now;
int sentChat1 = BackgroundSync.PublishView(BELLERO.Client.Common.ObjType.CHAT, user, BELLERO.Client.Common.Configurator.config.user_name, name2, remoteTestRange, remoteTestRange, false, false, out apiAccessObj1, null, null, BELLERO.Client.Common.ViewState.EDIT, null);
BELLEROObj chatObj = BELLERO.Client.BELLEROObj.GetWsObjListInternal(sheet)[1];

// Pauses ten seconds before querying the server list, which must already contain both published
// objects for the lookups below to find them.
Thread.Sleep(10000);

// The import target sits two rows below the source block: row 3 + 5 rows + 2 = row 10, column 2,
// leaving rows 8-9 empty.
NetOffice.ExcelApi.Range nextAvaliableRange = sheet.Cells[localTestRangeODD.Row + localTestRangeODD.Rows.Count + 2, localTestRangeODD.Column];
object selected = nextAvaliableRange.Select();

// The same request is reused for every server list fetch in this method.
BrowseRequest browseRequest = new BrowseRequest("", 0, 10, null);
List<BELLEROObj> objList = API.GetObjectList(browseRequest).belleroObjList;
BELLEROObj belleroObjFile = null;
foreach (var curObj in objList) {
if (curObj.id == fileObj.id) {
// Same server id but a different localId marks the server-side copy. If nothing matches,
// belleroObjFile stays null, the next line throws, and the catch reports a failure.
if (curObj.localId != fileObj.localId) //remote obj
belleroObjFile = curObj;
}
}
// The server copy is placed at the target cell, reading from remote cell (1,1) a block the size of
// the source, 5 rows by 3 columns, as a manual INTERVAL import that SynchronizeObject then brings
// in.
belleroObjFile.firstRow = nextAvaliableRange.Row;
belleroObjFile.firstCol = nextAvaliableRange.Column;
belleroObjFile.firstRemoteRow = 1;
belleroObjFile.firstRemoteCol = 1;
belleroObjFile.remoteRows = localTestRangeODD.Rows.Count;
belleroObjFile.remoteCols = localTestRangeODD.Columns.Count;
belleroObjFile.isAutomatic = false;
belleroObjFile.ws = sheet;
belleroObjFile.partialType = PartialType.INTERVAL;
int Sent1 = BackgroundSync.SynchronizeObject(belleroObjFile);
// The chat copy goes to row 3 + 6 + 2 = 11, column 8, below remoteTestRange.
nextAvaliableRange = sheet.Cells[remoteTestRange.Row + remoteTestRange.Rows.Count + 2, remoteTestRange.Column];
nextAvaliableRange.Select();

// The list is fetched again and the chat copy is matched the same way as the file copy; a missing
// match likewise throws on the next assignment and ends in the catch.
objList = API.GetObjectList(browseRequest).belleroObjList;
BELLEROObj belleroChatObj = null;
foreach (var curObj in objList) {
if (curObj.id == chatObj.id) {
if (curObj.localId != chatObj.localId) //remote obj
belleroChatObj = curObj;
}
}
belleroChatObj.firstRow = nextAvaliableRange.Row;
belleroChatObj.firstCol = nextAvaliableRange.Column;
belleroChatObj.firstRemoteRow = 1;
belleroChatObj.firstRemoteCol = 1;
belleroChatObj.remoteRows = remoteTestRange.Rows.Count;
belleroChatObj.remoteCols = remoteTestRange.Columns.Count;
belleroChatObj.isAutomatic = false;
belleroChatObj.ws = sheet;
belleroChatObj.partialType = PartialType.INTERVAL;
Thread.Sleep(3000); //Ensure delay
int Sent1_1 = BackgroundSync.SynchronizeObject(belleroChatObj);

Thread.Sleep(3000); //Ensure delay
// The tree view is rebuilt before each round of checks so checkTreeViewNodeStatus reads the state
// left by the preceding step.
Addin.myUserControl.populateSyncTreeView(false);
// Expected statuses are given by resource ids: right after import the chat node must show 44315,
// then after another pause the file node 49729 with the chat still at 44315.
retVal = !Addin.myUserControl.checkTreeViewNodeStatus(uploadTestWorkbook, chatObj.localId, StringResources.GetResourceString(44315));
if (retVal) break;
Thread.Sleep(3000); //Ensure delay
Addin.myUserControl.populateSyncTreeView(false);
retVal = !Addin.myUserControl.checkTreeViewNodeStatus(uploadTestWorkbook, belleroObjFile.localId, StringResources.GetResourceString(49729));
if (retVal) break;
retVal = !Addin.myUserControl.checkTreeViewNodeStatus(uploadTestWorkbook, chatObj.localId, StringResources.GetResourceString(44315));
if (retVal) break;

// nextAvaliableRange still points at the chat import cell (11, 8), so this block is rows 11-15 by
// columns 8-10, sized by localTestRangeODD's 5 rows by 3 columns.
NetOffice.ExcelApi.Range remoteStatusRange = sheet.Range(sheet.Cells[nextAvaliableRange.Row, nextAvaliableRange.Column], sheet.Cells[nextAvaliableRange.Row + localTestRangeODD.Rows.Count - 1, nextAvaliableRange.Column + localTestRangeODD.Columns.Count - 1]);
// Writing cell (3, 2), the first cell of the published file's source, gives SyncWorksheet a local
// change; both nodes must then show 52900.
localTestRangeODD.Cells[1, 1].Value2 = StringResources.GetResourceString(64688);

BackgroundSync.SyncWorksheet(sheet);

Thread.Sleep(3000); //Ensure delay
Addin.myUserControl.populateSyncTreeView(false);
retVal = !Addin.myUserControl.checkTreeViewNodeStatus(uploadTestWorkbook, belleroObjFile.localId, StringResources.GetResourceString(52900));
if (retVal) break;
retVal = !Addin.myUserControl.checkTreeViewNodeStatus(uploadTestWorkbook, chatObj.localId, StringResources.GetResourceString(52900));
if (retVal) break;

// After RefreshWorksheet the file node is expected back at 49729 while the chat node stays at
// 52900.
BackgroundSync.RefreshWorksheet(sheet);

Thread.Sleep(3000); //Ensure delay
Addin.myUserControl.populateSyncTreeView(false);
retVal = !Addin.myUserControl.checkTreeViewNodeStatus(uploadTestWorkbook, belleroObjFile.localId, StringResources.GetResourceString(49729));
if (retVal) break;
retVal = !Addin.myUserControl.checkTreeViewNodeStatus(uploadTestWorkbook, chatObj.localId, StringResources.GetResourceString(52900));
if (retVal) break;

// A second edit to the same source cell, after which the owned FILE entry named name1 is found on
// the sheet and pushed with PushObjectUpdate; both nodes must then show 52900.
localTestRangeODD.Cells[1, 1].Value2 = StringResources.GetResourceString(64707);

wsObjList = BELLERO.Client.BELLEROObj.GetWsObjList(sheet);
BELLEROObj syncTest4=null;
foreach (BELLEROObj o in wsObjList.list) {
if (o.type == BELLERO.Client.Common.ObjType.FILE) {
if (o.getPermission() == BELLERO.Client.Common.ViewPermissionType.OWNER) {
if (o.description == name1) { syncTest4 = o; break; }
}
}
}
wsObjList.Dispose();

RibbonCommands.PushObjectUpdate(syncTest4, false, false);

Thread.Sleep(3000); //Ensure delay
Addin.myUserControl.populateSyncTreeView(false);
retVal = !Addin.myUserControl.checkTreeViewNodeStatus(uploadTestWorkbook, belleroObjFile.localId, StringResources.GetResourceString(52900));
if (retVal) break;
retVal = !Addin.myUserControl.checkTreeViewNodeStatus(uploadTestWorkbook, chatObj.localId, StringResources.GetResourceString(52900));
if (retVal) break;

// PushObject on the imported file copy is expected to return its node to 49729 while the chat
// stays at 52900.
RibbonCommands.PushObject(belleroObjFile, false);

Thread.Sleep(3000); //Ensure delay
Addin.myUserControl.populateSyncTreeView(false);
retVal = !Addin.myUserControl.checkTreeViewNodeStatus(uploadTestWorkbook, belleroObjFile.localId, StringResources.GetResourceString(49729));
if (retVal) break;
retVal = !Addin.myUserControl.checkTreeViewNodeStatus(uploadTestWorkbook, chatObj.localId, StringResources.GetResourceString(52900));
if (retVal) break;

NetOffice.ExcelApi.Range remoteStatusRange2 = sheet.Range(sheet.Cells[remoteStatusRange.Row, remoteStatusRange.Column], sheet.Cells[remoteStatusRange.Row + remoteTestRange.Rows.Count - 1, remoteStatusRange.Column + remoteTestRange.Columns.Count - 1]);
// Cell (11, 8) is the first cell of the imported chat copy; after the sync the chat node stays at
// 52900, and after the refresh both nodes must show 49729.
remoteStatusRange[1, 1].Value2 = StringResources.GetResourceString(64858);

BackgroundSync.SyncWorksheet(sheet);

Thread.Sleep(3000); //Ensure delay
Addin.myUserControl.populateSyncTreeView(false);
retVal = !Addin.myUserControl.checkTreeViewNodeStatus(uploadTestWorkbook, belleroObjFile.localId, StringResources.GetResourceString(49729));
if (retVal) break;
retVal = !Addin.myUserControl.checkTreeViewNodeStatus(uploadTestWorkbook, chatObj.localId, StringResources.GetResourceString(52900));
if (retVal) break;

BackgroundSync.RefreshWorksheet(sheet);

Thread.Sleep(3000); //Ensure delay
Addin.myUserControl.populateSyncTreeView(false);
retVal = !Addin.myUserControl.checkTreeViewNodeStatus(uploadTestWorkbook, belleroObjFile.localId, StringResources.GetResourceString(49729));
if (retVal) break;
retVal = !Addin.myUserControl.checkTreeViewNodeStatus(uploadTestWorkbook, chatObj.localId, StringResources.GetResourceString(49729));
if (retVal) break;

// The second round repeats the publish and import cycle with the EVEN and second chat ranges,
// matching server objects by their description instead of by id.
String name1_2 = StringResources.GetResourceString(64875) + DateTime.Now;
int sentFile1_2 = BackgroundSync.PublishView(BELLERO.Client.Common.ObjType.FILE, user, BELLERO.Client.Common.Configurator.config.user_name, name1_2, localTestRangeEVEN, localTestRangeEVEN, false, false, out apiAccessObj1, null, null, BELLERO.Client.Common.ViewState.EDIT, null);

String name2_2 = StringResources.GetResourceString(64890) + DateTime.Now;
int sentChat1_2 = BackgroundSync.PublishView(BELLERO.Client.Common.ObjType.CHAT, user, BELLERO.Client.Common.Configurator.config.user_name, name2_2, remoteTestRange2, remoteTestRange2, false, false, out apiAccessObj1, null, null, BELLERO.Client.Common.ViewState.EDIT, null);

// Target is row 19 + 6 + 2 = 27, column 5.
nextAvaliableRange = sheet.Cells[localTestRangeEVEN.Row + localTestRangeEVEN.Rows.Count + 2, localTestRangeEVEN.Column];
nextAvaliableRange.Select();

BELLEROObj belleroObjFile2 = null;
// If no server object has this description, belleroObjFile2 stays null, the next assignment
// throws, and the catch reports failure.
foreach (var curObj in API.GetObjectList(browseRequest).belleroObjList) {
if (curObj.description == name1_2) { belleroObjFile2 = curObj; break; }
}
belleroObjFile2.firstRow = nextAvaliableRange.Row;
belleroObjFile2.firstCol = nextAvaliableRange.Column;
belleroObjFile2.firstRemoteRow = 1;
belleroObjFile2.firstRemoteCol = 1;
belleroObjFile2.remoteRows = localTestRangeEVEN.Rows.Count;
belleroObjFile2.remoteCols = localTestRangeEVEN.Columns.Count;
belleroObjFile2.isAutomatic = false;
belleroObjFile2.ws = sheet;
belleroObjFile2.partialType = PartialType.INTERVAL;
int Sent2 = BackgroundSync.SynchronizeObject(belleroObjFile2);

// Target is row 19 + 7 + 2 = 28, column 11.
nextAvaliableRange = sheet.Cells[remoteTestRange2.Row + remoteTestRange2.Rows.Count + 2, remoteTestRange2.Column];
object selected2 = nextAvaliableRange.Select();

BELLEROObj belleroChatObj2 = null;
foreach (var curObj in API.GetObjectList(browseRequest).belleroObjList) {
if (curObj.description == name2_2) { belleroChatObj2 = curObj; break; }
}
belleroChatObj2.firstRow = nextAvaliableRange.Row;
belleroChatObj2.firstCol = nextAvaliableRange.Column;
belleroChatObj2.firstRemoteRow = 1;
belleroChatObj2.firstRemoteCol = 1;
belleroChatObj2.remoteRows = remoteTestRange2.Rows.Count;
belleroChatObj2.remoteCols = remoteTestRange2.Columns.Count;
belleroChatObj2.isAutomatic = false;
belleroChatObj2.ws = sheet;
belleroChatObj2.partialType = PartialType.INTERVAL;
int Sent2_2 = BackgroundSync.SynchronizeObject(belleroChatObj2);

Thread.Sleep(3000); //Ensure delay

// The imported chat copy is found on the sheet by the second chat's server id together with EDIT
// permission.
BELLEROObj syncTestImport=null;
var importCandidates = BELLERO.Client.BELLEROObj.GetWsObjList(sheet).list;
foreach (BELLEROObj o in importCandidates) {
if (o.id.Equals(belleroChatObj2.id)) {
if (o.getPermission() == BELLERO.Client.Common.ViewPermissionType.EDIT) { 
syncTestImport = o; break; }
}
}

// A missing imported copy is reported as a failed check rather than through an exception.
if (syncTestImport == null) {
retVal = true;
break;
}

Thread.Sleep(3000); //Ensure delay
Addin.myUserControl.populateSyncTreeView(false);
// After the second imports the new chat copy must show 44315, while both first-round objects and
// the second file copy show 49729.
retVal = !Addin.myUserControl.checkTreeViewNodeStatus(uploadTestWorkbook, syncTestImport.localId, StringResources.GetResourceString(44315));
if (retVal) break;
Thread.Sleep(3000); //Ensure delay

Addin.myUserControl.populateSyncTreeView(false);
retVal = !Addin.myUserControl.checkTreeViewNodeStatus(uploadTestWorkbook, belleroObjFile.localId, StringResources.GetResourceString(49729));
if (retVal) break;
retVal = !Addin.myUserControl.checkTreeViewNodeStatus(uploadTestWorkbook, chatObj.localId, StringResources.GetResourceString(49729));
if (retVal) break;
retVal = !Addin.myUserControl.checkTreeViewNodeStatus(uploadTestWorkbook, belleroObjFile2.localId, StringResources.GetResourceString(49729));
if (retVal) break;
retVal = !Addin.myUserControl.checkTreeViewNodeStatus(uploadTestWorkbook, syncTestImport.localId, StringResources.GetResourceString(44315));
if (retVal) break;

// nextAvaliableRange is now (28, 11), so this block spans rows 28-33 by columns 11-13 using
// localTestRangeEVEN's 6x3 size; only its first cell is written below.
NetOffice.ExcelApi.Range remoteStatusRange3 = sheet.Range(sheet.Cells[nextAvaliableRange.Row, nextAvaliableRange.Column], sheet.Cells[nextAvaliableRange.Row + localTestRangeEVEN.Rows.Count - 1, nextAvaliableRange.Column + localTestRangeEVEN.Columns.Count - 1]);
// Editing cell (19, 5), the first cell of the second file's source, and then pushing the owned
// entry named name1_2 must move only belleroObjFile2's node to 52900.
localTestRangeEVEN.Cells[1, 1].Value2 = StringResources.GetResourceString(64905);

wsObjList = BELLERO.Client.BELLEROObj.GetWsObjList(sheet);
BELLEROObj syncTest4_2=null;
foreach (BELLEROObj o in wsObjList.list) {
if (o.type == BELLERO.Client.Common.ObjType.FILE) {
if (o.getPermission() == BELLERO.Client.Common.ViewPermissionType.OWNER) {
if (o.description == name1_2) { syncTest4_2 = o; break; }
}
}
}
wsObjList.Dispose();

RibbonCommands.PushObjectUpdate(syncTest4_2, false, false);

Thread.Sleep(3000); //Ensure delay
Addin.myUserControl.populateSyncTreeView(false);
retVal = !Addin.myUserControl.checkTreeViewNodeStatus(uploadTestWorkbook, belleroObjFile.localId, StringResources.GetResourceString(49729));
if (retVal) break;
retVal = !Addin.myUserControl.checkTreeViewNodeStatus(uploadTestWorkbook, chatObj.localId, StringResources.GetResourceString(49729));
if (retVal) break;
retVal = !Addin.myUserControl.checkTreeViewNodeStatus(uploadTestWorkbook, belleroObjFile2.localId, StringResources.GetResourceString(52900));
if (retVal) break;
retVal = !Addin.myUserControl.checkTreeViewNodeStatus(uploadTestWorkbook, syncTestImport.localId, StringResources.GetResourceString(44315));
if (retVal) break;

// The EDIT-permission FILE entry with the same description is the imported second file; pushing it
// must bring belleroObjFile2's node back to 49729.
wsObjList = BELLERO.Client.BELLEROObj.GetWsObjList(sheet);
BELLEROObj syncTest1_2=null;
foreach (BELLEROObj o in wsObjList.list) {
if (o.type == BELLERO.Client.Common.ObjType.FILE) {
if (o.getPermission() == BELLERO.Client.Common.ViewPermissionType.EDIT) {
if (o.description == name1_2) { syncTest1_2 = o; break; }
}
}
}
wsObjList.Dispose();

RibbonCommands.PushObject(syncTest1_2, false);

Thread.Sleep(3000); //Ensure delay
Addin.myUserControl.populateSyncTreeView(false);
retVal = !Addin.myUserControl.checkTreeViewNodeStatus(uploadTestWorkbook, belleroObjFile.localId, StringResources.GetResourceString(49729));
if (retVal) break;
retVal = !Addin.myUserControl.checkTreeViewNodeStatus(uploadTestWorkbook, chatObj.localId, StringResources.GetResourceString(49729));
if (retVal) break;
retVal = !Addin.myUserControl.checkTreeViewNodeStatus(uploadTestWorkbook, belleroObjFile2.localId, StringResources.GetResourceString(49729));
if (retVal) break;
retVal = !Addin.myUserControl.checkTreeViewNodeStatus(uploadTestWorkbook, syncTestImport.localId, StringResources.GetResourceString(44315));
if (retVal) break;

NetOffice.ExcelApi.Range remoteStatusRange4 = sheet.Range(sheet.Cells[remoteStatusRange3.Row, remoteStatusRange3.Column], sheet.Cells[remoteStatusRange3.Row + remoteTestRange2.Rows.Count - 1, remoteStatusRange3.Column + remoteTestRange2.Columns.Count - 1]);
// Writes cell (28, 11), the first cell of the imported second chat, then pushes the owned chat
// entry named name2_2; only the import node is expected to change, to 52900.
remoteStatusRange3[1, 1].Value2 = StringResources.GetResourceString(64922);

wsObjList = BELLERO.Client.BELLEROObj.GetWsObjList(sheet);
BELLEROObj imports_2=null;
foreach (BELLEROObj o in wsObjList.list) {
if (o.type == BELLERO.Client.Common.ObjType.CHAT && o.getPermission() == BELLERO.Client.Common.ViewPermissionType.OWNER) {
if (o.description == name2_2) { imports_2 = o; break; }
}
}
wsObjList.Dispose();
RibbonCommands.PushObjectUpdate(imports_2, false, false);

Thread.Sleep(3000); //Ensure delay
Addin.myUserControl.populateSyncTreeView(false);
retVal = !Addin.myUserControl.checkTreeViewNodeStatus(uploadTestWorkbook, belleroObjFile.localId, StringResources.GetResourceString(49729));
if (retVal) break;
retVal = !Addin.myUserControl.checkTreeViewNodeStatus(uploadTestWorkbook, chatObj.localId, StringResources.GetResourceString(49729));
if (retVal) break;
retVal = !Addin.myUserControl.checkTreeViewNodeStatus(uploadTestWorkbook, belleroObjFile2.localId, StringResources.GetResourceString(49729));
if (retVal) break;
retVal = !Addin.myUserControl.checkTreeViewNodeStatus(uploadTestWorkbook, syncTestImport.localId, StringResources.GetResourceString(52900));
if (retVal) break;

// Pushing the EDIT-permission chat entry named name2_2 must leave every node, the import included,
// at 49729.
wsObjList = BELLERO.Client.BELLEROObj.GetWsObjList(sheet);
BELLEROObj imports_2_2=null;
foreach (BELLEROObj o in wsObjList.list) {
if (o.type == BELLERO.Client.Common.ObjType.CHAT && o.getPermission() == BELLERO.Client.Common.ViewPermissionType.EDIT) {
if (o.description == name2_2) { imports_2_2 = o; break; }
}
}
wsObjList.Dispose();

RibbonCommands.PushObject(imports_2_2, false);

Thread.Sleep(3000); //Ensure delay
Addin.myUserControl.populateSyncTreeView(false);
retVal = !Addin.myUserControl.checkTreeViewNodeStatus(uploadTestWorkbook, belleroObjFile.localId, StringResources.GetResourceString(49729));
if (retVal) break;
retVal = !Addin.myUserControl.checkTreeViewNodeStatus(uploadTestWorkbook, chatObj.localId, StringResources.GetResourceString(49729));
if (retVal) break;
retVal = !Addin.myUserControl.checkTreeViewNodeStatus(uploadTestWorkbook, belleroObjFile2.localId, StringResources.GetResourceString(49729));
if (retVal) break;
// The last check needs no break because the loop ends here either way; retVal carries its result
// out.
retVal = !Addin.myUserControl.checkTreeViewNodeStatus(uploadTestWorkbook, syncTestImport.localId, StringResources.GetResourceString(49729));
} while (false);

} catch (Exception e) {
// On any exception the workbook is closed without saving, the temp file is removed and the failure
// fields are set, and then credentials, login and DisplayAlerts are restored before returning.
Core.RemoveAllEvents();
uploadTestWorkbook.Close(false, false);
Core.AddAllEvents();

if (excelPath != "") File.Delete(excelPath);

testResult.failureType=StringResources.GetResourceString(60349);
testResult.failureMessage=StringResources.GetResourceString(64939);

BELLERO.Client.Common.Configurator.config.password = oldPassword;
BELLERO.Client.Common.Configurator.config.user_name = oldUser;
BELLERO.Client.Common.Configurator.config.email = oldEmail;
BELLERO.Client.Common.Configurator.config.id = oldId;
// Logs back in with the restored credentials, using the same payload shape and error-prefix check
// as the initial login.
jsonServiceRequest = JsonConvert.SerializeObject(new BELLERO.Client.Common.ClientLogin(StringResources.GetResourceString(64184), "", 80, true, false, false, "", false, BELLERO.Client.Common.Configurator.config.user_name, BELLERO.Client.Common.CommonUtil.DecryptString(BELLERO.Client.Common.Configurator.config.password), "", 0, "", "", new BELLERO.Client.Common.Culture(null), false));
retVal2 = PipeBridge.SendRequest(BELLERO.Client.Common.BELLEROGetType.LOGIN_USER, jsonServiceRequest);
if (retVal2.StartsWith(StringResources.GetResourceString(11327))) BELLERO.Client.Common.Error.DeserializeException(retVal2);
Core.application.DisplayAlerts = oldAlerts;

Addin.ctp.Visible = false;
return testResult;
}

// The normal exit performs the same cleanup as the catch in the same order, then decides pass or
// fail from retVal.
if (wsObjList != null) wsObjList.Dispose();
Core.RemoveAllEvents();
uploadTestWorkbook.Close(false, false);
Core.AddAllEvents();

if (excelPath != "") File.Delete(excelPath);

BELLERO.Client.Common.Configurator.config.password = oldPassword;
BELLERO.Client.Common.Configurator.config.user_name = oldUser;
BELLERO.Client.Common.Configurator.config.email = oldEmail;
BELLERO.Client.Common.Configurator.config.id = oldId;
jsonServiceRequest = JsonConvert.SerializeObject(new BELLERO.Client.Common.ClientLogin(StringResources.GetResourceString(64184), "", 80, true, false, false, "", false, BELLERO.Client.Common.Configurator.config.user_name, BELLERO.Client.Common.CommonUtil.DecryptString(BELLERO.Client.Common.Configurator.config.password), "", 0, "", "", new BELLERO.Client.Common.Culture(null), false));
retVal2 = PipeBridge.SendRequest(BELLERO.Client.Common.BELLEROGetType.LOGIN_USER, jsonServiceRequest);
if (retVal2.StartsWith(StringResources.GetResourceString(11327))) BELLERO.Client.Common.Error.DeserializeException(retVal2);
Core.application.DisplayAlerts = oldAlerts;

Addin.ctp.Visible = false;
// True means a status check failed or the import was missing; otherwise testResult returns with
// its failure fields untouched.
if (retVal) {
testResult.failureType=StringResources.GetResourceString(60349);
testResult.failureMessage=StringResources.GetResourceString(64939);
return testResult;
}
else return testResult;
}
    }
}
