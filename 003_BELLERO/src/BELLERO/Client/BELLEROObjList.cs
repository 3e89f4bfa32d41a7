using System;
using System.Collections.Generic;

namespace BELLERO.Client
{
    /// <summary>
    /// Objects read from the custom properties of a sheet or workbook, with the NetOffice proxies
    /// that were opened to read them. Dispose releases those proxies.
    /// </summary>
    public class BELLEROObjList : IDisposable
    {
        public List<BELLEROObj> list = new List<BELLEROObj>();

        public List<object> allocatedComProxies = new List<object>();

        public BELLEROObjList()
        {
        }

        public void AddRange(BELLEROObjList other)
        {
            list.AddRange(other.list);
            allocatedComProxies.AddRange(other.allocatedComProxies);
        }

        public void Dispose()
        {
            foreach (object proxy in allocatedComProxies)
            {
                IDisposable disposable = proxy as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
            allocatedComProxies.Clear();
        }
    }
}
