/*
 * Renders an object graph as one debug string. DumpToString borrows a pooled StringBuilder and a
 * fresh context, and DumpValue dispatches on the runtime type: numbers, dates, strings, addresses
 * and enums are written inline, dictionaries and sequences go in brackets, tuples in parentheses,
 * and self-dumping types write themselves. Everything else either uses its overridden ToString or
 * lists its public properties through reflection. The context labels each object it expands, so a
 * repeated reference prints only that label, which stops cycles through such objects, and it keeps
 * a stack of alias scopes around IContextDumpable calls.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Microsoft.Extensions.ObjectPool;

internal static class ObjectDumper
{
	internal static string DumpToString(object? obj)
	{
		if (obj == null)
		{
			return "null";
		}

		// Lazy pool creation: the null check is repeated inside the lock so that only one pool is
		// kept.
		if (_stringBuilderPool == null)
		{
			lock (_objLock)
			{
				_stringBuilderPool ??= new DefaultObjectPoolProvider().CreateStringBuilderPool();
			}
		}

		var builder = _stringBuilderPool.Get();
		try
		{
			var ctx = new DumpContext(builder);
			DumpValue(obj, builder, ctx);
			return builder.ToString();
		}
		finally
		{
			// The string is taken before this runs, and finally returns the builder even when
			// dumping throws.
			_stringBuilderPool.Return(builder);
		}
	}

	internal sealed class DumpContext : global::DumpContext
	{
		public DumpContext(StringBuilder builder) => _builder = builder;

		public string? ResolveAlias(string objectLabel)
		{
			// Searches from the innermost scope outward, so an inner alias shadows an outer one.
			for (var i = _byObjectRefCache.Count - 1; i >= 0; i--)
			{
				var found = _byObjectRefCache[i].FindAlias(objectLabel);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		public void AddAlias(string label, string objectLabel)
		{
			// Adds to the innermost scope; Last() throws if no scope has been entered.
			var byLabel = _byObjectRefCache.Last();
			byLabel.Add(label, objectLabel);
		}

		public override void Dump(object? obj, string? field = null) => DumpValue(obj, _builder, this, field);

		public void EnterScope() => _byObjectRefCache.Add(new());

		public void ExitScope() => _byObjectRefCache.RemoveAt(_byObjectRefCache.Count - 1);

		private string CreateObjectLabel()
		{
			// Counting starts above 1000 in each context, so the first label is "<$obj#1001>".
			var id = "$obj#" + ++_objectLabelId;
			return '<' + id + '>';
		}

		public (string Label, bool First) GetOrCreateLabel(object obj)
		{
			// Keys compare with the objects' own Equals, so equal instances share one label.
			if (_byObject.TryGetValue(obj, out var label))
			{
				return (label, false);
			}
			var instValue = CreateObjectLabel();
			_byObject[obj] = instValue;
			return (instValue, true);
		}

		public sealed class SessionId
		{
			private readonly string _value;

			/// <summary>
			/// Each instance holds "&lt;#" followed by a new GUID.
			/// </summary>
			public SessionId() => _value = "<#" + Guid.NewGuid().ToString();

			public string GetPrefix() => _value;
		}

		internal sealed class ScopeFrame
		{
			private ImmutableDictionary<string, string> _labelsToValues = ImmutableDictionary<string, string>.Empty;

			public ScopeFrame()
			{
			}

			/// <summary>
			/// ImmutableDictionary.Add throws if the label already maps to a different value.
			/// </summary>
			public void Add(string label, string value) => _labelsToValues = _labelsToValues.Add(label, value);

			public string? FindAlias(string label) => _labelsToValues.TryGetValue(label, out var ret) ? ret : null;
		}

		private readonly List<ScopeFrame> _byObjectRefCache = new();

		private readonly Dictionary<object, string> _byObject = [];

		private long _objectLabelId = 1000;

		private readonly StringBuilder _builder;
	}

	private static readonly object _objLock = new();

	private static ObjectPool<StringBuilder>? _stringBuilderPool = null;

	private static readonly ConcurrentDictionary<Type, bool> _dumpAsStringCache = new();

	private static readonly Type _objectType = typeof(object);

	private static readonly Type _enumType = typeof(Enum);

	private static readonly Type _valueType = typeof(ValueType);

	private static readonly ConcurrentDictionary<Type, PropertyInfo[]> _propertyCache = new();

	private static bool DumpAsString(Type type)
	{
		// The presence of the attribute overrides all other rules
		if (type.GetCustomAttribute<ClassOnlyAttribute>() != null)
		{
			return false;
		}

		// GetMethod finds the most derived public ToString(), so DeclaringType shows whether
		// anything below object, Enum or ValueType overrides it.
		var toStr = type.GetMethod("ToString", Type.EmptyTypes);
		if (toStr == null)
		{
			return false;
		}
		var declaringType = toStr.DeclaringType!;
		if (declaringType != _objectType && declaringType != _enumType && declaringType != _valueType)
		{
			return true;
		}
		return false;
	}

	internal static void DumpValue(
		object? obj,
		StringBuilder builder,
		DumpContext ctx,
		string? memberName = null)
	{
		if (obj == null)
		{
			builder.Append("null");
			return;
		}
		// Case order matters: string and IDictionary are also IEnumerable and must be matched
		// first.
		switch (obj)
		{
			case decimal d:
				builder.Append(d);
				return;
			case long l:
				builder.Append(l);
				return;
			case int i:
				builder.Append(i);
				return;
			case DateTime dt:
				// The "u" pattern is written without any time-zone conversion.
				builder.Append(dt.ToString("u"));
				return;
			case string str:
				builder.Append('"');
				// Quotes become single quotes and newlines become a literal \n, so the value stays
				// on one line inside its delimiters.
				builder.Append(str.Replace("\"", "'").Replace("\n", @"\n"));
				builder.Append('"');
				return;
			case IDictionary dict:
				DumpDict(dict, builder, ctx);
				return;
			case IEnumerable enumerable:
				// Serialize a byte array to its length instead
				if (memberName != null &&
					(memberName == "Value" || memberName == "Key" || memberName == "Item" ||
					memberName == "Payload" || memberName == "Data" ||
					memberName.Contains("Bytes", StringComparison.Ordinal)) &&
					obj is byte[] bytes)
				{
					// A 3-element array prints "<3 bytes>", a 1-element one "<1 byte>"; under
					// other member names, or with no name as in list items, the bytes are listed
					// one by one.
					builder.Append('<');
					builder.Append(bytes.Length);
					builder.Append(bytes.Length == 1 ? " byte>" : " bytes>");
				}
				else
				{
					DumpEnumerable(enumerable, builder, ctx);
				}
				return;
			case ITuple tuple:
				builder.Append('(');
				for (var i = 0; i < tuple.Length; i++)
				{
					if (i > 0)
					{
						builder.Append(',');
					}
					DumpValue(tuple[i], builder, ctx);
				}
				builder.Append(')');
				return;
			case IPAddress addr:
				builder.Append(addr);
				return;
			case Enum enm:
				builder.Append(enm);
				return;
			case IContextDumpable id:
				// Aliases the dumpable adds live in this scope and disappear once it returns.
				ctx.EnterScope();
				id.Dump(builder, ctx);
				ctx.ExitScope();
				return;
			case IProxy newV:
				{
					var value = (object?)newV.GetProxiedValue();
					// A proxy that returns itself prints "<no value>" instead of recursing
					// forever; memberName is passed on, so the byte-array rule still applies to
					// the proxied value.
					if (value == obj)
					{
						builder.Append("<no value>");
					}
					else
					{
						DumpValue(value, builder, ctx, memberName);
					}
					return;
				}
			case IDumpable now:
				now.Dump(builder);
				return;
			default:
				DumpDefault(obj, builder, ctx);
				return;
		}
	}

	private static void DumpDefault(object obj, StringBuilder builder, DumpContext ctx)
	{
		// The ToString decision is cached per runtime type.
		var toStringOverriden = _dumpAsStringCache.GetOrAdd(obj.GetType(), DumpAsString);
		if (toStringOverriden)
		{
			builder.Append(obj.ToString());
			return;
		}

		// The label is registered before properties are read, so a property leading back to obj
		// prints only its label.
		var (label, newlyCreated) = ctx.GetOrCreateLabel(obj);
		if (!newlyCreated)
		{
			builder.Append(label);
			return;
		}
		DumpProperties(obj, label!, builder, ctx);
	}

	/// <summary>
	/// Public, readable, non-indexer instance properties, sorted by name so the output order is
	/// stable.
	/// </summary>
	private static PropertyInfo[] GetPropertiesToDump(Type type) => [.. type
		.GetProperties(BindingFlags.Public | BindingFlags.Instance)
		.Where(propInfo => propInfo.CanRead && propInfo.GetIndexParameters().Length == 0)
		.OrderBy(propInfo => propInfo.Name)];

	private static void DumpProperties(object obj, string label, StringBuilder builder, DumpContext ctx)
	{
		var props = _propertyCache.GetOrAdd(obj.GetType(), GetPropertiesToDump);

		// Output looks like "<Point X=1, Y=2 <$obj#1001>>": the type name, the properties, then
		// the label.
		builder.Append('<');
		builder.Append(obj.GetType().Name);
		builder.Append(' ');

		var first = true;

		if (obj is IDumpCustomizer withCustom)
		{
			foreach (var propInfo in props)
			{
				// The customizer decides per property: Exclude skips it, Custom lets the object
				// write the value after "Name=", and any other mode dumps the value normally.
				var type = withCustom.ShouldDumpPropertyOfObject(propInfo.Name, ctx);
				if (type != PropertyDumpMode.Exclude)
				{
					if (first)
					{
						first = false;
					}
					else
					{
						builder.Append(", ");
					}

					builder.Append(propInfo.Name);
					builder.Append('=');

					if (type == PropertyDumpMode.Custom)
					{
						withCustom.DoCustomDumpPropertyOfObject(builder, propInfo.Name, ctx);
					}
					else
					{
						DumpValue(propInfo.GetValue(obj, null), builder, ctx, propInfo.Name);
					}
				}
			}
		}
		else
		{
			foreach (var propInfo in props)
			{
				if (first)
				{
					first = false;
				}
				else
				{
					builder.Append(", ");
				}

				builder.Append(propInfo.Name);
				builder.Append('=');
				DumpValue(propInfo.GetValue(obj, null), builder, ctx, propInfo.Name);
			}
		}
		builder.Append(' ');
		builder.Append(label);

		builder.Append('>');
	}

	private static void DumpDict(IDictionary dict, StringBuilder builder, DumpContext ctx)
	{
		builder.Append('{');

		var first = true;

		// The dictionary enumerator gives Key and Value directly; it is disposed after the loop if
		// it supports that.
		var enumerator = dict.GetEnumerator();
		while (enumerator.MoveNext())
		{
			if (first)
			{
				first = false;
			}
			else
			{
				builder.Append(", ");
			}
			DumpValue(enumerator.Key, builder, ctx);
			builder.Append(": ");
			DumpValue(enumerator.Value, builder, ctx);
		}

		if (enumerator is IDisposable disp)
		{
			disp.Dispose();
		}

		builder.Append('}');
	}

	private static void DumpEnumerable(IEnumerable enumerable, StringBuilder builder, DumpContext ctx)
	{
		builder.Append('[');

		var first = true;

		foreach (var item in enumerable)
		{
			if (first)
			{
				first = false;
			}
			else
			{
				builder.Append(", ");
			}
			// Elements get no member name, so byte arrays nested in a list are listed in full.
			DumpValue(item, builder, ctx);
		}

		builder.Append(']');
	}
}
