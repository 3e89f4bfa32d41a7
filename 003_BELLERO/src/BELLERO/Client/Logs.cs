/*
 * Pairs an untyped ws object with a log string, both publicly writable.
 */
using System;
namespace BELLERO.Client
{
    public class Logs
    {

        public Object ws;
        public string logs;
        public Logs(Object ws, string logs)
        {
            this.ws = ws;
            this.logs = logs;
        }
    }
}
