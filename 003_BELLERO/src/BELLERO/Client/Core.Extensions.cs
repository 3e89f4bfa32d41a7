using System;
using NetOffice.ExcelApi;

namespace BELLERO.Client
{
    public static partial class Core
    {
        /// <summary>
        /// Command bars the right-click entries go to: the cell context menu and the context menu
        /// shown inside a table.
        /// </summary>
        public const string RIBBON_BELLERO_TOOL = "Cell";
        public const string CMD_MENU_BAR = "List Range Popup";

        /// <summary>
        /// Runs a context-menu job with screen updating off, so Excel does not redraw each step,
        /// and restores the previous setting afterwards.
        /// </summary>
        public static void DoWithMinimizedMode(Action action)
        {
            bool screenUpdating = application.ScreenUpdating;
            application.ScreenUpdating = false;
            try
            {
                action();
            }
            finally
            {
                application.ScreenUpdating = screenUpdating;
            }
        }
    }

    public static class CoreExtensions
    {
        /// <summary>
        /// Runs the action on Excel's GUI thread, the thread of Core.dispatcher; directly when
        /// already on it.
        /// </summary>
        public static void InvokeOnGuiThread(this Application application, Action action)
        {
            if (Core.dispatcher == null || Core.dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                Core.dispatcher.Invoke(action);
            }
        }

        /// <summary>
        /// The sheet passed by an Excel event as a COM object, as a worksheet; null for a chart
        /// sheet.
        /// </summary>
        public static Worksheet GetWorksheet(this object sheet)
        {
            return sheet as Worksheet;
        }
    }
}
