/*
 * Rebuilds the add-in's right-click entries each time a worksheet is right-clicked, from the
 * tracked regions and stock tables that overlap the clicked range. The method first disposes the
 * buttons, popups, range and CommandBars wrapper kept from the previous click, then fetches both
 * bars again and adds a popup per overlapping region, then a popup per overlapping stock table,
 * and finally a fallback entry when nothing matched. State shared across clicks lives in static
 * fields: menuButtons owns every button created, and objectsById and stockMetadataById map a
 * button's index in that list to its region or stock entry. Most click handlers capture their
 * region and later go through DoWithMinimizedMode and InvokeOnGuiThread before opening a
 * PageRenderExt pane with a RenderCode.
 */
using NetOffice;
using NetOffice.ExcelApi;
using NetOffice.OfficeApi;
using NetOffice.OfficeApi.Enums;
using SheetExport;
using BELLERO.Client.Common;
using BELLERO.Client.PageRenderer;
using System;
using System.Resources;

namespace BELLERO.Client {
    public static partial class Core {
        #region UI
        /// <summary>
        /// Rebuilds this add-in's entries in the RIBBON_BELLERO_TOOL and CMD_MENU_BAR command bars on
        /// every right click. Cancel is never set, so Excel still shows its own menu with these
        /// entries added. Each region the click touches gets its own popup in both bars. Each popup
        /// offers Select and Unlink, plus Receive, Send, Switch or co-edit lock entries depending
        /// on permission, type and freshness.
        /// </summary>
        public static void UI_SheetBeforeRightClick(COMObject ws, Range target, ref bool Cancel) {
            // cbs receives the RIBBON_BELLERO_TOOL bar and cbdi the CMD_MENU_BAR bar. Every region
            // header and region popup is added to both, so each menu entry exists twice.
            CommandBar cbs, cbdi;
            cbs = cbdi = null;
            try {
                // Disposes the previous click's buttons by always taking index 0 until the list is
                // empty. The list must be empty before new buttons are added, because the ids in
                // objectsById and stockMetadataById are positions in this list and start again
                // from 0 on every click.
                while (menuButtons.Count > 0) {
                    CommandBarButton cmdButton = menuButtons[0];
                    menuButtons.RemoveAt(0);
                    cmdButton.Dispose();
                }
                // Failures while disposing the previous click's wrappers are swallowed, so a stale
                // popup or range cannot stop the rebuild. The two maps are cleared because their
                // keys point into menuButtons, which the loop above has just emptied.
                try {
                    objectsById.Clear();
                    stockMetadataById.Clear();
                    if (menuPopup != null) {
                        menuPopup.Dispose();
                    }
                    if (toolbarPopup != null) {
                        toolbarPopup.Dispose();
                    }
                    if (lastSelectedRange != null) {
                        lastSelectedRange.Dispose();
                    }
                } catch { }
                Logger.Info("Right Click...");
                // The clicked range is kept in a static field. It is disposed at the start of the
                // next right click and not in this method.
                lastSelectedRange = target;
                // ResetCommandBars runs before the bars are looked up again by name below.
                ResetCommandBars();
                // A fresh CommandBars wrapper is fetched on every click and the previous one is
                // disposed first. cbs and cbdi are then indexed from it by bar name.
                if (commandBarCollection != null) {
                    commandBarCollection.Dispose();
                }
                commandBarCollection = application.CommandBars;
                cbs = commandBarCollection[RIBBON_BELLERO_TOOL];
                cbdi = commandBarCollection[CMD_MENU_BAR];
                // firstTime makes the disabled header button appear once per click, just before
                // the first popup, whether that popup is for a region or a stock table. If it is
                // still true after both loops, nothing under the click was matched and the
                // fallback entries are added.
                bool firstTime = true;
                // The region list is read and every region popup is built while
                // BELLEROObjListLocker is held. The click handlers attached here run later,
                // outside the lock.
                lock (BELLEROObj.BELLEROObjListLocker) {
                    foreach (var ad in BELLEROObj.GetWsObjListInternal(ws as Worksheet)) {
                        // PIVOT regions are skipped and get no menu entries.
                        if (ad.type != ObjType.PIVOT) {
                            // It stays null for any type not handled in the switch, which makes
                            // innerRange null as well, so such a region gets no popup.
                            Range wholeObjRange = null;
                            switch (ad.type) {
                                case ObjType.XLS:
                                case ObjType.FORM:
                                case ObjType.READONLY:
                                case ObjType.COEDIT:
                                case ObjType.READONLYCOEDIT:
                                    // A full-sheet region, or one whose rows is -1, is matched
                                    // against the whole grid up to rows2007 by cols2007. XLSM
                                    // regions use their real range, other types leave wholeObjRange null.
                                    if (ad.partialType == PartialType.FULL_SHEET || ad.rows == -1) {
                                        wholeObjRange = ad.ws.get_Range(ad.ws.Cells[1, 1], ad.ws.Cells[rows2007, cols2007]);
                                    } else {
                                        // The end cell is inclusive, so it is computed as first
                                        // plus count minus one. For example, firstRow 5, rows 3,
                                        // firstCol 2 and cols 4 span rows 5 to 7 and columns 2 to
                                        // 5.
                                        wholeObjRange = ad.ws.get_Range(ad.ws.Cells[ad.firstRow, ad.firstCol], ad.ws.Cells[ad.firstRow + ad.rows - 1, ad.firstCol + ad.cols - 1]);
                                    }
                                    break;
                                case ObjType.XLSM:
                                    wholeObjRange = ad.realRange.ToRange(ad.ws.GetWorksheet());
                                    break;
                            }
                            // Application.Intersect returns null when the clicked range and the
                            // region share no cell. That null is what keeps regions away from the
                            // click out of the menu.
                            Range innerRange = wholeObjRange != null ? (ws as Worksheet).Application.Intersect(target, wholeObjRange) : null;
                            // Only the overlap is needed from here on, so the full-region range
                            // wrapper is released at once.
                            if (wholeObjRange != null) {
                                wholeObjRange.Dispose();
                            }
                            if (innerRange != null) {
                                // The first overlapping region adds a disabled caption button to
                                // each bar. BeginGroup draws a separator above it, which sets the
                                // add-in's entries apart from Excel's own.
                                if (firstTime) {
                                    firstTime = false;
                                    var cty = cbs.Controls.Add(MsoControlType.msoControlButton) as CommandBarButton;
                                    cty.Tag = Addin.RIBBON_BELLERO_TOOL;
                                    cty.Caption = BELLERO.Client.Common.Strings.SPREADSHEETSPACE;
                                    cty.Picture = (stdole.Picture)Addin.PictureConverter.PictureFromImage(ImageResources.base16.ToBitmap());
                                    cty.Enabled = false;
                                    cty.BeginGroup = true;
                                    var drill = cbdi.Controls.Add(MsoControlType.msoControlButton) as CommandBarButton;
                                    drill.Tag = Addin.DRILL_BELLERO_TOOL;
                                    drill.Caption = BELLERO.Client.Common.Strings.SPREADSHEETSPACE;
                                    drill.Picture = (stdole.Picture)Addin.PictureConverter.PictureFromImage(ImageResources.base16.ToBitmap());
                                    drill.Enabled = false;
                                    drill.BeginGroup = true;
                                }
                                // Each overlapping region gets a new popup in each bar. The two
                                // fields are reassigned per region, so after the loops they refer
                                // to the last popups created, and those are the ones disposed on
                                // the next click.
                                menuPopup = cbs.Controls.Add(MsoControlType.msoControlPopup) as CommandBarPopup;
                                menuPopup.Tag = Addin.RIBBON_BELLERO_POPMENU;
                                toolbarPopup = cbdi.Controls.Add(MsoControlType.msoControlPopup) as CommandBarPopup;
                                toolbarPopup.Tag = Addin.DRILL_BELLERO_POPMENU;
                                // cap stays null unless the condition below holds. In that case
                                // both popups are given a null caption.
                                string cap = null;
                                // A caption is built when the permission is known, or when the
                                // region's state is FORK or DELETE, whatever its permission.
                                if (ad.getPermission() != ViewPermissionType.UNKNOWN || ad.state == ViewState.FORK || ad.state == ViewState.DELETE) {
                                    string label = null;
                                    // The label depends only on the region type. An XLS region
                                    // uses the form label when is_form is set and the view label
                                    // otherwise.
                                    switch (ad.type) {
                                        case ObjType.XLS:
                                            if (ad.is_form) {
                                                label = Strings.FORM_LABEL;
                                            } else {
                                                label = Strings.VIEW_LABEL;
                                            }
                                            break;
                                        case ObjType.PIVOT:
                                            label = Strings.SNAPSHOT_LABEL;
                                            break;
                                        case ObjType.FORM:
                                            label = Strings.FORM_LABEL;
                                            break;
                                        case ObjType.COEDIT:
                                            label = Strings.COEDIT_LABEL;
                                            break;
                                        case ObjType.READONLYCOEDIT:
                                            label = Strings.COEDIT_LABEL;
                                            break;
                                        case ObjType.READONLY:
                                            label = Strings.VIEW_LABEL;
                                            break;
                                        case ObjType.XLSM:
                                            label = Strings.VIEW_LABEL;
                                            break;
                                        default:
                                            label = Strings.VIEW_LABEL;
                                            break;
                                    }
                                    // Long descriptions are cut to descriptionLimit characters and
                                    // given a trailing "...". For example, with a limit of 20 a
                                    // 25-character description keeps its first 20 characters. A
                                    // null description throws here, and the outer catch then ends
                                    // the rebuild.
                                    if (ad.description.Length <= descriptionLimit) {
                                        cap = label + " - " + ad.description;
                                    } else {
                                        cap = label + " - " + ad.description.Substring(0, descriptionLimit) + "...";
                                    }
                                }
                                // The same caption goes on both popups.
                                menuPopup.Caption = cap;
                                toolbarPopup.Caption = cap;
                                // Select entry in the RIBBON_BELLERO_TOOL popup. It is the only
                                // one of the two Select handlers that treats XLSM regions and
                                // calls FinishUpdate.
                                var btnSelect = menuPopup.Controls.Add(MsoControlType.msoControlButton) as CommandBarButton;
                                btnSelect.Tag = Addin.POPUP_BUTTON_SELECT;
                                btnSelect.Caption = BELLERO.Client.Common.Strings.SELECT;
                                btnSelect.Picture = (stdole.Picture)Addin.PictureConverter.PictureFromImage(ImageResources.select16);
                                // The handler captures ad, the foreach variable. Since C# 5 each
                                // iteration has its own copy, so every button acts on the region
                                // it was built for.
                                btnSelect.ClickEvent += delegate (CommandBarButton ctrl, ref bool cancelDefault) {
                                    // Any exception inside the handler is swallowed, so a failed
                                    // selection ends silently.
                                    try {
                                        // XLSM regions select their realRange directly. Every
                                        // other type goes by partialType.
                                        if (ad.type != ObjType.XLSM) {
                                            switch (ad.partialType) {
                                                case PartialType.FULL_SHEET:
                                                    // A full-sheet region whose permission is still
                                                    // UNKNOWN is protected instead of being selected.
                                                    // Any other full-sheet region has its rectangle
                                                    // selected.
                                                    if (ad.getPermission() == ViewPermissionType.UNKNOWN && ad.partialType == PartialType.FULL_SHEET) {
                                                        Logger.Info("CLICK!!!  " + ad.code);
                                                        (ad.ws as Worksheet).Protect(Strings.PASSWORD, true, true);
                                                        // setUnknown runs after protection and before focus
                                                        // is checked. Focus is restored only when
                                                        // IsWindowFocused reports false, and FinishUpdate
                                                        // comes last.
                                                        User32.GetActiveWindow();
                                                        ad.setUnknown();
                                                        if (!User32.IsWindowFocused()) {
                                                            User32.SetFocus2();
                                                        }
                                                        BELLEROObj.FinishUpdate();
                                                    } else {
                                                        // Built the same inclusive way as the region
                                                        // rectangle in the overlap test. For example,
                                                        // firstRow 5 and rows 3 select rows 5 to 7.
                                                        Range rng = ad.ws.get_Range(ad.ws.Cells[ad.firstRow, ad.firstCol], ad.ws.Cells[ad.firstRow + ad.rows - 1, ad.firstCol + ad.cols - 1]);
                                                        rng.Select();
                                                        rng.Dispose();
                                                    }
                                                    break;
                                                // Partial regions are reached through cached cell
                                                // designators, stored in LocalCache under the region
                                                // code with a "_Focus" or "_Refer" suffix. A missing
                                                // entry, or one of another type, reads as null
                                                // because of the as cast.
                                                default:
                                                    CellDesignator focus = LocalCache.Get(ad.code + "_Focus") as CellDesignator;
                                                    CellDesignator refer = LocalCache.Get(ad.code + "_Refer") as CellDesignator;
                                                    // A cached focus cell wins when its sheet name
                                                    // matches the region's sheet. If not, a matching
                                                    // refer cell is used, and otherwise cell A1 of the
                                                    // region's sheet is selected. None of these paths
                                                    // changes the cache.
                                                    if (focus != null) {
                                                        if (focus.ws.Equals(ad.ws.Name)) {
                                                            ws.GetWorksheet().Activate();
                                                            Range btr = ad.ws.Cells[focus.row, focus.col];
                                                            btr.Select();
                                                            btr.Dispose();
                                                        } else if (refer != null && refer.ws.Equals(ad.ws.Name)) {
                                                            ws.GetWorksheet().Activate();
                                                            Range btr2 = ad.ws.Cells[refer.row, refer.col];
                                                            btr2.Select();
                                                            btr2.Dispose();
                                                        } else {
                                                            ad.ws.GetWorksheet().Activate();
                                                            Range btr2 = ad.ws.Cells[1, 1];
                                                            btr2.Select();
                                                            btr2.Dispose();
                                                        }
                                                    } else if (refer != null && refer.ws.Equals(ad.ws.Name)) {
                                                        // When there is no focus entry, the cached refer
                                                        // cell is selected. _Refer is then overwritten with
                                                        // the region's anchor cell, so the next Select goes
                                                        // to the anchor rather than to the old refer cell.
                                                        ws.GetWorksheet().Activate();
                                                        Range btr = ad.ws.Cells[refer.row, refer.col];
                                                        btr.Select();
                                                        btr.Dispose();
                                                        CellDesignator sur;
                                                        // FORM and COEDIT anchors sit one row below
                                                        // firstRow. For example, firstRow 4 and firstCol 2
                                                        // store row 5, column 2 for a FORM region and row 4,
                                                        // column 2 for an XLS region.
                                                        if (ad.type == ObjType.FORM || ad.type == ObjType.COEDIT) {
                                                            sur = new CellDesignator(ad.firstRow + 1, ad.firstCol, ad.ws.Name);
                                                        } else {
                                                            sur = new CellDesignator(ad.firstRow, ad.firstCol, ad.ws.Name);
                                                        }
                                                        LocalCache.Set(ad.code + "_Refer", sur);
                                                    } else if (!ad.realRange.Equals(CellDesignator.INVALID)) {
                                                        // When neither entry is cached and realRange is
                                                        // valid, the anchor cell is selected and stored as
                                                        // _Refer. The next Select then takes the refer
                                                        // branch. With an invalid realRange the click does
                                                        // nothing.
                                                        ad.ws.GetWorksheet().Activate();
                                                        CellDesignator sur;
                                                        // The anchor is again one row lower for FORM and
                                                        // COEDIT regions. For example, firstRow 7 selects
                                                        // row 8 for a COEDIT region.
                                                        Range btr = ad.ws.Cells[ad.firstRow, ad.firstCol];
                                                        if (ad.type == ObjType.FORM || ad.type == ObjType.COEDIT) {
                                                            sur = new CellDesignator(ad.firstRow + 1, ad.firstCol, ad.ws.Name);
                                                            btr = ad.ws.Cells[ad.firstRow + 1, ad.firstCol];
                                                        } else {
                                                            sur = new CellDesignator(ad.firstRow, ad.firstCol, ad.ws.Name);
                                                            btr = ad.ws.Cells[ad.firstRow, ad.firstCol];
                                                        }
                                                        btr.Select();
                                                        btr.Dispose();
                                                        LocalCache.Set(ad.code + "_Refer", sur);
                                                    }
                                                    break;
                                            }
                                        } else {
                                            // Only XLSM regions reach this branch, and they select
                                            // their stored realRange on the region's own sheet.
                                            Range drr = ad.realRange.ToRange(ad.ws.GetWorksheet());
                                            drr.Select();
                                            drr.Dispose();
                                        }
                                    } catch { }
                                };
                                // menuButtons holds the wrapper until the next right click
                                // disposes it. IndexOf gives the position just appended, which
                                // becomes the button's id in objectsById. Ids are unique within
                                // one click because the list only grows until then.
                                menuButtons.Add(btnSelect);
                                objectsById.Add(menuButtons.IndexOf(btnSelect), ad);

                                // Select entry in the CMD_MENU_BAR popup. Its handler has no XLSM
                                // branch. For full-sheet regions it only protects
                                // UNKNOWN-permission sheets, with no FinishUpdate call, and
                                // selects nothing when the permission is known.
                                var btnSelect2 = toolbarPopup.Controls.Add(MsoControlType.msoControlButton) as CommandBarButton;
                                btnSelect2.Tag = Addin.DRILL_BUTTON_SELECT;
                                btnSelect2.Caption = BELLERO.Client.Common.Strings.SELECT;
                                btnSelect2.Picture = (stdole.Picture)Addin.PictureConverter.PictureFromImage(ImageResources.select16);
                                btnSelect2.ClickEvent += delegate (CommandBarButton ctrl, ref bool cancelDefault) {
                                    try {
                                        // Partial regions follow the same focus, refer and anchor
                                        // order as the first Select handler, and update _Refer the
                                        // same way.
                                        switch (ad.partialType) {
                                            case PartialType.FULL_SHEET:
                                                if (ad.getPermission() == ViewPermissionType.UNKNOWN && ad.partialType == PartialType.FULL_SHEET) {
                                                    // Same protection call as the first handler, made on
                                                    // ad.ws directly without a Worksheet cast.
                                                    ad.ws.Protect(Strings.PASSWORD, true, true);
                                                    User32.GetActiveWindow();
                                                    ad.setUnknown();
                                                    if (!User32.IsWindowFocused()) {
                                                        User32.SetFocus2();
                                                    }
                                                }
                                                break;
                                            default:
                                                // Reads the same LocalCache keys as the first
                                                // handler. Either Select button therefore moves the
                                                // other's next target when it rewrites _Refer.
                                                CellDesignator focus = LocalCache.Get(ad.code + "_Focus") as CellDesignator;
                                                CellDesignator refer = LocalCache.Get(ad.code + "_Refer") as CellDesignator;
                                                if (focus != null) {
                                                    if (focus.ws.Equals(ad.ws.Name)) {
                                                        ws.GetWorksheet().Activate();
                                                        Range btr = ad.ws.Cells[focus.row, focus.col];
                                                        btr.Select();
                                                        btr.Dispose();
                                                    } else if (refer != null && refer.ws.Equals(ad.ws.Name)) {
                                                        ws.GetWorksheet().Activate();
                                                        Range btr = ad.ws.Cells[refer.row, refer.col];
                                                        btr.Select();
                                                        btr.Dispose();
                                                    } else {
                                                        ad.ws.GetWorksheet().Activate();
                                                        Range btr = ad.ws.Cells[1, 1];
                                                        btr.Select();
                                                        btr.Dispose();
                                                    }
                                                } else if (refer != null && refer.ws.Equals(ad.ws.Name)) {
                                                    // No focus entry, but a refer cell on this sheet: it
                                                    // is selected, and _Refer is reset to the anchor,
                                                    // one row lower for FORM and COEDIT.
                                                    ws.GetWorksheet().Activate();
                                                    Range btr = ad.ws.Cells[refer.row, refer.col];
                                                    btr.Select();
                                                    btr.Dispose();
                                                    CellDesignator sur;
                                                    if (ad.type == ObjType.FORM || ad.type == ObjType.COEDIT) {
                                                        sur = new CellDesignator(ad.firstRow + 1, ad.firstCol, ad.ws.Name);
                                                    } else {
                                                        sur = new CellDesignator(ad.firstRow, ad.firstCol, ad.ws.Name);
                                                    }
                                                    LocalCache.Set(ad.code + "_Refer", sur);
                                                } else if (!ad.realRange.Equals(CellDesignator.INVALID)) {
                                                    // No cached cell and a valid realRange: the anchor
                                                    // is selected and stored as the new _Refer.
                                                    ad.ws.GetWorksheet().Activate();
                                                    CellDesignator sur;
                                                    Range btr = ad.ws.Cells[ad.firstRow, ad.firstCol];
                                                    if (ad.type == ObjType.FORM || ad.type == ObjType.COEDIT) {
                                                        sur = new CellDesignator(ad.firstRow + 1, ad.firstCol, ad.ws.Name);
                                                        btr = ad.ws.Cells[ad.firstRow + 1, ad.firstCol];
                                                    } else {
                                                        sur = new CellDesignator(ad.firstRow, ad.firstCol, ad.ws.Name);
                                                        btr = ad.ws.Cells[ad.firstRow, ad.firstCol];
                                                    }
                                                    btr.Select();
                                                    btr.Dispose();
                                                    LocalCache.Set(ad.code + "_Refer", sur);
                                                }
                                                break;
                                        }
                                    } catch { }
                                };
                                // The second Select button is registered like the first, under the
                                // next index.
                                menuButtons.Add(btnSelect2);
                                objectsById.Add(menuButtons.IndexOf(btnSelect2), ad);

                                // Receive is shown for regions with NONE permission, for all
                                // co-edit types, for FORK or DELETE state, and for XLS regions
                                // with READ permission whose lastRefresh is earlier than
                                // lastUpdate. For example, an XLS READ region refreshed before its
                                // last update is offered Receive.
                                bool rxPermission = ad.getPermission() == ViewPermissionType.NONE ||
                                    ad.type == ObjType.COEDIT ||
                                    ad.type == ObjType.READONLYCOEDIT ||
                                    (
                                    ad.type == ObjType.XLS &&
                                    ad.getPermission() == ViewPermissionType.READ &&
                                    ad.lastRefresh.ToLocalTime() < ad.lastUpdate.ToLocalTime()
                                    ) ||
                                    ad.state == ViewState.FORK || ad.state == ViewState.DELETE;
                                // Receive buttons are added to both popups, with the RECEIVE label
                                // and the import icon.
                                if (rxPermission) {
                                    var btnTx = menuPopup.Controls.Add(MsoControlType.msoControlButton) as CommandBarButton;
                                    btnTx.Tag = Addin.POPUP_BUTTON_IMPORT;
                                    btnTx.Caption = BELLERO.Client.Common.Strings.RECEIVE_LABEL;
                                    btnTx.Picture = (stdole.Picture)Addin.PictureConverter.PictureFromImage(ImageResources.import16);
                                    // On click, the right-clicked sheet is activated first. The
                                    // remaining work runs through DoWithMinimizedMode and then
                                    // InvokeOnGuiThread, where the region's own sheet is activated
                                    // and the inventory pane opens with TAKE_ONE for this region's
                                    // code.
                                    btnTx.ClickEvent += delegate (CommandBarButton ctrl, ref bool cancelDefault) {
                                        (ws as Worksheet).Activate();
                                        DoWithMinimizedMode(() => {
                                            (application as Application).InvokeOnGuiThread(() => {
                                                ad.ws.Activate();
                                                PageRenderExt page = new PageRenderExt();
                                                page.showInventoryPane(RenderCode.TAKE_ONE, ad.code);
                                            });
                                        });
                                    };
                                    // Each Receive button is registered in menuButtons and
                                    // objectsById like the Select buttons.
                                    menuButtons.Add(btnTx);
                                    objectsById.Add(menuButtons.IndexOf(btnTx), ad);

                                    // Same Receive action for the CMD_MENU_BAR popup, under the
                                    // DRILL tag.
                                    var btnTx2 = toolbarPopup.Controls.Add(MsoControlType.msoControlButton) as CommandBarButton;
                                    btnTx2.Tag = Addin.DRILL_BUTTON_IMPORT;
                                    btnTx2.Caption = BELLERO.Client.Common.Strings.RECEIVE_LABEL;
                                    btnTx2.Picture = (stdole.Picture)Addin.PictureConverter.PictureFromImage(ImageResources.import16);
                                    btnTx2.ClickEvent += delegate (CommandBarButton ctrl, ref bool cancelDefault) {
                                        (ws as Worksheet).Activate();
                                        DoWithMinimizedMode(() => {
                                            (application as Application).InvokeOnGuiThread(() => {
                                                ad.ws.Activate();
                                                PageRenderExt page = new PageRenderExt();
                                                page.showInventoryPane(RenderCode.TAKE_ONE, ad.code);
                                            });
                                        });
                                    };
                                    menuButtons.Add(btnTx2);
                                    objectsById.Add(menuButtons.IndexOf(btnTx2), ad);
                                }
                                // Send needs READ permission and a region that is up to date,
                                // meaning lastRefresh is not earlier than lastUpdate. A
                                // READONLYCOEDIT region must also be locked. A COEDIT region with
                                // READ permission that is up to date passes both tests and shows
                                // Receive and Send together.
                                bool txPermission = ad.getPermission() == ViewPermissionType.READ &&
                                    ad.lastRefresh.ToLocalTime() >= ad.lastUpdate.ToLocalTime() &&
                                    (ad.type != ObjType.READONLYCOEDIT || ad.locked);
                                // Send buttons use the export icon, and their handlers open the
                                // pane with PUT_ONE. Otherwise they follow the same activation
                                // sequence as Receive.
                                if (txPermission) {
                                    var btnRx = menuPopup.Controls.Add(MsoControlType.msoControlButton) as CommandBarButton;
                                    btnRx.Tag = Addin.POPUP_BUTTON_EXPORT;
                                    btnRx.Caption = BELLERO.Client.Common.Strings.SEND_LABEL;
                                    btnRx.Picture = (stdole.Picture)Addin.PictureConverter.PictureFromImage(ImageResources.export16);
                                    btnRx.ClickEvent += delegate (CommandBarButton ctrl, ref bool cancelDefault) {
                                        (ws as Worksheet).Activate();
                                        DoWithMinimizedMode(() => {
                                            (application as Application).InvokeOnGuiThread(() => {
                                                ad.ws.Activate();
                                                PageRenderExt page = new PageRenderExt();
                                                page.showInventoryPane(RenderCode.PUT_ONE, ad.code);
                                            });
                                        });
                                    };
                                    menuButtons.Add(btnRx);
                                    objectsById.Add(menuButtons.IndexOf(btnRx), ad);

                                    var btnRx2 = toolbarPopup.Controls.Add(MsoControlType.msoControlButton) as CommandBarButton;
                                    btnRx2.Tag = Addin.DRILL_BUTTON_EXPORT;
                                    btnRx2.Caption = BELLERO.Client.Common.Strings.SEND_LABEL;
                                    btnRx2.Picture = (stdole.Picture)Addin.PictureConverter.PictureFromImage(ImageResources.export16);
                                    btnRx2.ClickEvent += delegate (CommandBarButton ctrl, ref bool cancelDefault) {
                                        (ws as Worksheet).Activate();
                                        DoWithMinimizedMode(() => {
                                            (application as Application).InvokeOnGuiThread(() => {
                                                ad.ws.Activate();
                                                PageRenderExt page = new PageRenderExt();
                                                page.showInventoryPane(RenderCode.PUT_ONE, ad.code);
                                            });
                                        });
                                    };
                                    menuButtons.Add(btnRx2);
                                    objectsById.Add(menuButtons.IndexOf(btnRx2), ad);
                                }

                                // Switch uses the same test as the XLS clause of rxPermission, so
                                // it only ever appears next to a Receive entry for a stale XLS
                                // region with READ permission.
                                if (ad.type == ObjType.XLS) {
                                    if (ad.getPermission() == ViewPermissionType.READ && ad.lastRefresh.ToLocalTime() < ad.lastUpdate.ToLocalTime()) {
                                        var btnSy = menuPopup.Controls.Add(MsoControlType.msoControlButton) as CommandBarButton;
                                        btnSy.Tag = Addin.POPUP_BUTTON_SWITCH;
                                        btnSy.Caption = BELLERO.Client.Common.Strings.SWITCH_LABEL;
                                        btnSy.Picture = (stdole.Picture)Addin.PictureConverter.PictureFromImage(ImageResources.import16);
                                        btnSy.ClickEvent += delegate (CommandBarButton ctrl, ref bool cancelDefault) {
                                            (ws as Worksheet).Activate();
                                            DoWithMinimizedMode(() => {
                                                (application as Application).InvokeOnGuiThread(() => {
                                                    ad.ws.Activate();
                                                    PageRenderExt page = new PageRenderExt();
                                                    // Switch opens the inventory pane with PUT_SELECT.
                                                    // It shares the import icon with Receive.
                                                    page.showInventoryPane(RenderCode.PUT_SELECT, ad.code);
                                                });
                                            });
                                        };
                                        menuButtons.Add(btnSy);
                                        objectsById.Add(menuButtons.IndexOf(btnSy), ad);

                                        var btnSy2 = toolbarPopup.Controls.Add(MsoControlType.msoControlButton) as CommandBarButton;
                                        btnSy2.Tag = Addin.DRILL_BUTTON_SWITCH;
                                        btnSy2.Caption = BELLERO.Client.Common.Strings.SWITCH_LABEL;
                                        btnSy2.Picture = (stdole.Picture)Addin.PictureConverter.PictureFromImage(ImageResources.import16);
                                        btnSy2.ClickEvent += delegate (CommandBarButton ctrl, ref bool cancelDefault) {
                                            (ws as Worksheet).Activate();
                                            DoWithMinimizedMode(() => {
                                                (application as Application).InvokeOnGuiThread(() => {
                                                    ad.ws.Activate();
                                                    PageRenderExt page = new PageRenderExt();
                                                    page.showInventoryPane(RenderCode.PUT_SELECT, ad.code);
                                                });
                                            });
                                        };
                                        menuButtons.Add(btnSy2);
                                        objectsById.Add(menuButtons.IndexOf(btnSy2), ad);
                                    }
                                }
                                // Only READONLYCOEDIT regions get a co-edit entry. It offers Lock
                                // when the region is unlocked and Unlock when it is locked, and it
                                // is added to both popups.
                                if (ad.type == ObjType.READONLYCOEDIT) {
                                    if (!ad.locked) {
                                        // Lock entry. Send stays hidden for this type until
                                        // ad.locked is true, per txPermission.
                                        var btnUp = menuPopup.Controls.Add(MsoControlType.msoControlButton) as CommandBarButton;
                                        btnUp.Tag = Addin.POPUP_BUTTON_COEDIT;
                                        btnUp.Caption = BELLERO.Client.Common.Strings.LOCK_COEDIT;
                                        btnUp.Picture = (stdole.Picture)Addin.PictureConverter.PictureFromImage(ImageResources.lock_coedit);
                                        btnUp.ClickEvent += delegate (CommandBarButton ctrl, ref bool cancelDefault) {
                                            (ws as Worksheet).Activate();
                                            DoWithMinimizedMode(() => {
                                                (application as Application).InvokeOnGuiThread(() => {
                                                    // setCoEditLock(true) runs on the GUI thread before
                                                    // the sheet is activated and the CO_EDIT_LOCK pane
                                                    // opens.
                                                    bool signal = ad.setCoEditLock(true);
                                                    ad.ws.Activate();
                                                    PageRenderExt page = new PageRenderExt();
                                                    page.showInventoryPane(RenderCode.CO_EDIT_LOCK, ad.code);
                                                });
                                            });
                                        };
                                        menuButtons.Add(btnUp);
                                        objectsById.Add(menuButtons.IndexOf(btnUp), ad);

                                        var btnUp2 = toolbarPopup.Controls.Add(MsoControlType.msoControlButton) as CommandBarButton;
                                        btnUp2.Tag = Addin.DRILL_BUTTON_COEDIT;
                                        btnUp2.Caption = BELLERO.Client.Common.Strings.LOCK_COEDIT;
                                        btnUp2.Picture = (stdole.Picture)Addin.PictureConverter.PictureFromImage(ImageResources.lock_coedit);
                                        btnUp2.ClickEvent += delegate (CommandBarButton ctrl, ref bool cancelDefault) {
                                            (ws as Worksheet).Activate();
                                            DoWithMinimizedMode(() => {
                                                (application as Application).InvokeOnGuiThread(() => {
                                                    bool signal = ad.setCoEditLock(true);
                                                    ad.ws.Activate();
                                                    PageRenderExt page = new PageRenderExt();
                                                    page.showInventoryPane(RenderCode.CO_EDIT_LOCK, ad.code);
                                                });
                                            });
                                        };
                                        menuButtons.Add(btnUp2);
                                        objectsById.Add(menuButtons.IndexOf(btnUp2), ad);

                                    } else {
                                        // Unlock entry for a locked READONLYCOEDIT region. It
                                        // mirrors the Lock entry with the unlock caption and icon.
                                        var btnUp = menuPopup.Controls.Add(MsoControlType.msoControlButton) as CommandBarButton;
                                        btnUp.Tag = Addin.POPUP_BUTTON_COEDIT;
                                        btnUp.Caption = BELLERO.Client.Common.Strings.UNLOCK_COEDIT;
                                        btnUp.Picture = (stdole.Picture)Addin.PictureConverter.PictureFromImage(ImageResources.unlock_coedit);
                                        btnUp.ClickEvent += delegate (CommandBarButton ctrl, ref bool cancelDefault) {
                                            (ws as Worksheet).Activate();
                                            DoWithMinimizedMode(() => {
                                                (application as Application).InvokeOnGuiThread(() => {
                                                    // setCoEditLock(false) runs before the
                                                    // CO_EDIT_UNLOCK pane opens.
                                                    bool signal = ad.setCoEditLock(false);
                                                    ad.ws.Activate();
                                                    PageRenderExt page = new PageRenderExt();
                                                    page.showInventoryPane(RenderCode.CO_EDIT_UNLOCK, ad.code);
                                                });
                                            });
                                        };
                                        menuButtons.Add(btnUp);
                                        objectsById.Add(menuButtons.IndexOf(btnUp), ad);

                                        var btnUp2 = toolbarPopup.Controls.Add(MsoControlType.msoControlButton) as CommandBarButton;
                                        btnUp2.Tag = Addin.DRILL_BUTTON_COEDIT;
                                        btnUp2.Caption = BELLERO.Client.Common.Strings.UNLOCK_COEDIT;
                                        btnUp2.Picture = (stdole.Picture)Addin.PictureConverter.PictureFromImage(ImageResources.unlock_coedit);
                                        btnUp2.ClickEvent += delegate (CommandBarButton ctrl, ref bool cancelDefault) {
                                            (ws as Worksheet).Activate();
                                            DoWithMinimizedMode(() => {
                                                (application as Application).InvokeOnGuiThread(() => {
                                                    bool signal = ad.setCoEditLock(false);
                                                    ad.ws.Activate();
                                                    PageRenderExt page = new PageRenderExt();
                                                    page.showInventoryPane(RenderCode.CO_EDIT_UNLOCK, ad.code);
                                                });
                                            });
                                        };
                                        menuButtons.Add(btnUp2);
                                        objectsById.Add(menuButtons.IndexOf(btnUp2), ad);
                                    }
                                }
                                // Every region popup ends with an Unlink entry. Unlike the other
                                // entries, it is given no Tag.
                                var btnUn = menuPopup.Controls.Add(MsoControlType.msoControlButton) as CommandBarButton;
                                btnUn.Caption = BELLERO.Client.Common.Strings.UNLINK_BUTTON;
                                btnUn.Picture = (stdole.Picture)Addin.PictureConverter.PictureFromImage(ImageResources.unlink16);
                                // The Unlink handler activates the clicked sheet, goes through
                                // DoWithMinimizedMode and InvokeOnGuiThread, then activates the
                                // region's sheet and shows the unlink confirmation for the region
                                // code.
                                btnUn.ClickEvent += delegate (CommandBarButton ctrl, ref bool cancelDefault) {
                                    (ws as Worksheet).Activate();
                                    DoWithMinimizedMode(() => {
                                        (application as Application).InvokeOnGuiThread(() => {
                                            ad.ws.Activate();
                                            PageRenderExt page = new PageRenderExt();
                                            page.showUnlinkConfirm(ad.code);
                                        });
                                    });
                                };
                                // Registered in menuButtons and objectsById like every other
                                // region button.
                                menuButtons.Add(btnUn);
                                objectsById.Add(menuButtons.IndexOf(btnUn), ad);

                                // Unlink entry for the CMD_MENU_BAR popup, with the same handler.
                                var btnUn2 = toolbarPopup.Controls.Add(MsoControlType.msoControlButton) as CommandBarButton;
                                btnUn2.Caption = BELLERO.Client.Common.Strings.UNLINK_BUTTON;
                                btnUn2.Picture = (stdole.Picture)Addin.PictureConverter.PictureFromImage(ImageResources.unlink16);
                                btnUn2.ClickEvent += delegate (CommandBarButton ctrl, ref bool cancelDefault) {
                                    (ws as Worksheet).Activate();
                                    DoWithMinimizedMode(() => {
                                        (application as Application).InvokeOnGuiThread(() => {
                                            ad.ws.Activate();
                                            PageRenderExt page = new PageRenderExt();
                                            page.showUnlinkConfirm(ad.code);
                                        });
                                    });
                                };
                                menuButtons.Add(btnUn2);
                                objectsById.Add(menuButtons.IndexOf(btnUn2), ad);
                            }
                            // The overlap range was only needed for the test above, and it is
                            // released whether or not a popup was built.
                            if (innerRange != null) {
                                innerRange.Dispose();
                            }
                        }
                    }
                }
                // Stock tables are handled after the region loop, outside BELLEROObjListLocker.
                // They share firstTime with the region loop, so the header appears once, whichever
                // kind of entry comes first.
                foreach (var c in CustomPropertyHelper.LoadStockMetadata(ws as Worksheet)) {
                    // The table is located through the ListObject at the entry's first row and
                    // column. If that cell is not in a table, the entry is skipped.
                    var q = (ws as Worksheet).Cells[c.first_row, c.first_column].ListObject as ListObject;
                    if (q != null) {
                        // Only tables whose full range overlaps the clicked range get a popup.
                        if ((ws as Worksheet).Application.Intersect(q.Range, target) != null) {
                            if (firstTime) {
                                firstTime = false;
                                // The header is added through the application's CommandBars rather
                                // than cbs and cbdi, and it uses a literal tag instead of the
                                // Addin constants used for region headers.
                                var cty = ((ws as Worksheet).Application.CommandBars as CommandBars)[RIBBON_BELLERO_TOOL].Controls.Add(MsoControlType.msoControlButton) as CommandBarButton;
                                cty.Tag = "BELLERO_Tool";
                                cty.Caption = BELLERO.Client.Common.Strings.SPREADSHEETSPACE;
                                cty.Picture = (stdole.Picture)Addin.PictureConverter.PictureFromImage(ImageResources.base16.ToBitmap());
                                cty.Enabled = false;
                                cty.BeginGroup = true;
                                var cty2 = ((ws as Worksheet).Application.CommandBars as CommandBars)[CMD_MENU_BAR].Controls.Add(MsoControlType.msoControlButton) as CommandBarButton;
                                cty2.Tag = "BELLERO_Tool";
                                cty2.Caption = BELLERO.Client.Common.Strings.SPREADSHEETSPACE;
                                cty2.Picture = (stdole.Picture)Addin.PictureConverter.PictureFromImage(ImageResources.base16.ToBitmap());
                                cty2.Enabled = false;
                                cty2.BeginGroup = true;
                            }
                            // Stock popups are added to the CMD_MENU_BAR bar only, with the ticker
                            // name as caption. toolbarPopup is reassigned here as well.
                            toolbarPopup = ((ws as Worksheet).Application.CommandBars as CommandBars)[CMD_MENU_BAR].Controls.Add(MsoControlType.msoControlPopup) as CommandBarPopup;
                            toolbarPopup.Tag = Addin.DRILL_BELLERO_POPMENU;
                            toolbarPopup.Caption = c.ticker.name;
                            // Each stock popup's only entry stops tracking that stock.
                            var btnSelect2 = toolbarPopup.Controls.Add(MsoControlType.msoControlButton) as CommandBarButton;
                            btnSelect2.Tag = Addin.DRILL_BUTTON_STOCK_STOP;
                            btnSelect2.Caption = BELLERO.Client.Common.Strings.STOP_UPDATE;
                            btnSelect2.Picture = (stdole.Picture)Addin.PictureConverter.PictureFromImage(ImageResources.delete);
                            // The handler captures c for its own table and calls
                            // Stocks.RemoveTracker with the sheet name and the stock code inside
                            // DoWithMinimizedMode, without a GUI-thread hop.
                            btnSelect2.ClickEvent += delegate (CommandBarButton ctrl, ref bool cancelDefault) {
                                DoWithMinimizedMode(() => {
                                    Stocks.RemoveTracker((ws as Worksheet).Name, c.code);
                                });
                            };
                            menuButtons.Add(btnSelect2);
                            // Stock buttons are indexed in the same menuButtons list, so their ids
                            // never collide with region ids in objectsById.
                            stockMetadataById.Add(menuButtons.IndexOf(btnSelect2), c);
                        }
                    }
                }

                // Reached only when no region and no stock table was under the click. These
                // entries go into the RIBBON_BELLERO_TOOL bar only.
                if (firstTime) {
                    firstTime = false;
                    // This fallback header carries the same tag and caption as the region header.
                    var cty = cbs.Controls.Add(MsoControlType.msoControlButton) as CommandBarButton;
                    cty.Tag = Addin.RIBBON_BELLERO_TOOL;
                    cty.Caption = BELLERO.Client.Common.Strings.SPREADSHEETSPACE;
                    cty.Picture = (stdole.Picture)Addin.PictureConverter.PictureFromImage(ImageResources.base16.ToBitmap());
                    cty.Enabled = false;
                    cty.BeginGroup = true;
                    // A signed-in user gets an import entry. Anyone else gets a sign-in entry that
                    // opens the account page.
                    if (Configurator.isAuthenticated()) {
                        var cty2 = cbs.Controls.Add(MsoControlType.msoControlButton) as CommandBarButton;
                        cty2.Tag = Addin.RIBBON_BUTTON_UPLOAD;
                        cty2.Caption = BELLERO.Client.Common.Strings.IMPORT_BUTTON;
                        cty2.Picture = (stdole.Picture)Addin.PictureConverter.PictureFromImage(ImageResources.import16);
                        // The import handler opens the message page directly, without
                        // DoWithMinimizedMode or a GUI-thread hop.
                        cty2.ClickEvent += delegate (CommandBarButton ctrl, ref bool cancelDefault) {
                            PageRenderExt page = new PageRenderExt();
                            page.showMessagePage();
                        };
                        menuButtons.Add(cty2);
                        // These entries are mapped to a null region, so code that reads
                        // objectsById must allow null values.
                        objectsById.Add(menuButtons.IndexOf(cty2), null);
                    } else {
                        var liAccount = cbs.Controls.Add(MsoControlType.msoControlButton) as CommandBarButton;
                        liAccount.Tag = Addin.RIBBON_BUTTON_PREFERENCES;
                        liAccount.Caption = MenuStrings.RIBBON_SIGN_IN_LABEL;
                        liAccount.Picture = (stdole.Picture)Addin.PictureConverter.PictureFromImage(ImageResources.preferences16);
                        // The sign-in handler opens the account page inside DoWithMinimizedMode.
                        liAccount.ClickEvent += delegate (CommandBarButton ctrl, ref bool cancelDefault) {
                            DoWithMinimizedMode(() => {
                                PageRenderExt page = new PageRenderExt();
                                page.showAccountPage();
                            });
                        };
                        menuButtons.Add(liAccount);
                        // It is registered with a null region, like the import entry.
                        objectsById.Add(menuButtons.IndexOf(liAccount), null);
                    }
                }
            } catch (Exception ex) {
                // Any failure during the rebuild is logged, and entries added before it stay in
                // the bars. Cancel is not touched, so Excel's own menu still appears.
                Logger.Error("Program SheetBeforeRightClick Exception:", ex);
            }
        }
        #endregion

    }
}
