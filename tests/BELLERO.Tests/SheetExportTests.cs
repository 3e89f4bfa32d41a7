/*
 * Tests for the sheet-export side of the client: how formulas are rewritten, how name lists are
 * filtered, how shared objects are stored in worksheet custom properties, and how Core.Dispatch
 * behaves during shutdown. The formula tests are pure calls with no shared state. The storage
 * tests build a fresh Excel workbook through NetOffice and temporarily swap the static
 * Configurator email, restoring it in Dispose. The storage and dispatch classes share the "BELLERO
 * config" collection, so xUnit never runs them in parallel while they change static configuration
 * and the static dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using BELLERO.Client;
using BELLERO.Client.Common;
using NetOffice.ExcelApi;
using SheetExport;
using Xunit;

namespace BELLERO.Tests
{
    /// <summary>
    /// The sync engine's formula-reference rules (FormulaReferenceShifter), which run on every
    /// push and pull of formulas, and the name list rule of NamedReference.
    /// </summary>
    public class SheetExportFormulaTests
    {
        [Fact]
        public void ShiftFormula_drops_the_own_sheet_qualifier_and_refuses_foreign_or_external_references()
        {
            // A reference qualified with the object's own sheet keeps only the reference.
            Assert.Equal("=SUM(x:y)", FormulaReferenceShifter.ShiftFormula("=SUM(Sheet1!x:y)", 0, 0, "Sheet1"));
            // Another sheet, or the same sheet of another workbook, cannot be shared: #REF.
            Assert.Equal(FormulaReferenceShifter.RefErrorText, FormulaReferenceShifter.ShiftFormula("=SUM(Other1!x:y)", 0, 0, "Sheet1"));
            Assert.Equal(FormulaReferenceShifter.RefErrorText, FormulaReferenceShifter.ShiftFormula("=SUM([Book]Sheet1!x:y)", 0, 0, "Sheet1"));
            // Text without references is left as it is, whatever the move.
            Assert.Equal("plain text", FormulaReferenceShifter.ShiftFormula("plain text", 3, 2, "Sheet1"));
        }

        [Fact]
        public void ShiftFormulaArray_turns_only_a_failing_cell_into_REF_and_passes_non_text_through()
        {
            // Lower bounds of 1 give a 1-based 1x3 array, the shape Excel uses for range values,
            // so the indices run from [1,1] to [1,3].
            object[,] values = (object[,])Array.CreateInstance(typeof(object), new[] { 1, 3 }, new[] { 1, 1 });
            values[1, 1] = 4.5;
            // With no base sheet a range reference cannot be checked: that cell's shift throws.
            values[1, 2] = "=x:y";
            // This formula has no references, so it must come back unchanged while the cell next
            // to it fails.
            values[1, 3] = "=1+2";

            // A null base sheet makes only the range cell throw; the other cells are still
            // processed, and the double is returned as it is.
            object[,] shifted = FormulaReferenceShifter.ShiftFormulaArray(values, 1, 1, "A1:C1", null);

            Assert.Equal(4.5, shifted[1, 1]);
            Assert.Equal(FormulaReferenceShifter.RefErrorText, shifted[1, 2]);
            Assert.Equal("=1+2", shifted[1, 3]);
        }

        [Fact]
        public void ExceptKnownNames_keeps_in_order_the_names_no_reference_has()
        {
            // These references cover only the names A and C.
            var references = new List<NamedReference>
            {
                new NamedReference("A", "A", "=Sheet1!$A$1", "=Sheet1!$A$1"),
                new NamedReference("C", "C", "=Sheet1!$C$1", "=Sheet1!$C$1"),
            };

            // "A:B:C:D:B" splits into A, B, C, D, B; dropping A and C leaves B, D, B in input
            // order, with the repeated B kept.
            Assert.Equal(new[] { "B", "D", "B" }, NamedReference.ExceptKnownNames("A:B:C:D:B", references));
            // A null name list gives an empty result rather than an exception.
            Assert.Empty(NamedReference.ExceptKnownNames(null, references));
        }
    }

    /// <summary>
    /// Shared objects are stored as JSON in worksheet custom properties (BELLEROObj.Save, loaded
    /// back by BELLEROObj.Deserialize) through CustomPropertyHelper.
    /// </summary>
    [Collection("BELLERO config")]
    public class SheetExportStorageTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own new workbook and
        /// worksheet.
        /// </summary>
        private readonly Worksheet ws;
        /// <summary>
        /// Configurator.config is static, so the email is kept here and put back in Dispose.
        /// </summary>
        private readonly string savedEmail;

        public SheetExportStorageTests()
        {
            CommonTestHome.Ensure();
            savedEmail = Configurator.config.email;
            Configurator.config.email = "owner@example.com";
            // A dispatcher that is already set is left alone.
            if (Core.dispatcher == null)
            {
                Core.dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            }
            Workbook wb = new Application().Workbooks.Add();
            ws = (Worksheet)wb.Worksheets[1];
        }

        public void Dispose()
        {
            Configurator.config.email = savedEmail;
        }

        private BELLEROObj NewObject(string description)
        {
            // The tests read 4 and 5 back as firstRow and firstCol, and the last true as
            // exportFormula.
            return new BELLEROObj(ws, description, null, null, 3, 2, ObjType.ORIGINAL, false, 4, 5, "127.0.0.1", false, null, true);
        }

        [Fact]
        public void Save_stores_the_object_under_its_key_and_Deserialize_loads_it_back()
        {
            BELLEROObj obj = NewObject("quarterly");
            obj.id = "view-1";

            // The first argument is the overwrite flag; it is not needed for a first save.
            obj.Save(false, false);

            string stored = CustomPropertyHelper.GetCustomPropertyValue(ws, obj.GetLocalKey());
            Assert.NotNull(stored);
            Assert.StartsWith(BELLEROObj.BELLERO_OJB_TAG, obj.GetLocalKey());
            BELLEROObj loaded = BELLEROObj.Deserialize(ws, stored);
            // Deserialize attaches the worksheet it is given to the loaded object.
            Assert.Same(ws, loaded.ws);
            Assert.Equal(obj.localId, loaded.localId);
            Assert.Equal("view-1", loaded.id);
            Assert.Equal("quarterly", loaded.description);
            Assert.Equal(ObjType.ORIGINAL, loaded.type);
            Assert.Equal(4, loaded.firstRow);
            Assert.Equal(5, loaded.firstCol);
            Assert.True(loaded.exportFormula);
        }

        [Fact]
        public void Recipients_get_their_permissions_when_there_is_no_sender()
        {
            // With no sender, the recipient list is split, the blank entry after the trailing
            // separator is ignored, and the address is lowercased.
            BELLEROObj obj = new BELLEROObj(ws, "shared", null, "Bob@Example.com; ", 3, 2, ObjType.Standalone, false, 4, 5, "127.0.0.1", false, null, true);

            Assert.Equal("bob@example.com", Assert.Single(obj.usersPermissionObj).userPermission.mail);
        }

        [Fact]
        public void Save_of_a_changed_object_needs_overwrite_and_then_keeps_one_property()
        {
            BELLEROObj obj = NewObject("report");
            obj.comment = "first";
            obj.Save(false, false);
            obj.comment = "second";

            // Saving changed content under an existing key without overwrite throws, and the
            // stored JSON still holds the first comment.
            Assert.ThrowsAny<Exception>(() => obj.Save(false, false));
            Assert.Contains("\"first\"", CustomPropertyHelper.GetCustomPropertyValue(ws, obj.GetLocalKey()));

            obj.Save(true, false);
            // With overwrite, the property is replaced rather than added a second time.
            Assert.Single(ws.CustomProperties.Cast<CustomProperty>(), p => p.Name == obj.GetLocalKey());
            Assert.Equal("second", BELLEROObj.Deserialize(ws, CustomPropertyHelper.GetCustomPropertyValue(ws, obj.GetLocalKey())).comment);
        }

        [Fact]
        public void CustomPropertyHelper_replaces_a_value_deletes_by_name_and_reads_missing_or_non_text_as_null()
        {
            CustomPropertyHelper.SetCustomProperty(ws, "bellero.stock.1", "a");
            CustomPropertyHelper.SetCustomProperty(ws, "bellero.stock.1", "b");
            // A numeric property is added directly, so the helper's non-text case can be checked.
            ws.CustomProperties.Add("number", 7);

            Assert.Single(ws.CustomProperties.Cast<CustomProperty>(), p => p.Name == "bellero.stock.1");
            Assert.Equal("b", CustomPropertyHelper.GetCustomPropertyValue(ws, "bellero.stock.1"));
            Assert.Null(CustomPropertyHelper.GetCustomPropertyValue(ws, "number"));

            CustomPropertyHelper.DeleteCustomProperty(ws, "bellero.stock.1");
            Assert.Null(CustomPropertyHelper.GetCustomPropertyValue(ws, "bellero.stock.1"));
            // A missing name is only logged.
            CustomPropertyHelper.DeleteCustomProperty(ws, "bellero.stock.1");
        }
    }

    /// <summary>
    /// Core.Dispatch while Core.Shutdown runs: Shutdown disables dispatching, then joins the
    /// background threads on the dispatcher's thread, which runs nothing more.
    /// </summary>
    [Collection("BELLERO config")]
    public class CoreDispatchTests
    {
        [Fact]
        public void Dispatch_waiting_for_the_dispatcher_returns_null_once_dispatching_is_disabled()
        {
            System.Windows.Threading.Dispatcher excel = Core.dispatcher;
            // The private static flag is reached through reflection so the test can flip it as
            // Shutdown does.
            FieldInfo disabled = typeof(Core).GetField("dispatchDisabled", BindingFlags.Static | BindingFlags.NonPublic);
            // This thread plays Excel's in Shutdown: it never runs the queued callback.
            Core.dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            // This sentinel shows whether Dispatch returned at all, since a proper return here is
            // null.
            object result = "not returned";
            // Dispatch queues the callback on this thread's dispatcher, which never pumps, so the
            // callback cannot run. IsBackground keeps a stuck thread from holding the process
            // open.
            var background = new Thread(() => result = Core.Dispatch(new Func<object, object>(o => "ran"), null)) { IsBackground = true };
            try
            {
                background.Start();
                // The pause lets the background thread reach its wait before the flag is set, so
                // the waiting path is the one tested.
                Thread.Sleep(300);
                disabled.SetValue(null, true);

                // Within 5 s of disabling, Dispatch must stop waiting and return null instead of
                // "ran".
                Assert.True(background.Join(5000));
                Assert.Null(result);
            }
            finally
            {
                // The flag and the dispatcher are static and shared with the collection's other
                // tests, so both are restored even when an assertion fails.
                disabled.SetValue(null, false);
                Core.dispatcher = excel;
            }
        }
    }
}
