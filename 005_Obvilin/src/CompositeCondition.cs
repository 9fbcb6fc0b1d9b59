/*
 * Combines child rules under Or, And or Not logic, renders the tree as text and converts it into a
 * serializable node.
 */
using System.Collections.Generic;
using System.Linq;
using Obvilin.Service.Shared;

public sealed class CompositeCondition : Rule
{
	private readonly FilterMode _kind;
	private readonly IEnumerable<Rule> _children;

	public CompositeCondition(FilterMode kind, IEnumerable<Rule> children)
	{
		this._kind = kind;
		this._children = children;
	}

	public FilterMode Mode() => this._kind;

	public IEnumerable<Rule> Children() => this._children;

	public override string ToString() 
	{
		// And joins children with a space, Or and Not with ", "; for example Not over a and b
		// prints "NOT(a, b)".
		var commas = this.Mode() != FilterMode.And;		
		return (this.Mode() == FilterMode.Not ? "NOT" : string.Empty) + '(' + (string.Join(commas ? ", " : " ", this.Children())) + ')';
	}

	/// <summary>
	/// The children are enumerated on every call, so a lazy sequence is evaluated again. With no
	/// children, Or gives false while And and Not give true.
	/// </summary>
	public override bool Matches(IObservationView view)
	{
		if (this.Mode() == FilterMode.Or)
		{
			foreach (var child in this.Children())
			{
				if (child.Matches(view))
					return true;
			}

			return false;
		}
		else if (this.Mode() == FilterMode.And)
		{
			foreach (var child in this.Children())
			{
				if (!child.Matches(view))
					return false;
			}

			return true;
		}
		else if (this.Mode() == FilterMode.Not)
		{
			foreach (var child in this.Children())
			{
				if (child.Matches(view))
					return false;
			}

			return true;
		}
		else
			return false;
	}

	public override ConditionComponentMsgPack ToNode()
	{
		// The cast to CombineKind relies on the two enums sharing numeric values.
		return new ProofChain((CombineKind)this.Mode(), this.Children().Select(x => x.ToNode()).ToArray());
	}
}
