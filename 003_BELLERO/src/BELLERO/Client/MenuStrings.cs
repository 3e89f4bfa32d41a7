/*
 * Supplies fixed English texts as static read-only properties. Each getter returns a literal and
 * depends on no state, so every call yields the same string and no setup or call order is needed.
 * Most controls have a set of properties sharing a stem and differing in suffix, matching the
 * ribbon's label, screentip, supertip and description attributes. Many sets repeat one text across
 * two suffixes. Every literal is separate, so rewording a command means editing each property that
 * carries that text, or the texts drift apart.
 */
using System;

namespace BELLERO.Client
{
    /// <summary>
    /// Texts of the ribbon and of the cell context menu: labels, screentips, supertips and
    /// descriptions, read by the get* ribbon callbacks of Addin.
    /// </summary>
    public static class MenuStrings
    {
        /// <summary>
        /// About has a label, a screentip and a supertip. The label and screentip return the same
        /// word, as in many sets below, so renaming a command means changing both.
        /// </summary>
        public static string RIBBON_ABOUT_LABEL { get { return "About"; } }
        public static string RIBBON_ABOUT_SCREENTIP { get { return "About"; } }
        public static string RIBBON_ABOUT_SUPERTIP { get { return "Show information about the add-in."; } }
        /// <summary>
        /// Title text for co-editing. It has the same wording as RIBBON_MENU_COEDIT_LABEL and
        /// RIBBON_MENU_COEDIT_SCREENTIP, but all three are separate literals and must be edited one
        /// by one.
        /// </summary>
        public static string RIBBON_COEDIT_ADVANCED_TITLE { get { return "Co-edit"; } }
        /// <summary>
        /// For create co-edit, DESCRIPTION and SUPERTIP return the identical sentence, and LABEL
        /// and SCREENTIP the identical caption. Keep each pair in step when rewording.
        /// </summary>
        public static string RIBBON_COEDIT_CREATE_DESCRIPTION { get { return "Share the selected range so that other users can edit it with you."; } }
        public static string RIBBON_COEDIT_CREATE_LABEL { get { return "Create co-edit"; } }
        public static string RIBBON_COEDIT_CREATE_SCREENTIP { get { return "Create co-edit"; } }
        public static string RIBBON_COEDIT_CREATE_SUPERTIP { get { return "Share the selected range so that other users can edit it with you."; } }
        /// <summary>
        /// Join co-edit mirrors create: one sentence for description and supertip, and one caption
        /// for label and screentip.
        /// </summary>
        public static string RIBBON_COEDIT_JOIN_DESCRIPTION { get { return "Join a range that another user shares for co-editing."; } }
        public static string RIBBON_COEDIT_JOIN_LABEL { get { return "Join co-edit"; } }
        public static string RIBBON_COEDIT_JOIN_SCREENTIP { get { return "Join co-edit"; } }
        public static string RIBBON_COEDIT_JOIN_SUPERTIP { get { return "Join a range that another user shares for co-editing."; } }
        /// <summary>
        /// Composition has a label, a screentip and a supertip but no DESCRIPTION property. Its
        /// supertip speaks of forms the user received.
        /// </summary>
        public static string RIBBON_COMPOSITION_LABEL { get { return "Composition"; } }
        public static string RIBBON_COMPOSITION_SCREENTIP { get { return "Composition"; } }
        public static string RIBBON_COMPOSITION_SUPERTIP { get { return "Compose a report from the forms you received."; } }
        /// <summary>
        /// Returns the same caption as RIBBON_VIEWS_CONNECT_LABEL and has no screentip or supertip
        /// of its own.
        /// </summary>
        public static string RIBBON_CONNECT_LABEL { get { return "Connect"; } }
        /// <summary>
        /// The web console has its tips here, while its caption is WEB_CONSOLE near the end, which
        /// returns the same text as this screentip.
        /// </summary>
        public static string RIBBON_CONSOLE_SCREENTIP { get { return "Web console"; } }
        public static string RIBBON_CONSOLE_SUPERTIP { get { return "Open the web console in your browser."; } }
        /// <summary>
        /// EDIT2 and EDIT3 return identical screentip and supertip texts, so only their names tell
        /// them apart. The plain edit caption is RIBBON_EDIT_LABEL below.
        /// </summary>
        public static string RIBBON_EDIT2_SCREENTIP { get { return "Edit"; } }
        public static string RIBBON_EDIT2_SUPERTIP { get { return "Manage the shared objects of this workbook."; } }
        public static string RIBBON_EDIT3_SCREENTIP { get { return "Edit"; } }
        public static string RIBBON_EDIT3_SUPERTIP { get { return "Manage the shared objects of this workbook."; } }
        /// <summary>
        /// The FF and PF tip pairs differ only in the kind of form they name: forms filled out
        /// versus forms prepared.
        /// </summary>
        public static string RIBBON_EDIT_FF_SCREENTIP { get { return "Edit filled-out forms"; } }
        public static string RIBBON_EDIT_FF_SUPERTIP { get { return "Manage the forms you filled out."; } }
        public static string RIBBON_EDIT_LABEL { get { return "Edit"; } }
        public static string RIBBON_EDIT_PF_SCREENTIP { get { return "Edit prepared forms"; } }
        public static string RIBBON_EDIT_PF_SUPERTIP { get { return "Manage the forms you prepared."; } }
        /// <summary>
        /// Manual expose has its tips here and its caption in RIBBON_MANUAL_EXPOSE_LABEL, whose
        /// text matches this screentip.
        /// </summary>
        public static string RIBBON_EXPOSE_SCREENTIP { get { return "Manual expose"; } }
        public static string RIBBON_EXPOSE_SUPERTIP { get { return "Expose the selected range to other users."; } }
        /// <summary>
        /// LABEL and LABEL2 both return Fill out, as do RIBBON_FORMS_FILLOUT_LABEL and its
        /// screentip. This set's supertip also matches RIBBON_FORMS_FILLOUT_SUPERTIP and
        /// DESCRIPTION word for word.
        /// </summary>
        public static string RIBBON_FILL_OUT_LABEL { get { return "Fill out"; } }
        public static string RIBBON_FILL_OUT_LABEL2 { get { return "Fill out"; } }
        public static string RIBBON_FILL_OUT_SCREENTIP { get { return "Fill out"; } }
        public static string RIBBON_FILL_OUT_SUPERTIP { get { return "Fill out a form you received."; } }
        public static string RIBBON_FORMS_FILLOUT_DESCRIPTION { get { return "Fill out a form you received."; } }
        public static string RIBBON_FORMS_FILLOUT_LABEL { get { return "Fill out"; } }
        public static string RIBBON_FORMS_FILLOUT_SCREENTIP { get { return "Fill out"; } }
        public static string RIBBON_FORMS_FILLOUT_SUPERTIP { get { return "Fill out a form you received."; } }
        /// <summary>
        /// Prepare, like Fill out and Report, repeats one sentence across DESCRIPTION and SUPERTIP
        /// and one word across LABEL and SCREENTIP.
        /// </summary>
        public static string RIBBON_FORMS_PREPARE_DESCRIPTION { get { return "Prepare a form from the selected range and send it to recipients."; } }
        public static string RIBBON_FORMS_PREPARE_LABEL { get { return "Prepare"; } }
        public static string RIBBON_FORMS_PREPARE_SCREENTIP { get { return "Prepare"; } }
        public static string RIBBON_FORMS_PREPARE_SUPERTIP { get { return "Prepare a form from the selected range and send it to recipients."; } }
        public static string RIBBON_FORMS_REPORT_DESCRIPTION { get { return "Collect the filled-out copies of your forms."; } }
        public static string RIBBON_FORMS_REPORT_LABEL { get { return "Report"; } }
        public static string RIBBON_FORMS_REPORT_SCREENTIP { get { return "Report"; } }
        public static string RIBBON_FORMS_REPORT_SUPERTIP { get { return "Collect the filled-out copies of your forms."; } }
        /// <summary>
        /// Group captions without tips. RIBBON_GROUP_EDIT_LABEL returns the same word as
        /// RIBBON_EDIT_LABEL and RIBBON_EDIT2_SCREENTIP.
        /// </summary>
        public static string RIBBON_GROUP_ACTIONS_LABEL { get { return "Actions"; } }
        public static string RIBBON_GROUP_EDIT_LABEL { get { return "Edit"; } }
        /// <summary>
        /// Unlike most captions here, the help menu's caption property has no LABEL suffix. Its
        /// screentip repeats that caption.
        /// </summary>
        public static string RIBBON_HELP_MENU { get { return "Help"; } }
        public static string RIBBON_HELP_MENU_SCREENTIP { get { return "Help"; } }
        public static string RIBBON_HELP_MENU_SUPERTIP { get { return "Tutorials and documentation."; } }
        /// <summary>
        /// Hide highlights and Highlight form a pair of opposite captions. The highlight
        /// description and supertip return the same sentence, both about the active sheet.
        /// </summary>
        public static string RIBBON_HIDE_HIGHLIGHT { get { return "Hide highlights"; } }
        public static string RIBBON_HIGHLIGHT { get { return "Highlight"; } }
        public static string RIBBON_HIGHLIGHT_DESCRIPTION { get { return "Highlight the shared ranges of the active sheet."; } }
        public static string RIBBON_HIGHLIGHT_SCREENTIP { get { return "Highlight"; } }
        public static string RIBBON_HIGHLIGHT_SUPERTIP { get { return "Highlight the shared ranges of the active sheet."; } }
        /// <summary>
        /// Besides the plain caption, History has three variant captions whose texts name a sync
        /// error, a synced state and available updates. The set defines a single screentip and a
        /// single supertip.
        /// </summary>
        public static string RIBBON_HISTORY_LABEL { get { return "History"; } }
        public static string RIBBON_HISTORY_LABEL_ERROR { get { return "Sync error"; } }
        public static string RIBBON_HISTORY_LABEL_SYNCED { get { return "Synced"; } }
        public static string RIBBON_HISTORY_LABEL_UPDATE { get { return "Updates available"; } }
        public static string RIBBON_HISTORY_SCREENTIP { get { return "History"; } }
        public static string RIBBON_HISTORY_SUPERTIP { get { return "Show or hide the history of the shared objects."; } }
        /// <summary>
        /// Import has a caption, a screentip with the same word, and a supertip, but no
        /// DESCRIPTION.
        /// </summary>
        public static string RIBBON_IMPORT_LABEL { get { return "Import"; } }
        public static string RIBBON_IMPORT_SCREENTIP { get { return "Import"; } }
        public static string RIBBON_IMPORT_SUPERTIP { get { return "Import an object shared with you."; } }
        /// <summary>
        /// Has no tips of its own. The template-update tips are RIBBON_UPDATE_TEMPLATE_SCREENTIP
        /// and RIBBON_UPDATE_TEMPLATE_SUPERTIP near the end, with a screentip worded differently
        /// from this caption.
        /// </summary>
        public static string RIBBON_MANUAL_EXPOSE_LABEL { get { return "Manual expose"; } }
        public static string RIBBON_MANUAL_TEMPLATE_UPDATE { get { return "Manual template update"; } }
        /// <summary>
        /// The five menus COEDIT, FORMS, SHARINGS, SNAPSHOTS and VIEWS each get a LABEL, SCREENTIP
        /// and SUPERTIP, with the label equal to the screentip. Each supertip lists the actions the
        /// menu's name covers.
        /// </summary>
        public static string RIBBON_MENU_COEDIT_LABEL { get { return "Co-edit"; } }
        public static string RIBBON_MENU_COEDIT_SCREENTIP { get { return "Co-edit"; } }
        public static string RIBBON_MENU_COEDIT_SUPERTIP { get { return "Create or join a co-edited range."; } }
        public static string RIBBON_MENU_FORMS_LABEL { get { return "Forms"; } }
        public static string RIBBON_MENU_FORMS_SCREENTIP { get { return "Forms"; } }
        public static string RIBBON_MENU_FORMS_SUPERTIP { get { return "Prepare, fill out and report forms."; } }
        public static string RIBBON_MENU_SHARINGS_LABEL { get { return "Sharings"; } }
        public static string RIBBON_MENU_SHARINGS_SCREENTIP { get { return "Sharings"; } }
        public static string RIBBON_MENU_SHARINGS_SUPERTIP { get { return "Create or join a sharing."; } }
        public static string RIBBON_MENU_SNAPSHOTS_LABEL { get { return "Snapshots"; } }
        public static string RIBBON_MENU_SNAPSHOTS_SCREENTIP { get { return "Snapshots"; } }
        public static string RIBBON_MENU_SNAPSHOTS_SUPERTIP { get { return "Send or receive snapshots of ranges."; } }
        public static string RIBBON_MENU_VIEWS_LABEL { get { return "Views"; } }
        public static string RIBBON_MENU_VIEWS_SCREENTIP { get { return "Views"; } }
        public static string RIBBON_MENU_VIEWS_SUPERTIP { get { return "Expose, connect or sync views."; } }
        /// <summary>
        /// Returns Forms, the same text as RIBBON_MENU_FORMS_LABEL and
        /// RIBBON_SEPARATOR_SELECT_FORMS. These captions match only while each literal is kept
        /// equal.
        /// </summary>
        public static string RIBBON_OUTBOUND_LABEL { get { return "Forms"; } }
        /// <summary>
        /// Preferences follows the caption, screentip and supertip pattern. The supertip lists
        /// server, proxy, user and language settings.
        /// </summary>
        public static string RIBBON_PREFERENCES_LABEL { get { return "Preferences"; } }
        public static string RIBBON_PREFERENCES_SCREENTIP { get { return "Preferences"; } }
        public static string RIBBON_PREFERENCES_SUPERTIP { get { return "Change the server, proxy, user and language settings."; } }
        /// <summary>
        /// Unlike RIBBON_FILL_OUT_LABEL2, this LABEL2 has no plain LABEL companion with the same
        /// stem. Its text, Prepare form, differs from RIBBON_FORMS_PREPARE_LABEL.
        /// </summary>
        public static string RIBBON_PREPARE_FORM_LABEL2 { get { return "Prepare form"; } }
        /// <summary>
        /// Publish view repeats one sentence in DESCRIPTION and SUPERTIP and names both a range and
        /// a chart as what it publishes.
        /// </summary>
        public static string RIBBON_PUBLISH_VIEW_DESCRIPTION { get { return "Publish the selected range or chart as a public view."; } }
        public static string RIBBON_PUBLISH_VIEW_LABEL { get { return "Publish view"; } }
        public static string RIBBON_PUBLISH_VIEW_SCREENTIP { get { return "Publish view"; } }
        public static string RIBBON_PUBLISH_VIEW_SUPERTIP { get { return "Publish the selected range or chart as a public view."; } }
        /// <summary>
        /// Returns the same text as RIBBON_SELECT3_SCREENTIP. RIBBON_SEND_ALL and RIBBON_SYNC_ALL
        /// follow the same caption pattern without tips.
        /// </summary>
        public static string RIBBON_RECEIVE_ALL { get { return "Receive all"; } }
        /// <summary>
        /// Receive has caption, screentip and supertip, and speaks of one object's latest version,
        /// unlike the receive-all texts.
        /// </summary>
        public static string RIBBON_RECEIVE_LABEL { get { return "Receive"; } }
        public static string RIBBON_RECEIVE_SCREENTIP { get { return "Receive"; } }
        public static string RIBBON_RECEIVE_SUPERTIP { get { return "Receive the latest version of an object."; } }
        /// <summary>
        /// Refresh repeats one word in label and screentip. Its supertip limits the action to the
        /// active sheet.
        /// </summary>
        public static string RIBBON_REFRESH_IMPORT_LABEL { get { return "Refresh"; } }
        public static string RIBBON_REFRESH_IMPORT_SCREENTIP { get { return "Refresh"; } }
        public static string RIBBON_REFRESH_IMPORT_SUPERTIP { get { return "Refresh the shared objects of the active sheet."; } }
        /// <summary>
        /// SELECT2 has only a supertip, and SELECT3 a screentip and a supertip. The select caption
        /// and screentip are RIBBON_SELECT_LABEL and RIBBON_SELECT_SCREENTIP just below.
        /// </summary>
        public static string RIBBON_SELECT2_SUPERTIP { get { return "Select the range of a shared object."; } }
        public static string RIBBON_SELECT3_SCREENTIP { get { return "Receive all"; } }
        public static string RIBBON_SELECT3_SUPERTIP { get { return "Receive the pending updates of all received objects."; } }
        public static string RIBBON_SELECT_LABEL { get { return "Select"; } }
        public static string RIBBON_SELECT_SCREENTIP { get { return "Select"; } }
        public static string RIBBON_SEND_ALL { get { return "Send all"; } }
        /// <summary>
        /// Send has caption, screentip and supertip. The supertip speaks of the selected object and
        /// its recipients.
        /// </summary>
        public static string RIBBON_SEND_LABEL { get { return "Send"; } }
        public static string RIBBON_SEND_SCREENTIP { get { return "Send"; } }
        public static string RIBBON_SEND_SUPERTIP { get { return "Send the selected object to its recipients."; } }
        /// <summary>
        /// Separator titles. Three group items by kind (forms, sharings, views), and three by state
        /// (updates to receive, ready to send, up to date).
        /// </summary>
        public static string RIBBON_SEPARATOR_RECEIVE { get { return "Updates"; } }
        public static string RIBBON_SEPARATOR_SELECT_FORMS { get { return "Forms"; } }
        public static string RIBBON_SEPARATOR_SELECT_SHARINGS { get { return "Sharings"; } }
        public static string RIBBON_SEPARATOR_SELECT_VIEWS { get { return "Views"; } }
        public static string RIBBON_SEPARATOR_SEND { get { return "Ready to send"; } }
        public static string RIBBON_SEPARATOR_TAKE { get { return "Up to date"; } }
        /// <summary>
        /// Two standalone captions with no screentip, supertip or description.
        /// </summary>
        public static string RIBBON_SERVICES_LABEL { get { return "Services"; } }
        public static string RIBBON_SETTINGS_LABEL { get { return "Settings"; } }
        /// <summary>
        /// Create sharing repeats one sentence in description and supertip, and one caption in
        /// label and screentip.
        /// </summary>
        public static string RIBBON_SHARINGS_CREATE_DESCRIPTION { get { return "Share the selected range with other users."; } }
        public static string RIBBON_SHARINGS_CREATE_LABEL { get { return "Create sharing"; } }
        public static string RIBBON_SHARINGS_CREATE_SCREENTIP { get { return "Create sharing"; } }
        public static string RIBBON_SHARINGS_CREATE_SUPERTIP { get { return "Share the selected range with other users."; } }
        /// <summary>
        /// Join sharing follows the same doubled pattern as create sharing and the co-edit sets.
        /// </summary>
        public static string RIBBON_SHARINGS_JOIN_DESCRIPTION { get { return "Join a range that another user shares."; } }
        public static string RIBBON_SHARINGS_JOIN_LABEL { get { return "Join sharing"; } }
        public static string RIBBON_SHARINGS_JOIN_SCREENTIP { get { return "Join sharing"; } }
        public static string RIBBON_SHARINGS_JOIN_SUPERTIP { get { return "Join a range that another user shares."; } }
        /// <summary>
        /// Returns the singular Sharing, while the menu and separator texts use the plural
        /// Sharings.
        /// </summary>
        public static string RIBBON_SHARING_ADVANCED_TITLE { get { return "Sharing"; } }
        /// <summary>
        /// Sign in is a caption with no tips.
        /// </summary>
        public static string RIBBON_SIGN_IN_LABEL { get { return "Sign in"; } }
        /// <summary>
        /// Snapshot receive repeats one sentence in description and supertip, naming the selected
        /// cells as the target.
        /// </summary>
        public static string RIBBON_SNAPSHOTS_RECEIVE_DESCRIPTION { get { return "Receive a snapshot someone sent you into the selected cells."; } }
        public static string RIBBON_SNAPSHOTS_RECEIVE_LABEL { get { return "Receive"; } }
        public static string RIBBON_SNAPSHOTS_RECEIVE_SCREENTIP { get { return "Receive"; } }
        public static string RIBBON_SNAPSHOTS_RECEIVE_SUPERTIP { get { return "Receive a snapshot someone sent you into the selected cells."; } }
        /// <summary>
        /// Snapshot send mirrors receive, naming the selected range and recipients.
        /// </summary>
        public static string RIBBON_SNAPSHOTS_SEND_DESCRIPTION { get { return "Send a snapshot of the selected range to recipients."; } }
        public static string RIBBON_SNAPSHOTS_SEND_LABEL { get { return "Send"; } }
        public static string RIBBON_SNAPSHOTS_SEND_SCREENTIP { get { return "Send"; } }
        public static string RIBBON_SNAPSHOTS_SEND_SUPERTIP { get { return "Send a snapshot of the selected range to recipients."; } }
        /// <summary>
        /// Returns the same text as RIBBON_MENU_SNAPSHOTS_LABEL.
        /// </summary>
        public static string RIBBON_SNAPSHOT_LABEL { get { return "Snapshots"; } }
        /// <summary>
        /// Status texts: the connected and unauthorized states have a screentip only, while
        /// disconnected also has a supertip. RIBBON_STATUS_LABEL is the one caption of the set.
        /// </summary>
        public static string RIBBON_STATUS_CONNECTED_SCREENTIP { get { return "Connected"; } }
        public static string RIBBON_STATUS_DISCONNECTED_SCREENTIP { get { return "Disconnected"; } }
        public static string RIBBON_STATUS_DISCONNECTED_SUPERTIP { get { return "The add-in is not connected to the server."; } }
        public static string RIBBON_STATUS_LABEL { get { return "Status"; } }
        public static string RIBBON_STATUS_UNAUTHORIZED_SCREENTIP { get { return "Not signed in"; } }
        /// <summary>
        /// Stock quotes is a caption with no tips.
        /// </summary>
        public static string RIBBON_STOCK_LABEL { get { return "Stock quotes"; } }
        /// <summary>
        /// Switch off and Switch on are opposite captions, and the toggle set supplies the tips.
        /// The toggle supertip speaks of turning the add-in on or off.
        /// </summary>
        public static string RIBBON_SWITCH_OFF_LABEL { get { return "Switch off"; } }
        public static string RIBBON_SWITCH_ON_LABEL { get { return "Switch on"; } }
        public static string RIBBON_SYNCHRONIZE_WORKSHEET_LABEL { get { return "Synchronize worksheet"; } }
        public static string RIBBON_SYNC_ALL { get { return "Sync all"; } }
        public static string RIBBON_TIPS_LABEL { get { return "Tips"; } }
        public static string RIBBON_TOGGLE_SCREENTIP { get { return "Switch"; } }
        public static string RIBBON_TOGGLE_SUPERTIP { get { return "Turn the add-in on or off for this Excel."; } }
        /// <summary>
        /// A caption returned as the literal shown, with no tips.
        /// </summary>
        public static string RIBBON_TSPACE_LABEL { get { return "TSpace"; } }
        /// <summary>
        /// Tutorials repeats one word in caption and screentip, and one sentence in description and
        /// supertip.
        /// </summary>
        public static string RIBBON_TUTORIAL { get { return "Tutorials"; } }
        public static string RIBBON_TUTORIAL_DESCRIPTION { get { return "Open a tutorial workbook."; } }
        public static string RIBBON_TUTORIAL_SCREENTIP { get { return "Tutorials"; } }
        public static string RIBBON_TUTORIAL_SUPERTIP { get { return "Open a tutorial workbook."; } }
        /// <summary>
        /// Unlink is a caption with no tips.
        /// </summary>
        public static string RIBBON_UNLINK { get { return "Unlink"; } }
        /// <summary>
        /// Update repeats one word in label and screentip. Its supertip limits the send to the
        /// active sheet.
        /// </summary>
        public static string RIBBON_UPDATE_EXPOSE_LABEL { get { return "Update"; } }
        public static string RIBBON_UPDATE_EXPOSE_SCREENTIP { get { return "Update"; } }
        public static string RIBBON_UPDATE_EXPOSE_SUPERTIP { get { return "Send your changes to the shared objects of the active sheet."; } }
        public static string RIBBON_UPDATE_TEMPLATE_SCREENTIP { get { return "Update template"; } }
        public static string RIBBON_UPDATE_TEMPLATE_SUPERTIP { get { return "Send the template of a standalone view again."; } }
        /// <summary>
        /// Title of the advanced part of the views menu, with no tips.
        /// </summary>
        public static string RIBBON_VIEWS_ADVANCED_SEPARATOR_TITLE { get { return "Advanced"; } }
        /// <summary>
        /// Connect, Expose and Sync each repeat one sentence in DESCRIPTION and SUPERTIP and one
        /// word in LABEL and SCREENTIP.
        /// </summary>
        public static string RIBBON_VIEWS_CONNECT_DESCRIPTION { get { return "Connect to a view another user exposed."; } }
        public static string RIBBON_VIEWS_CONNECT_LABEL { get { return "Connect"; } }
        public static string RIBBON_VIEWS_CONNECT_SCREENTIP { get { return "Connect"; } }
        public static string RIBBON_VIEWS_CONNECT_SUPERTIP { get { return "Connect to a view another user exposed."; } }
        public static string RIBBON_VIEWS_EXPOSE_DESCRIPTION { get { return "Expose the selected range as a live view with automatic updates."; } }
        public static string RIBBON_VIEWS_EXPOSE_LABEL { get { return "Expose"; } }
        public static string RIBBON_VIEWS_EXPOSE_SCREENTIP { get { return "Expose"; } }
        public static string RIBBON_VIEWS_EXPOSE_SUPERTIP { get { return "Expose the selected range as a live view with automatic updates."; } }
        public static string RIBBON_VIEWS_SYNC_DESCRIPTION { get { return "Synchronize your views."; } }
        public static string RIBBON_VIEWS_SYNC_LABEL { get { return "Sync"; } }
        public static string RIBBON_VIEWS_SYNC_SCREENTIP { get { return "Sync"; } }
        public static string RIBBON_VIEWS_SYNC_SUPERTIP { get { return "Synchronize your views."; } }
        /// <summary>
        /// Documentation repeats its caption as the screentip and one sentence as description and
        /// supertip.
        /// </summary>
        public static string RIBBON_WEB_DOCUMENTATION { get { return "Documentation"; } }
        public static string RIBBON_WEB_DOCUMENTATION_DESCRIPTION { get { return "Open the online documentation."; } }
        public static string RIBBON_WEB_DOCUMENTATION_SCREENTIP { get { return "Documentation"; } }
        public static string RIBBON_WEB_DOCUMENTATION_SUPERTIP { get { return "Open the online documentation."; } }
        /// <summary>
        /// SPREADSHEETSPACE and SPREADSHEETSPACE_2013 hold the same name, one in mixed case and one
        /// in upper case. The mixed-case text equals Globals.tagPrefix without its trailing dot.
        /// </summary>
        public static string SPREADSHEETSPACE { get { return "SpreadSheetSpace"; } }
        public static string SPREADSHEETSPACE_2013 { get { return "SPREADSHEETSPACE"; } }
        /// <summary>
        /// Caption of the web console, the same text as RIBBON_CONSOLE_SCREENTIP.
        /// </summary>
        public static string WEB_CONSOLE { get { return "Web console"; } }
    }
}
