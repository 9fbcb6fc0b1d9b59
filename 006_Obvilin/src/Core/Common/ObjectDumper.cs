/*
 * Renders an arbitrary object graph as one line of text. DumpObjectToString takes a pooled
 * StringBuilder and a fresh context, then DumpObject dispatches on the runtime type. Scalars and
 * enums print directly, strings are quoted and escaped, and dictionaries, enumerables and tuples
 * recurse into their items; byte arrays under certain property names shrink to a byte count.
 * ICustomDumpable objects write themselves inside a context frame, and other objects use their own
 * ToString if they override it, otherwise their public properties. The context remembers objects
 * it has dumped structurally, so a repeat, including a cycle, prints only its ID.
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
using Obvilin.Service.Shared;

namespace Obvilin.Core.Common
{
	/// <summary>
	/// Inherited = false means marking a class forces that class to be dumped structurally despite
	/// its own ToString, while classes derived from it are unaffected.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
	sealed class SkipToStringAttribute : Attribute
	{
		public SkipToStringAttribute()
		{
		}
	}

	static class ObjectDumper
	{
		internal static string DumpObjectToString(this object obj)
		{
			if (obj == null)
				return "<null>";

			// This is double-checked lazy creation: the inner check stops two threads that both
			// saw null from building two pools.
			if (_stringBuilderPool == null)
			{
				lock (_stringBuilderPoolLock)
				{
					if (_stringBuilderPool == null)
						_stringBuilderPool = Microsoft.Extensions.ObjectPool.ObjectPoolProviderExtensions
							.CreateStringBuilderPool(new Microsoft.Extensions.ObjectPool.DefaultObjectPoolProvider());
				}
			}

			var sb = _stringBuilderPool.Get();
			try
			{
				// A new context per call means object IDs restart at %x3e9x% and repeat detection
				// never spans two dumps.
				var ddc = new ObjectDumperContext(sb);
				DumpObject(obj, sb, ddc);
				return sb.ToString();
			}
			finally
			{
				// Returning the builder in finally gives it back to the pool even if a property
				// getter throws; the result has already been copied out by ToString.
				_stringBuilderPool.Return(sb);
			}
		}

		internal static void DumpObject(object? obj, StringBuilder sb, ObjectDumperContext objectDumperContext, string? propName = null)
		{
			if (obj == null)
			{
				sb.Append("<null>");
				return;
			}

			switch (obj)
			{
				case decimal dec: sb.Append(dec); return;
				case long l: sb.Append(l); return;
				case int i: sb.Append(i); return;
				case DateTime dt: sb.Append(dt.ToString("yyyy-MM-dd HH:mm:ss")); return;
				case string str:
					{
						sb.Append('\"');
						// Backslashes must be doubled before quotes are escaped. In the reverse
						// order, the backslash added for a quote would itself be doubled, so a"b
						// would come out as a\\"b instead of a\"b.
						sb.Append(str.Replace(@"\", @"\\").Replace("\"", "\\\""));
						sb.Append('\"');
						return;
					}
				// Case order matters: strings and dictionaries are also IEnumerable, so they must
				// match before the general enumerable case.
				case IDictionary idict:
					{
						DumpDictionary(idict, sb, objectDumperContext);
						return;
					}
				case IEnumerable ienum:
					{
						if (propName != null)
						{
							switch (propName)
							{
								case "Payload":
								case "Signature":
								case "SignedData":
								case "PasswordSalt":
								case "PasswordEncrypted":
								// Only byte arrays under these names, or under any name containing
								// PublicKey, are reduced to a length. A 64-element Signature
								// prints as <64 bytes> and a one-element one as <1 byte>. Other
								// enumerables under these names hit the break and are listed
								// normally.
								case var ppn when ppn.Contains("PublicKey", StringComparison.Ordinal):
									if (obj is byte[] bytes)
									{
										sb.Append('<');
										sb.Append(bytes.Length);
										sb.Append(bytes.Length == 1 ? " byte>" : " bytes>");
										return;
									}

									break;
							}
						}

						DumpEnumerable(ienum, sb, objectDumperContext);
						return;
					}
				// Tuple items are separated by a bare comma and passed no property name, so byte
				// masking never applies inside a tuple.
				case System.Runtime.CompilerServices.ITuple itup:
					{
						sb.Append('(');
						for (int i = 0; i < itup.Length; i++)
						{
							if (i > 0)
								sb.Append(',');
							DumpObject(itup[i], sb, objectDumperContext, null);
						}

						sb.Append(')');
						return;
					}
				case IPAddress ip:
					{
						sb.Append(ip);
						return;
					}
				case Enum @enum:
					{
						sb.Append(@enum);
						return;
					}
				case ICustomDumpable custom:
					{
						// The frame bounds whatever the custom dumper pushes, so PeekInfo sees
						// those values only during this Dump and its nested calls.
						objectDumperContext.BeginNewFrame();
						custom.Dump(sb, objectDumperContext);
						objectDumperContext.EndFrame();
						return;
					}
				default:
					{
						DumpObjectToStringOrStructurally(obj, sb, objectDumperContext);
						return;
					}
			}
		}

		static ObjectPool<StringBuilder>? _stringBuilderPool = null;
		private static readonly object _stringBuilderPoolLock = new object();

		/// <summary>
		/// Caches per runtime type whether ToString is used, so the reflection in
		/// HasOverriddenToString runs once per type.
		/// </summary>
		static readonly ConcurrentDictionary<Type, bool> _hasOverriddenToString = new ConcurrentDictionary<Type, bool>();

		static readonly Type _objectType = typeof(object);
		static readonly Type _enumType = typeof(Enum);
		static readonly Type _valueType = typeof(ValueType);

		static readonly ConcurrentDictionary<Type, PropertyInfo[]> _publicProperties = new ConcurrentDictionary<Type, PropertyInfo[]>();

		private static bool HasOverriddenToString(Type type)
		{
			// DeclaringType of the public parameterless ToString tells whether the type or an
			// ancestor overrides it. The defaults from object, Enum and ValueType count as not
			// overridden.
			var method = type.GetMethod("ToString", Type.EmptyTypes);
			if (method == null)
				return false;

			var definingType = method.DeclaringType!;
			if (definingType == _objectType ||
				definingType == _enumType ||
				definingType == _valueType)
				return false;

			if (type.GetCustomAttribute<SkipToStringAttribute>() != null)
				return false;

			return true;
		}

		static void DumpObjectToStringOrStructurally(object o, StringBuilder sb, ObjectDumperContext objectDumperContext)
		{
			bool hasOverriddenToString = _hasOverriddenToString.GetOrAdd(o.GetType(), HasOverriddenToString);

			if (hasOverriddenToString)
			{
				sb.Append(o.ToString());
			}
			else
			{
				// Only structurally printed objects get IDs. The ID is recorded before the
				// properties are walked, so an object reached again through its own properties
				// prints as its ID instead of recursing forever.
				var (objectID, objectIsFirstSeen) = objectDumperContext.TryGetObjectID(o);
				if (!objectIsFirstSeen)
					sb.Append(objectID);
				else
					DumpObjectStructurally(o, objectID, sb, objectDumperContext);
			}
		}

		static void DumpObjectStructurally(object o, string objectID, StringBuilder sb, ObjectDumperContext objectDumperContext)
		{
			// Readable, non-indexed public instance properties are sorted by name and cached per
			// type, so the output order is stable between dumps.
			var publicProperties = _publicProperties.GetOrAdd(o.GetType(),
				type => type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
				.Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
				.OrderBy(p => p.Name)
				.ToArray());

			// The result looks like <Order Id=5, Name="x" %x3e9x%>; the trailing ID is what later
			// repeats of the same object print.
			sb.Append('<');
			sb.Append(o.GetType().Name);
			sb.Append(' ');

			var addSeparator = false;
			if (!(o is ICustomDumpableSelective customDumpable))
			{
				foreach (var property in publicProperties)
				{
					if (addSeparator)
						sb.Append(", ");
					else
						addSeparator = true;

					sb.Append(property.Name);
					sb.Append('=');
					// Passing the property name is what lets DumpObject mask binary properties
					// such as Signature.
					DumpObject(property.GetValue(o), sb, objectDumperContext, property.Name);
				}
			}
			else
			{
				foreach (var property in publicProperties)
				{
					// Skip drops the property along with its separator. DumpedCustom lets the
					// object write the value itself after Name=, and any other result falls back
					// to the default dump.
					var shouldDumpResult = customDumpable.ShouldDumpPropertyOfObject(property.Name, objectDumperContext);
					if (shouldDumpResult == CustomDumpSelectiveAction.Skip)
						continue;

					if (addSeparator)
						sb.Append(", ");
					else
						addSeparator = true;

					sb.Append(property.Name);
					sb.Append('=');

					if (shouldDumpResult == CustomDumpSelectiveAction.DumpedCustom)
					{
						customDumpable.DoCustomDumpPropertyOfObject(sb, property.Name, objectDumperContext);
					}
					else
					{
						DumpObject(property.GetValue(o), sb, objectDumperContext, property.Name);
					}
				}
			}

			sb.Append(' ');
			sb.Append(objectID);
			sb.Append('>');
		}

		static void DumpDictionary(IDictionary dict, StringBuilder sb, ObjectDumperContext objectDumperContext)
		{
			sb.Append('{');

			bool addSeparator = false;
			// The dictionary enumerator exposes Key and Value directly, so each entry prints as k
			// => v without unpacking a DictionaryEntry.
			var objectEnumerator = dict.GetEnumerator();
			while (objectEnumerator.MoveNext())
			{
				if (addSeparator)
					sb.Append(", ");
				else
					addSeparator = true;

				DumpObject(objectEnumerator.Key, sb, objectDumperContext, null);
				sb.Append(" => ");
				DumpObject(objectEnumerator.Value, sb, objectDumperContext, null);
			}
			if (objectEnumerator is IDisposable disposableEnumerator)
				disposableEnumerator.Dispose();
			sb.Append('}');
		}

		static void DumpEnumerable(IEnumerable enumerable, StringBuilder sb, ObjectDumperContext objectDumperContext)
		{
			sb.Append('[');

			bool addSeparator = false;
			foreach (var item in enumerable)
			{
				if (addSeparator)
					sb.Append(", ");
				else
					addSeparator = true;
				DumpObject(item, sb, objectDumperContext, null);
			}

			sb.Append(']');
		}

		internal class ObjectDumperContext : ICustomDumpableContext
		{
			private StringBuilder _sb;
			private readonly List<ContextFrame> _currentFrames = new List<ContextFrame>();

			public class ObjectID
			{
				public ObjectID() =>
					ObjectIDString = "%" + Guid.NewGuid();

				public string ObjectIDString { get; }
			}

			internal class ContextFrame
			{
				ImmutableDictionary<string, string> _data = ImmutableDictionary<string, string>.Empty;

				public void Add(string key, string value)
				{
					_data = _data.Add(key, value);
				}

				public string? Lookup(string key)
				{
					if (_data.TryGetValue(key, out var val))
						return val;
					return null;
				}
			}

			/// <summary>
			/// Lookup uses the objects' own Equals and GetHashCode. Two distinct objects that
			/// compare equal therefore share one ID, and the second prints only that ID.
			/// </summary>
			readonly Dictionary<object, string> _loggedStructuralObjects = new Dictionary<object, string>();

			long _objIDRunning = 1000;

			public ObjectDumperContext(StringBuilder sb)
			{
				_sb = sb;
			}

			public string? PeekInfo(string key)
			{
				// Frames are searched innermost first, so a key pushed in an inner frame shadows
				// the same key in outer frames.
				for (int i = _currentFrames.Count - 1; i >= 0; i--)
				{
					var lookup = _currentFrames[i].Lookup(key);
					if (lookup != null)
						return lookup;
				}

				return null;
			}

			public void PushInfo(string key, string value) =>
				_currentFrames.Last().Add(key, value);

			public void DumpObject(object? obj, string? propName = null) =>
				ObjectDumper.DumpObject(obj, _sb, this, propName);

			public void BeginNewFrame() =>
				_currentFrames.Add(new ContextFrame());
			public void EndFrame() =>
				_currentFrames.RemoveAt(_currentFrames.Count - 1);

			private string GenerateObjectID() =>
				"%x" + (++_objIDRunning).ToString("x") + "x%";

			public (string ObjectID, bool ObjectIsFirstSeen) TryGetObjectID(object o)
			{
				if (_loggedStructuralObjects.TryGetValue(o, out var knownID))
					return (knownID, false);

				var newID = GenerateObjectID();
				_loggedStructuralObjects[o] = newID;
				return (newID, true);
			}
		}
	}
}
