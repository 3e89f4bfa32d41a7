/*
 * Exercises the BELLERO client's Excel object metadata and its grid merging through scenario
 * methods that each return a TestCaseResult; the failure fields are filled only when a check
 * fails. The metadata scenarios reset Excel by closing every workbook while Core's events are
 * removed. They then open a fresh workbook and build BELLEROObj instances against its first sheet.
 * Several scenarios overwrite the shared Configurator password and user name, and they restore the
 * saved values on each return path they take. Two static random generators make descriptions and
 * cell values differ between runs, and private helpers compare objects and 1-based arrays and
 * convert grids to and from separator-delimited text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BELLERO.Client;
using Common = BELLERO.Client.Common;
using NetOffice.ExcelApi;
using System.IO;
namespace SheetExport {
    internal partial class ExcelSyncScenarios {
        private static System.Windows.Forms.Timer refreshTimer;
        public ExcelSyncScenarios() {
        }
        /// <summary>
        /// One generator serves RandomUnicodeString and one serves RandomString; both are static,
        /// so every instance of this class draws from the same two sequences.
        /// </summary>
        private static Random unicodeRandom = new Random();
        private static Random charRandom = new Random();
        /// <summary>
        /// These paths sit in the current user's temp folder, take their file names from string
        /// resources, and are computed once when the class is first used.
        /// </summary>
        private static string firstTempPath
          = Path.Combine(Path.GetTempPath(), StringResources.GetResourceString(68757));
        private static string reportFilePath
          = Path.Combine(Path.GetTempPath(), StringResources.GetResourceString(68790));

        /// <summary>
        /// Builds a UTF-16 byte buffer two bytes per character and decodes it, so the result has
        /// exactly length chars.
        /// </summary>
        private string RandomUnicodeString(int length) {
            byte[] bytes = new byte[length * 2];
            for (int index = 0; index < length * 2; index += 2) {
                // Next(0xD7FF) returns 0 through 0xD7FE, all below the surrogate range
                // 0xD800–0xDFFF, so every byte pair decodes to one complete character and never to
                // half of a surrogate pair.
                int codePoint = unicodeRandom.Next(0xD7FF);
                // The high byte goes to the odd index and the low byte to the even index, which is
                // the little-endian order Encoding.Unicode expects; for example, 0x4E2D gives
                // bytes[index] = 0x2D and bytes[index + 1] = 0x4E.
                bytes[index + 1] = (byte)((codePoint & 0xFF00) >> 8);
                bytes[index] = (byte)(codePoint & 0xFF);
            }
            return Encoding.Unicode.GetString(bytes);
        }

        [TestCategory("metadata")]
        public TestCaseResult SerializationRoundTrip() {
            // Every open workbook is closed between RemoveAllEvents and AddAllEvents, so the close
            // runs while Core's event handlers are detached.
            Core.RemoveAllEvents();
            Core.application.Workbooks.Close();
            Core.AddAllEvents();
            // Adds and activates one new workbook, so ActiveWorkbook and ActiveSheet below refer
            // to it.
            Core.application.Workbooks.Add(1).Activate();
            // The result records the running method; failureType and failureMessage stay unset
            // unless a check fails.
            var result = new TestCaseResult(System.Reflection.MethodInfo.GetCurrentMethod());
            NetOffice.ExcelApi.Workbook workbook = Core.application.ActiveWorkbook;
            NetOffice.ExcelApi.Worksheet sheet = (NetOffice.ExcelApi.Worksheet)Core.application.ActiveSheet;
            var user = new UserObj(null, StringResources.GetResourceString(60223), null);
            // The object gets a random 255-character string, the numbers 10 and 20, type MASK and
            // the configured view server address, so every run serializes different text.
            var obj = new BELLEROObj(
              sheet,
              RandomUnicodeString(255),
              user,
              StringResources.GetResourceString(60252),
              10,
              20,
              BELLERO.Client.Common.ObjType.MASK,
              true, 20, 30,
              Common.Configurator.viewServerAddress,
              false,
              null,
              false);
            // The serialized message is fed straight back through Deserialize, with null as the
            // first argument, with no workbook round trip in between.
            var message = obj.Serialize();
            // This passes only if BELLEROObj.Equals finds the deserialized copy equal to the original.
            BELLEROObj obj2 = BELLEROObj.Deserialize(null, message);
            if (!obj.Equals(obj2)) {
              result.failureType = StringResources.GetResourceString(60349);
              result.failureMessage = StringResources.GetResourceString(60364);
            }
            return result;   /* if we serialized and deserialized, we are fine */
        }

        [TestCategory("metadata")]
        public TestCaseResult WorksheetObjectListLifecycle() {
            Core.RemoveAllEvents();
            Core.application.Workbooks.Close();
            Core.AddAllEvents();
            Core.application.Workbooks.Add(1).Activate();
            var result = new TestCaseResult(System.Reflection.MethodInfo.GetCurrentMethod());
            // The current credentials are saved before test values overwrite them, and each of the
            // four return paths below puts them back.
            var savedPassword = Common.Configurator.config.password;
            var savedUserName = Common.Configurator.config.user_name;
            Common.Configurator.config.password = StringResources.GetResourceString(60429);
            Common.Configurator.config.user_name = StringResources.GetResourceString(60494);
            // A second workbook is added on top of the one activated above, and the objects are
            // attached to the first sheet of this new workbook.
            var workbook = Core.application.Workbooks.Add(1);
            workbook.Activate();
            NetOffice.ExcelApi.Worksheet sheet = (NetOffice.ExcelApi.Worksheet)workbook.Sheets[1];
            var user = new UserObj(null, StringResources.GetResourceString(60223), null);
            var obj = new BELLEROObj(sheet,
        RandomUnicodeString(255),
        user,
        (Common.Configurator.config.user_name + StringResources.GetResourceString(60545)),
        10,
        20,
        BELLERO.Client.Common.ObjType.MASK,
        true, 20, 30,
        Common.Configurator.viewServerAddress,
        false,
        null,
        false);
            // Both objects are saved with Save(true, true) on the same sheet before the list is
            // read, so the first check expects both of them.
            obj.Save(true, true);
            var obj2 = new BELLEROObj(sheet,
        RandomUnicodeString(255),
        user,
        (Common.Configurator.config.user_name + StringResources.GetResourceString(60590)),
        10,
        20,
        BELLERO.Client.Common.ObjType.MASK,
        true, 20, 30,
        Common.Configurator.viewServerAddress,
        false,
        null,
        false);
            obj2.Save(true, true);
            // Each list fetched from the sheet is disposed before the next fetch or before
            // returning.
            BELLEROObjList wl = BELLEROObj.GetWsObjList(sheet);
            // The count check rejects extra entries and duplicates. Contains relies on
            // BELLEROObj.Equals to find the two saved objects.
            if (wl.list.Count != 2 || !(wl.list.Contains(obj) && wl.list.Contains(obj2))) {
              result.failureType = StringResources.GetResourceString(60661);
              // The actual count is appended to the message, so a run that finds three objects
              // reports that 3.
              result.failureMessage = StringResources.GetResourceString(60676) + wl.list.Count;
              wl.Dispose();
              Common.Configurator.config.password = savedPassword;
              Common.Configurator.config.user_name = savedUserName;
              return result;
            }
            wl.Dispose();
            // After obj is removed, the list is fetched again rather than reused, so the check
            // sees the sheet's state after the removal.
            obj.Remove();
            wl = BELLEROObj.GetWsObjList(sheet);
            // Exactly one entry must remain, and Equals must match it to obj2.
            if (wl.list.Count != 1 || !wl.list[0].Equals(obj2)) {
              result.failureType = StringResources.GetResourceString(60725);
              result.failureMessage = StringResources.GetResourceString(60740);
              wl.Dispose();
              Common.Configurator.config.password = savedPassword;
              Common.Configurator.config.user_name = savedUserName;
              return result;
            }
            wl.Dispose();
            obj2.Remove();
            wl = BELLEROObj.GetWsObjList(sheet);
            // Once both objects are removed, the sheet's list must be empty.
            if (wl.list.Count != 0) {
              result.failureType = StringResources.GetResourceString(60787);
              result.failureMessage = StringResources.GetResourceString(60802);
              wl.Dispose();
              Common.Configurator.config.password = savedPassword;
              Common.Configurator.config.user_name = savedUserName;
              return result;
            }
            wl.Dispose();
            // The test workbook closes without saving while events are detached, then the saved
            // credentials are restored.
            Core.RemoveAllEvents();
            workbook.Close(false);
            Core.AddAllEvents();
            Common.Configurator.config.password = savedPassword;
            Common.Configurator.config.user_name = savedUserName;
            return result;
        }

        [TestCategory("metadata")]
        public TestCaseResult WorkbookObjectListLifecycle() {
            Core.RemoveAllEvents();
            Core.application.Workbooks.Close();
            Core.AddAllEvents();
            Core.application.Workbooks.Add(1).Activate();
            var result = new TestCaseResult(System.Reflection.MethodInfo.GetCurrentMethod());
            var savedPassword = Common.Configurator.config.password;
            var savedUserName = Common.Configurator.config.user_name;
            Common.Configurator.config.password = StringResources.GetResourceString(60429);
            Common.Configurator.config.user_name = StringResources.GetResourceString(60494);
            // A second workbook is opened here as well, and both objects go on its first sheet.
            var workbook = Core.application.Workbooks.Add(1);
            workbook.Activate();
            NetOffice.ExcelApi.Worksheet sheet = (NetOffice.ExcelApi.Worksheet)workbook.Sheets[1];
            var user = new UserObj(null, StringResources.GetResourceString(60223), null);
            var obj = new BELLEROObj(sheet,
        RandomUnicodeString(255),
        user,
        (Common.Configurator.config.user_name + StringResources.GetResourceString(60590)),
        10,
        20,
        BELLERO.Client.Common.ObjType.MASK,
        true, 20, 30,
        Common.Configurator.viewServerAddress,
        false,
        null,
        false);
            obj.Save(true, true);
            var obj2 = new BELLEROObj(sheet,
        RandomUnicodeString(255),
        user,
        (Common.Configurator.config.user_name + StringResources.GetResourceString(60590)),
        10,
        20,
        BELLERO.Client.Common.ObjType.MASK,
        true, 20, 30,
        Common.Configurator.viewServerAddress,
        false,
        null,
        false);
            obj2.Save(true, true);
            // The first check reads the list for the whole workbook and keeps only its list field.
            List<BELLEROObj> objects = BELLEROObj.GetWbObjList(workbook).list;
            if (objects.Count != 2 || !(objects.Contains(obj) && objects.Contains(obj2))) {
              result.failureType = StringResources.GetResourceString(60661);
              result.failureMessage = StringResources.GetResourceString(60849) + objects.Count;
              Common.Configurator.config.password = savedPassword;
              Common.Configurator.config.user_name = savedUserName;
              return result;
            }
            obj.Remove();
            // After a removal, the checks use GetObjList() with no argument instead of the
            // per-workbook list, and they expect one entry and then zero.
            objects = BELLEROObj.GetObjList();
            if (objects.Count != 1 || !objects[0].Equals(obj2)) {
              result.failureType = StringResources.GetResourceString(60725);
              result.failureMessage = StringResources.GetResourceString(60898);
              Common.Configurator.config.password = savedPassword;
              Common.Configurator.config.user_name = savedUserName;
              return result;
            }
            obj2.Remove();
            objects = BELLEROObj.GetObjList();
            if (objects.Count != 0) {
              result.failureType = StringResources.GetResourceString(60787);
              result.failureMessage = StringResources.GetResourceString(60945);
              Common.Configurator.config.password = savedPassword;
              Common.Configurator.config.user_name = savedUserName;
              return result;
            }
            // The workbook closes without saving while events are removed, then the saved
            // credentials are restored before success is returned.
            Core.RemoveAllEvents();
            workbook.Close(false);
            Core.AddAllEvents();
            Common.Configurator.config.password = savedPassword;
            Common.Configurator.config.user_name = savedUserName;
            return result;
        }

        [TestCategory("metadata")]
        public TestCaseResult WorkbookObjectListLifecycleAlt() {
            Core.RemoveAllEvents();
            Core.application.Workbooks.Close();
            Core.AddAllEvents();
            Core.application.Workbooks.Add(1).Activate();
            var result = new TestCaseResult(System.Reflection.MethodInfo.GetCurrentMethod());
            var savedPassword = Common.Configurator.config.password;
            var savedUserName = Common.Configurator.config.user_name;
            Common.Configurator.config.password = StringResources.GetResourceString(60429);
            Common.Configurator.config.user_name = StringResources.GetResourceString(60494);
            var workbook = Core.application.Workbooks.Add(1);
            workbook.Activate();
            NetOffice.ExcelApi.Worksheet sheet = (NetOffice.ExcelApi.Worksheet)workbook.Sheets[1];
            var user = new UserObj(null, StringResources.GetResourceString(60223), null);
            // Both objects get the same fixed description and identical arguments; the checks
            // still expect two entries that Contains matches, and one entry equal to obj2 after
            // obj is removed.
            var obj = new BELLEROObj(sheet,
        StringResources.GetResourceString(60992),
        user,
        (Common.Configurator.config.user_name + StringResources.GetResourceString(60590)),
        10,
        20,
        BELLERO.Client.Common.ObjType.MASK,
        true, 20, 30,
        Common.Configurator.viewServerAddress,
        false,
        null,
        false);
            obj.Save(true, true);
            var obj2 = new BELLEROObj(sheet,
        StringResources.GetResourceString(60992),
        user,
        (Common.Configurator.config.user_name + StringResources.GetResourceString(60590)),
        10,
        20,
        BELLERO.Client.Common.ObjType.MASK,
        true, 20, 30,
        Common.Configurator.viewServerAddress,
        false,
        null,
        false);
            obj2.Save(true, true);
            List<BELLEROObj> objects = BELLEROObj.GetWbObjList(workbook).list;
            if (objects.Count != 2 || !(objects.Contains(obj) && objects.Contains(obj2))) {
              result.failureType = StringResources.GetResourceString(60661);
              result.failureMessage = StringResources.GetResourceString(60997) + objects.Count;
              Common.Configurator.config.password = savedPassword;
              Common.Configurator.config.user_name = savedUserName;
              return result;
            }
            obj.Remove();
            objects = BELLEROObj.GetObjList();
            if (objects.Count != 1 || !objects[0].Equals(obj2)) {
              result.failureType = StringResources.GetResourceString(60725);
              result.failureMessage = StringResources.GetResourceString(61046);
              Common.Configurator.config.password = savedPassword;
              Common.Configurator.config.user_name = savedUserName;
              return result;
            }
            obj2.Remove();
            objects = BELLEROObj.GetObjList();
            if (objects.Count != 0) {
              result.failureType = StringResources.GetResourceString(60787);
              result.failureMessage = StringResources.GetResourceString(61093);
              Common.Configurator.config.password = savedPassword;
              Common.Configurator.config.user_name = savedUserName;
              return result;
            }
            Core.RemoveAllEvents();
            workbook.Close(false);
            Core.AddAllEvents();
            Common.Configurator.config.password = savedPassword;
            Common.Configurator.config.user_name = savedUserName;
            return result;
        }

        /// <summary>
        /// Returns true only when id, description, rows, cols and type all match; any other field
        /// of the two objects is ignored.
        /// </summary>
        private bool AreObjectsEquivalent(BELLEROObj first,
          BELLEROObj second) {
            if (first.id == second.id &&
            first.description.Equals(second.description) &&
            first.rows == second.rows &&
            first.cols == second.cols &&
            first.type == second.type)
              return true;
            else
              return false;
        }

        /// <summary>
        /// Returns true when API.eventCreation leaves the object's localId equal to the id assigned
        /// just before the call; the result depends on the type, dynamicSize and useDefaultLocalId
        /// arguments.
        /// </summary>
        private bool CheckLocalIdAssignment(Common.ObjType type,
          bool dynamicSize, bool useDefaultLocalId) {
            var savedPassword = Common.Configurator.config.password;
            var savedUserName = Common.Configurator.config.user_name;
            Common.Configurator.config.password = StringResources.GetResourceString(60429);
            Common.Configurator.config.user_name = StringResources.GetResourceString(60494);
            var workbook = Core.application.Workbooks.Add(1);
            workbook.Activate();
            NetOffice.ExcelApi.Worksheet sheet = (NetOffice.ExcelApi.Worksheet)workbook.Sheets[1];
            Logger.Info(((NetOffice.ExcelApi.Workbook)sheet.Parent).Name);
            // The size is 10 by 20, or -1 by -1 when dynamicSize is set.
            int rows = 10;
            int cols = 20;
            if (dynamicSize) {
                rows = -1;
                cols = -1;
            }

            // The local name is either one fixed resource string or the configured user name
            // followed by a resource suffix.
            string localName = null;
            if (useDefaultLocalId)
                localName = StringResources.GetResourceString(61140);
            else
                localName = Common.Configurator.config.user_name + StringResources.GetResourceString(61161);
            // Unlike the scenarios above, the user is built from the configured id, email and user
            // name rather than from a null id.
            var user = new UserObj(Common.Configurator.config.id, Common.Configurator.config.email, Common.Configurator.config.user_name);
            var obj = new BELLEROObj(
              sheet,
              StringResources.GetResourceString(61260),
              user,
              localName,
              rows,
              cols,
              type,
              true,
              20, 30,
              Common.Configurator.viewServerAddress,
              false,
              null,
              false);
            // A fresh GUID string becomes the id before eventCreation, and a copy is kept so the
            // check can compare localId with it afterwards.
            obj.id = System.Guid.NewGuid().ToString();
            var expectedId = obj.id;
            BELLERO.Client.API.eventCreation(obj, null);
            // On mismatch, an error is logged and the credentials are restored before returning
            // false.
            if (!obj.localId.Equals(expectedId)) {
                BELLERO.Client.Logger.Error(StringResources.GetResourceString(61299));
                Common.Configurator.config.password = savedPassword;
                Common.Configurator.config.user_name = savedUserName;
                return false;
            }
            // After a passing check, eventImport runs on the same object, the workbook closes
            // without saving, and the credentials are restored.
            BELLERO.Client.API.eventImport(obj);
            workbook.Close(false);
            Common.Configurator.config.password = savedPassword;
            Common.Configurator.config.user_name = savedUserName;
            return true;
        }

        /// <summary>
        /// Returns true when both arrays are two-dimensional, have the same length in each
        /// dimension, and hold equal elements in every position.
        /// </summary>
        private bool AreArraysEqual(object[,] first,
          object[,] second) {
            if (first.Rank != 2 || second.Rank != 2)
              return false;
            if (first.GetLength(0) != second.GetLength(0))
              return false;
            if (first.GetLength(1) != second.GetLength(1))
              return false;
            // Indices run from 1 to GetLength inclusive, so both arrays need a lower bound of 1 in
            // each dimension, as those built by Array.CreateInstance in GridCopyTest have; a 10 by
            // 20 array is walked over rows 1–10 and columns 1–20.
            for (int row = 1; row <= first.GetLength(0); row++) {
                for (int col = 1; col <= first.GetLength(1); col++) {
                    // Elements are compared with Equals on the first array's element, so strings
                    // match by content and not by reference.
                    if (!(first[row, col]).Equals(second[row, col]))
                        return false;
                }
            }
            return true;
        }

        private string RandomString(int length) {
            // Each character is drawn from this resource string.
            string alphabet = StringResources.GetResourceString(10490);
            StringBuilder builder = new StringBuilder();
            for (int index = 0; index < length; index++) {
                // A non-negative random number is reduced modulo the alphabet length to pick one
                // position; with a 26-character alphabet, a draw of 1000 gives position 1000 % 26
                // = 12.
                int position = charRandom.Next(Int32.MaxValue) % alphabet.Length;
                builder.Append(alphabet.Substring(position, 1));
            }
            return builder.ToString();
        }

        /// <summary>
        /// Walks a zero-based size by size grid and joins the string form of every cell into one
        /// StringBuilder.
        /// </summary>
        private void SerializeGrid(string fileName,
          object[,] grid,
          int size,
          bool isNumeric,
          Common.ObjType type,
          string description) {
            StringBuilder builder = new StringBuilder();
            for (int row = 0; row < size; row++) {
                for (int col = 0; col < size; col++) {
                    builder.Append(grid[row, col].ToString());
                    if (col != size - 1) {
                        // U+001F separates cells within a row and U+001E separates rows, with no
                        // separator after the last cell or the last row; for a 2 by 2 grid of a,
                        // b, c, d the text is a␟b␞c␟d.
                        builder.Append('\u001F');
                    }
                }
                if (row != size - 1) {
                    builder.Append('\u001E');
                }
            }
        }

        /// <summary>
        /// Reverses the separator layout of SerializeGrid, reading the text from the named file
        /// into a zero-based size by size grid.
        /// </summary>
        private object[,] DeserializeGrid(string fileName,
          int size,
          bool isNumeric) {
            string content = null;
            string path = fileName;
            {
                // The whole file is read as UTF-8 into one string before splitting.
                using (StreamReader reader = new StreamReader(path, Encoding.UTF8))
                    content = reader.ReadToEnd();
            }
            // Rows are split on U+001E and cells on U+001F, and every cell is stored as a string
            // whatever isNumeric says.
            string[] lines = content.Split('\u001E');
            int row = 0;
            // The grid is fixed at size by size, so a file with more rows or more cells per row
            // than size throws IndexOutOfRangeException, and shorter rows leave null entries.
            object[,] grid = new object[size, size];
            foreach (string line in lines) {
                int col = 0;
                foreach (string cell in line.Split('\u001F')) {
                    grid[row, col] = cell;
                    col++;
                }
                row++;
            }
            // The file is deleted after it has been read, so each file can be deserialized only
            // once.
            if (path != null)
                File.Delete(path);
            return grid;
        }

        [TestCategory("functions")]
        public TestCaseResult GridCopyTest() {
            int rows = 10;
            int cols = 20;
            var result = new TestCaseResult(System.Reflection.MethodInfo.GetCurrentMethod());
            // The values are a 10 by 20 array with lower bounds of 1, filled with random
            // 30-character strings.
            object[,] values = (object[,])Array.CreateInstance(typeof(object), new int[]{rows,cols}, new int[]{1,1});
            for (int row = 1; row <= rows; row++) {
                for (int col = 1; col <= cols; col++) {
                    values[row, col] = RandomString(30);
                }
            }
            object[,] formulas = (object[,])Array.CreateInstance(typeof(object), new int[]{rows,cols}, new int[]{1,1});
            for (int row = 1; row <= rows; row++) {
                for (int col = 1; col <= cols; col++) {
                    formulas[row, col] = StringResources.GetResourceString(47833);
                }
            }
            // With every formula cell holding the same resource string, the merge must return an
            // array equal to the values.
            var merged = BackgroundSync.MergeFormulaValues(values, formulas);
            if (!AreArraysEqual(values , merged)) {
                result.failureType = StringResources.GetResourceString(60349);
                result.failureMessage = StringResources.GetResourceString(61332);
                return result;
            }
            // formulaGrid and valueGrid refer to the same arrays as formulas and values, so the
            // writes below change those arrays in place at row 5, column 10.
            object[,] formulaGrid = formulas;
            int formulaRow = rows/2;
            int formulaCol = cols/2;
            object[,] valueGrid = values;
            int valueRow = rows/2;
            int valueCol = cols/2;
            string marker = StringResources.GetResourceString(61393);
            object markerObj = marker;
            // The same marker string is placed in both grids at that cell, and the merge must
            // still equal the values.
            valueGrid[valueRow , valueCol] = marker;
            formulaGrid[formulaRow , formulaCol] = markerObj;
            merged = BackgroundSync.MergeFormulaValues(values, formulas);
            if (!AreArraysEqual(values , merged)) {
                result.failureType = StringResources.GetResourceString(60349);
                result.failureMessage = StringResources.GetResourceString(61438);
                return result;
            }
            // The third case uses 5 by 40 arrays with lower bounds of 1, half as many rows and
            // twice as many columns as the values.
            object[,] expected = (object[,])Array.CreateInstance(typeof(object), new int[]{rows/2,2*cols}, new int[]{1,1});
            formulas = (object[,])Array.CreateInstance(typeof(object), new int[]{rows/2,2*cols}, new int[]{1,1});
            for (int row = 1; row <= rows/2; row++) {
                for (int col = 1; col <= 2*cols; col++) {
                    // The row test always holds because 5 ≤ 10, so columns 1–20 copy values and
                    // the same resource formula, while columns 21–40 get one random string that
                    // goes into both expected and formulas.
                    if (row <= values.GetLength(0) && col <= values.GetLength(1))  {
                        expected[row , col] = values[row , col];
                        formulas[row , col] = StringResources.GetResourceString(47833);
                    }
                    else {
                        expected[row , col] = RandomString(30);
                        formulas[row , col] = expected[row , col];
                    }
                }
            }
            // Merging the 10 by 20 values with the 5 by 40 formulas must equal expected, which
            // means a 5 by 40 result whose columns beyond the values come from the formulas.
            merged = BackgroundSync.MergeFormulaValues(values, formulas);
            if (!AreArraysEqual(expected , merged)) {
                result.failureType = StringResources.GetResourceString(60349);
                result.failureMessage = StringResources.GetResourceString(61499);
                return result;
            }
            return result;
        }
    }
}
