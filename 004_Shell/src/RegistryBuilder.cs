using System.Collections.Generic;

/// <summary>
/// Collects bindables in the order they are added; Build gives them as one registry.
/// </summary>
public sealed class RegistryBuilder
{
    private readonly List<IBindable> items = new List<IBindable>();

    public void Add(IBindable item)
    {
        items.Add(item);
    }

    public IHasChildren Build()
    {
        return new Registry(items.ToArray());
    }

    private sealed class Registry : IHasChildren
    {
        private readonly IReadOnlyList<IBindable> children;

        public Registry(IReadOnlyList<IBindable> children)
        {
            this.children = children;
        }

        public IReadOnlyList<IBindable> GetChildren()
        {
            return children;
        }
    }
}
