/*
 * Removes the add-in's tagged controls from Excel's standard menu bar and toolbar, and resets a
 * bar to its defaults when that removal fails; all errors are swallowed, so cleanup never throws.
 */
using NetOffice;
using System;
using BELLERO;
using System.Collections;
using NetOffice.OfficeApi;
using NetOffice.ExcelApi;
namespace BELLERO.Client
{
	/// <summary>
	/// Provide SpreadSheetSpace Excel-related interop function/code.
	/// </summary>
	static public partial class Core
	{
		#region Cleanup

		private static void ResetCommandBars()
		{
			try
			{
				// Disposes the previously cached collection before fetching a fresh one from the
				// application.
				if (commandBarCollection != null)
					commandBarCollection.Dispose();
				commandBarCollection = application.CommandBars;
				// A false result from any exception during deletion resets the whole bar instead.
				if (!DeleteTaggedControls(commandBarCollection[Globals.identifierPrefix_standardMenubar], Globals.tagPrefix))
						commandBarCollection[Globals.identifierPrefix_standardMenubar].Reset();
				if (!DeleteTaggedControls(commandBarCollection[Globals.identifierPrefix_standardToolbar], Globals.tagPrefix))
				commandBarCollection[Globals.identifierPrefix_standardToolbar].Reset();
			}
			catch
			{
			}
		}

		private static bool DeleteTaggedControls(CommandBar commandBar, string tagPrefix)
		{
			try
			{
				IEnumerator enu = commandBar.Controls.GetEnumerator();
				while (enu.MoveNext())
				{
					CommandBarControl controle = (CommandBarControl)enu.Current;
					// A control with a null Tag throws here, which makes the method return false.
					if (controle.Tag.StartsWith(tagPrefix))
						controle.Delete();
				}
				return true;
			}
			catch
			{
				return false;
			}
			finally
			{
				GC.Collect();
				GC.WaitForPendingFinalizers();
			}
		}


		#endregion Cleanup
	}
}
