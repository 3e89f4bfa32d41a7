/*
 * Three test scenarios that check how publishing and synchronizing sheet ranges behave against a
 * live Excel instance. Each one closes all workbooks, opens a blank one, and swaps four identity
 * fields in the shared Configurator.config for values from string resources. It then logs in
 * through PipeBridge, writes an embedded workbook to a temp file, opens it and publishes the used
 * range of its first sheet with BackgroundSync.PublishView. Finally it checks the object list
 * attached to that sheet. Core.application and Configurator.config are global, so the saved values
 * are written back on the normal and exception paths. A returned TestCaseResult with failureType
 * and failureMessage unset means the scenario passed.
 */
using NetOffice.ExcelApi;
using Newtonsoft.Json;
using BELLERO.Client;
using BELLERO.Client.Common;
using System;
using System.IO;

#pragma warning disable 618

namespace SheetExport
{
	partial class ExcelSyncScenarios
	{
		/// <summary>
		/// Fails when publishing as object type 3 leaves at least one object attached to the sheet,
		/// so it passes only when the sheet's object list stays empty.
		/// </summary>
		[TestCategory("unit")]
		public TestCaseResult ValidateSendTemplate()
		{
			// Event hooks are removed before every open workbook is closed and added back
			// afterwards, so the close runs without them attached.
			Core.RemoveAllEvents();
			Core.application.Workbooks.Close();
			Core.AddAllEvents();
			Workbook newworkbook = Core.application.Workbooks.Add(1);
			newworkbook.Activate();

			// These four values are written back at the end of the normal and exception paths,
			// because the config is shared with the rest of the client.
			string oldpwd = Configurator.config.password;
			string oldusername = Configurator.config.user_name;
			string oldemail = Configurator.config.email;
			string oldid = Configurator.config.id;

			Configurator.config.password = StringResources.GetResourceString(60429);
			Configurator.config.user_name = StringResources.GetResourceString(60494);
			Configurator.config.email = StringResources.GetResourceString(60494);
			Configurator.config.id = StringResources.GetResourceString(64111);

			// Builds a login request from the swapped user name and the decrypted swapped
			// password, serializes it to JSON and sends it as request type 14. A reply that starts
			// with the resource prefix is handed to Error.DeserializeException.
			string json1 = JsonConvert.SerializeObject(new ClientLogin(StringResources.GetResourceString(64184), "", 80, true, false, false, "", false, Configurator.config.user_name, CommonUtil.DecryptString(Configurator.config.password), "", 0, "", "", new Culture(null), false));
			string returnda = PipeBridge.SendRequest((BELLEROGetType)14, json1);
			if (returnda.StartsWith(StringResources.GetResourceString(11327)))
			{
				Error.DeserializeException(returnda);
            }


            TestCaseResult returnvalue = new TestCaseResult(System.Reflection.MethodBase.GetCurrentMethod());
			string temppath = "";
            Workbook abook = null;
            bool test = false;
			bool DisplayAlert = true;
			try
            {
				// DisplayAlerts is captured first so it can be written back on exit; if capture
				// fails, the exception path writes back the initial true.
				DisplayAlert = Core.application.DisplayAlerts;
				// GetTempFileName creates an empty file and returns its path, which WriteAllBytes
				// then overwrites with the embedded workbook. If it throws, temppath stays "" and
				// the later delete is skipped.
				temppath = Path.GetTempFileName();
				File.WriteAllBytes(temppath, EmbeddedResources.Send01);
				abook = Core.application.Workbooks.Open(temppath, Type.Missing, false);
				if (abook == null)
				{
					returnvalue.failureType = StringResources.GetResourceString(64283);
					returnvalue.failureMessage = StringResources.GetResourceString(66046);
					return returnvalue;
				}
				// Excel collections are 1-based, so this is the first sheet of the opened
				// template.
				Worksheet isheet = abook.Worksheets[1] as Worksheet;
				Range sheetrange = isheet.UsedRange;
				UserObj tempuser = new UserObj(Configurator.config.id, Configurator.config.email, Configurator.config.user_name);
				BELLEROObj outsssobj;
				// The view name gets the current time appended, so repeated runs produce different
				// names. The same UsedRange is passed as both range arguments.
				int returnint3 = BackgroundSync.PublishView((ObjType)3, tempuser, Configurator.config.user_name, StringResources.GetResourceString(66105) + DateTime.Now.ToString(), sheetrange, sheetrange, false, false, out outsssobj, null, null, 0, null);
				test = BELLEROObj.GetWsObjListInternal(isheet).Count > 0;
			}
			catch (Exception)
			{
				// Events are detached around the close and passing false as the first argument
				// closes without saving. The null check covers a failure that happens before or
				// during Open.
				Core.RemoveAllEvents();
				if (abook != null)
				{
					abook.Close(false, false, Type.Missing);
				}
				Core.AddAllEvents();
				if (temppath != "")
				{
					File.Delete(temppath);
				}
				returnvalue.failureType = StringResources.GetResourceString(65183);
				returnvalue.failureMessage = StringResources.GetResourceString(66124);
				Configurator.config.password = oldpwd;
				Configurator.config.user_name = oldusername;
				Configurator.config.email = oldemail;
				Configurator.config.id = oldid;

                Core.application.DisplayAlerts = DisplayAlert;
                return returnvalue;
			}
            Core.RemoveAllEvents();
			abook.Close(false, false, Type.Missing);
            Core.AddAllEvents();
			if (temppath != "")
			{
				File.Delete(temppath);
			}
			Configurator.config.password = oldpwd;
			Configurator.config.user_name = oldusername;
			Configurator.config.email = oldemail;
			Configurator.config.id = oldid;
			Core.application.DisplayAlerts = DisplayAlert;
			if (test) { returnvalue.failureType = StringResources.GetResourceString(64405); returnvalue.failureMessage = StringResources.GetResourceString(66187); return returnvalue; };
			return returnvalue;
		}
		/// <summary>
		/// Same flow as the send scenario but with the Export01 template and object type 5. It
		/// fails when no object is attached to the sheet after publishing. After the credentials
		/// are restored it logs in again with them, on both the normal and exception paths.
		/// </summary>
		[TestCategory("unit")]
		public TestCaseResult ValidateExportTemplate()
		{
			Core.RemoveAllEvents();
			Core.application.Workbooks.Close();
			Core.AddAllEvents();
			Workbook newworkbook = Core.application.Workbooks.Add(1);
			newworkbook.Activate();


			string oldpwd = Configurator.config.password;
			string oldusername = Configurator.config.user_name;
			string oldemail = Configurator.config.email;
			string oldid = Configurator.config.id;

			Configurator.config.password = StringResources.GetResourceString(60429);
			Configurator.config.user_name = StringResources.GetResourceString(60494);
			Configurator.config.email = StringResources.GetResourceString(60494);
			Configurator.config.id = StringResources.GetResourceString(64111);
			string json1 = JsonConvert.SerializeObject(new ClientLogin(StringResources.GetResourceString(64184), "", 80, true, false, false, "", false, Configurator.config.user_name, CommonUtil.DecryptString(Configurator.config.password), "", 0, "", "", new Culture(null), false));
			string returnda = PipeBridge.SendRequest((BELLEROGetType)14, json1);
			if (returnda.StartsWith(StringResources.GetResourceString(11327)))
			{
				Error.DeserializeException(returnda);
            }

            TestCaseResult returnvalue = new TestCaseResult(System.Reflection.MethodBase.GetCurrentMethod());
			string temppath = "";
            Workbook abook = null;
			bool test = false;
            bool DisplayAlert = true;
            try
            {
				DisplayAlert = Core.application.DisplayAlerts;
				temppath = Path.GetTempFileName();
				File.WriteAllBytes(temppath, EmbeddedResources.Export01);
				abook = Core.application.Workbooks.Open(temppath, Type.Missing, false);
				if (abook == null)
				{
					returnvalue.failureType = StringResources.GetResourceString(64573);
					returnvalue.failureMessage = StringResources.GetResourceString(66246);

					return returnvalue;
				}
				Worksheet isheet = abook.Worksheets[1] as Worksheet;
				Range sheetrange = isheet.UsedRange;
				UserObj tempuser = new UserObj(Configurator.config.id, Configurator.config.email, Configurator.config.user_name);
				BELLEROObj outsssobj;
				int returnint5 = BackgroundSync.PublishView((ObjType)5, tempuser, Configurator.config.user_name, StringResources.GetResourceString(66315) + DateTime.Now.ToString(), sheetrange, sheetrange, false, false, out outsssobj, null, null, 0, null);
				var objlist = BELLEROObj.GetWsObjListInternal(isheet);
                BELLEROObj sssobj1 = null;
				if(objlist.Count > 0)
                {
                    sssobj1 = objlist[0];
                }                
                // test becomes true, which means failure, only when the sheet's object list is
                // empty.
                test = sssobj1 == null;
			}
			catch (Exception)
			{
				Core.RemoveAllEvents();
				if (abook != null)
				{
					abook.Close(false, false, Type.Missing);
				}
				Core.AddAllEvents();
				if (temppath != "")
				{
					File.Delete(temppath);
				}
				returnvalue.failureType = StringResources.GetResourceString(65726);
				returnvalue.failureMessage = StringResources.GetResourceString(66328);
				Configurator.config.password = oldpwd;
				Configurator.config.user_name = oldusername;
				Configurator.config.email = oldemail;
				Configurator.config.id = oldid;
				// Logs in again with the restored credentials so the client session matches the
				// original user rather than the test identity.
				json1 = JsonConvert.SerializeObject(new ClientLogin(StringResources.GetResourceString(64184), "", 80, true, false, false, "", false, Configurator.config.user_name, CommonUtil.DecryptString(Configurator.config.password), "", 0, "", "", new Culture(null), false));
				returnda = PipeBridge.SendRequest((BELLEROGetType)14, json1);
				if (returnda.StartsWith(StringResources.GetResourceString(11327)))
				{
					Error.DeserializeException(returnda);
				}
				Core.application.DisplayAlerts = DisplayAlert;
				return returnvalue;
			}
            Core.RemoveAllEvents();
			abook.Close(false, false, Type.Missing);
			Core.AddAllEvents();
			if (temppath != "")
			{
				File.Delete(temppath);
			}
			Configurator.config.password = oldpwd;
			Configurator.config.user_name = oldusername;
			Configurator.config.email = oldemail;
			Configurator.config.id = oldid;

			json1 = JsonConvert.SerializeObject(new ClientLogin(StringResources.GetResourceString(64184), "", 80, true, false, false, "", false, Configurator.config.user_name, CommonUtil.DecryptString(Configurator.config.password), "", 0, "", "", new Culture(null), false));
			returnda = PipeBridge.SendRequest((BELLEROGetType)14, json1);
			if (returnda.StartsWith(StringResources.GetResourceString(11327)))
			{
				Error.DeserializeException(returnda);
            }
            
			Core.application.DisplayAlerts = DisplayAlert;

            if (test) { returnvalue.failureType = StringResources.GetResourceString(65796); returnvalue.failureMessage = StringResources.GetResourceString(66381); return returnvalue; };
			return returnvalue;
		}
		/// <summary>
		/// Publishes the Export01 sheet as a WS object, then places a second copy of its data below
		/// the used range by synchronizing a listed object into that spot. It fails if no object
		/// was attached, if the synced object is not of type WS, or if RangesEqual reports that the
		/// copy differs from the source.
		/// </summary>
		[TestCategory("unit")]
		public TestCaseResult ValidateWorksheetRange()
		{
			Core.RemoveAllEvents();
			Core.application.Workbooks.Close();
			Core.AddAllEvents();
			Workbook newworkbook = Core.application.Workbooks.Add(1);
			newworkbook.Activate();


			string oldpwd = Configurator.config.password;
			string oldusername = Configurator.config.user_name;
			string oldemail = Configurator.config.email;
			string oldid = Configurator.config.id;

			Configurator.config.password = StringResources.GetResourceString(60429);
			Configurator.config.user_name = StringResources.GetResourceString(60494);
			Configurator.config.email = StringResources.GetResourceString(60494);
			Configurator.config.id = StringResources.GetResourceString(64111);
			string json1 = JsonConvert.SerializeObject(new ClientLogin(StringResources.GetResourceString(64184), "", 80, true, false, false, "", false, Configurator.config.user_name, CommonUtil.DecryptString(Configurator.config.password), "", 0, "", "", new Culture(null), false));
			string returnda = PipeBridge.SendRequest((BELLEROGetType)14, json1);
			if (returnda.StartsWith(StringResources.GetResourceString(11327)))
			{
				Error.DeserializeException(returnda);
            }

            TestCaseResult returnvalue = new TestCaseResult(System.Reflection.MethodBase.GetCurrentMethod());
			string temppath = "";
			Workbook abook = null;
			bool test = false;
			bool DisplayAlert = true;
			try
            {
				DisplayAlert = Core.application.DisplayAlerts;
				temppath = Path.GetTempFileName();
				File.WriteAllBytes(temppath, EmbeddedResources.Export01);
				abook = Core.application.Workbooks.Open(temppath, Type.Missing, false);
				if (abook == null)
				{
					returnvalue.failureType = StringResources.GetResourceString(64573);
					returnvalue.failureMessage = StringResources.GetResourceString(66434);

					return returnvalue;
				}
				Worksheet isheet = abook.Worksheets[1] as Worksheet;
				Range sheetrange = isheet.UsedRange;
				UserObj tempuser = new UserObj(Configurator.config.id, Configurator.config.email, Configurator.config.user_name);
				BELLEROObj outsssobj;
				int returnint3 = BackgroundSync.PublishView(ObjType.WS, tempuser, Configurator.config.user_name, StringResources.GetResourceString(64669) + DateTime.Now.ToString(), sheetrange, sheetrange, false, false, out outsssobj, null, null, 0, null);
				// Waits 10 seconds after publishing before reading the sheet's object list.
				System.Threading.Thread.Sleep(10000);
				var objlist = BELLEROObj.GetWsObjListInternal(isheet);
                BELLEROObj sssobj1 = null;
				if(objlist.Count > 0)
                {
                    sssobj1 = objlist[0];
                }                
                test = sssobj1 == null;
				if (!test)
				{
					// Target cell sits two empty rows below the used range in its first column.
					// For example, a used range of A1:C5 gives row 1 + 5 + 2 = 8, so cell A8.
					Range newrange = isheet.Cells[sheetrange.Row + sheetrange.Rows.Count + 2, sheetrange.Column];
					var selectresult1 = newrange.Select();
					// Takes the first entry of the list returned for this browse request. It is
					// then repositioned so the sync writes into the sheet at newrange instead of
					// its stored location.
					BELLEROObj belleroObject = API.GetObjectList(new BrowseRequest("", 0, 10, null)).belleroObjList[0];
					// The local anchor is newrange, and the remote window starts at row 1, column
					// 1 and has the same height and width as the source used range. With A1:C5
					// this requests 5 rows by 3 columns into A8.
					belleroObject.firstRow = newrange.Row;
					belleroObject.firstCol = newrange.Column;
					belleroObject.firstRemoteRow = 1;
					belleroObject.firstRemoteCol = 1;
					belleroObject.remoteRows = sheetrange.Rows.Count;
					belleroObject.remoteCols = sheetrange.Columns.Count;
					belleroObject.isAutomatic = false;
					belleroObject.ws = isheet;
					belleroObject.partialType = PartialType.INTERVAL;
					int returnint5 = BackgroundSync.SynchronizeObject(belleroObject);
					// Covers the block the sync should have filled. With the A1:C5 example it
					// spans rows 8 to 8 + 5 - 1 = 12 and columns 1 to 1 + 3 - 1 = 3, which is
					// A8:C12.
					Range sssrange = isheet.get_Range(isheet.Cells[newrange.Row, newrange.Column], isheet.Cells[newrange.Row + sheetrange.Rows.Count - 1, newrange.Column + sheetrange.Columns.Count - 1]);
					test = belleroObject.type != ObjType.WS;
					if (!test)
					{
						// The cell comparison runs only when the type check passed, so either
						// failure sets test to true.
						test = !RangesEqual(sheetrange, sssrange);
					}
				}
			}
			catch (Exception)
			{
				Core.RemoveAllEvents();
				if (abook != null)
				{
					abook.Close(false, false, Type.Missing);
				}
				Core.AddAllEvents();
				if (temppath != "")
				{
					File.Delete(temppath);
				}
				returnvalue.failureType = StringResources.GetResourceString(65726);
				returnvalue.failureMessage = StringResources.GetResourceString(66501);
				Configurator.config.password = oldpwd;
				Configurator.config.user_name = oldusername;
				Configurator.config.email = oldemail;
				Configurator.config.id = oldid;
				json1 = JsonConvert.SerializeObject(new ClientLogin(StringResources.GetResourceString(64184), "", 80, true, false, false, "", false, Configurator.config.user_name, CommonUtil.DecryptString(Configurator.config.password), "", 0, "", "", new Culture(null), false));
				returnda = PipeBridge.SendRequest((BELLEROGetType)14, json1);
				if (returnda.StartsWith(StringResources.GetResourceString(11327)))
				{
					Error.DeserializeException(returnda);
				}

				Core.application.DisplayAlerts = DisplayAlert;

				return returnvalue;
			}
            Core.RemoveAllEvents();
			abook.Close(false, false, Type.Missing);
			Core.AddAllEvents();
			if (temppath != "")
			{
				File.Delete(temppath);
			}
			Configurator.config.password = oldpwd;
			Configurator.config.user_name = oldusername;
			Configurator.config.email = oldemail;
			Configurator.config.id = oldid;
			json1 = JsonConvert.SerializeObject(new ClientLogin(StringResources.GetResourceString(64184), "", 80, true, false, false, "", false, Configurator.config.user_name, CommonUtil.DecryptString(Configurator.config.password), "", 0, "", "", new Culture(null), false));
			returnda = PipeBridge.SendRequest((BELLEROGetType)14, json1);
			if (returnda.StartsWith(StringResources.GetResourceString(11327)))
			{
				Error.DeserializeException(returnda);
            }
            
			Core.application.DisplayAlerts = DisplayAlert;
			// Only the outcome of the checks decides the failure fields here; the cleanup above
			// has already run on this path.
			if (test) { returnvalue.failureType = StringResources.GetResourceString(65796); returnvalue.failureMessage = StringResources.GetResourceString(66552); return returnvalue; };
			return returnvalue;
		}
	}
}
