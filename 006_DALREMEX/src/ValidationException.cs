/*
 * Exception type with the usual constructors, plus the protected serialization constructor that
 * lets the [Serializable] type be rebuilt from SerializationInfo and StreamingContext.
 */
using System;
using System.Runtime.Serialization;

namespace DALREMEX
{
    [Serializable]
    public class ValidationException : Exception
    {
        public ValidationException() : base()
        {
        }

        public ValidationException(string message) : base(message)
        {
        }

        public ValidationException(string message, Exception ex) : base(message, ex)
        {
        }
        protected ValidationException(SerializationInfo info, StreamingContext ctx) : base(info, ctx)
        {
        }
    }
}
