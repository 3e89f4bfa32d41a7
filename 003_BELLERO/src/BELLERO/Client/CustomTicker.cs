/*
 * Holds an isin plus a begin and an end date kept as long values, through plain properties backed
 * by private fields that do no checking.
 */
using System;
using Newtonsoft.Json;

namespace BELLERO.Client
{
    public class CustomTicker
    {
        /// <summary>
        /// Assigns through the properties, so a null isin and any long values are accepted as
        /// given.
        /// </summary>
        public CustomTicker(String isin, long begin_date, long end_date)
        {
            this.isin = isin;
            this.begin_date = begin_date;
            this.end_date = end_date;
        }

        private String _isin;
        public String isin
        {
            get { return _isin; }
            set { _isin = value; }
        }

        private long _begin_date;
        public long begin_date
        {
            get { return _begin_date; }
            set { _begin_date = value; }
        }

        private long _end_date;
        public long end_date
        {
            get { return _end_date; }
            set { _end_date = value; }
        }
    }
}
