/*
 * Declares three enumerations with explicit integer values: kinds of edits made to Excel cells,
 * and the type and subtype codes used to label formula tokens.
 */
using SheetExport;
using BELLERO.Client.Properties;
using ExcelApi = NetOffice.ExcelApi;
using NetOffice.ExcelApi.Enums;

using System;
using System.Collections.Concurrent;
using System.Windows.Forms;

namespace BELLERO.Client
{
	/// <summary>
	/// Each member has a fixed number, so reordering or inserting members does not change the value
	/// of any stored or compared action.
	/// </summary>
	public enum ExcelAction
    {
		PASTE = 1,
		CLEAR = 2,
		DELETE = 3,
		INSERT_CELLS = 4,
		DELETE_ROW = 5,
		ADD_TABLE_ROW = 6,
		INSERT_ROWS = 7,
		DELETE_COLUMN = 8,
		ADD_TABLE_COLUMN = 9,
		INSERT_COLUMNS = 10,
		DRAG_AND_DROP = 11,
		CUT_CELLS = 12,
		COPIED_CELLS = 13,
	}

	/// <summary>
	/// A token carries one subtype alongside one ExcelFormulaTokenType. Nothing is 0, so an unset
	/// field defaults to it.
	/// </summary>
	public enum ExcelFormulaTokenSubtype
    {
		Nothing = 0x0,
		Start = 0x1,
		Stop = 0x2,
		Text = 0x3,
		Number = 0x4,
		Logical = 0x5,
		Error = 0x6,
		Range = 0x7,
		Math = 0x8,
		Concatenation = 0x9,
		Intersection = 0xA,
		Union = 0xB,
	}

	public enum ExcelFormulaTokenType
    {
		Noop = 0x0,
		Operand = 0x1,
		Function = 0x2,
		Subexpression = 0x3,
		Argument = 0x4,
		OperatorPrefix = 0x5,
		OperatorInfix = 0x6,
		OperatorPostfix = 0x7,
		Whitespace = 0x8,
		Unknown = 0x9,
	}
}
