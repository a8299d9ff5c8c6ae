/*
 * Exception types for the engine, each a direct Exception subclass that carries only a message.
 * Most pass the caller's text through unchanged; FunctionNotImplementedException appends its own
 * suffix, and the three enum-value exceptions take no argument and supply fixed texts.
 */
using System;

namespace SolleTix.Engine.Exceptions
{
    public class InvalidTypeException : Exception
    {
        public InvalidTypeException(string message) : base(message) { }
    }

    public class InvalidParameterException : Exception
    {
        public InvalidParameterException(string message) : base(message) { }
    }

    public class FunctionNotImplementedException : Exception
    {
        /// <summary>
        /// Pass only the feature's name: "Export" becomes "Export is not implemented".
        /// </summary>
        public FunctionNotImplementedException(string message) : base(message + " is not implemented") { }
    }

    public class VerificationException : Exception
    {
        public VerificationException(string message) : base(message) { }
    }

    public class InvalidSGException : Exception
    {
        public InvalidSGException(string message) : base(message) { }
    }

    public class InvalidSAException : Exception
    {
        public InvalidSAException(string message) : base(message) { }
    }

    public class InvalidPulseEnumValueException : Exception
    {
        /// <summary>
        /// Fixed message; nothing identifies which value was invalid.
        /// </summary>
        public InvalidPulseEnumValueException() : base("Invalid pulse type value") { }
    }

    public class InvalidModulationEnumValueException : Exception
    {
        public InvalidModulationEnumValueException() : base("Invalid modulation type value") { }
    }

    public class InvalidEventEnumValueException : Exception
    {
        public InvalidEventEnumValueException() : base("Invalid event type value") { }
    }
}//End of namespace SolleTix.Engine.Exceptions
