/*
 * Declares a node descriptor built on INodeItem, and an async client that fetches named
 * collections by three optional strings or by one query.
 */
using System;
using System.Threading.Tasks;

public interface INodeDescriptor : INodeItem
{
    Guid GetId();
    TrackingKind GetDefinition();
    string Description { get; }
    NodeContext? Context { get; }
    NodeOptions GetOptions();
}

internal interface IServiceClient
{
    Task<NamedCollection> FetchAsync(string? first, string? second, string? third);
    Task<NamedCollection?> QueryAsync(string query);
}
