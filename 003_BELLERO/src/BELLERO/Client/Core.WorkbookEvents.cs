/*
 * Excel workbook and sheet event handlers that keep the add-in's synced objects tied to live
 * workbooks. On open, the handler registers the workbook's objects and turns chart-export metadata
 * from custom document properties into a new object. It then subscribes active views through the
 * pipe bridge and queues refresh requests for the background thread. On close, it resolves co-edit
 * locks, asks about saving and unsubscribes through SaveWBMetadata. On sheet or workbook
 * activation, objects whose worksheet reference has gone stale are rebound. The object list is
 * shared state guarded by BELLEROObj.BELLEROObjListLocker, and Addin.ActiveWorkbook and
 * Addin.ActiveWorksheet are set along the way.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ExcelApi = NetOffice.ExcelApi;
using OfficeApi = NetOffice.OfficeApi;
using Newtonsoft.Json;
using BELLERO.Client.Common;
using Microsoft.Win32;

namespace BELLERO.Client {
	public static partial class Core {
		#region Events

		/// <summary>
		/// Copies the name of the active chart into the repair form.
		/// </summary>
		private static void RefreshActiveChartName () {
			// Runs only while chart events are attached, and any exception is swallowed, so the
			// repair form keeps its previous values on failure.
			if (chartEventsAttached) {
				try {
					activeChart = application.ActiveChart;
					// With no active chart, the text box and the OK button are left as they were.
					if (activeChart != null) {
						SheetExport.RibbonCommands.ActiveRepairForm.chartNameTextBox.Text = activeChart.Name;
						SheetExport.RibbonCommands.ActiveRepairForm.ok.Enabled = true;
					}
				} catch { }
			}
		}

		/// <summary>
		/// Shows the welcome dialog at most once per session, unless the user turned it off through
		/// the not-ask-again setting. welcomeFormShown is set before ShowDialog, so it is not
		/// offered again even if showing it throws, and failures are only logged at Info level.
		/// </summary>
		private static void ShowWelcomeOnFirstUse (ExcelApi.Workbook wb) {
			try {
				if (!welcomeFormShown) {
					if (!Configurator.config.GetNotAskAgain(Config.TypeNotAskAgain.Welcome)) {
						welcomeFormShown = true;
						WelcomeForm wf = new WelcomeForm();
						wf.welcomeLabel.Text = Strings.WELCOME_LABEL;
						if (wf.ShowDialog () == DialogResult.OK) {
							// The tutorial workbook opens only when the dialog returns OK and the
							// user ticked the tutorial option.
							if (wf.shouldOpenTutorial) {
								SheetExport.BackgroundSync.OpenTemplateWorkbook();
							}
						}
					}
				}
			} catch(Exception exc) {
				Logger.Info("WelcomeForm cannot be shown", exc);
			}
		}

		/// <summary>		
		/// On open of a workbook, construct a view object of it, if any
		/// </summary>
		/// <param name="wb">The workbook that has been opened.</param>
		public static void UI_WorkbookOpen(ExcelApi.Workbook wb) {

			try {
				// With the event mask set, nothing is registered for this workbook.
				if (Error.eventMask) {
					return;
				}
				Logger.Info("Add events");
				// Same welcome logic as ShowWelcomeOnFirstUse, and it shares the welcomeFormShown
				// flag, so whichever runs first suppresses the other.
				if (!welcomeFormShown) {
					if (!Configurator.config.GetNotAskAgain(Config.TypeNotAskAgain.Welcome)) {
						welcomeFormShown = true;
						WelcomeForm wf = new WelcomeForm();
						wf.welcomeLabel.Text = Strings.WELCOME_LABEL;
						if (wf.ShowDialog () == DialogResult.OK) {
							if (wf.shouldOpenTutorial) {
								SheetExport.BackgroundSync.OpenTemplateWorkbook();
							}
						}
					}
				}
				// The workbook's objects are registered before anything else reads the list, so
				// GetWbObjListInternal(wb) below finds them.
				lock(BELLEROObj.BELLEROObjListLocker) {
					BELLEROObj.AddBELLEROObjListInternal(wb);
				}
				// If the active sheet is a chart sheet, ActiveWorksheet keeps its previous value.
				if (wb.ActiveSheet is ExcelApi.Worksheet) {
					Addin.ActiveWorksheet = (ExcelApi.Worksheet)wb.ActiveSheet;
				}
				Addin.ActiveWorkbook = wb;

				List <BELLEROObj> objList = null;

				// Stock metadata stored on each worksheet is replayed through SaveStockChart; its
				// boolean result only chooses the log wording.
				foreach (ExcelApi.Worksheet ws in wb.Worksheets) {
					foreach(var stock in SheetExport.CustomPropertyHelper.LoadStockMetadata(ws)) {
						if (SheetExport.BackgroundSync.SaveStockChart(stock)) {
							Logger.Info("String type stock " + stock.localId + " isin " + stock.ticker.isin + " alfacode " + stock.ticker.alfacode);
						} else {
							Logger.Info("Number type stock " + stock.localId + " isin " + stock.ticker.isin + " alfacode " + stock.ticker.alfacode);
						}
					}
				}

				OfficeApi.DocumentProperties ws_props = (OfficeApi.DocumentProperties)wb.CustomDocumentProperties;

				// Chart
				try {
					bool isChart = false;
					string syncIndex = "";
					string chartName = "";
					string shapeName = "";

					// The property indexer throws when a name is missing. All three properties
					// must be present for isChart to become true, otherwise the chart block does
					// nothing.
					try {
						syncIndex = (string) ws_props[(object)"sync_index"].Value;                    
						chartName = (string) ws_props[(object)"chart_name"].Value;
						shapeName = (string) ws_props[(object)"shape_name"].Value;
						isChart = true;
					} catch { }

					if (isChart) {
						Logger.Info("wb is chart");
						// Sends a minimal view carrying only the sync index and chart name, and
						// asks the pipe bridge for the full view, which becomes a new object.
						string wsViewModel = JsonConvert.SerializeObject(new Common.ViewObj(syncIndex, null, null, 0, chartName, null, null, false, ClientType.DESKTOP, ViewState.ACTIVE, ViewCategory.File));
						string resText = SheetExport.PipeBridge.SendRequest(BELLEROGetType.GET_VIEW_GET_BY_SYNC_INDEX, wsViewModel);
						BELLEROObj wsBELLEROObj = new BELLEROObj(JsonConvert.DeserializeObject<ViewObj>(resText));

						// Binds the object to the first sheet; Sheets is 1-based.
						wsBELLEROObj.ws = (ExcelApi.Worksheet)wb.Sheets [1];
						// The kind is derived from the reported size. -1/-1 means the whole sheet
						// and 0/0 means a chart. Anything else is an interval anchored at A1 both
						// locally and remotely; for example, rows 10 and cols 4 gives INTERVAL
						// with first row and column 1.
						if (wsBELLEROObj.cols == -1 && wsBELLEROObj.rows == -1) {
							wsBELLEROObj.partialType = PartialType.FULL_SHEET;
							wsBELLEROObj.firstRow = 1;
							wsBELLEROObj.firstCol = 1;
						} else if(wsBELLEROObj.rows == 0 && wsBELLEROObj.cols == 0) {
							wsBELLEROObj.partialType = PartialType.CHART;
							wsBELLEROObj.firstRow = 1;
							wsBELLEROObj.firstCol = 1;
						} else {
							wsBELLEROObj.partialType = PartialType.INTERVAL;
							wsBELLEROObj.firstRow = 1;
							wsBELLEROObj.firstCol = 1;
							wsBELLEROObj.firstRemoteRow = 1;
							wsBELLEROObj.firstRemoteCol = 1;
						}

						wsBELLEROObj.remoteCols = wsBELLEROObj.cols;
						wsBELLEROObj.remoteRows = wsBELLEROObj.rows;
						wsBELLEROObj.isAutomatic = false;

						// Cleared so the check below only sees a subscription response when an
						// authenticated subscribe was sent.
						resText = "";
						if (Configurator.isAuthenticated()) {
							wsViewModel = JsonConvert.SerializeObject(new ViewSubscription (wsBELLEROObj.id, wsBELLEROObj.view_server));
							resText = SheetExport.PipeBridge.SendRequest(BELLEROGetType.POST_VIEW_SUBSCRIBE, wsViewModel);
						}

						// A response starting with this resource string is treated as an error.
						// The object is then neither refreshed nor registered, and the properties
						// stay for the next open.
						if (resText.StartsWith(SheetExport.StringResources.GetResourceString(11327))) {
							Logger.Error(BELLERO.Client.Common.Error.GetMessageException(resText).ToString());
						} else {
							// After the refresh, the placeholder shape named by shape_name is
							// removed, and the three properties are deleted. That stops the next
							// open from repeating this conversion; res only holds the return
							// values.
							int res = SheetExport.BackgroundSync.RefreshSheet(wsBELLEROObj, false, true, true);

							foreach (ExcelApi.Shape shape in wsBELLEROObj.ws.Shapes) {
								if (shape.Name.Equals (shapeName)) {
									shape.Delete ();
								}
							}

							res = ws_props[(object)"sync_index"].Delete ();
							res = ws_props[(object)"chart_name"].Delete ();
							res = ws_props[(object)"shape_name"].Delete ();

							lock(BELLEROObj.BELLEROObjListLocker) {
								BELLEROObj.AddBELLEROObjListInternal(wsBELLEROObj);
							}
						}
					}
				} catch (Exception exc) {
					// A failure in the chart block is logged, and the rest of the open handler
					// still runs.
					Logger.Error("Cannot get Chart metadata", exc);
				}

				// Stops when no objects are registered in any workbook.
				lock (BELLEROObj.BELLEROObjListLocker) {
					objList = BELLEROObj.GetObjListInternal ();
					if (objList == null || objList.Count == 0) {
						return;
					}
				}

				SheetExport.RibbonCommands.RefreshSelectedObjects (null);

				List<ClientSubscribeRequest> request_list = new List<ClientSubscribeRequest>();

				// For each object in this workbook: protect its sheet, subscribe it if it is an
				// active file view, then build one refresh request.
				foreach(BELLEROObj obj in BELLEROObj.GetWbObjListInternal(wb)) {	
					SheetExport.BackgroundSync.ProtectSheetOnDispatcher(obj);	

					BELLERO.Client.Common.ClientSubscribeRequest req;
					// Only ACTIVE or LIVE file views are subscribed. A subscribe error skips the
					// rest of this object, including its refresh request.
					if (obj.state == ViewState.ACTIVE || obj.state == ViewState.LIVE) {
						if (obj.category == ViewCategory.File) {
							string wsViewModel = JsonConvert.SerializeObject(new ViewSubscription (obj.id, obj.view_server));
							string resText = SheetExport.PipeBridge.SendRequest(BELLEROGetType.POST_VIEW_SUBSCRIBE, wsViewModel);
							if (resText.StartsWith(SheetExport.StringResources.GetResourceString(11327))) {
								Logger.Error(BELLERO.Client.Common.Error.GetMessageException(resText).ToString());
								continue;
							}

							// The sheet is refreshed only when the view's owner is not the
							// configured user, comparing mail addresses case-insensitively.
							if(obj.owner.mail.ToLower() != Configurator.config.user_name.ToLower()) {
								if(obj.owner.mail != Configurator.config.user_name) {
									int res = SheetExport.BackgroundSync.RefreshSheet(obj, false, true, true);
								}
							}

							// Shapes whose name equals this resource string are deleted from the
							// object's sheet.
							foreach (ExcelApi.Shape shape in obj.ws.Shapes) {
								if (shape.Name.Equals (SheetExport.StringResources.GetResourceString(21507))) {
									shape.Delete ();
								}
							}
						}
					}

					// Co-edit objects are refreshed by sharing id and sharing server, all others
					// by view id and view server.
					if (obj.type == ObjType.CO_EDIT) {
						req = new ClientSubscribeRequest(BELLERO.Client.Common.BELLEROGetType.POST_VIEW_GET_REFRESH, obj.coedit.sharing_id, obj.coedit.sharing_viewserver, obj.type);

						// A locally locked co-edit object is unlocked when the server's sharing
						// has no locker or a different locker id. Errors from GetSharing leave the
						// lock as it was.
						if(obj.locked) {
							try {
								Sharing share = API.GetSharing(obj);
								if (share != null) {
									if (share.locker_id == null || share.locker_id != Configurator.config.id) {
										obj.locked = false;
										obj.manualLocked = false;
									}
								}
							} catch { }
						}
					} else {
						req = new ClientSubscribeRequest(BELLERO.Client.Common.BELLEROGetType.POST_VIEW_GET_REFRESH, obj.id, obj.view_server, obj.type);
					}

					request_list.Add (req);

					// Chart views update their view object. Providers get an empty delta list and,
					// except market images, need a full update. Automatic consumers and market
					// images are refreshed right away.
					if (obj.type == ObjType.CHART_VIEW) {
						SheetExport.BackgroundSync.UpdateViewObject(obj, null);
					} else if (obj.getPermission() == ViewPermissionType.PROVIDER) {
						// memoryDelta is shared with other threads, so it is changed only under
						// its own lock.
						lock (memoryDelta) {
							memoryDelta.Add (obj.localId, new List<FileBlob>());
							if (obj.type != ObjType.MARKET_IMAGE) {
								obj.needUpdate = NeedUpdate.FULL;
							}
						}
					} else if ((obj.isAutomatic &&
						 obj.getPermission() == ViewPermissionType.CONSUMER) ||
						obj.type == ObjType.MARKET_IMAGE) {
						int res = SheetExport.BackgroundSync.RefreshSheet (obj, false, false, true);
					}
				}

				if (is2007 && Addin.myUserControl != null) {
					Addin.myUserControl.populateSyncTreeView(true);
				}

				if (wb != null) {
					if (Configurator.config.autoHighlightsEnabled) {
						SheetExport.RibbonCommands.HighlightSheet (wb.ActiveSheet);
					}
				}

				// Requests are queued as actions after the loop, and one trigger hands them all to
				// the background thread.
				if (request_list.Count > 0) {
					foreach(var req in request_list) {
						string request = JsonConvert.SerializeObject(req);
						AddAction(new Core.ActionBELLERO(BELLEROGetType.POST_VIEW_GET_REFRESH, request));
					}
					TriggerBackgroundThreadActions();
				}
			}
			catch (Exception e) {
				// Any failure is logged at Info level and not rethrown, so Excel's open continues.
				Logger.Info ("Workbook open notification handler failed", e);
			}
		}

		/// <summary>
		/// Raises issues to delete events and objects before they will be emitted into base.
		/// </summary>
		/// <param name="wb">The workbook that has been activated.</param>
		/// <param name="Cancel">Whether this should raise to other listener-functions.</param>
		public static void UI_WorkbookClose (ExcelApi.Workbook wb, ref bool Cancel) {
			try {
				if (Error.eventMask) {
					return;
				}
				CustomMessageBox msg = null;

				string filename = "";

				string dir = ((ExcelApi._Workbook)wb).Path;
				// The workbook's objects are captured once; the save paths below remove them from
				// the list.
				List<BELLEROObj> objList = BELLEROObj.GetWbObjListInternal(wb);

				// A co-edit object locked automatically rather than manually must go through
				// conflict resolution. When that returns true, the close is cancelled and nothing
				// else runs.
				foreach (BELLEROObj obj in objList) {
					if (obj.type == ObjType.CO_EDIT) {
						if (obj.locked) {
							if(!obj.manualLocked) {
								if(SheetExport.RibbonCommands.ResolveCoeditConflict(obj, false)) {
									Cancel = true;
									return;
								}
							}
						}
					}
				}

				if (objList.Count > 0 && Addin.is_highlighted) {
					SheetExport.RibbonCommands.ClearHighlights();
				}

				// An already saved workbook with a path and objects gets its metadata stored and
				// is saved again. Alerts are silenced and events detached, and both are restored
				// in finally.
				if (((ExcelApi._Workbook)wb).Saved) {
					if (dir != "" && objList.Count > 0) {
						SaveWBMetadata (wb, false, false);
						bool displayAlerts = application.DisplayAlerts;
						try {
							application.DisplayAlerts = false;
							RemoveAllEvents();
							(wb).Save();
						} finally {
							application.DisplayAlerts = displayAlerts;
							AddAllEvents();
						}
					}
				} else {
					// Unsaved workbook: a Yes/No/Cancel prompt. Its choice is read from
					// msg.dialog, not from the ShowDialog return value.
					msg = new CustomMessageBox(Strings.EXCEL_SAVE_STRING_QUESTION.Replace("%@", ((ExcelApi._Workbook)wb).Name), "Save Spreadsheetspace creation", MessageBoxButtons.YesNoCancel, SystemIcons.Warning.ToBitmap(), autoclose: false);
					DialogResult res1 = msg.ShowDialog();
					// Cancel aborts the close and leaves the objects registered.
					if (msg.dialog == DialogResult.Cancel) {
						Cancel = true;
						msg.Dispose ();
						return;
					} else if (msg.dialog == DialogResult.Yes) {
						msg.Dispose ();
						// FullName equal to Name means the workbook was never saved to disk, so a
						// dialog asks for a path. An empty file name cancels the close.
						if (((ExcelApi._Workbook)wb).FullName == ((ExcelApi._Workbook)wb).Name) {
							System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog ();
							sfd.Filter = Strings.EXCEL_SAVE_STRING;
							sfd.Title = "Save the Spreadsheetspace creation";
							DialogResult res = sfd.ShowDialog ();
							if (sfd.FileName != "") {
								filename = sfd.FileName;
							} else {
								Cancel = true;
								return;
							}
							SaveWBMetadata (wb, false, false);
							bool displayAlerts = application.DisplayAlerts;
							try {
								application.DisplayAlerts = false;
								(wb).SaveAs (filename);
							} finally {
								application.DisplayAlerts = displayAlerts;
							}
						} else {
							SaveWBMetadata (wb, false, false);
							bool displayAlerts = application.DisplayAlerts;
							try {
								application.DisplayAlerts = false;
								RemoveAllEvents();
								wb.Save ();
							} finally {
								application.DisplayAlerts = displayAlerts;
								AddAllEvents();
							}
						}
					} else {
						// No: the objects are dropped without storing metadata, and the workbook
						// is marked saved so Excel closes it without its own save prompt.
						msg.Dispose();
						BELLEROObj.RemoveBELLEROObjListInternal(wb);
						((ExcelApi._Workbook)wb).Saved = true;
					}
				}

				// Clears the active references, since they point into the workbook being closed.
				SheetExport.RibbonCommands.RefreshSelectedObjects (wb);
				Addin.ActiveWorkbook = null;
				Addin.ActiveWorksheet = null;

				if (is2007 && Addin.myUserControl != null) {
					Addin.myUserControl.removeNode (wb, null);
				}

				// Keeps the task pane's visibility so it can be restored later; with no pane it is
				// recorded as hidden.
				if (Addin.v2013 || Addin.v2016) {
					if (Addin.ctp != null) {
						Addin.Visible2013 = Addin.ctp.Visible;
					} else {
						Addin.Visible2013 = false;
					}
				}

			} catch (Exception e) {
				Logger.Error ("Workbook close notification handler failed", e);
			}
		}

		/// <summary>
		/// Under the list lock, it unprotects each object's sheet and queues an unsubscribe for
		/// each object. It then triggers the background thread and saves and removes the workbook's
		/// objects. Errors are logged and rethrown, so the close handler's catch logs them and
		/// skips its remaining steps.
		/// </summary>
		public static void SaveWBMetadata (ExcelApi.Workbook wb, bool addMarketImage = false, bool updateMenus = true) {
			try {
				Logger.Info("Cleaning WB: " + ((ExcelApi._Workbook)wb).Name);

				lock (BELLEROObj.BELLEROObjListLocker) {
					foreach (var obj in BELLEROObj.GetWbObjListInternal (wb)) {
						SheetExport.BackgroundSync.UnprotectSheetOnDispatcher (obj);

						var req = JsonConvert.SerializeObject(new ClientUnsubscribeRequest(BELLERO.Client.Common.BELLEROGetType.POST_VIEW_UNSUBSCRIBE, obj.id, obj.view_server));
						AddAction(new Core.ActionBELLERO(BELLEROGetType.POST_VIEW_UNSUBSCRIBE, req));
					}
					TriggerBackgroundThreadActions();
					BELLEROObj.SaveAndRemoveBELLEROObjListInternal (wb, updateMenus);
				}
				Logger.Info("Cleaning WB done: " + ((ExcelApi._Workbook)wb).Name);
			} catch (Exception e) {
				Logger.Error ("Error occured in cleanWs", e);
				throw e;
			}
		}
		
		/// <summary>
		/// Raises issues to delete events and objects before they will be emitted into base.
		/// </summary>
		/// <param name="ws">Sheet that has been activated.</param>
		
		public static void UI_SheetActivateEventHandler(NetOffice.COMObject ws) {
			try {
				// Highlights from the previous sheet are cleared before the new sheet is handled.
				SheetExport.RibbonCommands.ClearHighlights();

				ExcelApi.Worksheet wsheet = null;
				ExcelApi.Chart chart = null;
				// A chart sheet's objects are tracked on a very hidden worksheet with a resource
				// name. It is created when the lookup throws. AddAllEvents runs in finally whether
				// or not creation happened.
				if (ws is ExcelApi.Chart) {
					chart = (ExcelApi.Chart)ws;
					Addin.ActiveWorkbook = (ExcelApi.Workbook)(chart).Parent;
					try {
						try {
							wsheet = (ExcelApi.Worksheet)Addin.ActiveWorkbook.Worksheets [SheetExport.StringResources.GetResourceString(4080)];
						} catch {
							RemoveAllEvents();
							wsheet = (ExcelApi.Worksheet)Addin.ActiveWorkbook.Worksheets.Add();
							wsheet.Visible = NetOffice.ExcelApi.Enums.XlSheetVisibility.xlSheetVeryHidden;
							wsheet.Name = SheetExport.StringResources.GetResourceString(4080);
						}
					} finally {
						AddAllEvents();
					}
				} else {
					Addin.ActiveWorksheet = (ExcelApi.Worksheet)ws;
					wsheet = Addin.ActiveWorksheet;
					Addin.ActiveWorkbook = (ExcelApi.Workbook)Addin.ActiveWorksheet.Parent;
				}

				// Collects the local ids of objects on that worksheet; for a chart sheet, only
				// those whose chartName matches this chart.
				lock(BELLEROObj.BELLEROObjListLocker) {
					List<BELLEROObj> addedts = BELLEROObj.GetWsObjList(wsheet).list;
					Dictionary<string, string> addedids = new Dictionary<string, string>();
					foreach(var addedt in addedts) {
						if (ws is ExcelApi.Chart) {
							if (addedt.chartName == chart.Name) {
								addedids.Add(addedt.localId, "");
							}
						} else {
							addedids.Add(addedt.localId, "");
						}
					}

					List<BELLEROObj> objList = BELLEROObj.GetObjListInternal ();
					if (objList == null || objList.Count == 0) {
						return;
					}

					// Walks backwards so removals do not shift unvisited entries; for example, a
					// count of 3 visits indices 2, 1, 0. Reading ws.Name throws when the object's
					// worksheet reference is dead. Such an object is rebound to this sheet if its
					// id was collected, otherwise it is unsubscribed synchronously and removed.
					for (int i = objList.Count; i > 0; i--) {
						try {
							string name = objList [i - 1].ws.Name;
						} catch {
							if (addedids.ContainsKey(objList[i - 1].localId)) {
								objList[i - 1].ws = wsheet;
							}
							else {
								string req = JsonConvert.SerializeObject(new ClientUnsubscribeRequest(BELLERO.Client.Common.BELLEROGetType.POST_VIEW_UNSUBSCRIBE, objList [i - 1].id, objList [i - 1].view_server));
								SheetExport.PipeBridge.SendRequest(BELLEROGetType.POST_VIEW_UNSUBSCRIBE, req);
								BELLEROObj.RemoveBELLEROObjInternal(objList[i - 1]);
							}
						}
					}
				}

				if (is2007 && Addin.myUserControl != null) {
					bool isVisible = false;
					if (Addin.ctp != null) {
						isVisible = Addin.ctp.Visible;
					}
				}

				if (is2007 && Addin.myUserControl != null) {
					Addin.myUserControl.populateSyncTreeView(true);
				}

				// Highlights are reapplied to the newly activated sheet only when
				// auto-highlighting is on.
				if (ws != null) {
					if (Configurator.config.autoHighlightsEnabled) {
						SheetExport.RibbonCommands.HighlightSheet (ws);
					}
				}

				// Selection and ribbon state are refreshed last, after the object list is settled.
				SheetExport.RibbonCommands.RefreshSelectedObjects (null);

				Addin.InvalidateRibbon ();
			}
			catch(Exception e) {
				Logger.Error ("Sheet activate event handler failed", e);

			}
		}

		/// <summary>
		/// Raises issues to create events and objects before they will be emitted into base.
		/// </summary>
		/// <param name="wb">Workbook that has been activated.</param>	
		public static void UI_WorkbookActivateEventHandler(ExcelApi.Workbook wb) {
			try {
				if (Error.eventMask) {
					return;
				}
				// A chart sheet leaves ActiveWorksheet unchanged, as in the open handler.
				if (wb.ActiveSheet is ExcelApi.Worksheet) {
					Addin.ActiveWorksheet = (ExcelApi.Worksheet)wb.ActiveSheet;
				}
				Addin.ActiveWorkbook = wb;

				// On these versions the task pane is rebuilt on each activation.
				if (Addin.v2013 || Addin.v2016) {
					Addin.myUserControl.reCreateBELLEROTaskpane ();
				}

				lock (BELLEROObj.BELLEROObjListLocker) {
					List<BELLEROObj> objList = BELLEROObj.GetObjListInternal ();
					if (objList == null || objList.Count == 0) {
						return;
					}
					// Probes each object's parent workbook through wsChart when set, otherwise
					// through ws. A throw marks a stale reference, and the object is rebound to
					// this workbook's active sheet.
					foreach (BELLEROObj obj in objList) {
						try {
							ExcelApi.Workbook workbook;
							if (obj.wsChart == null) {
								workbook = (ExcelApi.Workbook)obj.ws.Parent;
							} else {
								workbook = (ExcelApi.Workbook)obj.wsChart.Parent;
							}
						} catch {
							Logger.Info("obj.description " + obj.description + " obj.localId " + obj.localId + " obj.id " + obj.id + " obj.view_server " + obj.view_server + " wb.Name " + wb.Name);
							obj.ws = (ExcelApi.Worksheet)wb.ActiveSheet;
						}
					}
				}

				// Only on the is2007 path, the tree view expands this workbook's node and is
				// rebuilt after highlighting.
				if (is2007 && Addin.myUserControl != null) {
					Addin.myUserControl.expandWorkbookNode (wb);
				}
				if (wb != null) {
					if (Configurator.config.autoHighlightsEnabled) {
						SheetExport.RibbonCommands.HighlightSheet (wb.ActiveSheet);
					}
				}
				if (is2007 && Addin.myUserControl != null) {
					Addin.myUserControl.populateSyncTreeView(true);
				}

				SheetExport.RibbonCommands.RefreshSelectedObjects (null);
				Addin.InvalidateRibbon ();

			} catch (Exception e) {
				Logger.Error ("Workbook activate event handler failed", e);
			}
		}

		/// <summary>
		/// Functor raised before a workbook will be saved.
		/// </summary>
		/// <param name="wb">Saved workbook.</param>
		public static void UI_WorkbookBeforeSave (ExcelApi.Workbook wb, bool saveAsUi, ref bool Cancel) {
			// Only clears highlights before the save; the save is never cancelled here, and errors
			// are just logged.
			try {
				if (Addin.is_highlighted) {
					SheetExport.RibbonCommands.ClearHighlights ();
				}
			} catch (Exception exc) {
				Logger.Error ("Error ", exc);
			}
		}

		#endregion //Events
	}
}
