/*
 * Holds an endpoint's path, five flags and a nullable UserRole value, and sends requests to a
 * stored handler delegate. Callers either pass the handler in, or use the shorter constructor,
 * which builds a nested DescriptorBinding from the same values and uses its Handle method. That
 * binding ignores the request's content and returns an already completed task whose result wraps a
 * new descriptor with identical values. Describe formats all seven values through a format string
 * looked up in StringTable.
 */
#nullable enable
using System;
using System.Threading.Tasks;

/// <summary>
/// Describes an endpoint and dispatches requests to its handler.
/// </summary>
internal sealed class EndpointDescriptor
{
    private readonly Func<CredentialRequest, Task<EndpointResult>> handler;
    /// <summary>
    /// Stays null when the handler is supplied; only the seven-value constructor sets it.
    /// </summary>
    private readonly DescriptorBinding? binding;
    private readonly string path;
    private readonly bool isCached;
    private readonly bool isSecure;
    private readonly bool isEnabled;
    private readonly bool isHidden;
    private readonly bool isTerminal;
    private readonly UserRole? rateLimit;

    public EndpointDescriptor(string path, bool isCached, bool isSecure, bool isTerminal, bool isEnabled, bool isHidden, UserRole? rateLimit, Func<CredentialRequest, Task<EndpointResult>> handler)
    {
        this.handler = handler;
        this.path = path;
        this.isCached = isCached;
        this.isSecure = isSecure;
        this.isTerminal = isTerminal;
        this.isEnabled = isEnabled;
        this.isHidden = isHidden;
        this.rateLimit = rateLimit;
    }

    public EndpointDescriptor(string path, bool isCached, bool isSecure, bool isTerminal, bool isEnabled, bool isHidden, UserRole? rateLimit)
    {
        this.path = path;
        this.isCached = isCached;
        this.isSecure = isSecure;
        this.isTerminal = isTerminal;
        this.isEnabled = isEnabled;
        this.isHidden = isHidden;
        this.rateLimit = rateLimit;
        // The binding must exist before the next line, because the handler is a method group bound
        // to this instance.
        binding = new DescriptorBinding(path, isCached, isSecure, isTerminal, isEnabled, isHidden, rateLimit);
        handler = binding.Handle;
    }

    internal string Describe()
    {
        // Arguments go in the order path, cached, secure, terminal, enabled, hidden, rate limit,
        // so the format string's placeholders {0} to {6} follow that order.
        return string.Format(StringTable.GetPropertyName(-1584529488), Path(), IsCached(), IsSecure(), IsTerminal(), IsEnabled(), IsHidden(), RateLimit());
    }

    public string Path()
    {
        return path;
    }

    public bool IsCached()
    {
        return isCached;
    }

    public bool IsSecure()
    {
        return isSecure;
    }

    public bool IsEnabled()
    {
        return isEnabled;
    }

    public bool IsHidden()
    {
        return isHidden;
    }

    public bool IsTerminal()
    {
        return isTerminal;
    }

    public UserRole? RateLimit()
    {
        return rateLimit;
    }

    /// <summary>
    /// Passes the request straight to the handler; none of the flags are checked here.
    /// </summary>
    public Task<EndpointResult> Dispatch(CredentialRequest request)
    {
        return handler(request);
    }

    /// <summary>
    /// Answers a request with a descriptor of the same endpoint.
    /// </summary>
    private sealed class DescriptorBinding
    {
        private readonly string path;
        private readonly bool isCached;
        private readonly bool isSecure;
        private readonly bool isTerminal;
        private readonly bool isEnabled;
        private readonly bool isHidden;
        private readonly UserRole? rateLimit;

        public DescriptorBinding(string path, bool isCached, bool isSecure, bool isTerminal, bool isEnabled, bool isHidden, UserRole? rateLimit)
        {
            this.path = path;
            this.isCached = isCached;
            this.isSecure = isSecure;
            this.isTerminal = isTerminal;
            this.isEnabled = isEnabled;
            this.isHidden = isHidden;
            this.rateLimit = rateLimit;
        }

        public string Path()
        {
            return path;
        }

        public bool IsCached()
        {
            return isCached;
        }

        public bool IsSecure()
        {
            return isSecure;
        }

        public bool IsTerminal()
        {
            return isTerminal;
        }

        public bool IsEnabled()
        {
            return isEnabled;
        }

        public bool IsHidden()
        {
            return isHidden;
        }

        public UserRole? RateLimit()
        {
            return rateLimit;
        }

        public Task<EndpointResult> Handle(CredentialRequest request)
        {
            // The new descriptor's handler is this same Handle method, so dispatching the returned
            // descriptor yields yet another copy with the same values. The request argument is
            // never read.
            return Task.FromResult(EndpointResult.From(new EndpointDescriptor(Path(), IsCached(), IsSecure(), IsTerminal(), IsEnabled(), IsHidden(), RateLimit(), Handle)));
        }
    }
}
