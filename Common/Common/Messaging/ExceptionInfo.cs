namespace Finkit.ManicTime.Common.Messaging
{
    /// <summary>
    /// The error that the tracker sends back in place of a response.
    /// </summary>
    public class ExceptionInfo
    {
        public string Message { get; set; }
    }
}
