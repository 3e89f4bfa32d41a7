/*
 * Keeps the metadata of shared spreadsheet objects (sheet ranges, tables, forms, references,
 * co-edit regions and charts), stores each one as JSON in a worksheet custom property, and holds
 * the loaded copies in one static list. The constructors build an object from a user's selection,
 * from a chart, from a server ViewObj record or from stored JSON; Deserialize then attaches the
 * live sheet and chart handles that the JSON leaves out. GetWsObjList reads a sheet's properties,
 * fetches current permissions with a VIEW_GET request through PipeBridge, and keeps only the
 * objects the configured user may see. The static Add, Save and Remove helpers keep the list, the
 * stored properties and Core.memoryDelta in step, and the range and permission methods read the
 * stored coordinates against the live sheet.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

using System.Runtime.InteropServices;
using NetOffice.ExcelApi;
using NetOffice.ExcelApi.Enums;
using Microsoft.Win32;

using Newtonsoft.Json;
using BELLERO.Client.Common;
using SheetExport;

namespace BELLERO.Client
{
    /// <summary>
    /// Metadata of one shared object, stored as JSON in a worksheet custom property named
    /// BELLERO_OJB_TAG plus localId. BELLEROObjList keeps the in-memory copies. The COM handles are not
    /// serialized and are reattached after loading.
    /// </summary>
    public class BELLEROObj
    {
        /// <summary>
        /// Live COM handle of the sheet that holds the object; JsonIgnore keeps it out of the
        /// stored JSON, and Deserialize(ws, serialized) sets it again after loading.
        /// </summary>
        [JsonIgnore]
        public NetOffice.ExcelApi.Worksheet ws { get; set; }

		/// <summary>
		/// Embedded chart shape on a worksheet; set by the chart constructor or, on load, by
		/// Deserialize matching chartName against the sheet's ChartObjects.
		/// </summary>
		[JsonIgnore]
        public NetOffice.ExcelApi.ChartObject chartObject { get; set; }

        internal int baseRowCount;
        internal int baseColumnCount;
        internal int baseRowOffset;
        internal int baseColumnOffset;
        internal bool hasPendingUpdate;

        private string _id;
        private UserBase _owner;
        private List<UserPermissionObj> _usersPermissionObj;
        private string _description;
        private long _creation_time;

        private bool _is_table;
        private bool _has_headers;

        private string _view_server;

        private int _rows;
        private int _cols;

        private long _sequenceNumber;

        private bool _encrypted;

        private bool _is_form;

        private int _unlockedRow;
        private int _unlockedColumn;
        private int _unlockedRows;
        private int _unlockedCols;

        // experimental!!
        private bool _readOnlyMode;

        /// <summary>
        /// Prefix of the custom property name: GetLocalKey appends localId, and GetWsObjList treats
        /// any property that starts with this prefix as a stored object.
        /// </summary>
        public const string BELLERO_OJB_TAG = "bellero.object.";

        /*
         * Support lists:
         */
        public static List<BELLEROObj> BELLEROObjList = new List<BELLEROObj>();

        // locker to serialize
        public static object BELLEROObjListLocker = new object();

        // This is the constructor of BELLEROObj called when the object is deserialized
        [JsonConstructor]
        public BELLEROObj(
                string localId,
                string id,
                List<UserPermissionObj> usersPermissionObj,
                string description,
                int rows,
                int cols,
                ObjType type,
                bool isAutomatic,
                int firstRow, int firstCol,
                PartialType partialType,
                int firstRemoteRow, int firstRemoteCol,
                int remoteRows, int remoteCols,
                long creation_time,
                DateTime lastRefresh, DateTime lastUpdate,
                bool is_table,
                bool has_headers,
                string originalRecipientString,
                int sequenceNumber,
                NeedUpdate needUpdate,
                int deltaCount,
                bool is_form,
                ViewState state,
                ViewCategory category,
                int unlockedRow,
                int unlockedColumn,
                int unlockedRows,
                int unlockedCols,
                bool locked,
                LockSharing lockSharing,
                Dictionary<string, TableName> tablesName,
                string chartName,
                bool readOnlyMode,
                string comment)
        {
            // A stored object without a localId gets a fresh GUID, so every loaded object has a
            // key for GetLocalKey, Core.memoryDelta and FindByLocalId.
            if( localId == null )
                this.localId = Guid.NewGuid().ToString();
            else
                this.localId = localId;

            // Properties with no matching parameter, such as view_server, owner, exportFormula or
            // hash, are not assigned by this constructor.
            this.id = id;
            this.usersPermissionObj = usersPermissionObj;
            this.description = description;
            this.rows = rows;
            this.cols = cols;
            this.type = type;
            this.isAutomatic = isAutomatic;
            this.firstRow = firstRow;
            this.firstCol = firstCol;
            this.partialType = partialType;
            this.firstRemoteRow = firstRemoteRow;
            this.firstRemoteCol = firstRemoteCol;
            this.remoteRows = remoteRows;
            this.remoteCols = remoteCols;
            this.creation_time = creation_time;
            this.lastRefresh = lastRefresh;
            this.lastUpdate = lastUpdate;
            this.is_table = is_table;
            this.has_headers = has_headers;
            // sequenceNumber arrives as an int and widens into the long property.
            this.sequenceNumber = sequenceNumber;
            this.needUpdate = needUpdate;
            this.deltaCount = deltaCount;

            // encrypted, isVersioning, versionInfo, namesList and errorChart are reset here to
            // fixed values, whatever the stored JSON held.
            this.encrypted = false;

            this.isVersioning = false;
            this.versionInfo = null;

            this.is_form = is_form;

            this.state = state;   // ViewState
            this.category = category;

            this.namesList = "";

            this.unlockedRow = unlockedRow;
            this.unlockedColumn = unlockedColumn;
            this.unlockedRows = unlockedRows;
            this.unlockedCols = unlockedCols;

            this.locked = locked;
            this.coedit = lockSharing;

            this.tablesName = tablesName;

            this.chartName = chartName;

            this.readOnlyMode = readOnlyMode;

            this.errorChart = false;

            this.comment = comment;
        }

        /// <summary>
        /// Sets only id, view_server and description; every other member keeps its default value,
        /// including a null localId and a null permission list.
        /// </summary>
        public BELLEROObj(string id, string view_server, string description)
        {
            this.id = id;
            this.view_server = view_server;
            this.description = description;
        }


        // called when an object is converted from a sheet to a list of BELLEROObjs
        public BELLEROObj(ViewObj v)
        {
            // Identity and sharing data are copied from the server record; the sizes and flags
            // come from its metadata.
            this.id = v.id;
            this.usersPermissionObj = v.usersPermissionObj;
            this.view_server = v.view_server;
            this.description = v.description;
            this.creation_time = v.creation_time;
            this.is_table = v.metadata.is_table;
            this.has_headers = v.metadata.has_headers;
            this.rows = v.metadata.rows;
            this.cols = v.metadata.cols;

            // Example: rows -1 and cols -1 give FULL_SHEET, 0 and 0 give CHART, and rows 10 with
            // cols -1 matches neither pair and gives INTERVAL.
            if( this.rows == -1 && this.cols == -1 )
                this.partialType = PartialType.FULL_SHEET;
            else if (this.rows == 0 && this.cols == 0)
                this.partialType = PartialType.CHART;
            else
                this.partialType = PartialType.INTERVAL;

            // Workbook and chart records both map to WorkSheet; an excelType not listed here
            // leaves type at the enum's default value.
            switch (v.metadata.excelType)
            {
                case ExcelType.EXCEL_WORKBOOK:
                case ExcelType.EXCEL_CHART:
                    this.type = ObjType.WorkSheet;
                    break;
                case ExcelType.EXCEL_LIST_OBJECT:
                    this.type = ObjType.BELLEROTable;
                    break;
                case ExcelType.EXCEL_FORM:
                    this.type = ObjType.Form;
                    break;
                case ExcelType.EXCEL_REFERENCE:
                    this.type = ObjType.Reference;
                    break;
                case ExcelType.EXCEL_COEDIT:
                    this.type = ObjType.BELLEROCoedit;
                    break;
                default:
                    break;
            }

            // A downloaded object always gets a new localId, so downloading the same server id
            // twice yields two separately keyed objects.
            this.localId = Guid.NewGuid().ToString();

            // A downloaded object starts with no pending update and no counted deltas.
            this.needUpdate = NeedUpdate.NONE;
            this.deltaCount = 0;

            this.encrypted = v.encrypted;
            
            this.owner = v.owner;

            this.isVersioning = false;
            this.versionInfo = null;

            this.is_form = v.metadata.is_form;

            this.state = v.state;   // ViewState
            this.category = v.category;

            this.namesList = "";

            // A zero in the metadata is replaced by the object's own first row, first column, row
            // count or column count as they stand at this point; nonzero values are copied
            // unchanged.
            if (v.metadata.unlockedRow == 0)
                this.unlockedRow = this.firstRow;
            else
                this.unlockedRow = v.metadata.unlockedRow;
            
            if (v.metadata.unlockedColumn == 0)
                this.unlockedColumn = this.firstCol;
            else
                this.unlockedColumn = v.metadata.unlockedColumn;

            if (v.metadata.unlockedRows == 0)
                this.unlockedRows = this.rows;
            else
                this.unlockedRows = v.metadata.unlockedRows;
            
            if (v.metadata.unlockedCols == 0)
                this.unlockedCols = this.cols;
            else
                this.unlockedCols = v.metadata.unlockedCols;

            this.exportFormula = v.metadata.exportFormula;

            this.locked = false;   // by default a new downloaded object is unlocked! - will be checked later
            this.coedit = null;    // by default a new downloaded object hasn't a coedit object! - will be checked later

            // coedit objects only
            if (this.type == ObjType.BELLEROCoedit)
            {
                // A co-edit lock record is built only for a BELLEROCoedit object whose metadata
                // has both a coedit id and a coedit view server; in every other case coedit stays
                // null.
                if (v.metadata.coedit_id != null)
                {
                    if (v.metadata.coedit_viewserver != null)
                    {
                        this.coedit = new LockSharing(v.metadata.coedit_id, v.metadata.coedit_viewserver, null);
                    }
                }
            }

            // Starts with an empty table-name map rather than null, so lookups on a downloaded
            // object do not meet a null dictionary.
            this.tablesName = new Dictionary<string, TableName>();

            this._readOnlyMode = true; // experimental! setting to true may cause problems!

            this.errorChart = false;
        }


        // default BELLEROObj constructor
        public BELLEROObj(NetOffice.ExcelApi.Worksheet ws,
                      string description,
                      UserObj sender,
                      string recipientStr,
                      int rows,
                      int cols,
                      ObjType type,
                      bool isAutomatic,
                      int firstRow, int firstCol,
                      string view_server,
                      bool locked,
                      LockSharing lockSharing,
                      bool exportFormula)
            : this(ws, description, sender, recipientStr, rows, cols, type, isAutomatic, firstRow, firstCol, view_server, firstRow, firstCol, rows, cols, locked, lockSharing, exportFormula)
            
        {
            // unlocked initialization is the same as the selected range 
            // NB unlockedRow and Column are relative
        }


        // v2.0.5 constructor for chart
        public BELLEROObj(NetOffice.ExcelApi.Worksheet ws,
                      string description,
                      UserObj sender,
                      string recipientStr,
                      ObjType type,
                      bool isAutomatic,
                      string view_server, 
                      NetOffice.ExcelApi.ChartObject chartObject,
                      NetOffice.ExcelApi.Chart wsChart)
        {
            // A chart object gets a fresh localId, and id stays null in a newly built object.
            this.localId = Guid.NewGuid().ToString();

            this.ws = ws;
            this.chartObject = chartObject;
            // chartName is taken from the embedded chart shape and then from the chart sheet, so
            // wsChart's name wins when both are passed.
            if ( chartObject != null )
                chartName = chartObject.Name;
            this.wsChart = wsChart;
            if ( wsChart != null )
                chartName = wsChart.Name;
            errorChart = false;

            this.id = null;
            // The owner is the configured user; the email is lowercased when present and stays
            // null otherwise.
            this.owner = new UserBase(Configurator.config.id, "", "", Configurator.config.email != null ? Configurator.config.email.ToLower() : Configurator.config.email, Configurator.config.user_name);

            this.usersPermissionObj = new List<UserPermissionObj>();

            UserPermissionObj sender_usersPermissionObj = null;

            // The sender entry is added only when the sender, its primary_email and a non-empty
            // address exist; WorkSheet, BELLEROTable and BELLEROCoedit give the sender WRITE,
            // while Form and Reference give OVERLAY.
            if (sender != null)
            {
                if (sender.primary_email != null)
                {
                    if (sender.primary_email.email != "")
                    {
                        switch (type)
                        {
                            case ObjType.WorkSheet:
                                sender_usersPermissionObj = new UserPermissionObj(new UserBase(sender.id, sender.first_name, sender.last_name, sender.primary_email.email.ToLower(), sender.ldap_username), new UserPermissionWs(sender.primary_email.email.ToLower(), ViewPermissionType.WRITE));
                                break;
                            case ObjType.Form:
                                sender_usersPermissionObj = new UserPermissionObj(new UserBase(sender.id, sender.first_name, sender.last_name, sender.primary_email.email.ToLower(), sender.ldap_username), new UserPermissionWs(sender.primary_email.email.ToLower(), ViewPermissionType.OVERLAY));
                                break;
                            case ObjType.BELLEROTable:
							case ObjType.BELLEROCoedit:
                                sender_usersPermissionObj = new UserPermissionObj(new UserBase(sender.id, sender.first_name, sender.last_name, sender.primary_email.email.ToLower(), sender.ldap_username), new UserPermissionWs(sender.primary_email.email.ToLower(), ViewPermissionType.WRITE));
                                break;
                            case ObjType.Reference:
                                sender_usersPermissionObj = new UserPermissionObj(new UserBase(sender.id, sender.first_name, sender.last_name, sender.primary_email.email.ToLower(), sender.ldap_username), new UserPermissionWs(sender.primary_email.email.ToLower(), ViewPermissionType.OVERLAY));
                                break;
                        }


                        if (sender_usersPermissionObj != null)
                            this.usersPermissionObj.Add(sender_usersPermissionObj);
                    }
                }
            }

            // Recipients are split on spaces, commas and semicolons, so "a; b" yields "a", "" and
            // "b"; the blank token is skipped and the others are trimmed and lowercased before
            // use.
            if (recipientStr != null)
            {
                // senderMail is the lowercased sender address, or null, and keeps the sender out
                // of the recipient entries for every type but Form.
                string senderMail = (sender != null && sender.primary_email != null && sender.primary_email.email != null) ? sender.primary_email.email.ToLower() : null;
                foreach (string valueStr in recipientStr.Split(new char[] { ' ', ',', ';' }))
                {
                    UserPermissionObj userPermObj = null;

                    if (valueStr.Trim() != "")
                    {
                        switch (type)
                        {
                            case ObjType.WorkSheet:
                                if (valueStr.Trim().ToLower() != senderMail)
                                {
                                    userPermObj = new UserPermissionObj(new UserBase(null, null, null, valueStr.Trim().ToLower(), null), new UserPermissionWs(valueStr.Trim().ToLower(), ViewPermissionType.OVERLAY));
                                }
                                break;
                            // For a Form, a recipient equal to the sender removes the sender's
                            // OVERLAY entry; every recipient of a form, sender included, then gets
                            // WRITE. With no sender entry the Remove call changes nothing.
                            case ObjType.Form:
                                if (valueStr.Trim().ToLower() == senderMail)
                                {
                                    this.usersPermissionObj.Remove(sender_usersPermissionObj);
                                }
                                userPermObj = new UserPermissionObj(new UserBase(null, null, null, valueStr.Trim().ToLower(), null), new UserPermissionWs(valueStr.Trim().ToLower(), ViewPermissionType.WRITE));
                                break;
                            case ObjType.BELLEROTable:
							case ObjType.BELLEROCoedit:
                                if (valueStr.Trim().ToLower() != senderMail)
                                {
                                    userPermObj = new UserPermissionObj(new UserBase(null, null, null, valueStr.Trim().ToLower(), null), new UserPermissionWs(valueStr.Trim().ToLower(), ViewPermissionType.WRITE));
                                }
                                break;
                            case ObjType.Reference:
                                if (valueStr.Trim().ToLower() != senderMail)
                                {
                                    userPermObj = new UserPermissionObj(new UserBase(null, null, null, valueStr.Trim().ToLower(), null), new UserPermissionWs(valueStr.Trim().ToLower(), ViewPermissionType.OVERLAY));
                                }
                                break;
                        }

                        // Repeated addresses are not merged, so a recipient listed twice gets two
                        // entries.
                        if (userPermObj != null)
                            this.usersPermissionObj.Add(userPermObj);
                    }
                }
            }

            this.description = description;
            this.type = type;
            // Tables are always automatic and co-edit objects never are; only the other types take
            // the isAutomatic argument.
            if (type == ObjType.BELLEROTable)
                this.isAutomatic = true;
            else if (type == ObjType.BELLEROCoedit)
                    this.isAutomatic = false;
            else
                this.isAutomatic = isAutomatic;
            // partialType CHART makes GetRange return null for this object; creation_time starts
            // at 0 and sequenceNumber at 1, the same starting values as the range constructor
            // uses.
            this.partialType = PartialType.CHART;
            this.creation_time = 0;
            this.is_table = false;
            this.has_headers = false;
            this.sequenceNumber = 1;
            this.view_server = view_server;

            this.needUpdate = NeedUpdate.NONE;
            this.deltaCount = 0;

            this.encrypted = false;

            this.isVersioning = false;
            this.versionInfo = null;

            if (type == ObjType.Form)
                this.is_form = true;
            else
                this.is_form = false;

            this.namesList = "";

            this.unlockedRow -= this.firstRow;
            this.unlockedColumn -= this.firstCol;
            this.unlockedRows = unlockedRows;
            this.unlockedCols = unlockedCols;

            this.locked = locked;

            // A chart never carries a co-edit lock record, whatever type is passed.
            this.coedit = null;

            this.exportFormula = exportFormula;

            this._readOnlyMode = true;
        }


        // default BELLEROObj constructor with unlocked parameters
        public BELLEROObj(NetOffice.ExcelApi.Worksheet ws, 
                      string description,
                      UserObj sender, //User instance
                      string recipientStr, //String semicolon separate of mails
                      int rows, 
                      int cols, 
                      ObjType type, 
                      bool isAutomatic,
                      int firstRow,
                      int firstCol, 
                      string view_server,
                      int unlockedRow, int unlockedColumn, int unlockedRows, int unlockedCols,
                      bool locked,
                      LockSharing lockSharing,
                      bool exportFormula)
        {
            // Every new range object gets a fresh localId, and id stays null in a newly built
            // object.
            this.localId = Guid.NewGuid().ToString();

            this.ws = ws;
            this.chartObject = null;
            
            this.id = null;
            // The owner is the configured user, with the email exactly as configured.
            this.owner = new UserBase(Configurator.config.id, "", "", Configurator.config.email, Configurator.config.user_name);
            
            this.usersPermissionObj = new List<UserPermissionObj>();

            UserPermissionObj sender_usersPermissionObj = null;

            if (sender != null)
            {
                if (sender.primary_email != null)
                {
                    if (sender.primary_email.email != "")
                    {
                        switch (type)
                        {
                            case ObjType.WorkSheet:
                                sender_usersPermissionObj = new UserPermissionObj(new UserBase(sender.id, sender.first_name, sender.last_name, sender.primary_email.email.ToLower(), sender.ldap_username), new UserPermissionWs(sender.primary_email.email.ToLower(), ViewPermissionType.WRITE));
                                break;
                            case ObjType.Form:
                                sender_usersPermissionObj = new UserPermissionObj(new UserBase(sender.id, sender.first_name, sender.last_name, sender.primary_email.email.ToLower(), sender.ldap_username), new UserPermissionWs(sender.primary_email.email.ToLower(), ViewPermissionType.OVERLAY));
                                break;
                            case ObjType.BELLEROTable:
							case ObjType.BELLEROCoedit:
                                sender_usersPermissionObj = new UserPermissionObj(new UserBase(sender.id, sender.first_name, sender.last_name, sender.primary_email.email.ToLower(), sender.ldap_username), new UserPermissionWs(sender.primary_email.email.ToLower(), ViewPermissionType.WRITE));
                                break;
                            case ObjType.Reference:
                                sender_usersPermissionObj = new UserPermissionObj(new UserBase(sender.id, sender.first_name, sender.last_name, sender.primary_email.email.ToLower(), sender.ldap_username), new UserPermissionWs(sender.primary_email.email.ToLower(), ViewPermissionType.OVERLAY));
                                break;
                        }
                            

                        if (sender_usersPermissionObj != null)
                            this.usersPermissionObj.Add(sender_usersPermissionObj);
                    }
                }
            }

            // allowOverlayToOwner records whether the configured user is among the recipients of a
            // WorkSheet; only when it stays false can the extra owner entry further down be added.
            Boolean allowOverlayToOwner = false;
            string senderMail = (sender != null && sender.primary_email != null && sender.primary_email.email != null) ? sender.primary_email.email.ToLower() : null;

            if (recipientStr != null)
            {
                foreach (string valueStr in recipientStr.Split(new char[] { ' ', ',', ';' }))
                {
                    UserPermissionObj userPermObj = null;

                    if (valueStr.Trim() != "")
                    {
                        switch (type)
                        {
                            case ObjType.WorkSheet:
                                if (valueStr.Trim().ToLower() != senderMail)
                                {
                                    userPermObj = new UserPermissionObj(new UserBase(null, null, null, valueStr.Trim().ToLower(), null), new UserPermissionWs(valueStr.Trim().ToLower(), ViewPermissionType.OVERLAY));
                                }

                                // A WorkSheet recipient equal to the configured email sets the
                                // flag, and that recipient still gets its own OVERLAY entry unless
                                // it is also the sender.
                                if (valueStr.Trim().ToLower() == Configurator.config.email.ToLower())
                                {
                                    allowOverlayToOwner = true;
                                }
                                
                                break;
                            case ObjType.Form:
                                if (valueStr.Trim().ToLower() == senderMail)
                                {
                                    this.usersPermissionObj.Remove(sender_usersPermissionObj);
                                }
                                userPermObj = new UserPermissionObj(new UserBase(null, null, null, valueStr.Trim().ToLower(), null), new UserPermissionWs(valueStr.Trim().ToLower(), ViewPermissionType.WRITE));
                                break;
                            case ObjType.BELLEROTable:
							case ObjType.BELLEROCoedit:
                                if (valueStr.Trim().ToLower() != senderMail)
                                {
                                    userPermObj = new UserPermissionObj(new UserBase(null, null, null, valueStr.Trim().ToLower(), null), new UserPermissionWs(valueStr.Trim().ToLower(), ViewPermissionType.WRITE));
                                }
                                break;
                            case ObjType.Reference:
                                if (valueStr.Trim().ToLower() != senderMail)
                                {
                                    userPermObj = new UserPermissionObj(new UserBase(null, null, null, valueStr.Trim().ToLower(), null), new UserPermissionWs(valueStr.Trim().ToLower(), ViewPermissionType.OVERLAY));
                                }
                                break;
                        }

                        if (userPermObj != null)
                            this.usersPermissionObj.Add(userPermObj);
                    }
                }
            }

            // With overlay on in the configuration and the configured user not listed, a WorkSheet
            // that has a sender also grants that user OVERLAY, unless the user is the sender.
            // Example: configured user c, sender s, recipients "r" give s WRITE, r OVERLAY and c
            // OVERLAY.
            if (Configurator.config.overlay && !allowOverlayToOwner)
            {
                if (type == ObjType.WorkSheet && sender != null)
                {
                    if (Configurator.config.email != null)
                    {
                        if (Configurator.config.email.ToLower() != senderMail)
                        { 
                            UserPermissionObj owner_usersPermissionObj = new UserPermissionObj(new UserBase(null, null, null, Configurator.config.email.ToLower(), null), new UserPermissionWs(Configurator.config.email.ToLower(), ViewPermissionType.OVERLAY));
                            this.usersPermissionObj.Add(owner_usersPermissionObj);
                        }
                    }
                }
            }

            this.description = description;
            // Local and remote sizes start equal, and the remote area starts at row 1, column 1,
            // while firstRow and firstCol keep the local position.
            this.rows = rows;
            this.cols = cols;
            this.remoteRows = rows;
            this.remoteCols = cols;
            this.type = type;
            if (type == ObjType.BELLEROTable)
                this.isAutomatic = true;
            else if (type == ObjType.BELLEROCoedit)
                    this.isAutomatic = false;
            else
                this.isAutomatic = isAutomatic;
            this.firstRow = firstRow;
            this.firstCol = firstCol;
            this.firstRemoteRow = 1;
            this.firstRemoteCol = 1;
            // A new range object starts with partialType NONE, which GetRange handles like an
            // interval, building a block from firstRow, firstCol, remoteRows and remoteCols.
            this.partialType = PartialType.NONE;
            this.creation_time = 0;
            this.is_table = false;
            this.has_headers = false;
            this.sequenceNumber = 1;
            this.view_server = view_server;

            this.needUpdate = NeedUpdate.NONE;
            this.deltaCount = 0;

            this.encrypted = false;

            this.isVersioning = false;
            this.versionInfo = null;

            if (type == ObjType.Form)
                this.is_form = true;
            else
                this.is_form = false;

            this.namesList = "";

            // The unlocked position is stored relative to the first cell: firstRow 5 and
            // unlockedRow 7 store 2, and GetUnlockedRange adds firstRow back to reach row 7. The
            // delegating constructor passes the object's own first cell and size, which gives
            // offsets 0, 0 and the whole block.
            this.unlockedRow = unlockedRow - this.firstRow;
            this.unlockedColumn = unlockedColumn - this.firstCol;
            this.unlockedRows = unlockedRows;
            this.unlockedCols = unlockedCols;

            this.locked = locked;
            this.coedit = lockSharing;

            this.exportFormula = exportFormula;

            this.tablesName = new Dictionary<string, TableName>();

            this._readOnlyMode = true; // experimental! setting to true may cause problems!

            this.errorChart = false;
        }

        /*
         * Utiliy functions:
        */

        public override string ToString()
        {
            // Returns the same JSON text that Save writes to the sheet property.
            return Serialize();
        }

        /*
 * Persistence functions:
 */

        public string id
        {
            get{ return _id; }
            set { _id = value; }
        }

        public UserBase owner
        {
            get { return _owner; }
            set { _owner = value; }
        }

        /// <summary>
        /// Only code in this class can replace the list, but callers get the live list and can
        /// change its entries; GetWsObjList replaces it with the server's copy.
        /// </summary>
        public List<UserPermissionObj> usersPermissionObj
        {
            get { return _usersPermissionObj; }
            private set { _usersPermissionObj = value; }
        }

        public string description
        {
            get { return _description; }
            private set { _description = value; }
        }

        public long creation_time
        {
            get { return _creation_time; }
            set { _creation_time = value; }
        }
			        
        public bool is_table
        {
            set { _is_table = value; }
            get { return _is_table; }
        }

        public bool has_headers
        {
            set { _has_headers = value; }
            get { return _has_headers; }
        }

        public string view_server
        {
            set { _view_server = value; }
            get { return _view_server; }
        }

        /*
         * Local area management:
         */

        public int rows
        {
            set { _rows = value; }
            get { return _rows; }
        }
        public int cols
        {
            set { _cols = value; }
            get { return _cols; }
        }

        /*
         * Local status of the object:
         */
        public long sequenceNumber
        {
            set { _sequenceNumber = value; }
            get { return _sequenceNumber; }
        }
        public bool encrypted
        {
            set { _encrypted = value; }
            get { return _encrypted; }
        }

        /// <summary>
        /// The range and chart constructors set this to true only for Form objects.
        /// </summary>
        public bool is_form
        {
            set { _is_form = value; }
            get { return _is_form; }
        }

        public int unlockedRow
        {
            set { _unlockedRow = value; }
            get { return _unlockedRow; }
        }

        public int unlockedColumn
        {
            set { _unlockedColumn = value; }
            get { return _unlockedColumn; }
        }

        public int unlockedRows
        {
            set { _unlockedRows = value; }
            get { return _unlockedRows; }
        }

        public int unlockedCols
        {
            set { _unlockedCols = value; }
            get { return _unlockedCols; }
        }

        /// <summary>
        /// When true, getPermission reports OVERLAY for WorkSheet objects whatever their stored
        /// permission; getRealPermission ignores this flag.
        /// </summary>
        public bool readOnlyMode
        {
            set { this._readOnlyMode = value; }
            get { return this._readOnlyMode; }
        }

        // the type of the object is private
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public ObjType type { get; set; }

        public string tableStyle { get; set; }

        /// <summary>
        /// Set once by a constructor; it forms the property name through GetLocalKey, keys
        /// Core.memoryDelta, and is what code and FindByLocalId use to find the object.
        /// </summary>
        public string localId { get; private set; }

        // if the object is automatically updated or not
        public bool isAutomatic { get; set; }

        public bool isVersioning { get; set; }

        public VersionInfo versionInfo { get; set; }

        /// <summary>
        /// 1-based sheet row of the object's top-left cell; realRange treats values below 1 as not
        /// placed, and GetRange rewrites it from a table's ListObject.
        /// </summary>
        public int firstRow { get; set; }

        public int firstCol { get; set; }

		[JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
		public PartialType partialType { get; set; }

        public int firstRemoteRow { get; set; }  // initial row update in remote sharing

        public int firstRemoteCol { get; set; }  // initial  column update in remote sharing

        /// <summary>
        /// remoteRows and remoteCols give the size of the block GetRange returns for objects that
        /// are not tables.
        /// </summary>
        public int remoteRows { get; set; }

        public int remoteCols { get; set; }

        /*
         * Management of the updating:
         */

        public DateTime lastRefresh { get; set; }

        public DateTime lastUpdate { get; set; }

        public String ListObjectName { get; set; }

        public NeedUpdate needUpdate { get; set; }

        public string hash { get; set; }

        public int deltaCount { get; set; }

        public ViewState state { get; set; }  // check DB

        public ViewCategory category { get; set; }

        public string comment { get; set; }

        public String namesList { get; set; }

        public bool locked { get; set; }

        /*
         * This field is used by object that must be unlocked manually by users
         */
        public bool manualLocked { get; set; }

        public LockSharing coedit { get; set; }

        public bool exportFormula { get; set; }

        public Dictionary<string, TableName> tablesName { get; set; }

        /*
         * Normal chart name support:
         */

        public string chartName { get; set; }

        public bool errorChart { get; set; }

        /*
         * Support for 2.0.6 charts..
         */
        [JsonIgnore]
        public NetOffice.ExcelApi.Chart wsChart { get; set; }

        /// <summary>
        /// JsonIgnore keeps this out of the stored JSON, so it is null after every load until code
        /// sets it.
        /// </summary>
        [JsonIgnore]
        public string chartDataSheetName { get; set; }

		/*
		 * Persistence management:
		 */

		public string GetLocalKey()
		{
			// Example: localId "abc" gives the property name "bellero.object.abc".
			return BELLERO_OJB_TAG + localId;
		}

		/// <summary>
		/// Key of the object in the right-click menu and its pages: the local id.
		/// </summary>
		[JsonIgnore]
		public string code
		{
			get { return localId; }
		}

		/// <summary>
		/// First cell of the object on its sheet, or CellDesignator.INVALID while the object is
		/// not placed on a sheet.
		/// </summary>
		[JsonIgnore]
		public CellDesignator realRange
		{
			get
			{
				// Excel rows and columns start at 1, so a missing sheet handle or a first cell
				// below 1 means the object has no position yet.
				if (ws == null || firstRow < 1 || firstCol < 1)
				{
					return CellDesignator.INVALID;
				}
				return new CellDesignator(firstRow, firstCol, ws.Name);
			}
		}

		/// <summary>
		/// Takes (true) or gives back (false) the editing lock of a co-edited object. Returns
		/// whether the object is in the asked state afterwards.
		/// </summary>
		public bool setCoEditLock(bool lockIt)
		{
			if (lockIt)
			{
				// LockCoedit is asked to take the lock, and the locked flag it leaves behind is
				// the result.
				RibbonCommands.LockCoedit(this, true);
				return locked;
			}
			// When the lock is given back, a false result from ResolveCoeditConflict counts as
			// success.
			return !RibbonCommands.ResolveCoeditConflict(this, true);
		}

		/// <summary>
		/// The user's permission on this full-sheet object is not known: the object is kept
		/// read-only until a refresh tells it.
		/// </summary>
		public void setUnknown()
		{
			readOnlyMode = true;
		}

		/// <summary>
		/// Ends a change made from the right-click menu: the ribbon menus and the task pane are
		/// rebuilt from the object list.
		/// </summary>
		public static void FinishUpdate()
		{
			RibbonCommands.RefreshSelectedObjects(null);
		}

		/// <summary>
		/// Writes this object's JSON under GetLocalKey on its own sheet, so ws must be set. An
		/// identical stored value ends the call at once with no menu refresh; a different value
		/// throws unless overwrite is true, in which case the old property is deleted and a new one
		/// added. Any failure is logged and rethrown.
		/// </summary>
		public void Save(bool overwrite, bool updateMenus = true)
		{
			try
			{
				string key = GetLocalKey();
				string value = Serialize();

				// The workbook is needed only to clear Saved, so Excel treats the book as changed
				// and asks to save it before it is closed.
				Workbook wb = (Workbook)ws.Parent;

				CustomProperties properties = ws.CustomProperties;
				// CustomProperties is 1-based, so the scan runs from 1 to Count.
				for (int idx = 1; idx <= properties.Count; ++idx)
					if (properties[idx].Name == key)
					{
						if (value.Equals(properties[idx].Value))
							return;
						else
						{
							if (!overwrite)
							{
								Logger.Error("BELLERO Prop, save error. Overwrite not set and id exists on server: " + GetLocalKey());
								throw new System.Exception("Deny forced overwrite of existing object.");
							}
							else
							{
								try
								{
									properties[idx].Delete();
									wb.Saved = false;
								}
								catch (System.Exception ex)
								{
									Logger.Error("BELLERO Prop, old key removal error on overwrite:", ex);
									throw ex;
								}
								// The loop stops after deleting, since Count and the indexes have
								// shifted; at most one matching property is replaced.
								break;
							}
						}
					}
				// The add runs both when no property had this key and after the old one was
				// deleted.
				try
				{
					// customProperty, value
					properties.Add(key, value);
					wb.Saved = false;
				}
				catch (System.Exception ex)
				{
					Logger.Error("BELLERO Prop, key adding error during save:", ex);
					throw ex;
				}

				// Callers saving many objects can pass false to skip rebuilding the menus for each
				// one.
				if (updateMenus)
					RibbonCommands.RefreshSelectedObjects(null);
			}
			catch (System.Exception ex)
			{
				Logger.Error("BELLERO Prop, error Saving key:", ex);
				throw ex;
			}
		}

		/// <summary>
		/// Deletes the first property whose name starts with this object's key. The loop stops
		/// there because it is enumerating the same collection it modifies. This does not touch
		/// BELLEROObjList or memoryDelta.
		/// </summary>
		public void Remove()
		{
			Logger.Info("Removing sheet with key: " + GetLocalKey());
			foreach (CustomProperty prop in ws.CustomProperties)
				if (prop.Name.StartsWith(this.GetLocalKey()))
				{
					// StartsWith also matches longer names that begin with this key; whichever
					// such property comes first is the one deleted.
					CustomPropertyHelper.DeleteCustomProperty(ws, prop.Name);	
					Logger.Info("BELLERO property removed from sheet");
					break;
				}

			// Finally update in place (better to do with events?)
			RibbonCommands.RefreshSelectedObjects(null);
		}

		/*
         * this function is used to parse all.bellero_objects with version 1, 2, 3
        */
		public static BELLEROObj Deserialize(NetOffice.ExcelApi.Worksheet ws, string serialized)
		{
            // Runs the JsonConstructor, so a stored object without a localId gets a new one; the
            // sheet handle is then attached, since the JSON never carries it.
            BELLEROObj belleroObj = JsonConvert.DeserializeObject<BELLEROObj>(serialized, CustomPropertyHelper.JsonSettings);
            belleroObj.ws = ws;

            /* 
             * Let us look for the chart object by programming  
             * We should exchange this object with wsObj version .
            */
            if (belleroObj.partialType == PartialType.CHART)
            {
                // On the BELLEROChartData sheet the chart is found by chartName among the
                // workbook's chart sheets; on any other sheet the embedded charts are searched
                // instead.
                if (ws.Name == "BELLEROChartData") // delta update of chart, during building
                {
                    NetOffice.ExcelApi.Workbook wb = (NetOffice.ExcelApi.Workbook)ws.Parent;

                    belleroObj.wsChart = (NetOffice.ExcelApi.Chart)wb.Charts[belleroObj.chartName];
                    // nb. IF sheet is still not built the method throws an Exception
                }
                else
                {
                    // 2) plot on worksheet
                    NetOffice.ExcelApi.ChartObjects wsChartObjs = (NetOffice.ExcelApi.ChartObjects)belleroObj.ws.ChartObjects();
                    // ChartObjects is 1-based; the first shape whose name equals chartName is
                    // taken, and with no match chartObject stays null.
                    for (int j = 1; j <= wsChartObjs.Count; j++)
                    {
                        if ((((NetOffice.ExcelApi.ChartObject)wsChartObjs[j]).Name == belleroObj.chartName))
                        {
                            belleroObj.chartObject = (NetOffice.ExcelApi.ChartObject)wsChartObjs[j];
                            break;
                        }
                    }
                }
            }

            return belleroObj;
        }


        public static List<BELLEROObj> Deserialize(string serialized)
        {
            // Reads a JSON array with the same settings; each element goes through the
            // JsonConstructor, but no sheet or chart handle is attached.
            return JsonConvert.DeserializeObject<List<BELLEROObj>>(serialized, CustomPropertyHelper.JsonSettings);
        }

        public string Serialize()
        {
            // Save and both Deserialize overloads use CustomPropertyHelper.JsonSettings, so the
            // stored text is written and read with the same settings.
            return JsonConvert.SerializeObject(this, CustomPropertyHelper.JsonSettings);
        }

        public static void RemoveAll(NetOffice.ExcelApi.Worksheet ws)
        {
            // Builds the visible list first, with one server request per stored object, then each
            // Remove deletes one property and rebuilds the menus. Objects hidden from the
            // configured user are not in that list, so their properties stay.
            foreach (BELLEROObj obj in GetWsObjList(ws).list)
            {
                obj.Remove();
            }
        }

        // Get the BELLEROObjList for a given worksheet. It is useful when we need to show object dependent actions
        // on the menus. It includes the objects that are not depended form the current user, i.e. the ones where the
        // object is shared with the user. Later we have to select those objects from the list that are NOT depended from the
        // current user. 
        public static BELLEROObjList GetWsObjList(NetOffice.ExcelApi.Worksheet ws)
        {            
            // Each property with the object prefix is parsed, its permissions are replaced by the
            // server's current list, and it is kept when listed as deleted or received or when the
            // configured user appears in it. A property that fails to parse or to query is logged
            // and skipped, so one bad entry does not stop the rest.
            BELLEROObjList s = new BELLEROObjList();

            // OLD BELLEROObj system
            if (ws != null)
            {
                CustomProperties props = ws.CustomProperties;

                foreach (CustomProperty prop in props)
                {
                    if (!prop.Name.StartsWith(BELLERO_OJB_TAG)) 
                    {
                        continue;
                    }

                    try
                    {
                        BELLEROObj obj = BELLEROObj.Deserialize(ws, (string)prop.Value);

                        /*
                         * serialize anyway if it is listedDeleted, listedSigned or listedReceived to show it to the user
                         */

                        /*
                         * we serialize ViewObj according to users field to make a fast selection
                         */
                        BELLERO.Client.Common.ViewObj viewObj = new BELLERO.Client.Common.ViewObj(obj.id, null, null, 0, obj.view_server,
                   null, null, false, ClientType.CLIENT_EXCEL,
                   ViewState.LISTEDDELETED, ViewCategory.NOTIFICATION);

                        // The query carries only the server id and view server; the reply's user
                        // list overwrites the one read from the sheet, so the visibility check
                        // below uses the server's permissions.
                        string strViewObj = JsonConvert.SerializeObject(viewObj);
                        viewObj = JsonConvert.DeserializeObject<BELLERO.Client.Common.ViewObj>(PipeBridge.SendRequest(BELLEROGetType.VIEW_GET, strViewObj));

                        obj.usersPermissionObj = viewObj.usersPermissionObj;

                        // Objects listed as deleted or received are shown whatever their
                        // permissions, so the user still sees them.
                        if (obj.state == ViewState.LISTEDDELETED || obj.state == ViewState.LISTEDRECEIVED)
                        {
                            obj.ws = ws;
                            s.list.Add(obj);
                        }
                        else
                        {
                            foreach (UserPermissionObj user in obj.usersPermissionObj)
                            {
                                // The configured user_name is matched against a permission's mail
                                // ignoring case, or against its ldap_username exactly; the first
                                // match is enough to keep the object.
                                if (user.user.mail.ToLower() == Configurator.config.user_name.ToLower() || user.user.ldap_username == Configurator.config.user_name)
                                {
                                    obj.ws = ws;
                                    s.list.Add(obj);
                                    break;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {

                        Logger.Error("GetWsObjList Loader exception:", ex);
                    }
                }

                // The properties proxy is handed to the result, which keeps it among its allocated
                // COM proxies.
                s.allocatedComProxies.Add(props);
            }
            return s;
        }

        /// <summary>
        /// Uses the same visibility rule as GetWsObjList but over the in-memory list, with no
        /// server request, so the permissions are those already held in memory. Sheets are compared
        /// by reference.
        /// </summary>
        public static List<BELLEROObj> GetWsObjListInternal(NetOffice.ExcelApi.Worksheet ws)
        {
			// OLD BELLEROObj system
            List<BELLEROObj> list = new List<BELLEROObj>();

            foreach (BELLEROObj obj in BELLEROObjList)
            {
                if (obj.ws == ws)
                {
                    /*
                     * serialize anyway if it is listedDeleted, listedSigned or listedReceived to show it to the user
                     */
                    if (obj.state == ViewState.LISTEDDELETED || obj.state == ViewState.LISTEDRECEIVED)
                    {
                        list.Add(obj);
                    }
                    else
                    {
                        foreach (UserPermissionObj user in obj.usersPermissionObj)
                        {
                            if (user.user.mail.ToLower() == Configurator.config.user_name.ToLower() || user.user.ldap_username == Configurator.config.user_name)
                            {
                                list.Add(obj);
                                break;
                            }
                        }
                    }
                }
            }
            return list;
        }

        // Returns all the objects for the give workbook in a list object
        public static BELLEROObjList GetWbObjList(NetOffice.ExcelApi.Workbook wb)
        {
            BELLEROObjList s = new BELLEROObjList();
            // Results from each sheet, each with its own server requests, are merged into one
            // BELLEROObjList.
            foreach (NetOffice.ExcelApi.Worksheet ws in wb.Worksheets)
            {
                    s.AddRange(GetWsObjList(ws));
            }

            return s;
        }

        public static List<BELLEROObj> GetWbObjListInternal(NetOffice.ExcelApi.Workbook wb)
        {
            List<BELLEROObj> l = new List<BELLEROObj>();
            foreach (NetOffice.ExcelApi.Worksheet ws in wb.Worksheets)
            {
                l.AddRange(GetWsObjListInternal(ws));
            }
            return l;
        }

		public static List<BELLEROObj> GetObjList()
		{
			// Rebuilds the shared list from every open workbook by replacing the static reference;
			// a caller still holding the old list keeps its old contents.
			BELLEROObjList = new List<BELLEROObj>();
			foreach (NetOffice.ExcelApi.Workbook wb in Core.application.Workbooks)
			{
				foreach (NetOffice.ExcelApi.Worksheet ws in wb.Worksheets)
				{
					BELLEROObjList.AddRange(BELLEROObj.GetWsObjList(ws).list);
				}
			}
			return BELLEROObjList;
		}

		/**
         * Getting the list of the BELLERO objects which are kept in memory.
        */
		public static List<BELLEROObj> GetObjListInternal()
        {
            // Returns the shared list itself, not a copy.
            return BELLEROObjList;
        }

        /**
         * This function is used to send lists to the main thread if we are in protection mode...
         */
        public static List<BELLEROObj> GetObjListInternalSafe()
        {
            // The lock covers only the read of the reference; the caller gets the same shared list
            // as GetObjListInternal.
            lock (BELLEROObjListLocker)
            {               
                return BELLEROObjList;
            }
        }

        public static void AddBELLEROObjListInternal(BELLEROObj obj)
        {
            BELLEROObjList.Add(obj);
        }

        public static void AddBELLEROObjListInternal(NetOffice.ExcelApi.Workbook wb)
        {
            // Adds without checking for objects already present, so loading the same workbook
            // twice lists its objects twice.
            BELLEROObjList list = BELLEROObj.GetWbObjList(wb);
            BELLEROObjList.AddRange(list.list);
        }

        public static void AddBELLEROObjListInternal(List<BELLEROObj> list)
        {
            BELLEROObjList.AddRange(list);
        }


        public static bool DeleteBELLEROObjListInternal(BELLEROObj obj)
        {
            // The sheet is unprotected before its property is deleted, the delta entry is dropped
            // under its own lock, and only then is the object taken out of the list.
            BackgroundSync.UnprotectSheetOnDispatcher(obj);
            obj.Remove();
            lock (Core.memoryDelta) { Core.memoryDelta.Remove(obj.localId); }
            bool b = BELLEROObjList.Remove(obj);

            if (b)
            {
                // For an object tied to a chart sheet, the sheet is hidden and deleted if no
                // custom property remains on it after this removal.
                if ((obj.wsChart != null))
                    if (obj.ws.CustomProperties.Count == 0)
                    {
                        obj.ws.Visible = NetOffice.ExcelApi.Enums.XlSheetVisibility.xlSheetHidden;
                        obj.ws.Delete();
                    }
            }

            return b;
        }

        public static void SaveBELLEROObjListInternal(BELLEROObj obj)
        {
            // Saves with overwrite, so a changed stored value is replaced; each list entry that is
            // this same instance is saved.
            foreach (BELLEROObj o in BELLEROObjList)
            {
                if (o == obj)
                {
                    obj.Save(true);
                }
            }
        }

        public static void SaveBELLEROObjListInternal(NetOffice.ExcelApi.Worksheet ws)
        {
            foreach (BELLEROObj o in BELLEROObjList)
            {
                // Sheets are compared by reference, and every matching object is saved with
                // overwrite and its own menu rebuild.
                if (o.ws == ws)
                {
                    o.Save(true);
                }
            }
        }

        public static void SaveBELLEROObjListInternal(NetOffice.ExcelApi.Workbook wb)
        {
            foreach (BELLEROObj o in BELLEROObjList)
            {
                // Workbooks are matched by FullName, not by reference.
                if ( ((NetOffice.ExcelApi.Workbook)o.ws.Parent).FullName == wb.FullName)
                {
                    o.Save(true);
                }
            }
        }

		public static void SaveBELLEROObjListInternal()
		{
			foreach (BELLEROObj o in BELLEROObjList)
			{
				// Each object is saved with overwrite, and each save rebuilds the menus.
				o.Save(true);
			}
		}

        // Save all the objects before closing the workbook.
        public static void SaveAndRemoveBELLEROObjListInternal(NetOffice.ExcelApi.Workbook wb, bool updateMenus = true)
        {
            // The loop runs backwards so that removing an entry does not shift those still to
            // visit; with Count 3 the indexes used are 2, 1 and 0.
            for (int i = BELLEROObjList.Count; i > 0; i--)
            {
                BELLEROObj o = BELLEROObjList[i - 1];

                if (((NetOffice.ExcelApi.Workbook)o.ws.Parent).FullName == wb.FullName)
                {
                    // Each object is written back to its sheet before its delta entry and list
                    // entry are dropped.
                    o.Save(true, updateMenus);
                    lock (Core.memoryDelta) { Core.memoryDelta.Remove(o.localId); }
                    BELLEROObjList.Remove(o);

                }
            }
        }

        /// <summary>
        /// Drops only memory state for the workbook's objects; their stored properties stay on the
        /// sheets, unlike in DeleteBELLEROObjListInternal.
        /// </summary>
        public static void RemoveBELLEROObjListInternal(NetOffice.ExcelApi.Workbook wb)
        {
            for (int i = BELLEROObjList.Count; i > 0; i--)
            {
                BELLEROObj o = BELLEROObjList[i - 1];

                if (((NetOffice.ExcelApi.Workbook)o.ws.Parent).FullName == wb.FullName)
                {
                    lock (Core.memoryDelta)
                    {
                        Core.memoryDelta.Remove(o.localId);
                    }
                    bool i_ = BELLEROObjList.Remove(o);
                }
            }
        }

        /// <summary>
        /// Same backward removal as the workbook overload, with sheets matched by reference; stored
        /// properties stay.
        /// </summary>
        public static void RemoveBELLEROObjListInternal(NetOffice.ExcelApi.Worksheet ws)
        {
            for (int idx = BELLEROObjList.Count; idx > 0; idx--)
            {
                BELLEROObj o = BELLEROObjList[idx - 1];
                if(o.ws == ws){
                    lock (Core.memoryDelta)
                    {
                        Core.memoryDelta.Remove(o.localId);
                    }
                    bool i = BELLEROObjList.Remove(o);
                }
            }
        }

        /// <summary>
        /// Drops the delta entry and the list entry for one object; the stored property stays on
        /// the sheet.
        /// </summary>
        public static void RemoveBELLEROObjInternal(BELLEROObj obj)
        {
            lock (Core.memoryDelta) { Core.memoryDelta.Remove(obj.localId); }
            bool i = BELLEROObjList.Remove(obj);
        }

        // Functions to support the unlocked properties
        //#################################################
        //NB unlocked parameters set to -1 in the whole Workbook


        public NetOffice.ExcelApi.Range GetUnlockedRange()
        {
            // -1 in either unlocked count means the whole sheet. Otherwise the corners add the
            // relative offsets to the first cell: firstRow 5, firstCol 2, unlockedRow 1,
            // unlockedColumn 0, unlockedRows 3, unlockedCols 4 give rows 6 to 8 and columns 2 to
            // 5.
            try{
                if ((unlockedCols == -1) || (unlockedRows == -1))
                    return ws.Cells;
                else
                {
                    NetOffice.ExcelApi.Range r1 = ws.Cells;
                    NetOffice.ExcelApi.Range r2 = r1[firstRow + unlockedRow, firstCol + unlockedColumn];
                    NetOffice.ExcelApi.Range r3 = r1[firstRow + unlockedRow + unlockedRows - 1, firstCol + unlockedColumn + unlockedCols - 1];
                    NetOffice.ExcelApi.Range r4 = this.ws.get_Range(r2, r3);

                    // The helper proxies are disposed here; the returned range is left for the
                    // caller to dispose.
                    if (r3 != null)
                        r3.Dispose();

                    if (r2 != null)
                        r2.Dispose();

                    if (r1 != null)
                        r1.Dispose();

                    return r4;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("GetUnlockedRange exception:", ex);
                throw ex;
            }
        }

        // version v2.0.3: for the complete desintegration of the protection mechanism 
        public NetOffice.ExcelApi.Range GetRange()
        {
            NetOffice.ExcelApi.Range result;
            
            try{
                // A full-sheet object returns every cell, and a chart has no cell range, so null
                // is returned.
                if (partialType == PartialType.FULL_SHEET)
                {
                    result = ws.Cells;
                }
                else if (partialType == PartialType.CHART)
                {
                    result = null;
                }
                else
                {                    
                    if (is_table)
                    {
                        // A table's block is first built from rows and cols; if it lies in a
                        // ListObject, that ListObject's range is returned instead and the sizes
                        // and first cell are rewritten from it. Example: a table now of 12 rows
                        // starting at row 4 sets rows and remoteRows to 12 and firstRow to 4. Save
                        // is not called here.
                        NetOffice.ExcelApi.Range r1 = ws.Cells;
                        NetOffice.ExcelApi.Range r2 = r1[firstRow, firstCol];
                        NetOffice.ExcelApi.Range r3 = r1[firstRow + rows - 1, firstCol + cols - 1];
                        NetOffice.ExcelApi.Range r4 =  this.ws.get_Range(r2, r3);
                        
                        if(r3 != null)
                            r3.Dispose();

                        if(r2 != null)
                            r2.Dispose();

                        if(r1 != null)
                            r1.Dispose();

                        NetOffice.ExcelApi.ListObject l = null;

                        // A failed ListObject lookup is logged, and the plain block built from
                        // rows and cols is returned.
                        try
                        {
                            l = r4.ListObject;
                        }
                        catch (Exception ex)
                        {
                            Logger.Error("GetRange > NetOffice.ExcelApi.ListObject l exception:", ex);
                        }

                        if (l != null)
                        {
                            NetOffice.ExcelApi.Range r5 = null;
                            
                            r5 = l.Range;
                            
                            NetOffice.ExcelApi.Range r6 = r5.Rows;
							NetOffice.ExcelApi.Range r7 = r5.Columns;

                            this.rows = r6.Count;
                            this.cols = r7.Count;

                            this.remoteRows = r6.Count;
                            this.remoteCols = r7.Count;

                            this.firstRow = r5.Row;
                            this.firstCol = r5.Column;
							
							if (r7 != null)
								r7.Dispose();

							if (r6 != null)
								r6.Dispose();

                            result = r5;
                        }
                        else
                        {
                            result = r4;
                        }
                    }
                    else
                    {
                        // Non-table ranges use remoteRows and remoteCols: firstRow 3, firstCol 2,
                        // remoteRows 10, remoteCols 4 give rows 3 to 12 and columns 2 to 5.
                        NetOffice.ExcelApi.Range r1 = ws.Cells;
                        NetOffice.ExcelApi.Range r2 = r1[firstRow, firstCol];
                        NetOffice.ExcelApi.Range r3 = r1[firstRow + remoteRows - 1, firstCol + remoteCols - 1];
                        NetOffice.ExcelApi.Range r4 = this.ws.get_Range(r2, r3);
                        
                        if(r3 != null)
                            r3.Dispose();

                        if(r2 != null)
                            r2.Dispose();

                        if(r1 != null)
                            r1.Dispose();

                        result = r4;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("GetRange exception:", ex);
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// The first entry whose permission mail matches the configured email, ignoring case,
        /// decides. readOnlyMode lowers a WorkSheet to OVERLAY, and a null list or no match gives
        /// NONE.
        /// </summary>
        public ViewPermissionType getPermission()
        {
            if (usersPermissionObj != null)
            {
                foreach (UserPermissionObj user in usersPermissionObj)
                {
                    if (user.userPermission.mail.ToLower() == Configurator.config.email.ToLower())
                    {
                        if ((this.readOnlyMode) && (type == ObjType.WorkSheet))
                            return ViewPermissionType.OVERLAY;
                        else
                            return user.userPermission.permissionType;                              
                    }
                }
            }
            return ViewPermissionType.NONE;
        }

        /// <summary>
        /// Uses the same match as getPermission, but readOnlyMode is ignored and entries are
        /// skipped while either mail is null.
        /// </summary>
        public ViewPermissionType getRealPermission()
        {
            foreach (UserPermissionObj user in usersPermissionObj)
            {
                if (user.userPermission.mail != null)
                {
                    if (Configurator.config.email != null)
                    {
                        if (user.userPermission.mail.ToLower() == Configurator.config.email.ToLower())
                        {
                            return user.userPermission.permissionType;
                        }
                    }
                }
            }

            return ViewPermissionType.NONE;
        }

        internal static BELLEROObj FindByLocalId(string localId)
        {
            // Searches under BELLEROObjListLocker and returns the first object with this localId,
            // or null.
            lock (BELLEROObjListLocker)
            {
                foreach (BELLEROObj o in BELLEROObjList)
                {
                    if (o.localId == localId)
                    {
                        return o;
                    }
                }
                return null;
            }
        }
    }
}
