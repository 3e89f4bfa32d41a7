/*
 * Runs a timed round-trip check on a workbook. StartTest publishes the whole first sheet through
 * BackgroundSync, binds a listed object to a new second sheet, synchronizes it and then starts a
 * background worker. The worker calls IsAlive repeatedly. Each call writes a square block of
 * random strings or empty values to the first sheet, waits, reads the same block from the second
 * sheet and compares them cell by cell. Any mismatch or error cancels the worker, and the
 * completion handler reports failure or success in the log text box.
 */
using System;
using System.Text;
using System.Windows.Forms;
using NetOffice.ExcelApi;
using System.ComponentModel;
using System.Reflection;
using System.Threading;

using NetOffice.OfficeApi.Enums;
using NetOffice.ExcelApi.Enums;
using NetOffice.Attributes;
using BELLERO.Client;
using BELLERO.Client.Common;

namespace SheetExport
{
	class CellGenerator
	{
		private TextBox LogTextBox;
		private Workbook twb ;
		private Worksheet payload;
		private Worksheet checkReads;
		private Range WrittenRange;
		private Range ReadMatched;
		/// <summary>
		/// Milliseconds slept after each write and again after each successful comparison, so one
		/// passing IsAlive call takes at least twice this value.
		/// </summary>
		private int WritePause=1000;
		/// <summary>
		/// Total run time of the worker loop in milliseconds; it is checked before each pass, so
		/// the last pass can end after it.
		/// </summary>
		private int RunDuration = 20000;
		/// <summary>
		/// Side length of the square block that is checked; passes alternate between this size and
		/// double it.
		/// </summary>
		private int rowsToCheck = 5;
		private int Log_index =1;

		BackgroundWorker worker = new BackgroundWorker();

		/// <summary>
		/// Cell block with a 1-based top-left corner and a size; the last cell is row + rows - 1,
		/// so Range(1, 1, 5, 5) covers A1:E5.
		/// </summary>
		private class Range
		{
			public int row, col, rows, cols;
			public Range(int row,int col, int rows, int cols)
			{
				this.row = row;
				this.col = col;
				this.rows = rows;
				this.cols = cols;
			}
		}

		private delegate object[,]  ReadRangeDelegate(Worksheet ws, Range range);
		private delegate bool WriteRangeDelegate(Worksheet ws, Range range, object[,] values);

		private static object[,] ReadRangeMethod(Worksheet ws, Range range)
		{
			try
			{
				NetOffice.ExcelApi.Range r = ws.Range(ws.Cells[range.row, range.col], ws.Cells[range.row + range.rows - 1, range.col + range.cols - 1]);
				
				// Value2 on a multi-cell range yields a 1-based object array, which is why IsAlive
				// indexes the result from 1.
				object[,] v= (object[,])r.Value2;
				r.Dispose();
				return v;
			}
			catch (Exception e)
			{
				Logger.Error("Error Reading the range..", e);
				// A null result makes IsAlive skip the comparison and report failure.
				return null;
			}
		}
		private static bool WriteRangeMethod(Worksheet ws, Range range,object[,] values)
		{
			try
			{
				NetOffice.ExcelApi.Range r = ws.Range(ws.Cells[range.row, range.col], ws.Cells[range.row + range.rows - 1, range.col + range.cols - 1]);
				// IsAlive builds the array with the same rows and columns as the range, so each
				// element lands on one cell.
				r.Value2 = values;
				r.Dispose();
				return  true;
			}
			catch (Exception e)
			{
				Logger.Error("Error writing the range..", e);
				if (e.InnerException != null)
				{
					Logger.Error(e.InnerException.Message + "  StackTrace  " + e.InnerException.StackTrace);
				}
				// False makes IsAlive throw, which ends the worker run.
				return false;
			}
		}
		private string RandomString(int size)
		{
			string txt = "qazwsxedcrfv tgbyhnujmikolp0+)654*32.1,m/.,zxcvbnm,l;[p=-0;lk9o'8iu7jy6gt'5hr4fed3swq21?\"_";
			// About half the calls return null, so roughly half the cells are written empty; an
			// empty cell reads back as null and counts as a match.
			if (r.Next(int.MaxValue) % 2 == 0)
				return null;
			
			StringBuilder builder = new StringBuilder();
			for (int i = 0; i < size; i++)
			{
				int index = r.Next(int.MaxValue) % txt.Length;
				// A leading ' = + or - would make the spreadsheet store the text as a prefix or a
				// formula, so the first character is drawn again until it is none of them.
				while (i == 0 && "'=+-".IndexOf(txt[index]) >= 0)
					index = r.Next(int.MaxValue) % txt.Length;
				builder.Append(txt.Substring(index, 1));
			}
			return builder.ToString();
			
		}
				
		private static Random r = new Random();
		readonly ReadRangeDelegate ReadRangeDlg = ReadRangeMethod;
		readonly WriteRangeDelegate WriteRangeDlg = WriteRangeMethod;
		
		public CellGenerator(int writePause, int runDuration, int rowsToCheck, TextBox LogTextBox, int Log_index)
		{
			this.RunDuration = runDuration;
			this.WritePause = writePause;
			this.LogTextBox = LogTextBox;
			this.rowsToCheck = rowsToCheck;
			this.Log_index = Log_index;
		}
		public CellGenerator()
		{
		}
		public void SetFilterCriteria()
		{
			MethodInfo m;
			// Only index 3 has a filter step; every other index returns without logging or
			// touching the text box.
			switch (Log_index)
			{
				case 3:
					// The step is looked up by name through reflection, invoked with no arguments,
					// and its result is cast to bool.
					m = this.GetType().GetMethod("PrepareFilter_otherFilters");
					break;
				default:
					return;
			}
			Logger.Info("Calling SetFilterCriteria.Log_index== " + Log_index);
			LogTextBox.Text="Set Filter To LIB " + Log_index  + " ..";
			LogTextBox.Update();
			
			if (!(bool)m.Invoke(this, null))
			{
				Logger.Error("Error Setting SetFilterCriteria for LB" + Log_index + " .");
				LogTextBox.Text = "Set Filter To LIB " + Log_index + " .. Error";
				return;
			}
			LogTextBox.Text = "Set Filter To LIB " + Log_index + " .. Done";
			
		}
		public bool StartTest()
		{
			// The handlers must be attached before RunWorkerAsync at the end of this method.
			worker.DoWork += worker_DoWork;
			worker.RunWorkerCompleted += worker_RunWorkerCompleted;
			twb = Core.application.Workbooks.Add(1);
			if (twb == null)
				return false;
			payload = twb.Worksheets[1] as Worksheet;

			// 1,048,576 rows by 16,384 columns is the full Excel grid, so the published range
			// covers the entire first sheet.
			int colsLimits = 16384;
			int rowsLimit = 1048576;

			NetOffice.ExcelApi.Range rng = payload.Range(payload.Cells[1, 1], payload.Cells[rowsLimit, colsLimits]);

			//BIG SHEET
			BELLERO.Client.UserObj user = new BELLERO.Client.UserObj(Configurator.config.id, Configurator.config.email==null?Configurator.config.email:Configurator.config.email.ToLower(), Configurator.config.user_name);
			BELLERO.Client.BELLEROObj belleroObj;
			BackgroundSync.PublishView(ObjType.SHEET, user, Configurator.config.user_name, "BIG_SHEET_TO_TEST " + DateTime.Now.ToString(), rng, rng, true, false, out  belleroObj, null, null,ViewState.live, null);

			NetOffice.ExcelApi.Range selectRange = payload.Cells[1, 1];
			object obj =  selectRange.Select();
			
			// The first object of the browse result is taken and mapped onto a new sheet starting
			// at A1.
			BELLERO.Client.BELLEROObj bellero_BIG_SHEET_list = API.GetObjectList(new BrowseRequest("", 0, 10, null)).belleroObjList[0];

			bellero_BIG_SHEET_list.firstRow = selectRange.Row;
			bellero_BIG_SHEET_list.firstCol = selectRange.Column;
			bellero_BIG_SHEET_list.firstRemoteRow = 1;
			bellero_BIG_SHEET_list.firstRemoteCol = 1;
			bellero_BIG_SHEET_list.remoteRows = -1;
			bellero_BIG_SHEET_list.remoteCols = -1;
			bellero_BIG_SHEET_list.isAutomatic = true;
			// With payload as the After argument, the new sheet is inserted right after the first
			// one, so it becomes Worksheets[2], the sheet read back as checkReads.
			bellero_BIG_SHEET_list.ws =(Worksheet)twb.Worksheets.Add(Type.Missing,payload,1);
			bellero_BIG_SHEET_list.partialType = PartialType.FULL_SHEET;
			
			BackgroundSync.SynchronizeObject(bellero_BIG_SHEET_list);

			NetOffice.ExcelApi.Range WS1 = payload.get_Range(payload.Cells[1, 1], payload.Cells[Core.rowsLimitsFull, Core.colsLimitsFull]);
			NetOffice.ExcelApi.Range WS2 = bellero_BIG_SHEET_list.ws.get_Range(bellero_BIG_SHEET_list.ws.Cells[1, 1], bellero_BIG_SHEET_list.ws.Cells[Core.rowsLimitsFull, Core.colsLimitsFull]);


			// The written and the read block both start at A1 and share one square size, so read
			// cell (i, j) is compared with written cell (i-1, j-1).
			WrittenRange = new Range(1,1,rowsToCheck,rowsToCheck);
			ReadMatched = new Range(1, 1,rowsToCheck,rowsToCheck);
			checkReads =  twb.Worksheets[2] as Worksheet;

			worker.RunWorkerAsync();
			return true;
		}
		private void worker_DoWork(object o ,DoWorkEventArgs e)
		{
			Logger.Info("worker_DoWork Started.");

			try
			{
				
					Thread.Sleep(2000);

				DateTime start = System.DateTime.Now;
				// With the defaults (pause 1000, duration 20000), each passing call sleeps at
				// least 2000 ms, so at most ten passes run.
				while ((System.DateTime.Now - start).TotalMilliseconds < RunDuration)
				{
					
					if (!IsAlive(payload, WrittenRange, checkReads, ReadMatched))
					{
						throw new Exception("Sheet Content Mismatch!");
					}
					// With rowsToCheck 5, the passes alternate 5x5, 10x10, 5x5 and so on; both
					// fields are set to the same new Range.
					if (WrittenRange.rows == rowsToCheck)
					{
						
						WrittenRange = ReadMatched = new Range(1, 1, 2 * rowsToCheck, 2 * rowsToCheck);
					}
					else
					{
						WrittenRange = ReadMatched = new Range(1, 1, rowsToCheck, rowsToCheck);
					}

				}
			}
			catch (Exception err)
			{
				Logger.Error("Error in Test Thread.",err);
				// Setting Cancel makes RunWorkerCompletedEventArgs.Cancelled true, which the
				// completion handler reports as a failed test.
				e.Cancel = true;
				return;
			}
		}
		private void worker_RunWorkerCompleted(object o, RunWorkerCompletedEventArgs e)
		{
			if( e.Cancelled)
			{
				LogTextBox.Text = "Set Filter To LIB " + Log_index + " .. Test Failed";
				Logger.Error("Calling SetFilterCriteria.  .. Test Failed");
				return;
			}
			
			LogTextBox.Text = "Set Filter To LIB " + Log_index +  " .. Test Succeeded";
			Logger.Info("Error Setting SetFilterCriteria for LB" + Log_index + " .. Test Succeeded");
		}
		private bool IsAlive(Worksheet payload, Range WrittenRange, Worksheet checkReads, Range ReadMatched)
		{
			
			object[,] writeArray = new object[WrittenRange.rows, WrittenRange.cols];
			
			for (int i = 0; i < WrittenRange.rows; i++)
			{
				for (int j = 0; j < WrittenRange.cols; j++)
				{
					
					writeArray[i, j] = RandomString(50);
				}
			}
			
			// Writes go to the first sheet and reads come from checkReads, so a match means the
			// synchronized copy showed the new values within WritePause.
			if (!(bool)Core.TestDispatch(WriteRangeDlg, payload, new object[] { WrittenRange, writeArray }))
			{
				throw new Exception("Error writing Entire IB sheet.");
			}
			
			System.Threading.Thread.Sleep(WritePause);

			Logger.Info("reading data from sheet and compairing to what was written earlier..");
			object[,] po = (object[,]) Core.TestDispatch(ReadRangeDlg, checkReads, new object[] { ReadMatched});

			if (po == null)
			{
				Logger.Error("Skip comparing due to error in reading data from sheet..");
				return false;
			}
			// The read array is 1-based and the written one 0-based, hence the -1 offsets.
			for (int i = 1; i <= WrittenRange.rows; i++)
			{
				for (int j = 1; j <= WrittenRange.cols; j++)
				{
					// A null read passes only if null was written; a non-null read must equal the
					// written string.
					if (po[i, j] == null)
					{
						if (writeArray[i-1, j-1] == null)
							continue;
					}
					else
					{
						if (po[i, j].Equals(writeArray[i-1, j-1]))
							continue;
					}
					
					Logger.Error("Sheet Content Mismatch: (" + i + "," + j + "): " + po[i, j] + " !!!!!!!!!    Read from sheet And/Or Written in sheet: " + writeArray[i-1, j-1]);
					return false;
				}
			}
			System.Threading.Thread.Sleep(WritePause);

			return true;
		}
	}
}
