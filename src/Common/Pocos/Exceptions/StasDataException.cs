/*
 * Defines an exception that carries only a message, which is passed to the base Exception.
 */
using System;

namespace Platinum.Common.Pocos.Exceptions
{
    public class StasDataException : Exception
    {
        public StasDataException(string message) : base(message)
        {
        }
    }
}
