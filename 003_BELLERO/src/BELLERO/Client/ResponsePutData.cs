/*
 * Carries value and formula grids as two-dimensional object arrays, plus a listTableInWs string.
 * The constructor sets these three, and buffer stays null unless it is assigned afterwards.
 */
using System.Windows.Forms;
using System.IO.Compression;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Newtonsoft.Json;

namespace BELLERO.Client
{
    public class ResponsePutData
    {

        public object[,] values;
        public object[,] formulas;
        public byte[] buffer;
        public string listTableInWs;

        public ResponsePutData(object[,] values, object[,] formulas, string listTableInWs)
        {
            this.values = values;
            this.formulas = formulas;
            this.listTableInWs = listTableInWs;
        }
    }
}
