using System.IO;
using System.Text;

namespace SheetExport
{
    /// <summary>
    /// Reads a pulled data file: the UTF-8 grid text that BuildPutData sends, 0x1F between cells
    /// and 0x1E between rows, into a 1-based grid of strings (see ParseGrid).
    /// </summary>
    internal static class CsvReader
    {
        public static object[,] Read(string path)
        {
            return BackgroundSync.ParseGrid(File.ReadAllText(path, Encoding.UTF8));
        }
    }
}
