using System.Net.Sockets;

internal sealed partial class ReadValueHelper
{
    /// <summary>
    /// How a failed request failed: the host could not be reached, or any other way.
    /// </summary>
    internal enum ErrorClass
    {
        None,
        NotReachable
    }

    /// <summary>
    /// What a request came to: the value read from the answer, or the socket error when the host
    /// could not be reached.
    /// </summary>
    internal sealed class Outcome<T> where T : class
    {
        public Outcome(T value)
        {
            Value = value;
        }

        public Outcome(SocketException error)
        {
            Error = error;
        }

        public T Value { get; }

        public SocketException Error { get; }
    }
}
