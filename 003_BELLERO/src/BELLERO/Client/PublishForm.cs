/*
 * Publishes the current Excel selection as a private view for the configured user. On OK, the form
 * validates its input and works out what the active workbook has selected: an embedded chart, a
 * single-area cell range, or a chart sheet. It passes that, with the description and comment text,
 * to BackgroundSync.PublishView. A progress bar and wait cursor cover the whole attempt and are
 * reset in a finally block. After a successful publish a message box is shown, and its result can
 * trigger an automatic login to the new view. The two link labels open pages on the configured
 * default server.
 */
namespace BELLERO.Client
{
    using BELLERO.Client.Common;
    using SheetExport;
    using System;
    using System.Windows.Forms;
    using NetOffice.ExcelApi;
    using NetOffice.ExcelApi.Enums;
    
    
    public partial class PublishForm : System.Windows.Forms.Form
    {
        
        public PublishForm()
        {
            // The controls, the OK click handler and the link handlers are only created and wired
            // inside InitializeComponent, so it must run before the form is shown.
            this.InitializeComponent();
        }
        
        /// <summary>
        /// There are three nested layers. The inner catch logs, reports the error against this form
        /// and closes it. The finally closes the progress bar and restores the cursor. The outer
        /// catch only logs failures thrown by that finally or by the error handling itself.
        /// </summary>
        private void OkButton_Click(object sender, System.EventArgs e)
        {
            try
            {
                try
                {
                    try
                    {
                        Logger.Debug("Publish");
                        // The progress bar appears before validation, so it is shown briefly even
                        // when validation fails; the finally closes it either way.
                        ProgressBarHandler.DisplayProgressBar(Strings.PROGRESSBAR_WAIT, Strings.PROGRESSBAR_CREATING_VIEW);
                        Core.application.Cursor = XlMousePointer.xlWait;
                        // When validation fails nothing is published and the form stays open,
                        // because Close is only reached inside this branch or in the catch.
                        if (RibbonCommands.ValidatePublishForm(this, sender, e))
                        {
                            UserObj user = new UserObj(Configurator.config.id, Configurator.config.email == null ? Configurator.config.email : Configurator.config.email.ToLower(), Configurator.config.user_name);
                            Range range = null;
                            ChartObject chartObj = null;
                            Chart chartSheet = null;
                            Range cellsRange = null;
                            NetOffice.ExcelApi.Workbook wb = Core.application.ActiveWorkbook;
                            // Without an active workbook a bare exception is thrown, which the
                            // inner catch reports before closing the form.
                            if ((wb == null))
                            {
                                Logger.Error("Error Publishing View");
                                throw new System.Exception();
                            }
                            Worksheet wsheet = null;
                            Chart chartWB = null;
                            if ((wb.ActiveSheet is Worksheet))
                            {
                                wsheet = ((Worksheet)(wb.ActiveSheet));
                                // Any chart-related selection is resolved to its containing
                                // ChartObject, and range stays null, so a chart is published
                                // rather than cells.
                                if ((((_Worksheet)(wsheet)).Application.Selection is ChartObject) 
                                            || (((_Worksheet)(wsheet)).Application.Selection is Chart) 
                                            || (((_Worksheet)(wsheet)).Application.Selection is ChartArea) 
                                            || (((_Worksheet)(wsheet)).Application.Selection is PlotArea) 
                                            || (((_Worksheet)(wsheet)).Application.Selection is ChartTitle))
                                {
                                    if ((((_Worksheet)(wsheet)).Application.Selection is ChartObject))
                                    {
                                        chartObj = ((ChartObject)(((_Worksheet)(wsheet)).Application.Selection));
                                    }
                                    else
                                    {
                                        if ((((_Worksheet)(wsheet)).Application.Selection is PlotArea))
                                        {
                                            chartWB = ((Chart)(((PlotArea)(((_Worksheet)(wsheet)).Application.Selection)).Parent));
                                        }
                                        else if ((((_Worksheet)(wsheet)).Application.Selection is ChartArea))
                                        {
                                            chartWB = ((Chart)(((ChartArea)(((_Worksheet)(wsheet)).Application.Selection)).Parent));
                                        }
                                        else if ((((_Worksheet)(wsheet)).Application.Selection is ChartTitle))
                                        {
                                            chartWB = ((Chart)(((ChartTitle)(((_Worksheet)(wsheet)).Application.Selection)).Parent));
                                        }
                                        else if ((((_Worksheet)(wsheet)).Application.Selection is Chart))
                                        {
                                            chartWB = ((Chart)(((_Worksheet)(wsheet)).Application.Selection));
                                        }
                                        // For a plot area, chart area, title or chart, the
                                        // selection leads to a Chart, and that chart's Parent is
                                        // cast to the ChartObject embedding it in the worksheet.
                                        chartObj = ((ChartObject)(((_Chart)(chartWB)).Parent));
                                    }
                                    chartSheet = null;
                                    range = null;
                                }
                                else
                                {
                                    // A selected rectangle shape is rejected with the
                                    // partial-range error before any cast to Range is attempted.
                                    if ((((_Worksheet)(wsheet)).Application.Selection is Rectangle))
                                    {
                                        Rectangle rectLiteral = ((Rectangle)(((_Worksheet)(wsheet)).Application.Selection));
                                        Logger.Error("Partial Range Error");
                                        throw new LanlerioException(Strings.PARTIAL_RANGE_ERROR);
                                    }
                                    // Only a single contiguous area is kept. With A1:B2 and D4:D5
                                    // both selected, Areas.Count is 2 and range stays null.
                                    Range range1 = ((Range)(((_Worksheet)(wsheet)).Application.Selection));
                                    if ((range1.Areas.Count == 1))
                                    {
                                        range = range1;
                                    }
                                }
                            }
                            else
                            {
                                // On a chart sheet only chartSheet is set; range and chartObj
                                // remain null.
                                if ((wb.ActiveSheet is Chart))
                                {
                                    chartSheet = ((Chart)(wb.ActiveSheet));
                                }
                            }
                            // cellsRange always receives the same value as range, so both
                            // parameters of PublishView carry the same selection.
                            cellsRange = range;
                            BELLEROObj newSheet;
                            // The view is published as ObjType.User with ViewState.PRIVATE, and
                            // the created object comes back through newSheet.
                            int ret = BackgroundSync.PublishView(ObjType.User, user, null, this.descriptionTextBox.Text, range, cellsRange, false, false, out newSheet, chartObj, chartSheet, ViewState.PRIVATE, this.commentTextBox.Text);
                            // Return codes -1 and -2 leave without closing the form, so the user
                            // can retry; the finally still resets the progress bar and cursor.
                            if ((ret == -1))
                            {
                                return;
                            }
                            if ((ret == -2))
                            {
                                return;
                            }
                            CustomMessageBox pp = new CustomMessageBox(Strings.OK_PUBLISH_VIEW, Strings.MSGBOX_TITLE, (System.Windows.Forms.MessageBoxButtons.OK), System.Drawing.SystemIcons.Information.ToBitmap(), false, null, Strings.PUBLISH);
                            if ((pp != null))
                            {
                                System.Windows.Forms.DialogResult dlr = pp.ShowDialog();
                                // The branch is chosen by the message box's dialog field rather
                                // than by the ShowDialog return value. A No result with a created
                                // view calls AutoLoginTSpace with that view's server and id.
                                if ((pp.dialog == System.Windows.Forms.DialogResult.No))
                                {
                                    pp.Dispose();
                                    if ((newSheet != null))
                                    {
                                        API.AutoLoginTSpace(newSheet.view_server, newSheet.id);
                                    }
                                }
                                else
                                {
                                    pp.Dispose();
                                }
                            }
                            // After a successful publish the form closes whichever message box
                            // button was used.
                            this.Close();
                        }
                    }
                    catch (System.Exception ex)
                    {
                        Logger.Error("Error in btnOkClick", ex);
                        // TopMost is set before HandleException receives this form, so the form
                        // stays above other windows while the error is reported.
                        TopMost = true;
                        BELLERO.Client.Common.Error.HandleException(ex, this);
                        this.Close();
                    }
                }
                finally
                {
                    ProgressBarHandler.CloseProgressBar();
                    Core.application.Cursor = XlMousePointer.xlDefault;
                }
            }
            catch (System.Exception ex)
            {
                Logger.Error(StringResources.GetResourceString(34756), ex);
            }
        }
        
        private void TermsLinkLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            System.Diagnostics.Process proc = System.Diagnostics.Process.Start((Configurator.config.httpProtocol? "http://": "https://") + Configurator.defaultServerAddress + "/tyc");
        }
        
        private void PrivacyLinkLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            // The URL is built the same way as the terms link, using the "/pol-priv" path.
            System.Diagnostics.Process proc = System.Diagnostics.Process.Start((Configurator.config.httpProtocol? "http://": "https://") + Configurator.defaultServerAddress + "/pol-priv");
        }
    }
}
