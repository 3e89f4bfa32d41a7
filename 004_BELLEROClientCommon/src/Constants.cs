/*
 * Collects compile-time string constants that the client parts share: a storage folder name, URL
 * scheme prefixes, response header names, ribbon control and command ids, XML fragments of the
 * dynamic select menus, placeholder texts and status image names. No member has behavior or state.
 * Ribbon ids and menu fragments must keep matching the ribbon markup and the menu-building code
 * that use them.
 */
namespace BELLERO.Client.Common
{
    /// <summary>
    /// Fixed names and values shared by the client parts.
    /// </summary>
    public static class Constants
    {
        // Folder under ApplicationData that holds per-user and per-view data (CommonUtil.file_path).
        public const string BASE_FOLDDER = "SpreadSheetSpace";

        // Key and IV of the DES used for stored passwords: exactly 8 ASCII characters.
        public const string DES_SECRET_KEY = "Sp3cK7q2";

        // Prefix of the add-in registry path opened under HKEY_CURRENT_USER.
        public const string HKEY = "";

        public const string HTTP = "http://";
        public const string HTTPS = "https://";
        /// <summary>
        /// Same text as HTTP and HTTPS above, so either pair builds the same prefix.
        /// </summary>
        public const string HTTP_PROTOCOL = "http://";
        public const string HTTPS_PROTOCOL = "https://";

        // Appended after the default server address.
        public const string WEB_SERVER_PORT = "";

        // Response headers carrying the time stamp of the last update of a space or a sheet.
        public const string LAST_UPDATE_FOR_SPACE = "Last-Update-For-Space";
        /// <summary>
        /// HTTP compares header names case-insensitively, so this casing matters only to a
        /// case-sensitive lookup.
        /// </summary>
        public const string LAST_UPDATE_FOR_SHEET = "Last-Update-For-Sheet";

        // Ribbon control ids (Ribbon.xml of the add-in) and the command ids its callbacks pass
        // to RibbonCommands.HandleMenuAction. Each value is its own name, so all are distinct.
        public const string RIBBON_ACTIONS = "RIBBON_ACTIONS";
        /// <summary>
        /// Each id is compared as an exact string, so a renamed control must be renamed here too.
        /// </summary>
        public const string RIBBON_AUTO_HIGHLIGHTS = "RIBBON_AUTO_HIGHLIGHTS";
        public const string RIBBON_COEDIT_ADVANCED_SEPARATOR = "RIBBON_COEDIT_ADVANCED_SEPARATOR";
        public const string RIBBON_COEDIT_CREATE = "RIBBON_COEDIT_CREATE";
        public const string RIBBON_COEDIT_JOIN = "RIBBON_COEDIT_JOIN";
        public const string RIBBON_COEDIT_SPREADSHEET_IMPORT = "RIBBON_COEDIT_SPREADSHEET_IMPORT";
        public const string RIBBON_CO_EDIT_GROUP = "RIBBON_CO_EDIT_GROUP";
        public const string RIBBON_CT_SPREADSHEET_SPACE = "RIBBON_CT_SPREADSHEET_SPACE";
        /// <summary>
        /// RIBBON_EDIT2 and RIBBON_EDIT3 stand beside RIBBON_EDIT_GROUP as separate, distinct ids.
        /// </summary>
        public const string RIBBON_EDIT2 = "RIBBON_EDIT2";
        public const string RIBBON_EDIT3 = "RIBBON_EDIT3";
        public const string RIBBON_EDIT_GROUP = "RIBBON_EDIT_GROUP";
        public const string RIBBON_FILE_SPACE_EDIT_GROUP = "RIBBON_FILE_SPACE_EDIT_GROUP";
        public const string RIBBON_FORMS_GROUP = "RIBBON_FORMS_GROUP";
        public const string RIBBON_FORMS_SPREADSHEET_EXPOSE = "RIBBON_FORMS_SPREADSHEET_EXPOSE";
        public const string RIBBON_FORMS_SPREADSHEET_EXPOSE_FILLOUT = "RIBBON_FORMS_SPREADSHEET_EXPOSE_FILLOUT";
        public const string RIBBON_FORMS_SPREADSHEET_IMPORT = "RIBBON_FORMS_SPREADSHEET_IMPORT";
        public const string RIBBON_FORMS_SPREADSHEET_IMPORT_COMPOSITION = "RIBBON_FORMS_SPREADSHEET_IMPORT_COMPOSITION";
        public const string RIBBON_FORMS_SPREADSHEET_IMPORT_EDIT = "RIBBON_FORMS_SPREADSHEET_IMPORT_EDIT";
        public const string RIBBON_FORMS_SPREADSHEET_IMPORT_LOGIN = "RIBBON_FORMS_SPREADSHEET_IMPORT_LOGIN";
        public const string RIBBON_FORMS_SPREADSHEET_IMPORT_REPORT = "RIBBON_FORMS_SPREADSHEET_IMPORT_REPORT";
        public const string RIBBON_GROUP_ACTIONS = "RIBBON_GROUP_ACTIONS";
        public const string RIBBON_G_STATUS = "RIBBON_G_STATUS";
        /// <summary>
        /// RIBBON_G_STATUS and RIBBON_G_SWITCH are used as they stand; only their string values are
        /// shown.
        /// </summary>
        public const string RIBBON_G_SWITCH = "RIBBON_G_SWITCH";
        public const string RIBBON_HELP_ACTIONS = "RIBBON_HELP_ACTIONS";
        public const string RIBBON_HELP_MENU = "RIBBON_HELP_MENU";
        public const string RIBBON_HELP_TUTORIALS = "RIBBON_HELP_TUTORIALS";
        public const string RIBBON_HELP_WEB_DOCUMENTATION = "RIBBON_HELP_WEB_DOCUMENTATION";
        public const string RIBBON_MENU_COEDIT = "RIBBON_MENU_COEDIT";
        public const string RIBBON_MENU_COMPOSE = "RIBBON_MENU_COMPOSE";
        public const string RIBBON_MENU_EXPOSE = "RIBBON_MENU_EXPOSE";
        public const string RIBBON_MENU_FORMS = "RIBBON_MENU_FORMS";
        public const string RIBBON_MENU_OUTBOUND = "RIBBON_MENU_OUTBOUND";
        /// <summary>
        /// RIBBON_MENU_OUTBOUND_PF and RIBBON_OUTBOUND_PF below are different strings, so each
        /// matches only its own control.
        /// </summary>
        public const string RIBBON_MENU_OUTBOUND_FORMS_FILL_OUT = "RIBBON_MENU_OUTBOUND_FORMS_FILL_OUT";
        public const string RIBBON_MENU_OUTBOUND_PF = "RIBBON_MENU_OUTBOUND_PF";
        public const string RIBBON_MENU_SETTINGS = "RIBBON_MENU_SETTINGS";
        public const string RIBBON_MENU_SHARINGS_COEDIT = "RIBBON_MENU_SHARINGS_COEDIT";
        public const string RIBBON_MENU_SNAPSHOTS_IMPORT_EXPOSE = "RIBBON_MENU_SNAPSHOTS_IMPORT_EXPOSE";
        public const string RIBBON_MENU_STATUS = "RIBBON_MENU_STATUS";
        public const string RIBBON_MENU_VIEWS_IMPORT_EXPOSE = "RIBBON_MENU_VIEWS_IMPORT_EXPOSE";
        public const string RIBBON_MS_ABOUT = "RIBBON_MS_ABOUT";
        public const string RIBBON_MS_HIGHLIGHTED = "RIBBON_MS_HIGHLIGHTED";
        public const string RIBBON_MS_HISTORY_TEMPLATE_STATUS = "RIBBON_MS_HISTORY_TEMPLATE_STATUS";
        public const string RIBBON_MS_IMPORT = "RIBBON_MS_IMPORT";
        public const string RIBBON_MS_PLUGIN_CONSOLE = "RIBBON_MS_PLUGIN_CONSOLE";
        public const string RIBBON_MS_PROMO = "RIBBON_MS_PROMO";
        public const string RIBBON_MS_PUBLISH = "RIBBON_MS_PUBLISH";
        public const string RIBBON_MS_SERVICES = "RIBBON_MS_SERVICES";
        public const string RIBBON_MS_SETTINGS = "RIBBON_MS_SETTINGS";
        public const string RIBBON_MS_STOCK = "RIBBON_MS_STOCK";
        public const string RIBBON_MS_TSPACE = "RIBBON_MS_TSPACE";
        /// <summary>
        /// RIBBON_MS_VIEW_HISTORY and RIBBON_MS_HISTORY_TEMPLATE_STATUS are two distinct ids
        /// despite the shared word.
        /// </summary>
        public const string RIBBON_MS_VIEW_HISTORY = "RIBBON_MS_VIEW_HISTORY";
        public const string RIBBON_OUTBOUND_FF = "RIBBON_OUTBOUND_FF";
        public const string RIBBON_OUTBOUND_PF = "RIBBON_OUTBOUND_PF";
        public const string RIBBON_OUTBOUND_SNAPSHOT_SPREADSHEET_SERVER = "RIBBON_OUTBOUND_SNAPSHOT_SPREADSHEET_SERVER";
        public const string RIBBON_PROMO_GROUP = "RIBBON_PROMO_GROUP";
        public const string RIBBON_RECEIVE_ALL = "RIBBON_RECEIVE_ALL";
        public const string RIBBON_SELECT = "RIBBON_SELECT";
        /// <summary>
        /// RIBBON_SELECT, RIBBON_SELECT2 and RIBBON_SELECT3 are three separate ids, each matched
        /// exactly.
        /// </summary>
        public const string RIBBON_SELECT2 = "RIBBON_SELECT2";
        public const string RIBBON_SELECT3 = "RIBBON_SELECT3";
        public const string RIBBON_SEND_ALL = "RIBBON_SEND_ALL";
        public const string RIBBON_SEPARATOR_RECEIVE = "RIBBON_SEPARATOR_RECEIVE";
        public const string RIBBON_SEPARATOR_SELECT_COEDIT = "RIBBON_SEPARATOR_SELECT_COEDIT";
        public const string RIBBON_SEPARATOR_SELECT_FORMS = "RIBBON_SEPARATOR_SELECT_FORMS";
        public const string RIBBON_SEPARATOR_SELECT_SHARINGS = "RIBBON_SEPARATOR_SELECT_SHARINGS";
        public const string RIBBON_SEPARATOR_SELECT_VIEWS = "RIBBON_SEPARATOR_SELECT_VIEWS";
        public const string RIBBON_SEPARATOR_SEND = "RIBBON_SEPARATOR_SEND";
        public const string RIBBON_SEPARATOR_TAKE = "RIBBON_SEPARATOR_TAKE";
        public const string RIBBON_SHARINGS_ADVANCED_SEPARATOR = "RIBBON_SHARINGS_ADVANCED_SEPARATOR";
        public const string RIBBON_SHARINGS_GROUP = "RIBBON_SHARINGS_GROUP";
        public const string RIBBON_SHARING_SPREADSHEET_IMPORT = "RIBBON_SHARING_SPREADSHEET_IMPORT";
        public const string RIBBON_SHARING_SPREADSHEET_IMPORT_MANUAL = "RIBBON_SHARING_SPREADSHEET_IMPORT_MANUAL";
        /// <summary>
        /// RIBBON_SNAPSHOTS_GROUP and RIBBON_SNAPSHOT_GROUP differ by one letter but are different
        /// strings.
        /// </summary>
        public const string RIBBON_SNAPSHOTS_GROUP = "RIBBON_SNAPSHOTS_GROUP";
        public const string RIBBON_SNAPSHOT_GROUP = "RIBBON_SNAPSHOT_GROUP";
        public const string RIBBON_SNAPSHOT_IMPORT = "RIBBON_SNAPSHOT_IMPORT";
        public const string RIBBON_SNAPSHOT_IMPORT_MENU = "RIBBON_SNAPSHOT_IMPORT_MENU";
        /// <summary>
        /// RIBBON_SYNC_ALL, RIBBON_SEND_ALL and RIBBON_RECEIVE_ALL are separate ids.
        /// </summary>
        public const string RIBBON_SYNC_ALL = "RIBBON_SYNC_ALL";
        public const string RIBBON_TSPACE = "RIBBON_TSPACE";
        public const string RIBBON_UNLINK = "RIBBON_UNLINK";
        public const string RIBBON_UPDATE_TEMPLATE = "RIBBON_UPDATE_TEMPLATE";
        public const string RIBBON_VIEWS_CREATE = "RIBBON_VIEWS_CREATE";
        public const string RIBBON_VIEWS_GROUP = "RIBBON_VIEWS_GROUP";
        public const string RIBBON_VIEWS_SPREADSHEET_ADVANCED_SEPARATOR = "RIBBON_VIEWS_SPREADSHEET_ADVANCED_SEPARATOR";
        public const string RIBBON_VIEWS_SPREADSHEET_EXPOSE = "RIBBON_VIEWS_SPREADSHEET_EXPOSE";
        /// <summary>
        /// The RIBBON_VIEWS_SPREADSHEET_* ids share a prefix, but every value is unique.
        /// </summary>
        public const string RIBBON_VIEWS_SPREADSHEET_EXPOSE_SYNCHRONIZE = "RIBBON_VIEWS_SPREADSHEET_EXPOSE_SYNCHRONIZE";
        public const string RIBBON_VIEWS_SPREADSHEET_IMPORT = "RIBBON_VIEWS_SPREADSHEET_IMPORT";
        public const string RIBBON_VIEWS_SPREADSHEET_IMPORT_MANUAL = "RIBBON_VIEWS_SPREADSHEET_IMPORT_MANUAL";
        public const string RIBBON_VIEWS_SPREADSHEET_IMPORT_REFRESH = "RIBBON_VIEWS_SPREADSHEET_IMPORT_REFRESH";
        public const string RIBBON_VIEWS_SPREADSHEET_IMPORT_UPDATE = "RIBBON_VIEWS_SPREADSHEET_IMPORT_UPDATE";
        public const string RIBBON_WEB_CONSOLE = "RIBBON_WEB_CONSOLE";

        // Fragments of the dynamic-menu XML the add-in's GetContentSelect builds: a <menu> of
        // <button id=".." label=".." tag=".." onAction=".."/> items under <menuSeparator> headings.
        public const string SELECT_MENU_BODY_POINT_DESC = "\" label=\"";
        /// <summary>
        /// Each fragment closes the quote of the attribute before it and opens the next one. This
        /// END also closes the button element, so an id, label and tag must come before it.
        /// </summary>
        public const string SELECT_MENU_BODY_POINT_END = "\" onAction=\"OnSelectAction\"/>";
        /// <summary>
        /// Same text as SELECT_MENU_BODY_POINT_END, so choosing among the three END variants does
        /// not change the XML.
        /// </summary>
        public const string SELECT_MENU_BODY_POINT_END_FORMS = "\" onAction=\"OnSelectAction\"/>";
        public const string SELECT_MENU_BODY_POINT_END_VIEWS = "\" onAction=\"OnSelectAction\"/>";
        /// <summary>
        /// Opens the tag attribute, whose value follows before the closing fragment.
        /// </summary>
        public const string SELECT_MENU_BODY_POINT_LOCAL_KEY = "\" tag=\"";
        /// <summary>
        /// The button id prefixes select_, unlink_, ready_, template_, updates_ and uptodate_ keep
        /// the ids of different menu sections apart.
        /// </summary>
        public const string SELECT_MENU_BODY_START = "<button id=\"select_";
        /// <summary>
        /// The SEPARATOR, DESC_SEPARATOR and PREFIX texts go into label text, not into the XML
        /// structure.
        /// </summary>
        public const string SELECT_MENU_DESC_SEPARATOR = ": ";
        /// <summary>
        /// Closes the &lt;menu&gt; that SELECT_MENU_HEADER opens; separators and buttons go between
        /// them.
        /// </summary>
        public const string SELECT_MENU_FOOTER = "</menu>";
        /// <summary>
        /// Despite the FORMS name, this heading is titled "Shared objects" and pairs with the
        /// unlink_ buttons and OnUnlinkAction.
        /// </summary>
        public const string SELECT_MENU_FORMS = "<menuSeparator id=\"unlink_objects\" title=\"Shared objects\"/>";
        public const string SELECT_MENU_FORMS_BODY_POINT_END = "\" onAction=\"OnUnlinkAction\"/>";
        public const string SELECT_MENU_FORMS_BODY_START = "<button id=\"unlink_";
        /// <summary>
        /// The namespace is the Office 2009/07 customUI one that dynamic menu content uses.
        /// </summary>
        public const string SELECT_MENU_HEADER = "<menu xmlns=\"http://schemas.microsoft.com/office/2009/07/customui\">";
        public const string SELECT_MENU_PREFIX = "- ";
        /// <summary>
        /// Buttons under "Ready to send" call OnSendAction, not OnSelectAction.
        /// </summary>
        public const string SELECT_MENU_READY_BODY_POINT_END = "\" onAction=\"OnSendAction\"/>";
        public const string SELECT_MENU_READY_BODY_START = "<button id=\"ready_";
        public const string SELECT_MENU_READY_TO_SEND = "<menuSeparator id=\"ready_to_send\" title=\"Ready to send\"/>";
        /// <summary>
        /// The _PLURAL headings add a "(several objects)" line under their section.
        /// </summary>
        public const string SELECT_MENU_READY_TO_SEND_PLURAL = "<menuSeparator id=\"ready_to_send_plural\" title=\"(several objects)\"/>";
        public const string SELECT_MENU_SEPARATOR = " / ";
        public const string SELECT_MENU_SNAPSHOTS = "<menuSeparator id=\"select_snapshots\" title=\"Snapshots\"/>";
        public const string SELECT_MENU_SYNC_HEADER = "<menuSeparator id=\"sync_header\" title=\"Synchronize worksheet\"/>";
        public const string SELECT_MENU_TEMPLATES = "<menuSeparator id=\"templates\" title=\"Standalone views\"/>";
        /// <summary>
        /// Template buttons call OnUpdateTemplateAction under the "Standalone views" heading.
        /// </summary>
        public const string SELECT_MENU_TEMPLATE_BODY_POINT_END = "\" onAction=\"OnUpdateTemplateAction\"/>";
        public const string SELECT_MENU_TEMPLATE_BODY_START = "<button id=\"template_";
        public const string SELECT_MENU_UPDATES = "<menuSeparator id=\"updates\" title=\"Updates available\"/>";
        /// <summary>
        /// Buttons under "Updates available" call OnReceiveAction.
        /// </summary>
        public const string SELECT_MENU_UPDATES_BODY_POINT_END = "\" onAction=\"OnReceiveAction\"/>";
        public const string SELECT_MENU_UPDATES_BODY_START = "<button id=\"updates_";
        public const string SELECT_MENU_UP_TO_DATE = "<menuSeparator id=\"up_to_date\" title=\"Up to date\"/>";
        /// <summary>
        /// Buttons under "Up to date" call OnTakePermissionAction.
        /// </summary>
        public const string SELECT_MENU_UP_TO_DATE_BODY_POINT_END = "\" onAction=\"OnTakePermissionAction\"/>";
        public const string SELECT_MENU_UP_TO_DATE_BODY_START = "<button id=\"uptodate_";
        public const string SELECT_MENU_UP_TO_DATE_PLURAL = "<menuSeparator id=\"up_to_date_plural\" title=\"(several objects)\"/>";
        public const string SELECT_MENU_VIEWS = "<menuSeparator id=\"select_views\" title=\"Views\"/>";
        /// <summary>
        /// The constant name says VIEWS_ADVANCED, but the separator id is select_forms and the
        /// title is "Forms".
        /// </summary>
        public const string SELECT_MENU_VIEWS_ADVANCED = "<menuSeparator id=\"select_forms\" title=\"Forms\"/>";

        // Placeholders shown in the select menus for a chart name that is missing or unreadable.
        public const string NA = "n/a";
        /// <summary>
        /// NA covers a chart name that is missing, and NA_ERROR one that could not be read.
        /// </summary>
        public const string NA_ERROR = "unreadable";

        // Image resources of the ribbon status button: synced, update available, error, disconnected.
        public const string IMAGE_NAME_ENABLED = "history_synced";
        /// <summary>
        /// Each name must match an image resource exactly for the status button to find it.
        /// </summary>
        public const string IMAGE_NAME_UPGRADE = "history_update";
        public const string IMAGE_NAME_ERROR = "history_error";
        public const string IMAGE_NAME_DISABLED = "disconnected";
    }
}
