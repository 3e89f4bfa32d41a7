/*
 * Describes a worksheet table by its name, position numbers, sheet, filter list, removal flag and
 * display options. Three constructors fill it. The JSON one takes every field. The one with sheet
 * and filters turns all display options off. The one with only numbers and display options leaves
 * the local name, sheet and filters unset.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Newtonsoft.Json;
using NetOffice.ExcelApi;


namespace BELLERO.Client{
    public class Table{

        public string localName;
        public string originalName;
        public int row;
        public int col;
        public int rows;
        public int cols;
        public Worksheet Sheet;
        //flag per indicare l'eliminazione della tabella
        public bool toRemove;

        /// <summary>
        /// May be null, from the JSON or third constructor, or empty, from the second one that
        /// replaces null. Readers must handle both cases.
        /// </summary>
        public List<CustomFilter> Filters;

        public bool ShowHeaders;

        public bool ShowAutoFilter;

        public bool ShowAutoFilterDropDown;

        public bool ShowTableStyleColumnStripes;

        public bool ShowTableStyleFirstColumn;

        public bool ShowTableStyleLastColumn;

        public bool ShowTableStyleRowStripes;

        public bool ShowTotals;

        public string TableStyle;

        /// <summary>
        /// Newtonsoft.Json uses this constructor when deserializing and matches JSON properties to
        /// parameters by name. A property absent from the JSON arrives as its type's default, so
        /// Filters can be null and flags false.
        /// </summary>
        [JsonConstructor]
        public Table(string localName, string originalName, int row, int col, int rows, int cols, Worksheet Sheet, List<CustomFilter> Filters, bool toRemove,  bool ShowHeaders, bool ShowAutoFilter, bool ShowAutoFilterDropDown, bool ShowTableStyleColumnStripes, bool ShowTableStyleFirstColumn, bool ShowTableStyleLastColumn, bool ShowTableStyleRowStripes, bool ShowTotals, string TableStyle)
        {
            this.localName = localName;
            this.originalName = originalName;
            this.row = row;
            this.col = col;
            this.rows = rows;
            this.cols = cols;
            this.Sheet = Sheet;
            this.Filters = Filters;
            this.toRemove = toRemove;
            this.ShowHeaders = ShowHeaders;
            this.ShowAutoFilter = ShowAutoFilter;
            this.ShowAutoFilterDropDown = ShowAutoFilterDropDown;
            this.ShowTableStyleColumnStripes = ShowTableStyleColumnStripes;
            this.ShowTableStyleFirstColumn = ShowTableStyleFirstColumn;
            this.ShowTableStyleLastColumn = ShowTableStyleLastColumn;
            this.ShowTableStyleRowStripes = ShowTableStyleRowStripes;
            this.ShowTotals = ShowTotals;
            this.TableStyle = TableStyle;
        }

        /// <summary>
        /// toRemove defaults to true, so a table built here is marked for removal unless the caller
        /// passes false.
        /// </summary>
        public Table(string localName, string originalName, int row, int col, int rows, int cols, Worksheet ws, List<CustomFilter> fs, bool toRemove = true)
        {
            this.localName = localName;
            this.originalName = originalName;
            this.row = row;
            this.col = col;
            this.rows = rows;
            this.cols = cols;
            this.Sheet = ws;
            this.toRemove = toRemove;
            // Substituting an empty list means Filters is never null for tables built by this
            // constructor.
            if (fs == null) { this.Filters = new List<CustomFilter>(); } else { this.Filters = fs; }
            // default values
            this.ShowHeaders = false;
            this.ShowAutoFilter = false;
            this.ShowAutoFilterDropDown = false;
            this.ShowTableStyleColumnStripes = false;
            this.ShowTableStyleFirstColumn = false;
            this.ShowTableStyleLastColumn = false;
            this.ShowTableStyleRowStripes = false;
            this.ShowTotals = false;
            this.TableStyle = null;
        }

        /// <summary>
        /// Sets toRemove to false and leaves localName, Sheet and Filters null. Code reading
        /// Filters from such a table must check for null, unlike with the constructor above.
        /// </summary>
        public Table(string originalName, int row, int col, int rows, int cols, bool ShowHeaders, bool ShowAutoFilter, bool ShowAutoFilterDropDown, bool ShowTableStyleColumnStripes, bool ShowTableStyleFirstColumn, bool ShowTableStyleLastColumn, bool ShowTableStyleRowStripes, bool ShowTotals, string TableStyle)
        {
            this.originalName = originalName;
            this.row = row;
            this.col = col;
            this.rows = rows;
            this.cols = cols;
            this.localName = null;
            this.Sheet = null;
            this.toRemove = false;
            this.Filters = null;
            this.ShowHeaders = ShowHeaders;
            this.ShowAutoFilter = ShowAutoFilter;
            this.ShowAutoFilterDropDown = ShowAutoFilterDropDown;
            this.ShowTableStyleColumnStripes = ShowTableStyleColumnStripes;
            this.ShowTableStyleFirstColumn = ShowTableStyleFirstColumn;
            this.ShowTableStyleLastColumn = ShowTableStyleLastColumn;
            this.ShowTableStyleRowStripes = ShowTableStyleRowStripes;
            this.ShowTotals = ShowTotals;
            this.TableStyle = TableStyle;
        }
    }
}
