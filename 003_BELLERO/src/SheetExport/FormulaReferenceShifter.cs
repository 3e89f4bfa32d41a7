/*
 * Shifts the cell references in spreadsheet formula text by a column and row offset, returning
 * "#REF" when a reference cannot be moved. ShiftFormulaArray walks a grid of values and hands each
 * string to ShiftFormula. ShiftFormula first checks and strips the base-cell text in front of each
 * range match and can derive bounds from strBaseFormulaRC. It then tokenizes the formula, builds
 * maps from old column letters and row numbers to shifted ones, and records the character span of
 * each range match. CalculateAndReplaceRelativesRefs then rewrites those spans one at a time
 * through CalculateAndReplaceRelatives, moving the remaining spans by whatever length each rewrite
 * adds or removes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using BELLERO.Client;

namespace SheetExport
{
    internal static class FormulaReferenceShifter
    {
        /// <summary>
        /// Returned by ShiftFormula, and written into grid cells by ShiftFormulaArray, in place of
        /// any formula that cannot be shifted or that throws while being shifted.
        /// </summary>
        public const string RefErrorText = "#REF";
        /// <summary>
        /// Indexes run from 1 through each dimension's length, so the array is expected to have
        /// lower bounds of 1. strBaseCell and strBaseFormulaRC are passed on unchanged to the
        /// five-argument ShiftFormula.
        /// </summary>
        public static object[,] ShiftFormulaArray(object[,] fromFormulaValues, int iMoveColumns, int iMoveRows, string strBaseFormulaRC, string strBaseCell)
        {
            // toFormulaValues refers to the same array as fromFormulaValues, so shifted formulas
            // are written back into the caller's array, and that same array is returned.
            object[,] toFormulaValues = fromFormulaValues;

            for (int i = 1; i <= fromFormulaValues.GetLength(0); i++)
            {
                for (int j = 1; j <= fromFormulaValues.GetLength(1); j++)
                {
                    // if not empty cell, parse the formula in this cell for relative cell addresses.
                    if (fromFormulaValues[i, j] is string)
                    {
                        // A failure in one cell is logged and that cell becomes #REF, while the
                        // loop carries on with the rest of the grid.
                        try
                        {
                            toFormulaValues[i, j] = ShiftFormula((string)fromFormulaValues[i, j], iMoveColumns, iMoveRows, strBaseCell, strBaseFormulaRC);
                        }
                        catch (Exception ex)
                        {
                            Logger.Error("Error in ExcelFormulaCalculator().AdjustFormula" + ": ", ex);
                            toFormulaValues[i, j] = RefErrorText;
                        }
                    }
                    else
                    {
                        // Non-string values, including null, are left as they are. Because both
                        // names refer to one array, this assignment writes each value onto itself.
                        toFormulaValues[i, j] = fromFormulaValues[i, j];
                    }
                }
            }
            return toFormulaValues;
        }
        
        /// <summary>
        /// Accepts only uppercase ASCII letters, so lowercase letters count as non-letters wherever
        /// this check is used.
        /// </summary>
        private static bool ValidAlphaChar(char c)
        {
            if (c >= 'A' && c <= 'Z') { return (true); }
            return (false);
        }
        private static bool ValidIntegerChar(char c)
        {
            if (c >= '0' && c <= '9') { return (true); }
            return (false);
        }
        /// <summary>
        /// Reads the letters as a bijective base-26 number with A as 1 and Z as 26, the last letter
        /// being least significant. For example, AB gives 2 + 1*26 = 28, and XFD gives 4 + 6*26 +
        /// 24*676 = 16384. Each character is used as its code minus 64 without any check, so '$' or
        /// lowercase letters give values outside 1 to 26. An empty string gives 0.
        /// </summary>
        internal static double ConvertAlphaColumnIndexToNumber(string strAlphaColumnIndex)
        {
            double rslt = 0;

            for (int i = 0; i < strAlphaColumnIndex.Length; i++)
            {
                int val = Convert.ToInt32(strAlphaColumnIndex[strAlphaColumnIndex.Length - i - 1]) - 64;
                rslt += val * Math.Pow(26, i);
            }
            return (rslt);
        }
        /// <summary>
        /// Inverse of ConvertAlphaColumnIndexToNumber. Because there is no zero digit, a remainder
        /// of 0 stands for Z and borrows one from the quotient. For example, 52 gives r = 0, so Z
        /// with n = 1, then A, giving AZ; 28 gives B and then A, giving AB. Zero returns an empty
        /// string.
        /// </summary>
        private static string ConvertColumnIndexNumberToAlpha(int number)
        {
            string alpha = "";
            int r = -1;
            int n = number;

            while (n != 0)
            {
                r = n % 26;
                if (r == 0)
                {
                    n = n / 26 - 1;
                    char c = Convert.ToChar(26 + 64);
                    if (ValidAlphaChar(c)) { alpha = c + alpha; }
                }
                else
                {
                    n /= 26;
                    char c = Convert.ToChar(r + 64);
                    // For a negative number the remainder is negative, which gives a character
                    // below A that this check drops.
                    if (ValidAlphaChar(c)) { alpha = c + alpha; }
                }
            }
            return (alpha);
        }
        /// <summary>
        /// Rewrites the range matches inside a piece of formula text using the maps built in
        /// ShiftFormula. Each uppercase run in a match is replaced by its columnKeyChanges entry,
        /// and each digit run by its rowKeyChanges entry. A run with no entry in its map throws
        /// KeyNotFoundException, which is not caught on the way up. If a column is past XFD or a
        /// row is past 1048576, the whole reference goes back to its original text, and its
        /// remaining runs are left unreplaced.
        /// </summary>
        private static string CalculateAndReplaceRelatives(string cellFormula, Dictionary<string, string> rowKeyChanges, Dictionary<string, string> columnKeyChanges)
        {
            string workFormula = cellFormula;
            string formulaForRegex = cellFormula;
            // strLenChange is how much longer or shorter cellFormula has become than the original
            // text. The matches below are found once, on the unmodified text, so their positions
            // need this correction.
            int strLenChange = 0;
            string[] parts = new string[3];
            
            // map to changes for each match
            Regex reToFind = new Regex(@"(?<RefPtn>[^ ,;*/-if/pass//]+):(?<RefPtn2>[^ ,;*/-]+)");
            foreach (Match theMatch in reToFind.Matches(cellFormula))
            {
                string alphaColumnVal = theMatch.ToString();
                // Set once a run is over the limit. From then on, every remaining run in this
                // reference resets the text to originalRef.
                Boolean ColumnChangedForOverflow = false;
                string originalRef = alphaColumnVal;
                string workpart1 = "";
                string workpart3 = "";
                try
                {
                    // Adding strLenChange moves an original match position onto the rewritten
                    // text. For example, if an earlier reference grew by one character, a match
                    // found at index 10 is cut at index 11.
                    workpart1 = formulaForRegex.Substring(0, theMatch.Index + strLenChange);
                    workpart3 = formulaForRegex.Substring(theMatch.Index + theMatch.Length + strLenChange);
                }
                catch (Exception ex)
                {
                    Logger.Error("Error in ExcelFormulaCalculator().CalculateAndReplaceRelatives" + ": ", ex);
                    throw ex;
                }
                // The runs are found once, on the unchanged match text, even though alphaColumnVal
                // is reassigned inside the loop.
                Regex column = new Regex(@"(?<colPatn>[A-Z]+)");
                foreach (Match columnMatch in column.Matches(alphaColumnVal))
                {
                    string matchSubPtn1 = "";
                    string matchSubPtn2 = "";
                    // The difference between the current and original lengths moves each position
                    // past earlier replacements. For example, if a previous run grew by one
                    // letter, a run found at index 3 is cut at index 4.
                    int colIndex = columnMatch.Index + alphaColumnVal.Length - originalRef.Length;
                    try
                    {
                        matchSubPtn1 = alphaColumnVal.Substring(0, colIndex);
                        matchSubPtn2 = alphaColumnVal.Substring(colIndex, columnMatch.Length);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Error in ExcelFormulaCalculator().CalculateAndReplaceRelatives" + ": ", ex);
                        throw ex;
                    }
                    // Both branches take the text after the letters, so a $ in front of a column
                    // does not change how that column is replaced.
                    if (matchSubPtn1.Contains("$"))
                    {
                        try
                        { parts[2] = alphaColumnVal.Substring(colIndex + columnMatch.Length); }
                        catch (Exception ex)
                        {
                            Logger.Error("Error in ExcelFormulaCalculator().CalculateAndReplaceRelatives" + ": ", ex);
                            throw ex;
                        }
                    } else
                    {
                        try
                        { parts[2] = alphaColumnVal.Substring(colIndex + columnMatch.Length); }
                        catch (Exception ex)
                        {
                            Logger.Error("Error in ExcelFormulaCalculator().CalculateAndReplaceRelatives" + ": ", ex);
                            throw ex;
                        }
                    }

                    // 16384 is the number of column XFD. A larger column, or any run after an
                    // overflow, restores the original reference.
                    if (ConvertAlphaColumnIndexToNumber(matchSubPtn2) <= ConvertAlphaColumnIndexToNumber("XFD") && !ColumnChangedForOverflow)
                    {
                        alphaColumnVal = matchSubPtn1 + columnKeyChanges[columnMatch.ToString()] + parts[2];
                    }
                    else
                    {
                        alphaColumnVal = originalRef;
                        ColumnChangedForOverflow = true;
                    }
                }
                // The row pass works on the text as the column pass left it. rowBaseVal keeps that
                // starting text so that positions can be corrected for length changes in the same
                // way.
                Regex rowNumber = new Regex(@"(?<colPatn>[\d]+)");
                string rowBaseVal = alphaColumnVal;
                foreach (Match rowMatch in rowNumber.Matches(alphaColumnVal))
                {
                    string matchSubPtn1 = "";
                    string matchSubPtn2 = "";
                    string matchSubPtn3 = "";
                    int rowIndex = rowMatch.Index + alphaColumnVal.Length - rowBaseVal.Length;
                    try
                    {
                        matchSubPtn1 = alphaColumnVal.Substring(0, rowIndex);
                        matchSubPtn2 = alphaColumnVal.Substring(rowIndex, rowMatch.Length);
                        matchSubPtn3 = alphaColumnVal.Substring(rowIndex + rowMatch.Length);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Error in ExcelFormulaCalculator().CalculateAndReplaceRelatives" + ": ", ex);
                        throw ex;
                    }
                   
                    // 1048576 is the highest row this code allows. Convert.ToInt32 throws
                    // OverflowException for a digit run beyond the Int32 range.
                    if (Convert.ToInt32(matchSubPtn2) <= 1048576 && !ColumnChangedForOverflow)
                    {
                        alphaColumnVal = matchSubPtn1 + rowKeyChanges[rowMatch.ToString()] + matchSubPtn3;
                    } 
                    else
                    {
                        alphaColumnVal = originalRef;
                        ColumnChangedForOverflow = true;
                    }
                }
                // Splices the rewritten reference back in and recomputes the length difference
                // against the original text for the next match.
                cellFormula = workpart1 + alphaColumnVal + workpart3;
                formulaForRegex = cellFormula;
                strLenChange = formulaForRegex.Length - workFormula.Length;
            }
            return cellFormula;
        }

        /// <summary>
        /// Applies CalculateAndReplaceRelatives to each span recorded in refData instead of to the
        /// whole formula. GetRow holds a span's first character position and GetColumn its last,
        /// inclusive. After each rewrite every recorded span is moved by the length change, so
        /// later spans still point at their text. For example, a span at 5 to 9 that grows by one
        /// character moves a later span at 12 to 16 onto 13 to 17. This relies on spans being
        /// listed in formula order, and it changes the caller's CellAddress objects in place.
        /// </summary>
        private static string CalculateAndReplaceRelativesRefs(string cellFormula, Dictionary<string, string> rowKeyChanges, Dictionary<string, string> columnKeyChanges, List<CellAddress> refData)
        {
            string reFormula = cellFormula;
            foreach(CellAddress refDataToken in refData)
            {
                string workpart1 = "";
                string workpart2 = "";
                string workpart3 = "";
                try
                {
                    workpart1 = cellFormula.Substring(0, refDataToken.GetRow());
                    // The span includes its end position, so its length is end minus start plus
                    // one.
                    workpart2= cellFormula.Substring(refDataToken.GetRow(), refDataToken.GetColumn()-refDataToken.GetRow() + 1);
                    workpart3 = cellFormula.Substring(refDataToken.GetColumn() + 1);
                }
                catch (Exception ex)
                {
                    Logger.Error("Error in ExcelFormulaCalculator().CalculateAndReplaceRelativesRefs" + ": ", ex);
                    throw ex;
                }
               var adjustedRef = CalculateAndReplaceRelatives(workpart2, rowKeyChanges, columnKeyChanges);
                reFormula = workpart1 + adjustedRef + workpart3;
                cellFormula = reFormula;
                var lenChange = adjustedRef.Length - workpart2.Length;
                foreach (CellAddress refDataToken2 in refData)
                {
                    refDataToken2.SetRow(refDataToken2.GetRow() + lenChange);
                    refDataToken2.SetColumn(refDataToken2.GetColumn() + lenChange);
                }
            }
            return reFormula;
        }

        /// <summary>
        /// With no strBaseFormulaRC there are no bounds checks. After the base-cell step, only a
        /// row shifted below 1 turns a reference into #REF.
        /// </summary>
        public static string ShiftFormula(string cellFormula, int iMoveColumns, int iMoveRows, string strBaseCell)
        {
            return ShiftFormula(cellFormula, iMoveColumns, iMoveRows, strBaseCell, null);
        }

        /// <summary>
        /// Adjusts the Formulas in a range so that any relative references are correct. (e.g. a refrence to A1 in a cell that is being moved by 2 columns should switch to a referece to C1 in the formula)
        /// </summary>
        /// <param name="cellFormula"> The formula of the current cell being reassessed. </param>
        /// <param name="iMoveColumns">The number of columns that the cell has moved</param>
        /// <param name="iMoveRows">The number of rows that the cell has moved </param>
        /// <param name="strBaseCell">The cell you are moving or copying from. For example, if you are moving D3, this value is "D3"</param>
        public static string ShiftFormula(string cellFormula, int iMoveColumns, int iMoveRows, string strBaseCell, string strBaseFormulaRC)
        {
            // Keys are original column letter runs and row digit runs, and values are their
            // shifted text. A duplicate key is skipped, which is harmless because the value
            // depends only on the key and the fixed offsets.
            Dictionary<string, string> columnKeyChanges = new Dictionary<string, string>();
            Dictionary<string, string> rowKeyChanges = new Dictionary<string, string>();
            // Holds the first and last character positions of each range match in the formula,
            // consumed by CalculateAndReplaceRelativesRefs.
            List<CellAddress> refData = new List<CellAddress>();
            string newFormula = cellFormula;
            // When strBaseFormulaRC is not null, it supplies the column and row bounds that the
            // checks in the token loop compare against.
            Boolean boolColRefOk = false;
            Boolean boolRowRefOk = false;
            // The bounds start inverted, with min at the largest column and row and max at the
            // smallest, so the first reference parsed from strBaseFormulaRC sets both.
            int minFormulaColIndex = (int)ConvertAlphaColumnIndexToNumber("XFD");
            int maxFormulaColIndex = (int)ConvertAlphaColumnIndexToNumber("A");
            int minFormulaRowIndex = 1048576;
            int maxFormulaRowIndex = 1;
            Regex refRegex = new Regex(@"(?<RefPtn>[^ ,;*/-if/pass//]+):(?<RefPtn2>[^ ,;*/-]+)");

            MatchCollection refRegexResults = refRegex.Matches(cellFormula);

            if (refRegexResults.Count > 0)
            {
                Match[] matchCaS = new Match[refRegexResults.Count];
                refRegexResults.CopyTo(matchCaS, 0);
                // Walks the matches from last to first, so removing text in front of a later match
                // does not change the index of an earlier one.
                for (int jIndex = refRegexResults.Count; jIndex > 0; jIndex--)
                {
                    Match match = matchCaS[jIndex - 1];
                    // The match must have strBaseCell immediately in front of it, plus at least
                    // one more character before that, which is read below. Anything else makes the
                    // whole formula #REF.
                    if (match.Index > strBaseCell.Length)
                    {
                        if (cellFormula.Substring((match.Index - strBaseCell.Length), (strBaseCell.Length)).CompareTo(strBaseCell) == 0)
                        {
                            // A ']' right before the base-cell text returns #REF instead of
                            // stripping the text.
                            if (cellFormula[(match.Index - strBaseCell.Length - 1)] == ']')
                            {
                                return RefErrorText;
                            }
                            else
                            {
                                // Removes the base-cell text together with the one character at
                                // match.Index.
                                cellFormula = cellFormula.Remove(match.Index - strBaseCell.Length, (strBaseCell.Length + 1));
                            }
                        }
                        else
                        {
                            return RefErrorText;
                        }
                    }
                    else
                    {
                        return RefErrorText;
                    }
                }
            }
            // if no need to move then return
            if (iMoveColumns == 0 && iMoveRows == 0) { return cellFormula; }
            // Scans strBaseFormulaRC for letter runs and digit runs, each closing at the first
            // character of another kind or at the end of the string. The smallest and largest
            // column and row found become the bounds. For A1:C5 that gives columns 1 to 3 and rows
            // 1 to 5.
            if (strBaseFormulaRC != null)
            {
                StringBuilder colsw = new StringBuilder();
                StringBuilder rowsw = new StringBuilder();
                // determine indexes of each group    
                for (int i = 0; i < strBaseFormulaRC.Length; i++)
                {
                    // if Alpha then we are in a Column Ref group.
                    if (ValidAlphaChar(strBaseFormulaRC[i])) { colsw.Append(strBaseFormulaRC[i]); }
                    else if (!ValidAlphaChar(strBaseFormulaRC[i]) && colsw.Length > 0) { boolColRefOk = true; }
                    // if Integar then we are in a Row Ref group.
                    if (ValidIntegerChar(strBaseFormulaRC[i])) { StringBuilder strBaseRow = rowsw.Append(strBaseFormulaRC[i]); }
                    else if (!ValidIntegerChar(strBaseFormulaRC[i])) { if (rowsw.Length > 0) { boolRowRefOk = true; } }
                    // The last character closes whatever runs are still open, so a trailing run is
                    // not lost.
                    if (i == strBaseFormulaRC.Length - 1) { boolColRefOk = boolRowRefOk = true; }
                    if (boolColRefOk == true)
                    {
                        if (colsw.Length > 0)
                        {
                            double columnIndex = ConvertAlphaColumnIndexToNumber(colsw.ToString());
                            if (columnIndex < minFormulaColIndex) { minFormulaColIndex = (int)columnIndex; }
                            if (columnIndex > maxFormulaColIndex) { maxFormulaColIndex = (int)columnIndex; }
                            colsw = new StringBuilder();
                            boolColRefOk = false;
                        }
                    }
                    if (boolRowRefOk == true)
                    {
                        if (rowsw.Length > 0)
                        {
                            int rowIndex = Convert.ToInt32(rowsw.ToString());
                            if (rowIndex < minFormulaRowIndex) { minFormulaRowIndex = rowIndex; }
                            if (rowIndex > maxFormulaRowIndex) { maxFormulaRowIndex = rowIndex; }
                            rowsw = new StringBuilder();
                            boolRowRefOk = false;
                        }
                    }
                }
            }
            newFormula = cellFormula;
            // The formula is split into tokens and only range operands are examined. Adding the
            // token's startIndex to a match index places the match back in the full formula text.
            ExcelFormula currentFormula = new ExcelFormula(cellFormula);
            int formulaLength = currentFormula.Count;
            for (int iOperand = 0; iOperand < formulaLength; iOperand++)
            {
                ExcelFormulaToken currentToken = currentFormula[iOperand];
                string cellRef = currentToken.Value;
                if (currentToken.Type == ExcelFormulaTokenType.Operand)
                {
                    if (currentToken.Subtype == ExcelFormulaTokenSubtype.Range)
                    {
                        Regex rgValid = new Regex(@"(?<RefPtn>[^ ,;*/-if/pass//]+):(?<RefPtn2>[^ ,;*/-]+)");
                        foreach (Match match in rgValid.Matches(cellRef))
                        {
                            // Records the match's first and last character positions in the
                            // formula for the later rewrite.
                            refData.Add(new CellAddress(currentToken.startIndex + match.Index, currentToken.startIndex + match.Index + match.Length-1));
                            string matchwithanchor = match.ToString();
                            Regex colRegex = new Regex(@"(?<colPatn>[A-Z]+)");
                            foreach (Match columnMatch in colRegex.Matches(matchwithanchor))
                            {
                                string thisRef = columnMatch.ToString();
                                // When either offset is negative, the column is checked against
                                // the bounds as it stands, before shifting. A column at or beyond
                                // XFD is let through.
                                if (iMoveColumns < 0 || iMoveRows < 0)
                                {
                                    if (strBaseFormulaRC != null && (ConvertAlphaColumnIndexToNumber(thisRef) < minFormulaColIndex || ConvertAlphaColumnIndexToNumber(thisRef) > maxFormulaColIndex) && ConvertAlphaColumnIndexToNumber(thisRef) < ConvertAlphaColumnIndexToNumber("XFD"))
                                    {
                                        return RefErrorText;
                                    }
                                }
                                else
                                {
                                    // With both offsets zero or positive, the shifted column is
                                    // checked instead, and again a result at or past XFD is not
                                    // turned into #REF.
                                    if (strBaseFormulaRC != null)
                                    { // tests to see if column is valid
                                        if (ConvertAlphaColumnIndexToNumber(thisRef) + iMoveColumns < minFormulaColIndex || ConvertAlphaColumnIndexToNumber(thisRef) + iMoveColumns > maxFormulaColIndex)
                                        { // tests to see if was valid but has been moved out of bounds.
                                            if (ConvertAlphaColumnIndexToNumber(thisRef) + iMoveColumns < ConvertAlphaColumnIndexToNumber("XFD"))
                                            {
                                                return RefErrorText;
                                            }
                                        }
                                    }
                                }
                                // For example, column C (3) moved by 2 gives 5, which is E. A
                                // result of 0 converts to an empty string.
                                string newRef = ConvertColumnIndexNumberToAlpha((int)ConvertAlphaColumnIndexToNumber(thisRef) + iMoveColumns);
                                if (!columnKeyChanges.ContainsKey(thisRef))
                                {
                                    columnKeyChanges.Add(thisRef, newRef);
                                }
                            }

                            Regex integerRegex = new Regex(@"(?<colPatn>[\d]+)");
                            foreach (Match integerMatch in integerRegex.Matches(matchwithanchor))
                            {
                                string thisRef = integerMatch.ToString();
                                // Row checks mirror the column checks, with 1048576 as the limit
                                // that is let through.
                                if (iMoveColumns < 0 || iMoveRows < 0)
                                {
                                    if (strBaseFormulaRC != null && (Convert.ToInt32(thisRef) < minFormulaRowIndex || Convert.ToInt32(thisRef) > maxFormulaRowIndex) && Convert.ToInt32(thisRef) < 1048576)
                                    {
                                        return RefErrorText;
                                    }
                                }
                                else
                                {
                                    if (strBaseFormulaRC != null)
                                    { // tests to see if row is valid
                                        if (Convert.ToInt32(thisRef) + iMoveRows < minFormulaRowIndex || Convert.ToInt32(thisRef) + iMoveRows > maxFormulaRowIndex)
                                        { // tests to see if was valid but has been moved out of bounds.
                                            if (Convert.ToInt32(thisRef) + iMoveRows < 1048576)
                                            {
                                                return RefErrorText;
                                            }
                                        }
                                    }
                                }
                                // Applies whether or not bounds were given, because a row shifted
                                // below 1 cannot exist. For example, row 2 moved by -3 gives -1.
                                if (Convert.ToInt32(thisRef) + iMoveRows < 1)
                                {
                                    return RefErrorText;
                                }
                                // For example, row 7 moved by 3 maps the key "7" to "10".
                                string newRef = (Convert.ToInt32(thisRef) + iMoveRows).ToString();
                                if (!rowKeyChanges.ContainsKey(thisRef))
                                {
                                    rowKeyChanges.Add(thisRef, newRef);
                                }
                            }
                        }
                    }
                }
            }
            // Every map and span is complete before any text is rewritten, so each span is
            // rewritten with the full set of changes.
            newFormula = CalculateAndReplaceRelativesRefs(newFormula, rowKeyChanges, columnKeyChanges, refData);
            return newFormula;
        }
    }
}
