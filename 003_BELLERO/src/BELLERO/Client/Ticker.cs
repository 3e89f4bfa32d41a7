/*
 * Stock entry with an ISIN, an alfacode and a name; the stock form builds a list of these from
 * JSON, sorts it by name, shows name in its combo box and uses alfacode as the value.
 */
using System;
using Newtonsoft.Json;

namespace BELLERO.Client
{
    public class Ticker
    {
        public Ticker(string isin, string alfacode, string name)
        {
            this.isin = isin;
            this.alfacode = alfacode;
            this.name = name;
        }

        private String _alfacode;
        public String alfacode
        {
            get { return _alfacode; }
            set { _alfacode = value; }
        }

        private String _isin;
        public String isin
        {
            get { return _isin; }
            set { _isin = value; }
        }

        private String _name;
        public String name
        {
            get { return _name; }
            set { _name = value; }
        }
    }
}
