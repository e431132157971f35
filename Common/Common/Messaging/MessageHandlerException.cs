using System;

namespace Finkit.ManicTime.Common.Messaging
{
    /// <summary>
    /// The tracker answered a request with an error.
    /// </summary>
    public class MessageHandlerException : Exception
    {
        public MessageHandlerException(ExceptionInfo exceptionInfo)
            : base(exceptionInfo.Message)
        {
            ExceptionInfo = exceptionInfo;
        }

        public ExceptionInfo ExceptionInfo { get; }
    }
}
