/*
 * Application exception that carries only a message.
 */
using System;

namespace RensaLio
{
    public class RenriroException : ApplicationException
    {
        public RenriroException(string message)
            : base(message)
        {
        }
    }
}
