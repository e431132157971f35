using System;
using System.Threading;
using System.Threading.Tasks;

namespace Finkit.ManicTime.Common.Messaging
{
    // PLACEHOLDER (issue 6)
    public class MessageClient
    {
        public bool IsConnected { get; private set; }

        public Task ConnectAsync(TimeSpan timeout, CancellationToken cancellationToken) => throw new NotImplementedException();

        public Task DisconnectAsync(CancellationToken cancellationToken) => throw new NotImplementedException();

        public Task EnumerateAsync<TResponse>(object request, Func<TResponse, CancellationToken, Task<bool>> onResponse, CancellationToken cancellationToken) => throw new NotImplementedException();
    }

    public class MessageHandlerException : Exception
    {
        public ExceptionInfo ExceptionInfo { get; }
    }

    public class ExceptionInfo
    {
        public string Message { get; set; }
    }

    public class MessagingModule : Autofac.Module
    {
    }
}
