/*
 * Entity with a Guid key, a set of related keys and a tag name.
 */
using System;
using System.Collections.Immutable;

internal interface ITaggedEntity
{
    Guid GetKey();
    ImmutableHashSet<Guid> GetRelatedKeys();
    string TagName { get; }
}
