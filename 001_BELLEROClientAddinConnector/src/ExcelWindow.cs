using System;
using System.Runtime.InteropServices;

namespace BELLERO.Client.AddinConnector
{
    partial class Program
    {
        /// <summary>
        /// The native object model of an EXCEL7 window, as AccessibleObjectFromWindow hands it back
        /// for OBJID_NATIVEOM and the interface id passed there. It is reached only through
        /// IDispatch: ActivateInstances reads its Application property by late binding.
        /// </summary>
        [ComImport]
        [Guid("00020893-0000-0000-C000-000000000046")]
        [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
        public interface ExcelWindow
        {
        }
    }
}
