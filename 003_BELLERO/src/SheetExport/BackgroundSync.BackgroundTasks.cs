/*
 * Runs the add-in's periodic background work and the checks that guard exports and commits on a
 * worksheet. RunBackgroundTasks makes one pass: it processes the response queue, pushes pending
 * updates to the server, fires an hourly dispatch, then dispatches the tree-rebuild handler.
 * ProcessNextAction takes one queued Core action and routes it by type to API calls, pipe requests
 * or file deletion, and triggers another pass while actions remain. CheckImportConflicts and
 * CheckOverwriteRange scan the other objects on the same sheet under BELLEROObjListLocker, throw
 * on read-only overlaps and ask the user to confirm before data is overwritten. SetIconState moves
 * icon updates onto the dispatcher thread.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using BELLERO.Client;
using BELLERO.Client.Common;
using NetOffice.ExcelApi;


namespace SheetExport
{
  internal partial class BackgroundSync
  {
    /// <summary>
    /// Throws LanlerioModifyImportException on a read-only conflict, LanlerioInvalidRangeException
    /// when the area runs past the grid, and LanlerioAbortException when the user declines the
    /// confirmation. For a full-sheet item, any read-only object on the sheet blocks the import.
    /// Otherwise a read-only object blocks only if its area intersects the export range or its
    /// remoteRows is -1, which gets no intersection test.
    /// </summary>
    private static void CheckImportConflicts(BELLEROObj item)
    { 
      Logger.Info(StringResources.GetResourceString(52527));
      // Set once any writable object on the sheet is affected. After that, further writable
      // objects are not examined, but read-only checks still run for every object.
      bool simpleExport = false;
      // The dialog is shown only after this block ends, so the list lock is not held while waiting
      // for the user.
      lock (BELLEROObj.BELLEROObjListLocker)
      {
        if (item.partialType == PartialType.FULL_SHEET)
        {
          foreach (BELLEROObj obj in BELLEROObj.GetWsObjListInternal(item.ws))
          {
            if (obj.getPermission() == ViewPermissionType.READ)
            {
              Logger.Info(StringResources.GetResourceString(52566));
              throw new LanlerioModifyImportException();
            }
            else if (!simpleExport)
            {
              if (obj.remoteRows == -1)
              {
                Logger.Info(StringResources.GetResourceString(52170));
                simpleExport = true;
              }
              else
              {
                Logger.Info(StringResources.GetResourceString(52269));
                simpleExport = true;
              }
            }
          }
        }
        else
        {
          // The area spans remoteRows by remoteCols cells from the anchor, e.g. firstRow 5 with
          // remoteRows 3 covers rows 5 to 7.
          Range rangeExport = item.ws.get_Range(item.ws.Cells[item.firstRow, item.firstCol],
          item.ws.Cells[item.firstRow + item.remoteRows - 1, item.firstCol + item.remoteCols - 1]);

          // 1048576 rows and 16384 columns are Excel's sheet limits, e.g. firstCol 16380 with
          // remoteCols 10 ends at 16389 and is rejected.
          if ((item.firstRow + item.remoteRows - 1) > 1048576 ||
            (item.firstCol + item.remoteCols - 1) > 16384)
          {
            // Export range beyond Excel limit.
            Logger.Info(StringResources.GetResourceString(51806));
            rangeExport.Dispose();
            throw new LanlerioInvalidRangeException();
          }

          foreach (BELLEROObj obj in BELLEROObj.GetWsObjListInternal(item.ws))
          {
            if (obj.getPermission() == ViewPermissionType.READ)
            {
              if (obj.remoteRows == -1)
              {
                Logger.Info(StringResources.GetResourceString(51978));
                rangeExport.Dispose();
                throw new LanlerioModifyImportException();
              }
              else
              {
                Range rangeTOR = item.ws.get_Range(item.ws.Cells[obj.firstRow, obj.firstCol],
                  item.ws.Cells[obj.firstRow + obj.remoteRows - 1, obj.firstCol + obj.remoteCols - 1]);
                // Intersect yields null for disjoint ranges, so any result means the read-only
                // area overlaps the export.
                Range rangeTORInt = item.ws.Application.Intersect(rangeTOR, rangeExport);
                if (rangeTORInt != null)
                {
                  Logger.Info(StringResources.GetResourceString(52077));
                  rangeExport.Dispose();
                  throw new LanlerioModifyImportException();
                }
              }
            }
            else if (!simpleExport)
            {
              if (obj.remoteRows == -1)
              {
                Logger.Info(StringResources.GetResourceString(52170));
                simpleExport = true;
              }
              else
              {
                // For a writable object an overlap does not fail; it only leads to the
                // confirmation prompt.
                Range rangeTor = item.ws.get_Range(item.ws.Cells[obj.firstRow, obj.firstCol],
                  item.ws.Cells[obj.firstRow + obj.remoteRows - 1, obj.firstCol + obj.remoteCols - 1]);
                Range rangeInt = item.ws.Application.Intersect(rangeTor, rangeExport);
                if (rangeTor != null)
                {
                  rangeTor.Dispose();
                }
                if (rangeInt != null)
                {
                  rangeInt.Dispose();
                  Logger.Info(StringResources.GetResourceString(52269));
                  simpleExport = true;
                }
              }
            }
          }
        }
      }
      // Any answer other than Yes aborts the operation through the exception.
      if (simpleExport)
      {
        Logger.Info(StringResources.GetResourceString(52362));
        CustomMessageBox confirmMessage = new CustomMessageBox(Strings.EXPOSE_CONFIRM, Strings.MSGBOX_TITLE, MessageBoxButtons.YesNo, SystemIcons.Question.ToBitmap(), false);
        confirmMessage.ShowDialog();
        if (confirmMessage.dialog != DialogResult.Yes)
        {
          confirmMessage.Dispose();
          Logger.Error(StringResources.GetResourceString(52643));
          throw new LanlerioAbortException();
        }
        confirmMessage.Dispose();
      }
    }

    /// <summary>
    /// Takes the first precedent area not wholly inside range and returns the local address of the
    /// cells of range that depend on it, or an empty string if none do. Returns null when range has
    /// no precedents or every precedent area lies inside range.
    /// </summary>
    public static string FindPrecedentAddress(NetOffice.ExcelApi.Range range, NetOffice.ExcelApi.Worksheet sheet)
    {
      NetOffice.ExcelApi.Range precedents;
      try
      {
        // Excel raises a COMException instead of returning an empty range when there are no
        // precedents.
        precedents = range.Precedents;
      }
      catch (System.Runtime.InteropServices.COMException)
      {
        //No Precedents
        return null;
      }
      foreach (NetOffice.ExcelApi.Range p in precedents.Areas)
      {
        NetOffice.ExcelApi.Range overlap = sheet.Application.Intersect(range, p);
        if (overlap != null)
        {
          // Equal counts mean the whole area sits inside range, e.g. range A1:B10 and area A2:A3
          // overlap in 2 cells out of 2, so the area is skipped.
          if (overlap.Count == p.Count)
          {
            //The precedent area lies wholly inside the range
            continue;
          }
        }
        NetOffice.ExcelApi.Range dependents = sheet.Application.Intersect(range, p.Dependents);
        if (dependents != null)
        {
          // The text of resource 52702 is stripped from the address before it is returned.
          return dependents.AddressLocal.Replace(StringResources.GetResourceString(52702), String.Empty);
        }
        else return string.Empty;
      }
      return null;
    }

    /// <summary>
    /// Before committing item's area, rejects areas past the grid limits or in a filter or table
    /// (LanlerioFilterRangeException) and areas overlapping another object's read-only area. If the
    /// target cells already hold any value, it asks the user to confirm, and a refusal throws
    /// LanlerioAbortException.
    /// </summary>
    private static void CheckOverwriteRange(BELLEROObj item)
    {
      Logger.Info(StringResources.GetResourceString(52705));
      Range rangeCommit = item.ws.get_Range(item.ws.Cells[item.firstRow, item.firstCol],
                item.ws.Cells[item.firstRow + item.remoteRows - 1, item.firstCol + item.remoteCols - 1]);

      if ((item.firstRow + item.remoteRows - 1) > 1048576 ||
        (item.firstCol + item.remoteCols - 1) > 16384)
      {
        // Commit range beyond Excel limit.
        if (rangeCommit != null) rangeCommit.Dispose();
        Logger.Info(StringResources.GetResourceString(51806));
        throw new LanlerioInvalidRangeException();
      }

      if (RibbonCommands.IsInFilteredOrTable(rangeCommit))
      {
        if (rangeCommit != null) rangeCommit.Dispose();
        Logger.Info(StringResources.GetResourceString(51806));
        throw new LanlerioFilterRangeException();
      }


      lock (BELLEROObj.BELLEROObjListLocker)
      {
        foreach (BELLEROObj obj in BELLEROObj.GetWsObjListInternal(item.ws))
        {
          // The item itself is skipped by localId, so its own area never counts as a conflict.
          if (obj.localId != item.localId)
          {
            if (obj.getPermission() == ViewPermissionType.READ)
            {
              // A read-only object with remoteRows -1 blocks the commit without any intersection
              // test.
              if (obj.remoteRows == -1)
              {
                Logger.Info(StringResources.GetResourceString(51978));
                throw new LanlerioModifyImportException();
              }
              Range rangeTOR = item.ws.get_Range(item.ws.Cells[obj.firstRow, obj.firstCol],
                  item.ws.Cells[obj.firstRow + obj.remoteRows - 1, obj.firstCol + obj.remoteCols - 1]);
              Range rangeInt = item.ws.Application.Intersect(rangeTOR, rangeCommit);
              if (rangeInt != null)
              {
                Logger.Info(StringResources.GetResourceString(52077));
                throw new LanlerioModifyImportException();
              }
            }
          }
        }
      }

      bool isEmpty;

      // Value2 of a single cell is a scalar rather than an object[,], so that case is tested on
      // its own.
      if ((item.cols == 1 && item.rows == 1) || (item.remoteCols == 1 && item.remoteRows == 1))
        isEmpty = rangeCommit.Value2 == null;
      else
      {
        object[,] values = rangeCommit.Value2 as object[,];
        {
          isEmpty = true;
          // A blank cell reads as null in Value2, so the first non-null entry marks the area as
          // occupied and ends the scan.
          foreach (var value in values)
          {
            if (value != null)
            {
              isEmpty = false;
              break;
            }
          }
        }
      }
      // The range is released before the dialog so the COM reference is not held while the user
      // decides.
      if (rangeCommit != null) rangeCommit.Dispose();
      if (!isEmpty)
      {
        Logger.Info(StringResources.GetResourceString(52362));
        CustomMessageBox confirmMessage = new CustomMessageBox(Strings.OVERWRITE_CONFIRM, Strings.MSGBOX_TITLE, MessageBoxButtons.YesNo, SystemIcons.Question.ToBitmap(), false);
        DialogResult overwriteDialog = confirmMessage.ShowDialog();
        if (confirmMessage.dialog != DialogResult.Yes)
        {
          confirmMessage.Dispose();
          Logger.Error(StringResources.GetResourceString(52738));
          throw new LanlerioAbortException();
        }
        confirmMessage.Dispose();
      }
    }

    /// <summary>
    /// Dispatches treeRebuildHandler through Core. Errors are logged and swallowed so they never
    /// fail the background pass.
    /// </summary>
    private static void RunShutdownAction()
    {
      try
      {
        Core.Dispatch(treeRebuildHandler, null, new object[0]);
      }
      catch (Exception e)
      {
        Logger.Error(StringResources.GetResourceString(52793), e);
      }
    }

    /// <summary>
    /// The steps run in this order. An exception from ProcessResponseQueue or PushPendingUpdates
    /// skips the later steps and is logged, then rethrown. The last two steps catch their own
    /// errors.
    /// </summary>
    public static void RunBackgroundTasks()
    {
      try
      {
        ProcessResponseQueue();
        PushPendingUpdates();
        RunHourlyTask();
        RunShutdownAction();
      }
      catch (Exception e)
      {
        Logger.Error(StringResources.GetResourceString(52828), e);
        throw;
      }
    }

    private static void RunHourlyTask()
    {
      try
      {
        DateTime now = DateTime.Now;
        // lastChangeTime moves only after Dispatch returns, so a failed dispatch is retried on the
        // next pass instead of waiting another hour.
        if ((now - lastChangeTime).TotalSeconds >= 3600d)
        {
          Core.Dispatch(hourlyDispatch, null, new object[0]);
          lastChangeTime = now;
        }
      }
      catch (Exception e)
      {
        Logger.Error(StringResources.GetResourceString(52875), e);
      }
    }

    /// <summary>
    /// Handles at most one action per call. If more remain, it calls TriggerBackgroundThreadActions
    /// to schedule another run. Errors are logged and not rethrown.
    /// </summary>
    public static void ProcessNextAction()
    {
      try
      {
        Core.ActionBELLERO action = Core.getFirstAction();
        if (action != null)
        {
          switch (action.type)
          {
            case BELLEROGetType.CREATE:
              BELLEROObj created = (BELLEROObj)action.obj;
              ViewSharing sharing = null;
              // Only co-edit objects carry sharing details; every other type passes a null
              // sharing.
              if (created.type == ObjType.COEDIT)
              {
                sharing = new ViewSharing(created.coedit.sharing_id, created.coedit.sharing_viewserver, Configurator.config.id, created.id, created.view_server);
              }
              API.eventCreation(created, sharing);
              break;
            case BELLEROGetType.IMPORT:
              API.eventImport((BELLEROObj)action.obj);
              break;
            case BELLEROGetType.UPDATE:
              API.eventUpdate((BELLEROObj)action.obj);
              break;
            case BELLEROGetType.REFRESH:
              API.eventRefresh((BELLEROObj)action.obj);
              break;
            case BELLEROGetType.UNLINK:
              API.eventUnlink((BELLEROObj)action.obj);
              break;
            case BELLEROGetType.PIPE_REQUEST:
              PipeBridge.SendRequest(BELLEROGetType.PIPE_REQUEST, (string)action.obj);
              break;
            case BELLEROGetType.PIPE_NOTIFY:
              PipeBridge.SendRequest(BELLEROGetType.PIPE_NOTIFY, (string)action.obj);
              break;
            case BELLEROGetType.DELETE_FILE:
              string path = (string)action.obj;
              if (File.Exists(path))
              {
                File.Delete(path);
              }
              break;
            case BELLEROGetType.LOCK_SHARING:
              string lockMessage;
              // The lock message returned by lockSharing is ignored.
              API.lockSharing((ViewSharing)action.obj, null, out lockMessage);
              break;
            case BELLEROGetType.UNLOCK_SHARING:
              API.unlockSharing((ViewSharing)action.obj);
              break;
            case BELLEROGetType.REFRESH_COEDIT:
              API.RefreshCoeditViews((BELLEROObj)action.obj);
              break;
            case BELLEROGetType.UPDATE_ICON:
              SetIconState((BELLEROObj)action.obj, StringResources.GetResourceString(52900), false);
              break;
            case BELLEROGetType.PUBLISH:
              BELLEROObj published = (BELLEROObj)action.obj;
              API.publishView(new AvailableView(published.id, published.view_server, published.description, published.comment, ClientType.EXCEL, published.category));
              // The state becomes PUBLISHED only if publishView returns without throwing.
              published.state = ViewState.PUBLISHED;
              break;
            default:
              // Unknown action types are logged with their type and dropped.
              Logger.Warn(StringResources.GetResourceString(52915) + action.type);
              break;
          }
        }
        if (Core.getCountAction() > 0)
        {
          Core.TriggerBackgroundThreadActions();
        }
      }
      catch (Exception e)
      {
        Logger.Error(StringResources.GetResourceString(53000), e);
      }
    }

    /// <summary>
    /// Walks every sheet of every open workbook and tries to save each stored stock chart. For each
    /// one it logs success or failure with its localId, isin and alfacode. Any exception ends the
    /// whole walk and is logged.
    /// </summary>
    private static void LogStockMetadata(object state = null)
    {
      try
      {
        Logger.Info(StringResources.GetResourceString(53029));
        foreach (Workbook workbook in Core.application.Workbooks)
        {
          foreach (Worksheet sheet in workbook.Worksheets)
          {
            foreach (StockMetadata metadata in CustomPropertyHelper.LoadStockMetadata(sheet))
            {
              if (SaveStockChart(metadata))
              {
                Logger.Info(StringResources.GetResourceString(20996) + metadata.localId + StringResources.GetResourceString(21073) + metadata.ticker.isin + StringResources.GetResourceString(21092) + metadata.ticker.alfacode);
              }
              else
              {
                Logger.Info(StringResources.GetResourceString(21123) + metadata.localId + StringResources.GetResourceString(21073) + metadata.ticker.isin + StringResources.GetResourceString(21092) + metadata.ticker.alfacode);
              }
            }
          }
        }
      }
      catch (Exception e)
      {
        Logger.Error(StringResources.GetResourceString(53064), e);
      }
    }

    /// <summary>
    /// Export objects are always considered. Other objects are pushed only when automatic and
    /// holding WRITE permission.
    /// </summary>
    private static void PushPendingUpdates()
    {
      foreach (BELLEROObj obj in BELLEROObj.GetObjListInternal())
      {
        if (obj.type != ObjType.EXPORT)
        {
          if (!obj.isAutomatic || obj.getPermission() != ViewPermissionType.WRITE)
          {
            continue;
          }
        }
        try
        {
          // needUpdate is cleared before each push and checked again afterwards, so changes
          // flagged during a push get another round.
          while (obj.needUpdate != NeedUpdate.NONE)
          {
            List<FileBlob> pendingDelta = null;
            bool sendFull = true;
            PushResponse response = null;
            // A delta push happens only when formulas are not needed and queued delta blobs exist.
            // Otherwise a full push is sent.
            bool fullPushRequired = PushTracker.NeedsFormulas(obj);
            List<FileBlob> blobs = new List<FileBlob>();
            // Taking the queued deltas and clearing needUpdate happen together under the
            // memoryDelta lock, so both change at once for other code locking that same object.
            lock (Core.memoryDelta)
            {
              if (!Core.memoryDelta.TryGetValue(obj.localId, out pendingDelta))
              {
                Logger.Error(StringResources.GetResourceString(19431) + obj.localId);
              }
              if (!fullPushRequired && pendingDelta != null && pendingDelta.Count > 0)
              {
                sendFull = false;
                // Drains the queue in order, e.g. three queued blobs all move into blobs and leave
                // the list empty.
                while (pendingDelta.Count > 0)
                {
                  blobs.Add(pendingDelta[0]);
                  pendingDelta.RemoveAt(0);
                }
              }
              obj.needUpdate = NeedUpdate.NONE;
            }
            ResponsePutData putData = null;
            if (!sendFull)
            {
              response = API.pushUpdate(obj, blobs, null, putData, false);
            }
            else
            {
              // On a full push, the queued deltas are discarded because the full buffer is sent in
              // their place.
              if (pendingDelta != null)
              {
                pendingDelta.Clear();
              }
              blobs.Clear();
              string workbookData = null;
              if (fullPushRequired)
              {
                // The whole workbook is encoded and sent only when PushTracker reports formulas
                // are needed. MarkPushed then records the push.
                workbookData = Convert.ToBase64String(ExportWorkbookBytes(obj));
              }
              putData = BuildPutData(obj, true);
              string data = Convert.ToBase64String(putData.buffer);
              FileBlob blob = new FileBlob(null, 0L, data, FileType.DATA);
              blobs.Add(blob);
              response = API.pushUpdate(obj, blobs, workbookData, putData, false);
              PushTracker.MarkPushed(obj);
            }
            // Each successful push records the encryption flag from the response and queues an
            // UPDATE action for the object.
            obj.encrypted = response.isEncrypt;
            Core.AddAction(new Core.ActionBELLERO(BELLEROGetType.UPDATE, obj));
          }
        }
        catch (LanlerioException e)
        {
          // Every LanlerioException marks the icon first. The old-version error is only logged,
          // and the loop continues with the next object; any other error is rethrown and ends the
          // pass before TriggerBackgroundThreadActions runs.
          SetIconState(obj, StringResources.GetResourceString(31305), false);
          if (e.Message == Strings.ERROR_PUSH_OLD_VERSION)
          {
            Logger.Error(StringResources.GetResourceString(51513) + e.Message, e);
          }
          else
          {
            Logger.Error(StringResources.GetResourceString(53117), e);
            throw;
          }
        }
        catch (Exception e)
        {
          Logger.Error(StringResources.GetResourceString(53178), e);
          throw;
        }
      }
      Core.TriggerBackgroundThreadActions();
    }

    /// <summary>
    /// On the dispatcher thread the icon is updated directly. From any other thread the update is
    /// handed to Core.Dispatch with iconKey and flag as arguments. Errors are logged and rethrown.
    /// </summary>
    public static void SetIconState(BELLEROObj obj, string iconKey, bool flag)
    {
      try
      {
        if (Thread.CurrentThread == Core.dispatcher.Thread)
        {
          Addin.myUserControl.UpdateIcon(obj, iconKey, flag);
        }
        else
        {
          Core.Dispatch(iconDispatch, obj, new object[] { iconKey, flag });
        }
      }
      catch (Exception e)
      {
        Logger.Error(StringResources.GetResourceString(53241), e);
        throw;
      }
    }
  }
}
