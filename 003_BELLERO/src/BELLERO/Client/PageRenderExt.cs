using System;
using System.Drawing;
using System.Windows.Forms;
using BELLERO.Client.Common;
using SheetExport;

namespace BELLERO.Client.PageRenderer
{
    /// <summary>
    /// What the context menu asks the inventory pane to do with one object.
    /// </summary>
    public enum RenderCode
    {
        TAKE_ONE,
        PUT_ONE,
        PUT_SELECT,
        CO_EDIT_LOCK,
        CO_EDIT_UNLOCK
    }

    /// <summary>
    /// The pages the cell context menu opens. Each one runs the ribbon job of the same name on
    /// the object whose code (local id) the menu entry carries, and tells the user the outcome.
    /// </summary>
    public class PageRenderExt
    {
        public void showInventoryPane(RenderCode code, string objCode)
        {
            BELLEROObj obj;
            lock (BELLEROObj.BELLEROObjListLocker)
            {
                obj = BELLEROObj.FindByLocalId(objCode);
            }
            if (obj == null)
            {
                Logger.Error("Context menu: no object with code " + objCode);
                return;
            }
            switch (code)
            {
                case RenderCode.TAKE_ONE:
                    RibbonCommands.ReceiveObject(obj);
                    break;
                case RenderCode.PUT_ONE:
                    RibbonCommands.PushObject(obj, false);
                    break;
                case RenderCode.PUT_SELECT:
                    // The local copy is older than the server's; sending it replaces the newer
                    // version, so the push is forced.
                    RibbonCommands.PushObject(obj, true);
                    break;
                case RenderCode.CO_EDIT_LOCK:
                    Show(obj.locked ? Strings.LOCK_COEDIT : Strings.ERROR_LOCK_COEDIT, obj.locked ? SystemIcons.Information : SystemIcons.Error);
                    break;
                case RenderCode.CO_EDIT_UNLOCK:
                    Show(obj.locked ? Strings.ERROR_LOCK_COEDIT_NEED_UPDATE : Strings.UNLOCK_COEDIT, obj.locked ? SystemIcons.Error : SystemIcons.Information);
                    break;
            }
        }

        public void showUnlinkConfirm(string objCode)
        {
            RibbonCommands.HandleMenuAction(Constants.RIBBON_VIEWS_SPREADSHEET_IMPORT_MANUAL, objCode);
        }

        /// <summary>
        /// Import: the list of objects shared with the user.
        /// </summary>
        public void showMessagePage()
        {
            RibbonCommands.HandleMenuAction(Constants.RIBBON_VIEWS_SPREADSHEET_EXPOSE);
        }

        /// <summary>
        /// Sign in: the account settings.
        /// </summary>
        public void showAccountPage()
        {
            RibbonCommands.HandleMenuAction(Constants.RIBBON_FORMS_SPREADSHEET_IMPORT_LOGIN);
        }

        private static void Show(string text, Icon icon)
        {
            CustomMessageBox box = new CustomMessageBox(text, Strings.MSGBOX_TITLE, MessageBoxButtons.OK, icon.ToBitmap());
            box.ShowDialog();
            box.Dispose();
        }
    }
}
