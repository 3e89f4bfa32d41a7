/*
 * Exception with a message and optional inner cause; not being a LanlerioException,
 * HandleException shows its generic fallback text.
 */
using System;
using System.Runtime.Serialization;

namespace BELLERO.Client.Common
{
    public class RejectedCallException : Exception
    {
        public RejectedCallException(string message) : base(message)
        {
        }

        public RejectedCallException(string message, Exception inner) : base(message, inner)
        {
        }


        protected RejectedCallException(SerializationInfo info, StreamingContext context)
        {
        }
    }
}
