/*
 * Builds a lookup from strings returned by StringResources to BELLERO.Client.ExcelAction values,
 * and stores it in the static ExcelActions field of BackgroundSync. Entries are added in thirteen
 * consecutive groups, and each group has its own try block. An exception while adding one group
 * therefore stops only the rest of that group; it is logged through BELLERO.Client.Logger.Error,
 * and then the next group starts. Many different keys map to the same action, which a Dictionary
 * allows, but each key must be distinct across all groups because Add throws on a repeat. Each
 * call replaces the whole map, so entries from an earlier call do not carry over.
 */
using System;
using System.Collections.Generic;

namespace SheetExport
{
	internal partial class BackgroundSync
	{
		/// <summary>
		/// Fills ExcelActions from scratch and returns nothing. When every Add succeeds, the groups
		/// hold 13, 13, 12, 13, 13, 13, 13, 13, 13, 2, 11, 10 and 12 entries, for 151 in total.
		/// Exceptions thrown by the Add calls are caught inside the method, so a caller cannot tell
		/// from the call alone whether a group was cut short; only the log shows it.
		/// </summary>
		public static void RegisterActions()
		{
			// A new Dictionary with the default string comparer is created before any try block.
			// This means the method never leaves the field null, and a second call starts empty
			// instead of colliding with keys from the first call. Keys compare ordinally and
			// case-sensitively, so two resource strings that differ only in case are separate
			// entries.
			ExcelActions = new Dictionary<string, BELLERO.Client.ExcelAction>();
			try
			{
				// The argument is a numeric resource id, and the stored key is whatever string
				// StringResources returns for it. The map's keys therefore come from that resource
				// table, not from this method. Dictionary.Add throws ArgumentException when the
				// key is already present and ArgumentNullException for a null key, instead of
				// overwriting like the indexer; either exception ends this group at that line.
				ExcelActions.Add(StringResources.GetResourceString(36854), BELLERO.Client.ExcelAction.PASTE);
				ExcelActions.Add(StringResources.GetResourceString(36865), BELLERO.Client.ExcelAction.CLEAR);
				ExcelActions.Add(StringResources.GetResourceString(33554), BELLERO.Client.ExcelAction.DELETE);
				ExcelActions.Add(StringResources.GetResourceString(36876), BELLERO.Client.ExcelAction.INSERT_CELLS);
				ExcelActions.Add(StringResources.GetResourceString(36901), BELLERO.Client.ExcelAction.DELETE_ROW);
				ExcelActions.Add(StringResources.GetResourceString(36922), BELLERO.Client.ExcelAction.ADD_TABLE_ROW);
				ExcelActions.Add(StringResources.GetResourceString(36949), BELLERO.Client.ExcelAction.INSERT_ROWS);
				ExcelActions.Add(StringResources.GetResourceString(36972), BELLERO.Client.ExcelAction.DELETE_COLUMN);
				ExcelActions.Add(StringResources.GetResourceString(36999), BELLERO.Client.ExcelAction.ADD_TABLE_COLUMN);
				ExcelActions.Add(StringResources.GetResourceString(37032), BELLERO.Client.ExcelAction.INSERT_COLUMNS);
				ExcelActions.Add(StringResources.GetResourceString(37061), BELLERO.Client.ExcelAction.DRAG_AND_DROP);
				ExcelActions.Add(StringResources.GetResourceString(37088), BELLERO.Client.ExcelAction.CUT_CELLS);
				ExcelActions.Add(StringResources.GetResourceString(37107), BELLERO.Client.ExcelAction.COPIED_CELLS);
			}
			catch (Exception exception)
			{
				// Logs the group's exception and swallows it, so a bad entry leaves gaps in the
				// map but does not stop later groups from being registered.
				BELLERO.Client.Logger.Error(StringResources.GetResourceString(37132), exception);
			}
			// Second group, again with 13 keys covering every action. Its keys must differ from
			// the first group's. A string equal to one already added makes that Add throw, which
			// drops that entry and every entry after it in this group.
			try
			{
				ExcelActions.Add(StringResources.GetResourceString(37235), BELLERO.Client.ExcelAction.PASTE);
				ExcelActions.Add(StringResources.GetResourceString(37250), BELLERO.Client.ExcelAction.CLEAR);
				ExcelActions.Add(StringResources.GetResourceString(37267), BELLERO.Client.ExcelAction.DELETE);
				ExcelActions.Add(StringResources.GetResourceString(37282), BELLERO.Client.ExcelAction.INSERT_CELLS);
				ExcelActions.Add(StringResources.GetResourceString(37313), BELLERO.Client.ExcelAction.DELETE_ROW);
				ExcelActions.Add(StringResources.GetResourceString(37338), BELLERO.Client.ExcelAction.ADD_TABLE_ROW);
				ExcelActions.Add(StringResources.GetResourceString(37365), BELLERO.Client.ExcelAction.INSERT_ROWS);
				ExcelActions.Add(StringResources.GetResourceString(37396), BELLERO.Client.ExcelAction.DELETE_COLUMN);
				ExcelActions.Add(StringResources.GetResourceString(37427), BELLERO.Client.ExcelAction.ADD_TABLE_COLUMN);
				ExcelActions.Add(StringResources.GetResourceString(37476), BELLERO.Client.ExcelAction.INSERT_COLUMNS);
				ExcelActions.Add(StringResources.GetResourceString(37511), BELLERO.Client.ExcelAction.DRAG_AND_DROP);
				ExcelActions.Add(StringResources.GetResourceString(37548), BELLERO.Client.ExcelAction.CUT_CELLS);
				ExcelActions.Add(StringResources.GetResourceString(37577), BELLERO.Client.ExcelAction.COPIED_CELLS);
			}
			catch (Exception exception2)
			{
				// Each catch passes a different resource id for its log message from the other
				// catches, and the exception object is logged with it.
				BELLERO.Client.Logger.Error(StringResources.GetResourceString(37604), exception2);
			}
			// Third group holds 12 keys; ADD_TABLE_ROW is the one action given no key in this
			// group.
			try
			{
				ExcelActions.Add(StringResources.GetResourceString(37707), BELLERO.Client.ExcelAction.PASTE);
				ExcelActions.Add(StringResources.GetResourceString(37716), BELLERO.Client.ExcelAction.CLEAR);
				ExcelActions.Add(StringResources.GetResourceString(37723), BELLERO.Client.ExcelAction.DELETE);
				ExcelActions.Add(StringResources.GetResourceString(37728), BELLERO.Client.ExcelAction.INSERT_CELLS);
				ExcelActions.Add(StringResources.GetResourceString(37739), BELLERO.Client.ExcelAction.DELETE_ROW);
				ExcelActions.Add(StringResources.GetResourceString(37748), BELLERO.Client.ExcelAction.INSERT_ROWS);
				ExcelActions.Add(StringResources.GetResourceString(37757), BELLERO.Client.ExcelAction.DELETE_COLUMN);
				ExcelActions.Add(StringResources.GetResourceString(37766), BELLERO.Client.ExcelAction.ADD_TABLE_COLUMN);
				ExcelActions.Add(StringResources.GetResourceString(37785), BELLERO.Client.ExcelAction.INSERT_COLUMNS);
				ExcelActions.Add(StringResources.GetResourceString(37794), BELLERO.Client.ExcelAction.DRAG_AND_DROP);
				ExcelActions.Add(StringResources.GetResourceString(37821), BELLERO.Client.ExcelAction.CUT_CELLS);
				ExcelActions.Add(StringResources.GetResourceString(37836), BELLERO.Client.ExcelAction.COPIED_CELLS);
			}
			catch (Exception exception3)
			{
				// Same handling as the earlier catches: log, swallow, and continue with the fourth
				// group.
				BELLERO.Client.Logger.Error(StringResources.GetResourceString(37851), exception3);
			}
			// The groups from here through the ninth each map 13 keys, in the same action order as
			// the first group, each with its own catch and log message id.
			try
			{
				ExcelActions.Add(StringResources.GetResourceString(37954), BELLERO.Client.ExcelAction.PASTE);
				ExcelActions.Add(StringResources.GetResourceString(37967), BELLERO.Client.ExcelAction.CLEAR);
				ExcelActions.Add(StringResources.GetResourceString(37982), BELLERO.Client.ExcelAction.DELETE);
				ExcelActions.Add(StringResources.GetResourceString(38001), BELLERO.Client.ExcelAction.INSERT_CELLS);
				ExcelActions.Add(StringResources.GetResourceString(38042), BELLERO.Client.ExcelAction.DELETE_ROW);
				ExcelActions.Add(StringResources.GetResourceString(38079), BELLERO.Client.ExcelAction.ADD_TABLE_ROW);
				ExcelActions.Add(StringResources.GetResourceString(38136), BELLERO.Client.ExcelAction.INSERT_ROWS);
				ExcelActions.Add(StringResources.GetResourceString(38173), BELLERO.Client.ExcelAction.DELETE_COLUMN);
				ExcelActions.Add(StringResources.GetResourceString(38214), BELLERO.Client.ExcelAction.ADD_TABLE_COLUMN);
				ExcelActions.Add(StringResources.GetResourceString(38275), BELLERO.Client.ExcelAction.INSERT_COLUMNS);
				ExcelActions.Add(StringResources.GetResourceString(38316), BELLERO.Client.ExcelAction.DRAG_AND_DROP);
				ExcelActions.Add(StringResources.GetResourceString(38349), BELLERO.Client.ExcelAction.CUT_CELLS);
				ExcelActions.Add(StringResources.GetResourceString(38378), BELLERO.Client.ExcelAction.COPIED_CELLS);
			}
			catch (Exception exception4)
			{
				BELLERO.Client.Logger.Error(StringResources.GetResourceString(38409), exception4);
			}
			// Fifth group, 13 keys. Like every group, it only adds, so a key that failed in an
			// earlier group is not retried here.
			try
			{
				ExcelActions.Add(StringResources.GetResourceString(38512), BELLERO.Client.ExcelAction.PASTE);
				ExcelActions.Add(StringResources.GetResourceString(38529), BELLERO.Client.ExcelAction.CLEAR);
				ExcelActions.Add(StringResources.GetResourceString(38560), BELLERO.Client.ExcelAction.DELETE);
				ExcelActions.Add(StringResources.GetResourceString(38575), BELLERO.Client.ExcelAction.INSERT_CELLS);
				ExcelActions.Add(StringResources.GetResourceString(38606), BELLERO.Client.ExcelAction.DELETE_ROW);
				ExcelActions.Add(StringResources.GetResourceString(38633), BELLERO.Client.ExcelAction.ADD_TABLE_ROW);
				ExcelActions.Add(StringResources.GetResourceString(38682), BELLERO.Client.ExcelAction.INSERT_ROWS);
				ExcelActions.Add(StringResources.GetResourceString(38713), BELLERO.Client.ExcelAction.DELETE_COLUMN);
				ExcelActions.Add(StringResources.GetResourceString(38742), BELLERO.Client.ExcelAction.ADD_TABLE_COLUMN);
				ExcelActions.Add(StringResources.GetResourceString(38793), BELLERO.Client.ExcelAction.INSERT_COLUMNS);
				ExcelActions.Add(StringResources.GetResourceString(38826), BELLERO.Client.ExcelAction.DRAG_AND_DROP);
				ExcelActions.Add(StringResources.GetResourceString(38847), BELLERO.Client.ExcelAction.CUT_CELLS);
				ExcelActions.Add(StringResources.GetResourceString(38892), BELLERO.Client.ExcelAction.COPIED_CELLS);
			}
			catch (Exception exception5)
			{
				// A failure in the fifth group leaves the keys added by groups one through four
				// untouched; nothing is rolled back.
				BELLERO.Client.Logger.Error(StringResources.GetResourceString(38923), exception5);
			}
			// Sixth group, 13 keys, one per action.
			try
			{
				ExcelActions.Add(StringResources.GetResourceString(39026), BELLERO.Client.ExcelAction.PASTE);
				ExcelActions.Add(StringResources.GetResourceString(39037), BELLERO.Client.ExcelAction.CLEAR);
				ExcelActions.Add(StringResources.GetResourceString(39050), BELLERO.Client.ExcelAction.DELETE);
				ExcelActions.Add(StringResources.GetResourceString(39067), BELLERO.Client.ExcelAction.INSERT_CELLS);
				ExcelActions.Add(StringResources.GetResourceString(39098), BELLERO.Client.ExcelAction.DELETE_ROW);
				ExcelActions.Add(StringResources.GetResourceString(39125), BELLERO.Client.ExcelAction.ADD_TABLE_ROW);
				ExcelActions.Add(StringResources.GetResourceString(39172), BELLERO.Client.ExcelAction.INSERT_ROWS);
				ExcelActions.Add(StringResources.GetResourceString(39201), BELLERO.Client.ExcelAction.DELETE_COLUMN);
				ExcelActions.Add(StringResources.GetResourceString(39234), BELLERO.Client.ExcelAction.ADD_TABLE_COLUMN);
				ExcelActions.Add(StringResources.GetResourceString(39283), BELLERO.Client.ExcelAction.INSERT_COLUMNS);
				ExcelActions.Add(StringResources.GetResourceString(39318), BELLERO.Client.ExcelAction.DRAG_AND_DROP);
				ExcelActions.Add(StringResources.GetResourceString(39357), BELLERO.Client.ExcelAction.CUT_CELLS);
				ExcelActions.Add(StringResources.GetResourceString(39388), BELLERO.Client.ExcelAction.COPIED_CELLS);
			}
			catch (Exception exception6)
			{
				BELLERO.Client.Logger.Error(StringResources.GetResourceString(39419), exception6);
			}
			// Seventh group, 13 keys, one per action.
			try
			{
				ExcelActions.Add(StringResources.GetResourceString(39522), BELLERO.Client.ExcelAction.PASTE);
				ExcelActions.Add(StringResources.GetResourceString(39543), BELLERO.Client.ExcelAction.CLEAR);
				ExcelActions.Add(StringResources.GetResourceString(39560), BELLERO.Client.ExcelAction.DELETE);
				ExcelActions.Add(StringResources.GetResourceString(39577), BELLERO.Client.ExcelAction.INSERT_CELLS);
				ExcelActions.Add(StringResources.GetResourceString(39608), BELLERO.Client.ExcelAction.DELETE_ROW);
				ExcelActions.Add(StringResources.GetResourceString(39641), BELLERO.Client.ExcelAction.ADD_TABLE_ROW);
				ExcelActions.Add(StringResources.GetResourceString(39688), BELLERO.Client.ExcelAction.INSERT_ROWS);
				ExcelActions.Add(StringResources.GetResourceString(39721), BELLERO.Client.ExcelAction.DELETE_COLUMN);
				ExcelActions.Add(StringResources.GetResourceString(39752), BELLERO.Client.ExcelAction.ADD_TABLE_COLUMN);
				ExcelActions.Add(StringResources.GetResourceString(39797), BELLERO.Client.ExcelAction.INSERT_COLUMNS);
				ExcelActions.Add(StringResources.GetResourceString(39828), BELLERO.Client.ExcelAction.DRAG_AND_DROP);
				ExcelActions.Add(StringResources.GetResourceString(39869), BELLERO.Client.ExcelAction.CUT_CELLS);
				ExcelActions.Add(StringResources.GetResourceString(39902), BELLERO.Client.ExcelAction.COPIED_CELLS);
			}
			catch (Exception exception7)
			{
				BELLERO.Client.Logger.Error(StringResources.GetResourceString(39939), exception7);
			}
			// Eighth group, 13 keys, one per action.
			try
			{
				ExcelActions.Add(StringResources.GetResourceString(40042), BELLERO.Client.ExcelAction.PASTE);
				ExcelActions.Add(StringResources.GetResourceString(40057), BELLERO.Client.ExcelAction.CLEAR);
				ExcelActions.Add(StringResources.GetResourceString(40072), BELLERO.Client.ExcelAction.DELETE);
				ExcelActions.Add(StringResources.GetResourceString(40087), BELLERO.Client.ExcelAction.INSERT_CELLS);
				ExcelActions.Add(StringResources.GetResourceString(40118), BELLERO.Client.ExcelAction.DELETE_ROW);
				ExcelActions.Add(StringResources.GetResourceString(40147), BELLERO.Client.ExcelAction.ADD_TABLE_ROW);
				ExcelActions.Add(StringResources.GetResourceString(40194), BELLERO.Client.ExcelAction.INSERT_ROWS);
				ExcelActions.Add(StringResources.GetResourceString(40221), BELLERO.Client.ExcelAction.DELETE_COLUMN);
				ExcelActions.Add(StringResources.GetResourceString(40252), BELLERO.Client.ExcelAction.ADD_TABLE_COLUMN);
				ExcelActions.Add(StringResources.GetResourceString(40301), BELLERO.Client.ExcelAction.INSERT_COLUMNS);
				ExcelActions.Add(StringResources.GetResourceString(40334), BELLERO.Client.ExcelAction.DRAG_AND_DROP);
				ExcelActions.Add(StringResources.GetResourceString(40363), BELLERO.Client.ExcelAction.CUT_CELLS);
				ExcelActions.Add(StringResources.GetResourceString(40398), BELLERO.Client.ExcelAction.COPIED_CELLS);
			}
			catch (Exception exception8)
			{
				BELLERO.Client.Logger.Error(StringResources.GetResourceString(40439), exception8);
			}
			// Ninth group, the last one that gives a key to all 13 actions.
			try
			{
				ExcelActions.Add(StringResources.GetResourceString(40542), BELLERO.Client.ExcelAction.PASTE);
				ExcelActions.Add(StringResources.GetResourceString(40549), BELLERO.Client.ExcelAction.CLEAR);
				ExcelActions.Add(StringResources.GetResourceString(40556), BELLERO.Client.ExcelAction.DELETE);
				ExcelActions.Add(StringResources.GetResourceString(40563), BELLERO.Client.ExcelAction.INSERT_CELLS);
				ExcelActions.Add(StringResources.GetResourceString(40586), BELLERO.Client.ExcelAction.DELETE_ROW);
				ExcelActions.Add(StringResources.GetResourceString(40599), BELLERO.Client.ExcelAction.ADD_TABLE_ROW);
				ExcelActions.Add(StringResources.GetResourceString(40630), BELLERO.Client.ExcelAction.INSERT_ROWS);
				ExcelActions.Add(StringResources.GetResourceString(40651), BELLERO.Client.ExcelAction.DELETE_COLUMN);
				ExcelActions.Add(StringResources.GetResourceString(40668), BELLERO.Client.ExcelAction.ADD_TABLE_COLUMN);
				ExcelActions.Add(StringResources.GetResourceString(40703), BELLERO.Client.ExcelAction.INSERT_COLUMNS);
				ExcelActions.Add(StringResources.GetResourceString(40726), BELLERO.Client.ExcelAction.DRAG_AND_DROP);
				ExcelActions.Add(StringResources.GetResourceString(40755), BELLERO.Client.ExcelAction.CUT_CELLS);
				ExcelActions.Add(StringResources.GetResourceString(40780), BELLERO.Client.ExcelAction.COPIED_CELLS);
			}
			catch (Exception exception9)
			{
				BELLERO.Client.Logger.Error(StringResources.GetResourceString(40805), exception9);
			}
			// Tenth group holds only two keys, for CLEAR and DRAG_AND_DROP. If the first of these
			// throws, the DRAG_AND_DROP key is not added, but the eleventh group still runs
			// because its try block is separate.
			try
			{
				ExcelActions.Add(StringResources.GetResourceString(40908), BELLERO.Client.ExcelAction.CLEAR);
				ExcelActions.Add(StringResources.GetResourceString(40913), BELLERO.Client.ExcelAction.DRAG_AND_DROP);
			}
			catch (Exception exception10)
			{
				// Logs and swallows, so at most these two entries are lost when this short group
				// fails.
				BELLERO.Client.Logger.Error(StringResources.GetResourceString(40918), exception10);
			}
			// Eleventh group holds 11 keys: the same set as the full groups, without CLEAR and
			// DRAG_AND_DROP. Those two are exactly the actions the tenth group supplies.
			try
			{
				ExcelActions.Add(StringResources.GetResourceString(41021), BELLERO.Client.ExcelAction.PASTE);
				ExcelActions.Add(StringResources.GetResourceString(41026), BELLERO.Client.ExcelAction.DELETE);
				ExcelActions.Add(StringResources.GetResourceString(41035), BELLERO.Client.ExcelAction.INSERT_CELLS);
				ExcelActions.Add(StringResources.GetResourceString(41046), BELLERO.Client.ExcelAction.DELETE_ROW);
				ExcelActions.Add(StringResources.GetResourceString(41053), BELLERO.Client.ExcelAction.ADD_TABLE_ROW);
				ExcelActions.Add(StringResources.GetResourceString(41062), BELLERO.Client.ExcelAction.INSERT_ROWS);
				ExcelActions.Add(StringResources.GetResourceString(41069), BELLERO.Client.ExcelAction.DELETE_COLUMN);
				ExcelActions.Add(StringResources.GetResourceString(41076), BELLERO.Client.ExcelAction.ADD_TABLE_COLUMN);
				ExcelActions.Add(StringResources.GetResourceString(41085), BELLERO.Client.ExcelAction.INSERT_COLUMNS);
				ExcelActions.Add(StringResources.GetResourceString(41092), BELLERO.Client.ExcelAction.CUT_CELLS);
				ExcelActions.Add(StringResources.GetResourceString(41103), BELLERO.Client.ExcelAction.COPIED_CELLS);
			}
			catch (Exception exception11)
			{
				BELLERO.Client.Logger.Error(StringResources.GetResourceString(41114), exception11);
			}
			// Twelfth group holds 10 keys. Besides CLEAR and DRAG_AND_DROP, it has no INSERT_ROWS
			// entry.
			try
			{
				ExcelActions.Add(StringResources.GetResourceString(41223), BELLERO.Client.ExcelAction.PASTE);
				ExcelActions.Add(StringResources.GetResourceString(41228), BELLERO.Client.ExcelAction.DELETE);
				ExcelActions.Add(StringResources.GetResourceString(41237), BELLERO.Client.ExcelAction.INSERT_CELLS);
				ExcelActions.Add(StringResources.GetResourceString(41248), BELLERO.Client.ExcelAction.DELETE_ROW);
				ExcelActions.Add(StringResources.GetResourceString(41255), BELLERO.Client.ExcelAction.ADD_TABLE_ROW);
				ExcelActions.Add(StringResources.GetResourceString(41266), BELLERO.Client.ExcelAction.DELETE_COLUMN);
				ExcelActions.Add(StringResources.GetResourceString(41273), BELLERO.Client.ExcelAction.ADD_TABLE_COLUMN);
				ExcelActions.Add(StringResources.GetResourceString(41284), BELLERO.Client.ExcelAction.INSERT_COLUMNS);
				ExcelActions.Add(StringResources.GetResourceString(41291), BELLERO.Client.ExcelAction.CUT_CELLS);
				ExcelActions.Add(StringResources.GetResourceString(41302), BELLERO.Client.ExcelAction.COPIED_CELLS);
			}
			catch (Exception exception12)
			{
				BELLERO.Client.Logger.Error(StringResources.GetResourceString(41313), exception12);
			}
			// Thirteenth and final group, with 12 keys; DELETE is the one action left out.
			try
			{
				ExcelActions.Add(StringResources.GetResourceString(41422), BELLERO.Client.ExcelAction.PASTE);
				ExcelActions.Add(StringResources.GetResourceString(41433), BELLERO.Client.ExcelAction.CLEAR);
				ExcelActions.Add(StringResources.GetResourceString(41446), BELLERO.Client.ExcelAction.INSERT_CELLS);
				ExcelActions.Add(StringResources.GetResourceString(41477), BELLERO.Client.ExcelAction.DELETE_ROW);
				ExcelActions.Add(StringResources.GetResourceString(41506), BELLERO.Client.ExcelAction.ADD_TABLE_ROW);
				ExcelActions.Add(StringResources.GetResourceString(41557), BELLERO.Client.ExcelAction.INSERT_ROWS);
				ExcelActions.Add(StringResources.GetResourceString(41586), BELLERO.Client.ExcelAction.DELETE_COLUMN);
				ExcelActions.Add(StringResources.GetResourceString(41617), BELLERO.Client.ExcelAction.ADD_TABLE_COLUMN);
				ExcelActions.Add(StringResources.GetResourceString(41670), BELLERO.Client.ExcelAction.INSERT_COLUMNS);
				ExcelActions.Add(StringResources.GetResourceString(41701), BELLERO.Client.ExcelAction.DRAG_AND_DROP);
				ExcelActions.Add(StringResources.GetResourceString(41736), BELLERO.Client.ExcelAction.CUT_CELLS);
				ExcelActions.Add(StringResources.GetResourceString(41765), BELLERO.Client.ExcelAction.COPIED_CELLS);
			}
			catch (Exception exception13)
			{
				// This is the last step. Whatever it logs, the method returns normally, and the
				// map holds every entry added up to that point.
				BELLERO.Client.Logger.Error(StringResources.GetResourceString(41798), exception13);
			}
		}
	}
}
