/*
 * Exception type derived from TGException, with the usual constructors forwarding a message, an
 * inner exception or serialization data to the base.
 */
using System;
using System.Runtime.Serialization;
using SyleRex.TG.Core.Exceptions;
using JetBrains.Annotations;

namespace SyleRex.TG.Core.Stateful
{
    public class ConcurrentInitException : TGException
    {
        public ConcurrentInitException() { }
        public ConcurrentInitException(string message) : base(message) { }
        /// <summary>
        /// Used when deserializing the exception; info must not be null.
        /// </summary>
        protected ConcurrentInitException(
            [NotNull] SerializationInfo info,
            StreamingContext context) : base(info, context) { }
        public ConcurrentInitException(string message, Exception innerException) : base(message, innerException) { }
    }
}
