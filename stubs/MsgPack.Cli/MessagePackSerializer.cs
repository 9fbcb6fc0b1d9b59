// Stand-in for MsgPack.Cli (not served on NuGet): MessagePackSerializer.Get<T>() with PackSingleObject and
// UnpackSingleObject, the calls the project makes. Objects are written as arrays of their [MessagePackMember]
// members by id; a member whose type names [MessagePackKnownType]s is written as [type code, value].
// Written from the project's callers; the bytes are written and read by the MessagePack package.
using System;
using System.Buffers;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using MessagePack;

namespace MsgPack.Serialization
{
    public static class MessagePackSerializer
    {
        public static MessagePackSerializer<T> Get<T>() => new MessagePackSerializer<T>();

        internal static MessagePackObject ToObject(object value, Type declared, MemberInfo member = null)
        {
            if (value == null)
            {
                return new MessagePackObject(null);
            }
            var known = KnownTypes(declared, member);
            if (known.Length > 0)
            {
                var code = known.First(k => k.BindingType == value.GetType()).TypeCode;
                return new MessagePackObject(new List<MessagePackObject> { new MessagePackObject(code), ToObject(value, value.GetType()) });
            }
            var type = Nullable.GetUnderlyingType(declared) ?? declared;
            if (value is IPackable packable)
            {
                var packer = new Packer();
                packable.PackToMessage(packer, new PackingOptions());
                return packer.Result;
            }
            if (type.IsEnum)
            {
                var byName = type.GetCustomAttribute<MessagePackEnumAttribute>()?.SerializationMethod == EnumSerializationMethod.ByName;
                return new MessagePackObject(byName ? (object)value.ToString() : Convert.ToInt64(value));
            }
            switch (value)
            {
                case string _:
                case byte[] _:
                case bool _:
                    return new MessagePackObject(value);
                case float _:
                case double _:
                    return new MessagePackObject(Convert.ToDouble(value));
                case ulong u:
                    return new MessagePackObject(u);
                case Guid g:
                    return new MessagePackObject(g.ToByteArray());
                case DateTime d:
                    return new MessagePackObject(d.ToBinary());
                case TimeSpan t:
                    return new MessagePackObject(t.Ticks);
                case IConvertible _ when type.IsPrimitive || type == typeof(decimal):
                    return new MessagePackObject(Convert.ToInt64(value));
                case IDictionary dictionary:
                    var args = DictionaryTypes(type);
                    var map = new Dictionary<object, MessagePackObject>();
                    foreach (DictionaryEntry entry in dictionary)
                    {
                        map[ToObject(entry.Key, args[0]).Value] = ToObject(entry.Value, args[1]);
                    }
                    return new MessagePackObject(map);
                case IEnumerable items:
                    var itemType = ItemType(type);
                    return new MessagePackObject(items.Cast<object>().Select(i => ToObject(i, itemType)).ToList());
            }
            var members = Members(type);
            var array = new List<MessagePackObject>();
            foreach (var m in members)
            {
                while (array.Count < m.Key)
                {
                    array.Add(new MessagePackObject(null));
                }
                array.Add(ToObject(GetValue(m.Value, value), MemberType(m.Value), m.Value));
            }
            return new MessagePackObject(array);
        }

        internal static object FromObject(MessagePackObject packed, Type declared, MemberInfo member = null)
        {
            if (packed.IsNil)
            {
                return null;
            }
            var known = KnownTypes(declared, member);
            if (known.Length > 0)
            {
                var pair = packed.AsList();
                var code = (string)pair[0].Value;
                return FromObject(pair[1], known.First(k => k.TypeCode == code).BindingType);
            }
            var type = Nullable.GetUnderlyingType(declared) ?? declared;
            var value = packed.Value;
            if (typeof(IUnpackable).IsAssignableFrom(type))
            {
                var target = (IUnpackable)Create(type);
                target.UnpackFromMessage(new Unpacker(packed));
                return target;
            }
            if (type.IsEnum)
            {
                return value is string name ? Enum.Parse(type, name) : Enum.ToObject(type, value);
            }
            if (type == typeof(object) || type == typeof(string) || type == typeof(byte[]) || type == typeof(bool))
            {
                return value;
            }
            if (type == typeof(Guid))
            {
                return new Guid((byte[])value);
            }
            if (type == typeof(DateTime))
            {
                return DateTime.FromBinary(Convert.ToInt64(value));
            }
            if (type == typeof(TimeSpan))
            {
                return new TimeSpan(Convert.ToInt64(value));
            }
            if (type.IsPrimitive || type == typeof(decimal))
            {
                return Convert.ChangeType(value, type);
            }
            if (value is IDictionary<object, MessagePackObject> map)
            {
                var args = DictionaryTypes(type);
                var dictionary = (IDictionary)Create(type.IsInterface ? typeof(Dictionary<,>).MakeGenericType(args) : type);
                foreach (var pair in map)
                {
                    dictionary[FromObject(new MessagePackObject(pair.Key), args[0])] = FromObject(pair.Value, args[1]);
                }
                return dictionary;
            }
            var array = packed.AsList();
            if (typeof(IEnumerable).IsAssignableFrom(type))
            {
                var itemType = ItemType(type);
                var items = Array.CreateInstance(itemType, array.Count);
                for (int i = 0; i < array.Count; i++)
                {
                    items.SetValue(FromObject(array[i], itemType), i);
                }
                if (type.IsArray || type.IsAssignableFrom(items.GetType()))
                {
                    return items;
                }
                var collection = Create(type);
                var add = type.GetMethod("Add", new[] { itemType });
                foreach (var item in items)
                {
                    add.Invoke(collection, new[] { item });
                }
                return collection;
            }
            var result = Create(type);
            foreach (var m in Members(type))
            {
                if (m.Key < array.Count && !array[m.Key].IsNil)
                {
                    SetValue(m.Value, result, FromObject(array[m.Key], MemberType(m.Value), m.Value));
                }
            }
            return result;
        }

        static MessagePackKnownTypeAttribute[] KnownTypes(Type declared, MemberInfo member)
        {
            var onMember = member?.GetCustomAttributes<MessagePackKnownTypeAttribute>().ToArray();
            if (onMember != null && onMember.Length > 0)
            {
                return onMember;
            }
            var target = declared.IsArray ? null : declared;
            return target == null ? new MessagePackKnownTypeAttribute[0] : target.GetCustomAttributes<MessagePackKnownTypeAttribute>(false).ToArray();
        }

        static List<KeyValuePair<int, MemberInfo>> Members(Type type)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            var all = type.GetFields(flags).Cast<MemberInfo>().Concat(type.GetProperties(flags)).ToList();
            var marked = all.Where(m => m.GetCustomAttribute<MessagePackMemberAttribute>() != null)
                .Select(m => new KeyValuePair<int, MemberInfo>(m.GetCustomAttribute<MessagePackMemberAttribute>().Id, m))
                .GroupBy(p => p.Key).Select(g => g.First()).OrderBy(p => p.Key).ToList();
            if (marked.Count > 0)
            {
                return marked;
            }
            return all.Where(m => m.GetCustomAttribute<MessagePackIgnoreAttribute>() == null
                                  && (m as PropertyInfo)?.GetMethod?.IsPublic == true && ((PropertyInfo)m).CanWrite && ((PropertyInfo)m).GetIndexParameters().Length == 0)
                .OrderBy(m => m.Name, StringComparer.Ordinal)
                .Select((m, i) => new KeyValuePair<int, MemberInfo>(i, m)).ToList();
        }

        static Type MemberType(MemberInfo m) => m is FieldInfo f ? f.FieldType : ((PropertyInfo)m).PropertyType;
        static object GetValue(MemberInfo m, object target) => m is FieldInfo f ? f.GetValue(target) : ((PropertyInfo)m).GetValue(target);

        static void SetValue(MemberInfo m, object target, object value)
        {
            if (m is FieldInfo f)
            {
                f.SetValue(target, value);
            }
            else
            {
                var p = (PropertyInfo)m;
                var setter = p.GetSetMethod(true) ?? p.DeclaringType.GetProperty(p.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.GetSetMethod(true);
                if (setter != null)
                {
                    setter.Invoke(target, new[] { value });
                }
                else
                {
                    // A get-only auto property keeps its value in a compiler-made backing field.
                    p.DeclaringType.GetField($"<{p.Name}>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic)?.SetValue(target, value);
                }
            }
        }

        static object Create(Type type)
        {
            return type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true)
                : FormatterServices.GetUninitializedObject(type);
        }

        static Type ItemType(Type type)
        {
            if (type.IsArray)
            {
                return type.GetElementType();
            }
            var enumerable = type.GetInterfaces().Concat(new[] { type })
                .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            return enumerable?.GetGenericArguments()[0] ?? typeof(object);
        }

        static Type[] DictionaryTypes(Type type)
        {
            var dictionary = type.GetInterfaces().Concat(new[] { type })
                .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDictionary<,>));
            return dictionary?.GetGenericArguments() ?? new[] { typeof(object), typeof(object) };
        }
    }

    public sealed class MessagePackSerializer<T>
    {
        public byte[] PackSingleObject(T objectTree)
        {
            var buffer = new ArrayBufferWriter();
            var writer = new MessagePackWriter(buffer);
            MessagePackSerializer.ToObject(objectTree, typeof(T)).Write(ref writer);
            writer.Flush();
            return buffer.ToArray();
        }

        public T UnpackSingleObject(byte[] buffer)
        {
            var reader = new MessagePackReader(new ReadOnlyMemory<byte>(buffer));
            return (T)MessagePackSerializer.FromObject(MessagePackObject.Read(ref reader), typeof(T));
        }

        sealed class ArrayBufferWriter : IBufferWriter<byte>
        {
            byte[] _buffer = new byte[256];
            int _written;

            public void Advance(int count) => _written += count;

            public Memory<byte> GetMemory(int sizeHint = 0)
            {
                Grow(sizeHint);
                return new Memory<byte>(_buffer, _written, _buffer.Length - _written);
            }

            public Span<byte> GetSpan(int sizeHint = 0) => GetMemory(sizeHint).Span;

            public byte[] ToArray()
            {
                var result = new byte[_written];
                Array.Copy(_buffer, result, _written);
                return result;
            }

            void Grow(int sizeHint)
            {
                if (_buffer.Length - _written < Math.Max(sizeHint, 1))
                {
                    Array.Resize(ref _buffer, Math.Max(_buffer.Length * 2, _written + sizeHint));
                }
            }
        }
    }
}
