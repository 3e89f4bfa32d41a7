/*
 * Guards cut, paste and row or column shift operations on a worksheet against tracked BELLEROObj
 * blocks, stock tables and locked pictures. Each check takes BELLEROObj.BELLEROObjListLocker while
 * it walks the object list and tests the block's range against the target with
 * Application.Intersect. ValidateCutPaste runs in two calls toggled by IsBusy. The first records
 * each whole partial block inside the target in PendingItems as an offset from the target's
 * top-left cell. The second checks permissions at the new target and moves the recorded blocks
 * there. On refusal it clears PendingItems, sets CurrentSyncMode to Success and calls
 * Application.Undo.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using NetOffice.ExcelApi;
using BELLERO.Client;
using BELLERO.Client.Common;
using Application = NetOffice.ExcelApi.Application;
using ListObject = NetOffice.ExcelApi.ListObject;

namespace SheetExport {
	internal partial class BackgroundSync {
		/// <summary>
		/// Returns true as soon as any editable block on the sheet has remoteRows of -1, or its
		/// range meets the target. For the two actions named by resource strings, a meeting whose
		/// top-left cell matches the block's own top-left cell is let through.
		/// </summary>
		private static bool ContainsBlockingObject(Worksheet worksheet, Range target,
			string
				action) {
			lock (BELLEROObj.BELLEROObjListLocker) {
				var list = BELLEROObj.GetWsObjListInternal(worksheet);
				foreach (var belleRoObj in list) {
					if (belleRoObj.getPermission() == ViewPermissionType.PERMISSION_TYPE_EDIT) {
						if (belleRoObj.remoteRows == -1) {
							Logger.Info(StringResources.GetResourceString(55121));
							return true;
						}
						var range = belleRoObj.GetRange();
						var range2 =
							worksheet.Application.Intersect(
								range, target);
						// A null intersection means the block is untouched. Otherwise the overlap
						// blocks unless the action is one of the two exempt ones and the overlap
						// starts exactly at the block's first cell.
						if (range2 != null &&
							(!StringResources.GetResourceString(37282).Equals(action) &&
								!StringResources.GetResourceString(36876).Equals(action) ||
								range.Row != range2.Row || range.Column != range2.Column)) {
							var range3 = range;
							if (range3 != null) {
								range3.Dispose();
							}
							if (range2 != null) {
								range2.Dispose();
							}
							Logger.Info(StringResources.GetResourceString(54894));
							return true;
						}
						var range4 = range;
						if (range4 != null) {
							range4.Dispose();
						}
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Checks that shifting rows by rowCount keeps each non-editable partial block that meets
		/// the affected area within Excel's rows 1 to 1048576. The affected area runs from the
		/// target's top-left cell to (lastRow, lastColumn). The first block that would leave the
		/// sheet ends the scan with false.
		/// </summary>
		private static bool CanShiftRows(Worksheet worksheet,
			Range target, int lastRow, int lastColumn,
			int
				rowCount, string action, List<BELLEROObj> objects) {
			var result = true;
			var range =
				worksheet.get_Range(
					worksheet.Cells[target.Row, target.Column],
					worksheet.Cells[lastRow, lastColumn]);
			var num = 0;
			lock (BELLEROObj.BELLEROObjListLocker) {
				foreach (var belleRoObj in objects) {
					if (belleRoObj.partialType != PartialType.FULL_SHEET) {
						if (belleRoObj.getPermission() != ViewPermissionType.PERMISSION_TYPE_EDIT) {
							var range2 = belleRoObj.GetRange();
							if (
								worksheet.Application.Intersect(
									range2, range, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
									Type.Missing, Type.Missing, Type.Missing,
									Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
									Type.Missing, Type.Missing, Type.Missing,
									Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
									Type.Missing) !=
								null) {
								// For an insert the block moves down, so its new last row is
								// tested. For example, firstRow 5, rows 10 and rowCount 3 give 5 +
								// 10 + 3 - 1 = 17. Any other action moves it up, so its new first
								// row is tested: 5 - 3 = 2.
								if (ExcelActions.TryGetValue(action, out var excelAction) &&
									excelAction == ExcelAction.INSERT_CELLS) {
									num = belleRoObj.firstRow + belleRoObj.rows + rowCount - 1;
								} else {
									num = belleRoObj.firstRow - rowCount;
								}
								if (num < 1) {
									result = false;
									break;
								}
								if (num > 1048576) {
									result = false;
									break;
								}
							}
						}
					}
				}
				return result;
			}
		}

		/// <summary>
		/// Column counterpart of CanShiftRows, bounded by Excel's 16384 columns. The block's range
		/// is disposed before the test, and each intersection after it.
		/// </summary>
		private static bool CanShiftColumns(Worksheet worksheet,
			Range target, int lastRow, int lastColumn,
			int
				columnCount, string action, List<BELLEROObj> objects) {
			var flag = true;
			Range range = null;
			var range2 =
				worksheet.get_Range(
					worksheet.Cells[target.Row, target.Column],
					worksheet.Cells[lastRow, lastColumn]);
			var num = 0;
			lock (BELLEROObj.BELLEROObjListLocker) {
				foreach (var belleRoObj in objects) {
					if (belleRoObj.partialType != PartialType.FULL_SHEET) {
						if (belleRoObj.getPermission() != ViewPermissionType.PERMISSION_TYPE_EDIT) {
							var range3 = belleRoObj.GetRange();
							range = worksheet.Application.Intersect(
								range3, range2, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
								Type.Missing,
								Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
								Type.Missing,
								Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
								Type.Missing,
								Type.Missing, Type.Missing);
							var range4 = range3;
							if (range4 != null) {
								range4.Dispose();
							}
							if (range != null) {
								if (ExcelActions.TryGetValue(action, out var excelAction) &&
									excelAction == ExcelAction.INSERT_CELLS) {
									// For example, firstCol 16380, cols 5 and columnCount 2 give
									// 16386. That is above 16384, so the shift is refused.
									num = belleRoObj.firstCol + belleRoObj.cols + columnCount - 1;
								} else {
									num = belleRoObj.firstCol - columnCount;
								}
								if (num < 1) {
									flag = false;
									break;
								}
								if (num > 16384) {
									flag = false;
									break;
								}
							}
							if (range != null) {
								range.Dispose();
							}
						}
					}
				}
				if (range2 != null) {
					range2.Dispose();
				}
				return flag;
			}
		}

		/// <summary>
		/// Shows a warning and returns true when the target meets a table that holds stock data
		/// saved in the sheet's custom properties. The offsets shift each recorded anchor cell
		/// before it is looked up.
		/// </summary>
		public static bool WarnIfStockExchangeRange(Worksheet worksheet,
			Range target, int rowOffset = 0,
			int columnOffset = 0) {
			Range range = null;
			ListObject listObject = null;
			Range range2 = null;
			try {
				foreach (var stockMetadata in CustomPropertyHelper.LoadStockMetadata(
					worksheet)) {
					// The anchor cell is used only to find the table that contains it. The whole
					// table range is then tested against the target, not the single cell.
					range2 = worksheet.Cells[stockMetadata.first_row + rowOffset,
						stockMetadata.first_column + columnOffset];
					listObject = range2.ListObject;
					if (listObject != null) {
						range = worksheet.Application.Intersect(listObject.Range, target);
						if (range != null) {
							Logger.Info(StringResources.GetResourceString(55240));
							new CustomMessageBox(
									Strings.WARNING_EDIT_STOCK_EXCHANGE +
									stockMetadata.ticker.name,
									Strings.MSGBOX_TITLE, MessageBoxButtons.OK, SystemIcons.Warning.ToBitmap(), false).
								ShowDialog();
							return true;
						}
					}
				}
				return false;
			} catch (Exception ex) {
				Logger.Error(StringResources.GetResourceString(55273), ex);
			} finally {
				var range3 = range;
				if (range3 != null) {
					range3.Dispose();
				}
				var listObject2 = listObject;
				if (listObject2 != null) {
					listObject2.Dispose();
				}
				var range4 = range2;
				if (range4 != null) {
					range4.Dispose();
				}
			}
			return false;
		}

		/// <summary>
		/// Called twice per cut and paste. When IsBusy is false it records blocks and returns
		/// false. The next call clears IsBusy and either undoes a refused cut, or validates the
		/// paste at target and moves the recorded blocks.
		/// </summary>
		public static bool ValidateCutPaste(object worksheet,
			Range target, List<BELLEROObj> objects) {
			if (!IsBusy) {
				IsBusy = true;
				var flag = WarnIfStockExchangeRange(worksheet as Worksheet, target);
				lock (BELLEROObj.BELLEROObjListLocker) {
					foreach (var belleRoObj in objects) {
						if (belleRoObj.type != ObjType.EMBEDDED_CHART_OBJECT) {
							Range range = null;
							range = belleRoObj.GetRange();
							Range range2 = (worksheet as Worksheet).Application.Intersect(
								range, target);
							if (range2 != null) {
								// A view-only full-sheet block cannot be cut. IsRunning marks the
								// refusal so that the next call undoes the operation.
								if (belleRoObj.getPermission() == ViewPermissionType.PERMISSION_TYPE_VIEW &&
									belleRoObj.partialType == PartialType.FULL_SHEET) {
									IsRunning = true;
									Logger.Info(StringResources.GetResourceString(55338));
									var customMessageBox = new CustomMessageBox(Strings.CUT_SELECTION_ERROR, Strings.ERROR_MSG_TITLE,
										MessageBoxButtons.OK, SystemIcons.Error.ToBitmap(), false);

									customMessageBox.ShowDialog();

									customMessageBox.Dispose();
									return false;
								}
								if (belleRoObj.partialType != PartialType.FULL_SHEET) {
									// When the target address equals the resource string, the
									// block keeps a zero offset. Otherwise it must lie wholly
									// inside the target, where equal cell counts mean the
									// intersection is the whole block. For example, a block at row
									// 10, column 3 inside a target at row 8, column 2 is stored
									// with offsets 2 and 1.
									if (Equals(target.Address,
										StringResources.GetResourceString(19408))) {
										PendingItems.Add(new ClipboardItem(belleRoObj, 0, 0));
									} else if (range.Count == range2.Count) {
										PendingItems.Add(new ClipboardItem(belleRoObj,
											range.Row - target.Row,
											range.Column - target.Column));
									} else if (belleRoObj.getPermission() != ViewPermissionType.PERMISSION_TYPE_EDIT) {
										IsRunning = true;
										Logger.Info(StringResources.GetResourceString(55435));
										var customMessageBox2 = new CustomMessageBox(Strings.CUT_SELECTION_ERROR, Strings.ERROR_MSG_TITLE,
											MessageBoxButtons.OK,
											SystemIcons.Error.ToBitmap(), false);

										var dialogResult = customMessageBox2.ShowDialog();

										customMessageBox2.Dispose();
										return false;
									}
								}
							}
						}
					}
					// The first call always returns false, and IsBusy stays set so that the next
					// call takes the second branch.
					return false;
				}
			}
			// Second call. The refusal path discards the recorded blocks and reverts the paste
			// with Undo.
			IsBusy = false;
			if (IsRunning) {
				IsRunning = false;
				PendingItems = new List<ClipboardItem>();
				CurrentSyncMode =
					MoveState.Success;
				try {
					(worksheet as Worksheet).Application.Undo();
				} catch (Exception ex) {
					Logger.Error(StringResources.GetResourceString(54132), ex);
				}
				return false;
			}
			var flag2 = WarnIfStockExchangeRange(worksheet as Worksheet,
				target);
			lock (BELLEROObj.BELLEROObjListLocker) {
				foreach (var belleRoObj2 in objects) {
					// An editable form block accepts the paste only when every target cell lies in
					// its unlocked cells. A missing intersection, or one with fewer cells than the
					// target, is refused.
					if (belleRoObj2.is_form && belleRoObj2.getPermission() == ViewPermissionType.PERMISSION_TYPE_EDIT) {
						var range2 = belleRoObj2.GetRange();
						if (
							(worksheet as Worksheet).Application.Intersect(
								range2, target) != null) {
							var range3 = belleRoObj2.GetUnlockedRange();
							Range range4 = (worksheet as Worksheet).Application.Intersect(range3,
								target);
							if (range4 == null || range4.Count != target.Count) {
								Logger.Info(StringResources.GetResourceString(55518));
								CurrentSyncMode =
									MoveState.Success;
								PendingItems = new List<ClipboardItem>();
								var customMessageBox3 = new CustomMessageBox(Strings.MODIFY_LOCKED_FORM_ERROR, Strings.ERROR_MSG_TITLE,
									MessageBoxButtons.OK,
									SystemIcons.Error.ToBitmap(), false);

								customMessageBox3.ShowDialog();


								customMessageBox3.Dispose();
								try {
									(worksheet as Worksheet).Application.Undo();
								} catch (Exception ex2) {
									Logger.Error(StringResources.GetResourceString(54132), ex2);
								}
								return false;
							}
						}
					}
					// View-only blocks refuse the paste. A full-sheet one refuses regardless of
					// the target, and a partial one only when its range meets the target.
					if (belleRoObj2.getPermission() == ViewPermissionType.PERMISSION_TYPE_VIEW) {
						if (belleRoObj2.partialType == PartialType.FULL_SHEET) {
							if (belleRoObj2.getPermission() == ViewPermissionType.PERMISSION_TYPE_VIEW) {
								Logger.Info(StringResources.GetResourceString(55662));
								CurrentSyncMode =
									MoveState.Success;
								PendingItems = new List<ClipboardItem>();
								var customMessageBox4 = new CustomMessageBox(Strings.MODIFY_IMPORTED_ERROR, Strings.ERROR_MSG_TITLE,
									MessageBoxButtons.OK,
									SystemIcons.Error.ToBitmap(), false);

								var dialogResult2 = customMessageBox4.ShowDialog();

								customMessageBox4.Dispose();
								try {
									(worksheet as Worksheet).Application.Undo();
								} catch (Exception ex3) {
									Logger.Error(StringResources.GetResourceString(54132), ex3);
								}
								return false;
							}
						}
						if (belleRoObj2.partialType != PartialType.FULL_SHEET) {
							Range range5 = belleRoObj2.GetRange();
							Range range6 = (worksheet as Worksheet).Application.Intersect(
								range5, target);
							var range7 = range5;
							if (range7 != null) {
								range7.Dispose();
							}
							if (range6 != null) {
								Logger.Info(StringResources.GetResourceString(55751));
								CurrentSyncMode =
									MoveState.Success;
								PendingItems = new List<ClipboardItem>();
								var customMessageBox5 = new CustomMessageBox(Strings.MODIFY_IMPORTED_ERROR, Strings.ERROR_MSG_TITLE,
									MessageBoxButtons.OK,
									SystemIcons.Error.ToBitmap(), false);

								var dialogResult3 = customMessageBox5.ShowDialog();

								customMessageBox5.Dispose();
								try {
									(worksheet as Worksheet).Application.Undo();
								} catch (Exception ex4) {
									Logger.Error(StringResources.GetResourceString(54132), ex4);
								} finally {
									var range8 = range6;
									if (range8 != null) {
										range8.Dispose();
									}
								}
								return false;
							}
							var range9 = range6;
							if (range9 != null) {
								range9.Dispose();
							}
						}
					}
				}
			}
			// Each recorded block gets its new origin from the paste target plus its stored
			// offset. With offsets 2 and 1 and a target at row 20, column 5, it gets firstRow 22
			// and firstCol 6.
			foreach (var pendingItem in PendingItems) {
				var belleRoObj3 = pendingItem.Sheet;
				belleRoObj3.firstCol = target.Column + pendingItem.ColumnOffset;
				belleRoObj3.firstRow = target.Row + pendingItem.RowOffset;
				// A block pasted onto another sheet is re-registered under that sheet. Its pending
				// delta is read before it leaves the list and stored again under the same local id
				// afterwards. Core.memoryDelta is always locked inside BELLEROObjListLocker here.
				if (belleRoObj3.ws != target.Worksheet) {
					lock (BELLEROObj.BELLEROObjListLocker) {
						List<FileBlob> list;
						lock (Core.memoryDelta) {
							try {
								Core.memoryDelta.TryGetValue(belleRoObj3.localId, out list);
							} catch {
								list = new List<FileBlob>();
							}
						}
						BELLEROObj.DeleteBELLEROObjListInternal(belleRoObj3);
						belleRoObj3.ws = target.Worksheet;
						BELLEROObj.AddBELLEROObjListInternal(belleRoObj3);
						lock (Core.memoryDelta) {
							Core.memoryDelta.Add(belleRoObj3.localId, list);
						}
					}
				}
			}
			// Clearing the list and setting Success ends the two-call sequence, whether it
			// succeeded or was refused earlier.
			PendingItems = new List<ClipboardItem>();
			CurrentSyncMode =
				MoveState.Success;
			return true;
		}

		/// <summary>
		/// For each unlocked picture block that meets the target, tries to lock it for co-editing.
		/// When the lock is not obtained, the change is undone and false is returned.
		/// </summary>
		public static bool ValidateLockedObjects(object worksheet,
			Range target, List<BELLEROObj> objects) {
			lock (BELLEROObj.BELLEROObjListLocker) {
				foreach (var belleRoObj in objects) {
					if (belleRoObj.type == ObjType.PICTURE && !belleRoObj.locked) {
						var range = belleRoObj.GetRange();
						if (
							(worksheet as Worksheet).Application.Intersect(
								range, target) != null) {
							RibbonCommands.LockCoedit(belleRoObj, false);
							// The locked flag is read again after LockCoedit, so it decides
							// whether the lock was obtained.
							if (!belleRoObj.locked) {
								Logger.Info(StringResources.GetResourceString(55866));
								try {
									(worksheet as Worksheet).Application.Undo();
								} catch (Exception ex) {
									Logger.Error(StringResources.GetResourceString(54132), ex);
								}
								return false;
							}
						}
					}
				}
			}
			return true;
		}
	}
}
