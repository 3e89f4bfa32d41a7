/*
 * Clears the Windows clipboard through user32 imports and holds the shared static state for
 * background sync: a string-keyed table of Excel actions, a pending clipboard-item list, busy and
 * running flags, the current sync mode and icon state, and delegate instances bound to handler
 * methods. Static initializers create every delegate once, and the static fields keep them
 * referenced for as long as the type is loaded.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using BELLERO.Client;


namespace SheetExport
{
	internal partial class BackgroundSync
	{
		/// <summary>
		/// EmptyClipboard succeeds only while this process holds the clipboard open, so it is
		/// called only after OpenClipboard returns true.
		/// </summary>
		[DllImport("user32", EntryPoint = "EmptyClipboard")]
		public static extern bool EmptyClipboard();

		[DllImport("user32.dll", EntryPoint = "OpenClipboard", SetLastError = true)]
		private static extern bool OpenClipboard(IntPtr hWndNewOwner);

		[DllImport("user32.dll", EntryPoint = "CloseClipboard", SetLastError = true)]
		private static extern bool CloseClipboard();

		[DllImport("user32.dll", EntryPoint = "GetOpenClipboardWindow")]
		private static extern IntPtr GetOpenClipboardWindow();

		/// <summary>
		/// Returns the thread that created the window and writes the owning process id to
		/// processId.
		/// </summary>
		[DllImport("user32.dll", EntryPoint = "GetWindowThreadProcessId", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern int GetWindowThreadProcessId(HandleRef handle, out int processId);

		/// <summary>
		/// The open, empty and close steps run in that order. CloseClipboard runs in the finally
		/// block only when the open succeeded, so a failed open never gets an unmatched close.
		/// Exceptions are logged, not rethrown.
		/// </summary>
		private static void InitializeClipboardWatch()
		{
			Logger.Info(StringResources.GetResourceString(36770));
			bool flag = false;
			try
			{
				// The handle passed is whichever window currently has the clipboard open. If none
				// does, it is IntPtr.Zero and the open binds to the current task. If another
				// window holds the clipboard, the open fails, flag stays false and nothing is
				// emptied.
				flag = BackgroundSync.OpenClipboard(BackgroundSync.GetOpenClipboardWindow());
				if (flag)
				{
					BackgroundSync.EmptyClipboard();
				}
			}
			catch (Exception ex)
			{
				Logger.Error(StringResources.GetResourceString(36807), ex);
			}
			finally
			{
				if (flag)
				{
					BackgroundSync.CloseClipboard();
				}
			}
		}

		public static Dictionary<string, ExcelAction> ExcelActions = new Dictionary<string, ExcelAction>();

		private static BackgroundSync.ApplyTablesHandler clipboardWatcherHandler = new BackgroundSync.ApplyTablesHandler(SyncTablesCore);

		private static BackgroundSync.ClipboardUpdateHandler clipboardUpdateHandler = new BackgroundSync.ClipboardUpdateHandler(SaveCopyAndReadBytes);

		private static BackgroundSync.ClipboardEventHandler clipboardEventHandler = new BackgroundSync.ClipboardEventHandler(WriteFormulaRange);

		private static BackgroundSync.ApplyPullViewHandler clipboardCallback = new BackgroundSync.ApplyPullViewHandler(ExportSheet);

		private static BackgroundSync.ClipboardActionHandler clipboardActionHandler = new BackgroundSync.ClipboardActionHandler(IsFormulaUnchanged);

		private static BackgroundSync.PutDataDispatch putDataHandler = new BackgroundSync.PutDataDispatch(ReadRangeData);

		private static BackgroundSync.ExtractTablesHandler extractTablesDelegate = new BackgroundSync.ExtractTablesHandler(ExtractTables);

		private static BackgroundSync.ApplyViewHandler restoreTablesDelegate = new BackgroundSync.ApplyViewHandler(ApplyPullResponse);

		private static BackgroundSync.RefreshHandler refreshHandler = new BackgroundSync.RefreshHandler(SyncDefinedNames);

		/// <summary>
		/// This initializer and the one for iconDispatch read Addin.myUserControl when the type is
		/// initialized, so that field must already be set before BackgroundSync is first used.
		/// </summary>
		private static BackgroundSync.ExpandWorkbookHandler populateSyncTreeViewHandler = new BackgroundSync.ExpandWorkbookHandler(Addin.myUserControl.populateSyncTreeView);

		public static List<BackgroundSync.ClipboardItem> PendingItems = new List<BackgroundSync.ClipboardItem>();

		public static bool IsBusy = false;

		public static bool IsRunning = false;

		public static BackgroundSync.MoveState CurrentSyncMode = BackgroundSync.MoveState.Success;

		public static BackgroundSync.IconState CurrentIconState = BackgroundSync.IconState.Default;

		private static BackgroundSync.ProtectSheetHandler protectSheetHandler = new BackgroundSync.ProtectSheetHandler(ProtectSheet);

		private static BackgroundSync.TreeRebuildHandler treeRebuildHandler = new BackgroundSync.TreeRebuildHandler(RibbonCommands.RefreshSelectedObjects);

		private static BackgroundSync.GenericCallbackHandler hourlyDispatch = new BackgroundSync.GenericCallbackHandler(LogStockMetadata);

		/// <summary>
		/// Starts at the moment the type is initialized, not when the first change happens.
		/// </summary>
		private static DateTime lastChangeTime = DateTime.Now;

		private static BackgroundSync.IconHandler iconDispatch = new BackgroundSync.IconHandler(Addin.myUserControl.UpdateIcon);

		private static BackgroundSync.ItemChangeHandler itemChangeHandler = new BackgroundSync.ItemChangeHandler(HandleDeletedView);

		private static BackgroundSync.ErrorHandler errorHandler = new BackgroundSync.ErrorHandler(UnprotectSheet);
	}
}
