// Stand-in for the NetOffice wrapper library and for Excel/Office behind it (not served by any registry
// here). Written from the project's callers; an in-memory object model, see README (stubs).
using System;

namespace NetOffice
{
    /// <summary>Base of every object of the stand-in object model. The objects are the model itself:
    /// Dispose only counts the wrapper as released, and callers may keep using what they disposed.</summary>
    public class COMObject : IDisposable
    {
        bool disposed;
        public COMObject() { NetOffice.Core.Default.Opened(); }

        public virtual void Dispose()
        {
            if (disposed) return;
            disposed = true;
            NetOffice.Core.Default.Closed();
        }
    }
}

// Bookkeeping of the wrapper objects, read as NetOffice.Core.Default.ProxyCount: how many are open
// (made and not yet disposed). A namespace, so that `using NetOffice;` adds no type named Core.
namespace NetOffice.Core
{
    public static class Default
    {
        static int count;
        public static int ProxyCount { get { return count; } }
        internal static void Opened() { System.Threading.Interlocked.Increment(ref count); }
        internal static void Closed() { System.Threading.Interlocked.Decrement(ref count); }
    }
}

// Namespaces the callers import without using a type from them.
namespace NetOffice.Attributes { internal static class Imported { } }
namespace NetOffice.ExcelApi.Tools { internal static class Imported { } }
namespace NetOffice.OfficeApi.Tools.Utils { internal static class Imported { } }

namespace stdole
{
    /// <summary>Stand-in for the OLE picture interfaces (types only; pictures are made by WinForms' AxHost).</summary>
    public interface IPictureDisp { }
    public interface Picture : IPictureDisp { }
}

namespace NetOffice.ExcelApi.Enums
{
    public enum XlAutoFilterOperator { xlAnd = 1, xlOr, xlTop10Items, xlBottom10Items, xlTop10Percent, xlBottom10Percent, xlFilterValues }
    public enum XlBordersIndex { xlEdgeLeft, xlEdgeTop, xlEdgeBottom, xlEdgeRight }
    public enum XlCellType { xlCellTypeVisible }
    public enum XlCutCopyMode { xlCopy = 1, xlCut }
    public enum XlDeleteShiftDirection { xlShiftToLeft, xlShiftUp }
    public enum XlDirection { xlToLeft, xlUp }
    public enum XlFileFormat { xlOpenXMLWorkbook }
    public enum XlInsertShiftDirection { xlShiftDown, xlShiftToRight }
    public enum XlListObjectSourceType { xlSrcRange }
    public enum XlMousePointer { xlDefault, xlWait }
    public enum XlPasteType { xlPasteAll, xlPasteValuesAndNumberFormats }
    public enum XlReferenceStyle { xlA1, xlR1C1 }
    public enum XlSheetVisibility { xlSheetHidden, xlSheetVeryHidden, xlSheetVisible }
    public enum XlWindowState { xlMaximized, xlMinimized, xlNormal }
    public enum XlYesNoGuess { xlGuess, xlYes, xlNo }
}

namespace NetOffice.OfficeApi.Enums
{
    public enum MsoControlType { msoControlButton, msoControlPopup, msoControlSplitDropdown }
    public enum MsoCTPDockPosition { msoCTPDockPositionLeft, msoCTPDockPositionRight }
    public enum MsoCTPDockPositionRestrict { msoCTPDockPositionRestrictNone, msoCTPDockPositionRestrictNoChange }
    public enum MsoShapeType { msoChart, msoComment, msoFormControl }
}
