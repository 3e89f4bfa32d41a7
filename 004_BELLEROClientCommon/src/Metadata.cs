/*
 * Describes the shape and client settings of a view's contents: table flags, row and column
 * counts, the Excel object kind, an unlocked range, a co-edit id and server pair, and whether
 * formulas are exported. The 13-argument constructor taking an ExcelType is the JSON one. The two
 * shorter ExcelType constructors chain to it: one leaves exportFormula false, and the other also
 * leaves the co-edit pair null. Two further constructors take an ObjType instead and translate it
 * into an ExcelType with the same switch.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace BELLERO.Client.Common
{
    public class Metadata
    {
        public bool is_table;
        public bool has_headers;
        public int rows;
        public int cols;

        //Client-specific
        public bool has_template;
        /// <summary>
        /// No constructor sets has_template or has_data, so both stay false unless assigned after
        /// construction.
        /// </summary>
        public bool has_data;
        /// <summary>
        /// StringEnumConverter writes and reads this field as the enum member's name, so JSON holds
        /// text such as VIEW rather than a number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))] public ExcelType excelType;
        public bool is_form;

        //unlock range
        public int unlockedRow;
        /// <summary>
        /// The four unlocked values are stored exactly as passed, with no check against rows or
        /// cols.
        /// </summary>
        public int unlockedColumn;
        public int unlockedRows;
        public int unlockedCols;
        /// <summary>
        /// coedit_id and coedit_viewserver stay null when the object is built by the ten-argument
        /// constructor or by the ObjType-only one.
        /// </summary>
        public string coedit_id;
        public string coedit_viewserver;
        public bool exportFormula;

        [JsonConstructorAttribute]
        public Metadata(bool is_table, bool has_headers, int rows, int cols, ExcelType excelType, bool is_form, int unlockedRow, int unlockedColumn, int unlockedRows, int unlockedCols, string coedit_id, string coedit_viewserver, bool exportFormula)
        {
            this.is_table = is_table;
            this.has_headers = has_headers;
            this.rows = rows;
            this.cols = cols;
            this.excelType = excelType;
            this.is_form = is_form;
            this.unlockedRow = unlockedRow;
            this.unlockedColumn = unlockedColumn;
            this.unlockedRows = unlockedRows;
            this.unlockedCols = unlockedCols;
            this.coedit_id = coedit_id;
            this.coedit_viewserver = coedit_viewserver;
            this.exportFormula = exportFormula;
        }

        /// <summary>
        /// Without exportFormula, which stays false.
        /// </summary>
        public Metadata(bool is_table, bool has_headers, int rows, int cols, ExcelType excelType, bool is_form, int unlockedRow, int unlockedColumn, int unlockedRows, int unlockedCols, string coedit_id, string coedit_viewserver)
            : this(is_table, has_headers, rows, cols, excelType, is_form, unlockedRow, unlockedColumn, unlockedRows, unlockedCols, coedit_id, coedit_viewserver, false)
        {
        }

        /// <summary>
        /// Without coedit id and server (null) and exportFormula (false).
        /// </summary>
        public Metadata(bool is_table, bool has_headers, int rows, int cols, ExcelType excelType, bool is_form, int unlockedRow, int unlockedColumn, int unlockedRows, int unlockedCols)
            : this(is_table, has_headers, rows, cols, excelType, is_form, unlockedRow, unlockedColumn, unlockedRows, unlockedCols, null, null, false)
        {
        }

        /// <summary>
        /// Maps objType to excelType: CONNECTION becomes VIEW, and SHARING, FORM, SNAPSHOT and
        /// COEDIT become the ExcelType members of the same name. Any other value matches no case
        /// and leaves excelType at the enum's default. Every other field is copied from the
        /// arguments, except has_template and has_data, which stay false.
        /// </summary>
        public Metadata(bool is_table, bool has_headers, int rows, int cols, ObjType objType, bool is_form, int unlockedRow, int unlockedColumn, int unlockedRows, int unlockedCols, string coedit_id, string coedit_viewserver, bool exportFormula)
        {
            switch (objType)
            {
                case ObjType.CONNECTION:
                    excelType = ExcelType.VIEW;
                    break;
                case ObjType.SHARING:
                    excelType = ExcelType.SHARING;
                    break;
                case ObjType.FORM:
                    excelType = ExcelType.FORM;
                    break;
                case ObjType.SNAPSHOT:
                    excelType = ExcelType.SNAPSHOT;
                    break;
                case ObjType.COEDIT:
                    excelType = ExcelType.COEDIT;
                    break;
            }
            this.is_table = is_table;
            this.has_headers = has_headers;
            this.rows = rows;
            this.cols = cols;
            this.is_form = is_form;
            this.unlockedRow = unlockedRow;
            this.unlockedColumn = unlockedColumn;
            this.unlockedRows = unlockedRows;
            this.unlockedCols = unlockedCols;
            this.coedit_id = coedit_id;
            this.coedit_viewserver = coedit_viewserver;
            this.exportFormula = exportFormula;
        }

        /// <summary>
        /// Only excelType is set, by the same switch as above, and every other field keeps its
        /// default of false, 0 or null; for example, CONNECTION yields a VIEW Metadata with rows
        /// and cols both 0.
        /// </summary>
        public Metadata(ObjType objType)
        {
            switch (objType)
            {
                case ObjType.CONNECTION:
                    excelType = ExcelType.VIEW;
                    break;
                case ObjType.SHARING:
                    excelType = ExcelType.SHARING;
                    break;
                case ObjType.FORM:
                    excelType = ExcelType.FORM;
                    break;
                case ObjType.SNAPSHOT:
                    excelType = ExcelType.SNAPSHOT;
                    break;
                case ObjType.COEDIT:
                    excelType = ExcelType.COEDIT;
                    break;
            }
        }
    }
}
