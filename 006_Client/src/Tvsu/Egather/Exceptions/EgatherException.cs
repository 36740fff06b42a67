/*
 * Three exception types, each with the three usual constructors that forward straight to
 * Exception. They carry no extra data, so a handler can only tell them apart by type and message.
 * The constructor taking an inner exception keeps the original failure reachable through
 * InnerException.
 */
using System;
namespace Tvsu.Egather.Exceptions
{
    
    public class EgatherIOException : Exception
    {
        public EgatherIOException()
            : base()
        {
        }

        public EgatherIOException(String msg)
            : base(msg)
        {
        }

        public EgatherIOException(String msg, Exception inner)
            : base(msg, inner)
        {
        }
    }

    public class EgatherRuntimeException : Exception
    {
        public EgatherRuntimeException()
            : base()
        {
        }

        public EgatherRuntimeException(String msg)
            : base(msg)
        {
        }

        public EgatherRuntimeException(String msg,Exception inner)
            : base(msg,inner)
        {
        }
    }

    public class EgatherGeneralException : Exception
    {
        public EgatherGeneralException()
            : base()
        {
        }

        public EgatherGeneralException(String msg)
            : base(msg)
        {
        }

        public EgatherGeneralException (String msg, Exception inner)
            : base(msg, inner)
        {
        }
    }
}
