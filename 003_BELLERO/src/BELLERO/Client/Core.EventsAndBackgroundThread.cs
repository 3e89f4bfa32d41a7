/*
 * Connects the add-in's handlers to Excel application events, suspends and restores Excel
 * application settings around work, moves background-thread calls onto the dispatcher's thread,
 * and runs the background loop that serves sync tasks and a queue of actions. The after-save
 * handler writes the object list into the workbook and then saves again with handlers detached.
 * AddAllEvents and RemoveAllEvents switch the shared eventsAttached flag and Error.eventMask
 * together, and handlers that check the mask return early while it is set.
 * DisableAllExcelAnimations stores the current settings in static fields only while
 * animationStateSaved is true, and EnableAllExcelAnimations writes them back and sets that flag
 * again, so the two are meant to be called as a pair in that order. The background loop waits on
 * three handles that the Trigger and Quit methods set, and the action queue it drains is a linked
 * list guarded by ActionQueueLocker.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using System.Threading;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BELLERO.Client
{
	public static partial class Core
	{
        #region WS2007
        /// <summary>
        /// Runs after Excel saves a workbook. When the save succeeded, it refreshes the 2007 pane,
        /// writes the object list into the workbook, and saves once more so that written data is
        /// stored too. Every exception is logged here and never passed back to Excel.
        /// </summary>
        public static void UI_WorkbookAfterSave(NetOffice.ExcelApi.Workbook wb, bool success)
		{
			try
			{
				Logger.Info(SheetExport.StringResources.GetResourceString(22248));

                // RemoveAllEvents sets this mask, so a call that still arrives while handlers are
                // being detached does nothing.
                if (BELLERO.Client.Common.Error.eventMask)
                    return;

                if (success)
                {
                    if (is2007 && Addin.myUserControl != null)// 2007 Pane
					    Addin.myUserControl.populateSyncTreeView(true);

                    // The list is written under its shared lock, so no other holder of
                    // BELLEROObjListLocker can change it halfway through the write.
                    lock (BELLEROObj.BELLEROObjListLocker)
                        BELLEROObj.SaveBELLEROObjListInternal(wb);
                    
                    // Handlers are detached before the second save. Otherwise that save would
                    // raise WorkbookBeforeSave and WorkbookAfterSave again and re-enter this
                    // method.
                    RemoveAllEvents();
                    try
                    {
                        // Errors from the second save are dropped on purpose. The first save has
                        // already succeeded at this point.
                        wb.Save();
                    }
                    catch { }
                    finally
                    {
                        // This runs in finally, so the handlers are attached again even when the
                        // second save throws.
                        AddAllEvents();
                    }
                }
            }
			catch (Exception e)
			{
                Logger.Error(SheetExport.StringResources.GetResourceString(22291), e);
			}
		}

        public static void UI_SheetBeforeDelete(NetOffice.COMObject ws)
		{
			try
			{
				Logger.Info(SheetExport.StringResources.GetResourceString(22358));
				// Only the 2007 pane is refreshed. On other versions the method just logs.
				if (is2007 && Addin.myUserControl != null) // 2007 only
				{
                    Addin.myUserControl.populateSyncTreeView(true);
                }
            }
			catch (Exception e)
            {
                Logger.Error(SheetExport.StringResources.GetResourceString(22401), e);
			}
		}
        #endregion

        #region Enable / Disable Events
        /// <summary>
        /// Subscribes the eleven application handlers once. The eventsAttached guard stops a second
        /// call from adding them again, which would make each handler run twice per event.
        /// </summary>
        public static void AddAllEvents()
        {
            try
            {
                if (!eventsAttached)
		        {
			        // The mask is cleared before subscribing, so the first events that arrive
			        // after this call are handled rather than skipped.
			        BELLERO.Client.Common.Error.eventMask = false;
                    Core.application.SheetChangeEvent += new NetOffice.ExcelApi.Application_SheetChangeEventHandler(UI_SheetChange);
			        Core.application.WorkbookBeforeCloseEvent += new NetOffice.ExcelApi.Application_WorkbookBeforeCloseEventHandler(UI_WorkbookClose);
                    Core.application.WorkbookOpenEvent += new NetOffice.ExcelApi.Application_WorkbookOpenEventHandler(UI_WorkbookOpen);
                    Core.application.SheetActivateEvent += new NetOffice.ExcelApi.Application_SheetActivateEventHandler(UI_SheetActivateEventHandler);
                    Core.application.WorkbookActivateEvent += new NetOffice.ExcelApi.Application_WorkbookActivateEventHandler(UI_WorkbookActivateEventHandler);
			        Core.application.WorkbookAfterSaveEvent += new NetOffice.ExcelApi.Application_WorkbookAfterSaveEventHandler(UI_WorkbookAfterSave);
                    Core.application.WorkbookBeforeSaveEvent += new NetOffice.ExcelApi.Application_WorkbookBeforeSaveEventHandler(UI_WorkbookBeforeSave);
			        Core.application.SheetBeforeDeleteEvent +=new NetOffice.ExcelApi.Application_SheetBeforeDeleteEventHandler(UI_SheetBeforeDelete);
			        Core.application.SheetSelectionChangeEvent +=new NetOffice.ExcelApi.Application_SheetSelectionChangeEventHandler(HandleCutCopyChange);
			        Core.application.SheetBeforeRightClickEvent +=new NetOffice.ExcelApi.Application_SheetBeforeRightClickEventHandler(UI_SheetBeforeRightClick);
			        Core.application.NewWorkbookEvent +=new NetOffice.ExcelApi.Application_NewWorkbookEventHandler(ShowWelcomeOnFirstUse);
			        // The flag is set only after every subscription above has run.
			        eventsAttached = true;
		        }
	        }
	        catch
	        {
		        Logger.Error(SheetExport.StringResources.GetResourceString(22468));
	        }
        }

        /// <summary>
        /// Mirrors AddAllEvents. The mask is set first so handlers return early, then the same
        /// eleven handlers are removed.
        /// </summary>
        public static void RemoveAllEvents()
        {
            try
            {
                if (eventsAttached)
		        {
			        BELLERO.Client.Common.Error.eventMask = true;
                    // Removing with a new delegate works because delegates to the same static
                    // method compare equal. The instance passed here does not have to be the one
                    // that was added.
                    Core.application.SheetChangeEvent -= new NetOffice.ExcelApi.Application_SheetChangeEventHandler(UI_SheetChange);
			        Core.application.WorkbookBeforeCloseEvent -= new NetOffice.ExcelApi.Application_WorkbookBeforeCloseEventHandler(UI_WorkbookClose);
                    Core.application.WorkbookOpenEvent -= new NetOffice.ExcelApi.Application_WorkbookOpenEventHandler(UI_WorkbookOpen);
                    Core.application.SheetActivateEvent -= new NetOffice.ExcelApi.Application_SheetActivateEventHandler(UI_SheetActivateEventHandler);
                    Core.application.WorkbookActivateEvent -= new NetOffice.ExcelApi.Application_WorkbookActivateEventHandler(UI_WorkbookActivateEventHandler);
                    Core.application.WorkbookAfterSaveEvent -= new NetOffice.ExcelApi.Application_WorkbookAfterSaveEventHandler(UI_WorkbookAfterSave);
                    Core.application.WorkbookBeforeSaveEvent -= new NetOffice.ExcelApi.Application_WorkbookBeforeSaveEventHandler(UI_WorkbookBeforeSave);
			        Core.application.SheetBeforeDeleteEvent -=new NetOffice.ExcelApi.Application_SheetBeforeDeleteEventHandler(UI_SheetBeforeDelete);
			        Core.application.SheetSelectionChangeEvent -= new NetOffice.ExcelApi.Application_SheetSelectionChangeEventHandler(HandleCutCopyChange);
			        Core.application.SheetBeforeRightClickEvent -=new NetOffice.ExcelApi.Application_SheetBeforeRightClickEventHandler(UI_SheetBeforeRightClick);
			        Core.application.NewWorkbookEvent -= new NetOffice.ExcelApi.Application_NewWorkbookEventHandler(ShowWelcomeOnFirstUse);
            eventsAttached = false;
		        }
	        }
	        catch
	        {
		        Logger.Error(SheetExport.StringResources.GetResourceString(22511));
	        }
        }

        /// <summary>
        /// Subscribes RefreshActiveChartName to the CommandBars update event. This uses its own
        /// flag, chartEventsAttached, and RemoveAllEvents does not touch it.
        /// </summary>
        public static void AddChartEvents()
        {
            try
            {
                if (!chartEventsAttached)
                {
                    Core.application.CommandBars.OnUpdateEvent +=new NetOffice.OfficeApi.CommandBars_OnUpdateEventHandler(RefreshActiveChartName);
			        chartEventsAttached = true;
                }
            }
            catch
            {
                Logger.Error(SheetExport.StringResources.GetResourceString(22560));
            }
        }

        /// <summary>
        /// Unsubscribes the chart handler only if AddChartEvents attached it, then clears
        /// chartEventsAttached.
        /// </summary>
        public static void RemoveChartEvents()
        {
            try
            {
                if (chartEventsAttached)
                {
                    Core.application.CommandBars.OnUpdateEvent -=new NetOffice.OfficeApi.CommandBars_OnUpdateEventHandler(RefreshActiveChartName);
			        chartEventsAttached = false;
                }
            }
            catch
            {
                Logger.Error(SheetExport.StringResources.GetResourceString(22607));
            }
        }
		#endregion

        /// <summary>
        /// Writes the six values stored by DisableAllExcelAnimations back to Excel application
        /// properties. Each write has its own try, so one property that fails does not stop the
        /// others. Afterwards animationStateSaved is set to true so the next disable call captures
        /// fresh values.
        /// </summary>
        public static void EnableAllExcelAnimations()
        {
            try
            {
                #region Try/Catch
                try
                {
                    // enableDragDrop holds the ScreenUpdating value that DisableAllExcelAnimations
                    // captured.
                    Core.application.ScreenUpdating = enableDragDrop;
                }
                catch (Exception e)
                {
                    Logger.Error(SheetExport.StringResources.GetResourceString(22660), e);
                    Logger.Error(SheetExport.StringResources.GetResourceString(22796) + e.InnerException);
                }
                #endregion
                try
                {
                    // While EnableEvents is false, Excel raises no application events at all, so
                    // restoring it also resumes the handlers attached by AddAllEvents.
                    Core.application.EnableEvents = enableHyperlinks;
                }
                catch (Exception e)
                {
                    Logger.Error(SheetExport.StringResources.GetResourceString(22831), e);
                    Logger.Error(SheetExport.StringResources.GetResourceString(22796) + e.InnerException);
                }
                #region Try/Catch
                try
                {
                    Core.application.EnableAnimations = enableRefresh;
                }
                catch (Exception e)
                {
                    Logger.Error(SheetExport.StringResources.GetResourceString(22963), e);
                    Logger.Error(SheetExport.StringResources.GetResourceString(22796) + e.InnerException);
                }
                #endregion
                #region Try/Catch
                try
                {
                    Core.application.EnableSound = enableAutoSave;
                }
                catch (Exception e)
                {
                    Logger.Error(SheetExport.StringResources.GetResourceString(23103), e);
                    Logger.Error(SheetExport.StringResources.GetResourceString(22796) + e.InnerException);
                }
                #endregion
                #region Try/Catch
                try
                {
                    Core.application.EnableLivePreview = enableTooltips;
                }
                catch (Exception e)
                {
                    Logger.Error(SheetExport.StringResources.GetResourceString(23233), e);
                    Logger.Error(SheetExport.StringResources.GetResourceString(22796) + e.InnerException);
                }
                #endregion
                #region Try/Catch
                try
                {
                    Core.application.DisplayAlerts = enableSelectionTracking;
                }
                catch (Exception e)
                {
                    Logger.Error(SheetExport.StringResources.GetResourceString(23375), e);
                    Logger.Error(SheetExport.StringResources.GetResourceString(22796) + e.InnerException);
                }
                #endregion
                #region Try/Catch
                try
                {
                    // Setting the flag again lets the next DisableAllExcelAnimations capture the
                    // current settings.
                    animationStateSaved = true;
                }
                catch (Exception e)
                {
                    Logger.Error(SheetExport.StringResources.GetResourceString(23509), e);
                    Logger.Error(SheetExport.StringResources.GetResourceString(22796) + e.InnerException);
                }
                #endregion
            }
            catch (Exception e)
            {
                Logger.Error(SheetExport.StringResources.GetResourceString(23628), e);
            }
        }
        /// <summary>
        /// Forces six Excel application properties to false, first storing each current value in
        /// its field while animationStateSaved is true. Example: with the flag true and
        /// ScreenUpdating true, enableDragDrop becomes true, ScreenUpdating becomes false, and the
        /// flag becomes false. A second call before any enable then skips the capture, so
        /// enableDragDrop stays true. Without that skip it would store the false this method set.
        /// </summary>
        public static void DisableAllExcelAnimations()
        {
            try
            {
                #region Try/Catch
                try
                {
                    if (animationStateSaved)
                    {
                        enableDragDrop = Core.application.ScreenUpdating;
                    }
                    Core.application.ScreenUpdating = false;
                }
                catch (Exception e)
                {
                    Logger.Error(SheetExport.StringResources.GetResourceString(23703), e);
                    Logger.Error(SheetExport.StringResources.GetResourceString(22796) + e.InnerException);
                }
                #endregion
                #region Try/Catch
                try
                {
                    if (animationStateSaved)
                    {
                        enableHyperlinks = Core.application.EnableEvents;
                    }
                    // Turning EnableEvents off stops Excel events during the work. This is
                    // separate from detaching the handlers.
                    Core.application.EnableEvents = false;
                }
                catch (Exception e)
                {
                    Logger.Error(SheetExport.StringResources.GetResourceString(23841), e);
                    Logger.Error(SheetExport.StringResources.GetResourceString(22796) + e.InnerException);
                }
                #endregion
                #region Try/Catch
                try
                {
                    if (animationStateSaved)
                    {
                        enableRefresh = Core.application.EnableAnimations;
                    }
                    Core.application.EnableAnimations = false;
                }
                catch (Exception e)
                {
                    Logger.Error(SheetExport.StringResources.GetResourceString(23975), e);
                    Logger.Error(SheetExport.StringResources.GetResourceString(22796) + e.InnerException);
                }
                #endregion
                #region Try/Catch
                try
                {
                    if (animationStateSaved)
                    {
                        enableAutoSave = Core.application.EnableSound;
                    }
                    Core.application.EnableSound = false;
                }
                catch (Exception e)
                {
                    Logger.Error(SheetExport.StringResources.GetResourceString(24117), e);
                    Logger.Error(SheetExport.StringResources.GetResourceString(22796) + e.InnerException);
                }
                #endregion
                #region Try/Catch
                try
                {
                    if (animationStateSaved)
                    {
                        enableTooltips = Core.application.EnableLivePreview;
                    }
                    Core.application.EnableLivePreview = false;
                }
                catch (Exception e)
                {
                    Logger.Error(SheetExport.StringResources.GetResourceString(24249), e);
                    Logger.Error(SheetExport.StringResources.GetResourceString(22796) + e.InnerException);
                }
                #endregion
                #region Try/Catch
                try
                {
                    if (animationStateSaved)
                    {
                        enableSelectionTracking = Core.application.DisplayAlerts;
                    }
                    Core.application.DisplayAlerts = false;
                }
                catch (Exception e)
                {
                    Logger.Error(SheetExport.StringResources.GetResourceString(24393), e);
                    Logger.Error(SheetExport.StringResources.GetResourceString(22796) + e.InnerException);
                }
                #endregion
                #region Try/Catch
                try
                {
                    // The flag is cleared only after all six captures, so every block above sees
                    // the same flag value.
                    if (animationStateSaved)
                    {
                        animationStateSaved = false;
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(SheetExport.StringResources.GetResourceString(24529), e);
                    Logger.Error(SheetExport.StringResources.GetResourceString(22796) + e.InnerException);
                }
                #endregion
            }
            catch (Exception e)
            {
                Logger.Error(SheetExport.StringResources.GetResourceString(24626), e);
            }
        }

        /// <summary>
        /// Queues the callback on the dispatcher at Normal priority and blocks until it has run,
        /// then returns the callback's result. When dispatchDisabled is set, it returns null
        /// without queuing anything.
        /// </summary>
        public static Object Dispatch(Delegate callback, object parameter, params object[] parameters)
        {
            // Dispatching is disabled, don't do anything
            if (dispatchDisabled)
            {
                Logger.Info(SheetExport.StringResources.GetResourceString(24703));
                return null;
            }
            // This is executed in a background thread and needs to be marshalled into
            // the Excel thread so calls can be made against Excel
            var dispatcherOperation = dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Normal, 
                callback, 
                parameter, 
                parameters);

            // Wait indefinitly
            try
            {
                // Passing true lets the Mono wait in WaitFor stop once dispatching is disabled.
                // The Result read below is then null.
                var result = WaitFor(dispatcherOperation, true);
            }
            catch (Exception e)
            {
                // On a failed wait the operation is aborted so the queued callback does not run
                // later. The error is logged and rethrown to the caller.
                bool x =  dispatcherOperation.Abort();
                Logger.Error(SheetExport.StringResources.GetResourceString(24790) + callback.GetType().ToString(), e);
                throw;
            }
            return dispatcherOperation.Result;
        }

        /// <summary>
        /// DispatcherOperation.Wait. Mono's WindowsBase lacks it (NotImplementedException), so
        /// there the caller waits for the operation to complete or abort, pumping the dispatcher
        /// when it is the dispatcher's own thread. With untilDisabled (Dispatch), a
        /// background thread stops waiting once dispatching is disabled; the operation's result is then null.
        /// </summary>
        private static System.Windows.Threading.DispatcherOperationStatus WaitFor(System.Windows.Threading.DispatcherOperation operation, bool untilDisabled)
        {
            // Without the Mono.Runtime type, the framework's own DispatcherOperation.Wait is used
            // and the rest of this method is skipped.
            if (Type.GetType("Mono.Runtime") == null)
            {
                return operation.Wait();
            }
            var frame = new System.Windows.Threading.DispatcherFrame();
            using (var done = new ManualResetEvent(false))
            {
                // This one handler serves both waiting paths. It ends the pushed frame and also
                // sets the event that the polling loop watches.
                EventHandler finished = delegate { frame.Continue = false; done.Set(); };
                operation.Completed += finished;
                operation.Aborted += finished;
                // The handlers are attached before the status is checked. So an operation that
                // finishes between the two steps still sets the event, and one that has already
                // finished skips the wait entirely.
                if (operation.Status == System.Windows.Threading.DispatcherOperationStatus.Pending ||
                    operation.Status == System.Windows.Threading.DispatcherOperationStatus.Executing)
                {
                    // On the dispatcher's own thread, blocking would stop the operation from ever
                    // running. PushFrame instead runs a nested message loop until finished sets
                    // Continue to false.
                    if (dispatcher.CheckAccess())
                    {
                        System.Windows.Threading.Dispatcher.PushFrame(frame);
                    }
                    else
                    {
                        // Core.Shutdown disables dispatching, then joins the background threads on the
                        // dispatcher's thread, which runs nothing more (Mono's Abort is not implemented).
                        while (!done.WaitOne(100))
                        {
                            // Polls every 100 ms. With untilDisabled set, the wait stops once
                            // dispatchDisabled becomes true. TestDispatch passes false and has no
                            // such exit.
                            if (untilDisabled && dispatchDisabled) break;
                        }
                    }
                }
            }
            // Completed or Aborted when the wait ended normally, and still Pending or Executing if
            // the loop broke early.
            return operation.Status;
        }

        /// <summary>
        /// Same as Dispatch, except it queues even when dispatchDisabled is set and waits without
        /// the disabled exit.
        /// </summary>
        public static Object TestDispatch(Delegate callback, object parameter, params object[] parameters)
        {
            // This is executed in a background thread and needs to be marshalled into
            // the Excel thread so calls can be made against Excel
            var dispatcherOperation = dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Normal,
                callback,
                parameter,
                parameters);

            // Wait indefinitly
            try
            {
                var result = WaitFor(dispatcherOperation, false);
            }
            catch (Exception e)
            {
                bool x = dispatcherOperation.Abort();
                Logger.Error(SheetExport.StringResources.GetResourceString(24833) + callback.GetType().ToString(), e);
                throw;
            }
            return dispatcherOperation.Result;
        }

        public static void TriggerBackgroundThread()
        {
            // Sets handle 1 of the background loop, which runs the background sync tasks.
            bool flag = actionQueueSignal.Set();
        }

        public static void TriggerBackgroundThreadActions()
        {
            // Sets handle 2 of the background loop, which processes the next queued action.
            bool flag = backgroundActionsEvent.Set();
        }

        public static void QuitBackgroundThread()
        {
            // Sets handle 0, which makes the background loop log and return.
            backgroundQuitEvent.Set();
        }

        /// <summary>
        /// Thread body that runs until the quit handle is set or a ThreadAbortException is seen.
        /// Each pass handles one wake-up, and any exception that reaches the outer catch is logged
        /// before the loop waits again.
        /// </summary>
        private static void BackgroundThreadLoop(object myObject)
        {
            Logger.Info(SheetExport.StringResources.GetResourceString(24884));

            WaitHandle[] waitHandle = new WaitHandle[3];
            waitHandle[0] = backgroundQuitEvent;
            waitHandle[1] = actionQueueSignal;
            waitHandle[2] = backgroundActionsEvent;

            // 3600 seconds is one hour. A timeout follows the same path as handle 1, so background
            // tasks run at least hourly while the loop is idle.
            TimeSpan timeoutSpan = TimeSpan.FromSeconds(3600); //tick each one hour by default

            while (true)
            {
                bool ignoredShouldSleep = false;
                bool shouldSleepRejectedCall = false;
                try
                {
					// WaitAny returns the lowest signalled index, so a quit request wins over
					// pending work that was signalled at the same time.
					int i = WaitHandle.WaitAny(waitHandle, timeoutSpan);
					switch (i)
					{
						case 0: //Quit
							Logger.Info(SheetExport.StringResources.GetResourceString(24935));								
							return;
						case WaitHandle.WaitTimeout: //Timeout
						case 1:
							// When RibbonCommands is not active, both the timeout and handle 1 do
							// nothing.
							if (SheetExport.RibbonCommands.IsActive)
							{
								try
								{
                                    SheetExport.BackgroundSync.RunBackgroundTasks();
								}
								catch (Exception e)
								{
                                    // An abort ends the thread here instead of going on to the
                                    // next wait.
                                    if (e is System.Threading.ThreadAbortException)
									{
										Logger.Info(SheetExport.StringResources.GetResourceString(24994));
										return;
									}
                                    // A RejectedCallException backs off for
                                    // PollIntervalMilliseconds. Any other failure backs off for
                                    // TimeoutMilliseconds before the loop waits again.
                                    if (e is BELLERO.Client.Common.RejectedCallException)
									{
										shouldSleepRejectedCall = true;
										Logger.Error(SheetExport.StringResources.GetResourceString(25126), e);
									}
									else
									{
										ignoredShouldSleep = true;
										Logger.Error(SheetExport.StringResources.GetResourceString(25266), e);
									}
								}
								// The sleep has its own try, so if it is interrupted the loop
								// simply moves on to the next wait.
								try
								{
									if (ignoredShouldSleep)
										Thread.Sleep(TimeoutMilliseconds);

									if (shouldSleepRejectedCall)
										Thread.Sleep(PollIntervalMilliseconds);
									break;
								}
								catch (Exception)
								{
									break;
								}
							}
							break;
						case 2: //Work queue thread actions
							if (SheetExport.RibbonCommands.IsActive)
							{
								SheetExport.BackgroundSync.ProcessNextAction();
							}
							break;
						// Reached only for an index outside 0 to 2 that is not WaitTimeout. The
						// exception is caught by the outer catch and logged, and the loop keeps
						// running.
						default:
							throw new System.InvalidOperationException(SheetExport.StringResources.GetResourceString(25400) + i + SheetExport.StringResources.GetResourceString(25421));
					}
                }
                catch (Exception e2)
                {
                    Logger.Error(SheetExport.StringResources.GetResourceString(25500), e2);
                }
            }
        }

        /// <summary>
        /// Asks the pipe bridge for the contact list. A reply that starts with the error marker
        /// string is handed to Error.DeserializeException. Otherwise the JSON is parsed and each
        /// contact becomes one string: first name, separator, last name, separator, email in lower
        /// case. A null reply gives a null result.
        /// </summary>
        public static String[] getAddressBook()
        {
            String[] contactListArr = null;
            Logger.Info(SheetExport.StringResources.GetResourceString(25547));
            String contactListString = SheetExport.PipeBridge.SendRequest(BELLERO.Client.Common.BELLEROGetType.AB_GET_CONTACT, "");
            if (contactListString != null && contactListString.StartsWith(SheetExport.StringResources.GetResourceString(11327)))
            {
                BELLERO.Client.Common.Error.DeserializeException(contactListString);
            }
            Logger.Info(SheetExport.StringResources.GetResourceString(25622));
            if (contactListString != null)
            {
                // Json.NET fills the contacts wrapper through its one constructor, matching the
                // contactList parameter to the JSON property name.
                Core.AddressBookContact[] cList = JsonConvert.DeserializeObject<contacts>(contactListString).contactList;
                contactListArr = new String[cList.Length];
                for (int i = 0; i < cList.Length; i++)
                {
                    // Example: first name F, last name L and email AB give "F", the separator,
                    // "L", the separator and "ab". ToLower uses the current culture.
                    contactListArr[i] = cList[i].firstName + SheetExport.StringResources.GetResourceString(10487) + cList[i].lastName + SheetExport.StringResources.GetResourceString(10487) + cList[i].emailAddress.ToLower();
                }
            }
            // Adding an array to a string writes the array's type name, not its entries.
            Logger.Info(SheetExport.StringResources.GetResourceString(25667) + contactListArr);
            return contactListArr;
        }
        /// <summary>
        /// Same request and error-marker check as getAddressBook, using the groups request type.
        /// Returns the parsed groupList, or null when the reply is null.
        /// </summary>
        public static AddressBookGroupObj[] getContactGroups()
        {
            AddressBookGroupObj[] groupArr = null;
            Logger.Info(SheetExport.StringResources.GetResourceString(25704));
            String groups = SheetExport.PipeBridge.SendRequest(BELLERO.Client.Common.BELLEROGetType.AB_GET_GROUPS, "");
            if (groups != null && groups.StartsWith(SheetExport.StringResources.GetResourceString(11327)))
            {
                BELLERO.Client.Common.Error.DeserializeException(groups);
            }
            Logger.Info(SheetExport.StringResources.GetResourceString(25783));
            if (groups != null)
            {
                groupArr = JsonConvert.DeserializeObject<group>(groups).groupList;
            }
            Logger.Info(SheetExport.StringResources.GetResourceString(25832));
            return groupArr;
        }

        //-----Action Queue Functions--------
        public static ActionBELLERO getFirstAction()
        {
            // Removes and returns the oldest action, so the queue is first in, first out. Returns
            // null when the queue is empty. The lock is the same one AddAction and getCountAction
            // take.
            lock (ActionQueueLocker)
            {
                if (actionQueue.Count == 0)
                {
                    return null;
                }
                ActionBELLERO obj = actionQueue.First.Value;
                actionQueue.RemoveFirst();
                return obj;
            }
        }

        public static int getCountAction()
        {
            lock (ActionQueueLocker)
            {
                // The count is a snapshot; other threads can add or remove actions as soon as the
                // lock is released.
                return actionQueue.Count;
            }
        }

        public static void AddAction(ActionBELLERO action)
        {
            lock (ActionQueueLocker)
            {
                // Appends at the tail with no duplicate check. Adding alone does not wake the
                // background loop; TriggerBackgroundThreadActions sets its handle.
                LinkedListNode<ActionBELLERO> _actionNode = actionQueue.AddLast(action);
            }
        }
        /// <summary>
        /// JSON wrapper whose contactList property holds the contacts returned by the pipe bridge.
        /// </summary>
        public class contacts
        {
            public AddressBookContact[] contactList;
            public contacts(AddressBookContact[] contactList)
            {
                this.contactList = contactList;
            }
        }
        /// <summary>
        /// One address-book contact. The constructor lowercases the email, so a null email throws
        /// there.
        /// </summary>
        public class AddressBookContact
        {
            public String owner, firstName, lastName, emailAddress;
            public AddressBookContact(String owner, String firstName, String lastName, String emailAddress)
            {
                this.owner = owner;
                this.firstName = firstName;
                this.lastName = lastName;
                this.emailAddress = emailAddress.ToLower();
            }
        }
        /// <summary>
        /// JSON wrapper whose groupList property holds the groups returned by the pipe bridge.
        /// </summary>
        public class group
        {
            public AddressBookGroupObj[] groupList;
            public group(AddressBookGroupObj[] groupList)
            {
                this.groupList = groupList;
            }
        }
        /// <summary>
        /// A named group with its owner and the list of contacts that belong to it.
        /// </summary>
        public class AddressBookGroupObj
        {
            public String owner;
            public String name;
            public List<AddressBookContact> contactList;
            public AddressBookGroupObj(String owner, String name, List<AddressBookContact> contactList)
            {
                this.owner = owner;
                this.name = name;
                this.contactList = contactList;
            }
        }
        /// <summary>
        /// Item of the action queue. type selects the request and obj carries its payload.
        /// </summary>
        public class ActionBELLERO
        {
            public BELLERO.Client.Common.BELLEROGetType type;
            public object obj;
            public ActionBELLERO(BELLERO.Client.Common.BELLEROGetType type, object obj)
            {
                this.type = type;
                this.obj = obj;
            }
        }

        /// <summary>
        /// Holds one BELLEROObj reference, which ButtonHandlers reaches through ClickContext.
        /// </summary>
        private sealed class ObjectHolder
        {
            public BELLEROObj Target;
        }

        /// <summary>
        /// Click handlers for four menu buttons. Each uses its button's position in
        /// Core.menuButtons as the key into objectsById. The first two activate the object's range
        /// and the last two delete the object. When no object is found, the button's Index is
        /// logged.
        /// </summary>
        private sealed class ButtonHandlers
        {
            public NetOffice.OfficeApi.CommandBarButton FirstButton;
            public NetOffice.OfficeApi.CommandBarButton SecondButton;
            public NetOffice.OfficeApi.CommandBarButton ThirdButton;
            public NetOffice.OfficeApi.CommandBarButton FourthButton;
            public ObjectHolder ClickContext;

            internal void HandleFirstButton(NetOffice.OfficeApi.CommandBarButton ctrl, ref bool cancelDefault)
            {
                BELLEROObj chartObj;
                // IndexOf gives -1 for a button not in menuButtons. The lookup then fails unless
                // -1 is a key, and the error branch logs.
                if (Core.objectsById.TryGetValue(Core.menuButtons.IndexOf(FirstButton), out chartObj))
                {
                    SheetExport.RibbonCommands.ActivateObjectRange(chartObj);
                    return;
                }
                Logger.Error(SheetExport.StringResources.GetResourceString(77271) + FirstButton.Index);
            }

            internal void HandleSecondButton(NetOffice.OfficeApi.CommandBarButton ctrl, ref bool cancelDefault)
            {
                BELLEROObj chartObj;
                if (Core.objectsById.TryGetValue(Core.menuButtons.IndexOf(SecondButton), out chartObj))
                {
                    SheetExport.RibbonCommands.ActivateObjectRange(chartObj);
                    return;
                }
                Logger.Error(SheetExport.StringResources.GetResourceString(77271) + SecondButton.Index);
            }

            internal void HandleThirdButton(NetOffice.OfficeApi.CommandBarButton ctrl, ref bool cancelDefault)
            {
                BELLEROObj chartObj;
                if (Core.objectsById.TryGetValue(Core.menuButtons.IndexOf(ThirdButton), out chartObj))
                {
                    // Unlike the first two handlers, this one deletes the object found instead of
                    // activating its range.
                    SheetExport.RibbonCommands.DeleteObject(chartObj);
                    return;
                }
                Logger.Error(SheetExport.StringResources.GetResourceString(77435) + ThirdButton.Index);
            }

            internal void HandleFourthButton(NetOffice.OfficeApi.CommandBarButton ctrl, ref bool cancelDefault)
            {
                BELLEROObj chartObj;
                if (Core.objectsById.TryGetValue(Core.menuButtons.IndexOf(FourthButton), out chartObj))
                {
                    SheetExport.RibbonCommands.DeleteObject(chartObj);
                    return;
                }
                Logger.Error(SheetExport.StringResources.GetResourceString(77435) + FourthButton.Index);
            }
        }

        private sealed partial class CommandBarHandlers
        {
            /// <summary>
            /// Two further buttons plus a link to a ButtonHandlers instance that holds the other
            /// four.
            /// </summary>
            public NetOffice.OfficeApi.CommandBarButton FifthButton;
            public NetOffice.OfficeApi.CommandBarButton SixthButton;
            public ButtonHandlers HandlerContext;
        }
    }
}
