// Stand-in for MsgPack.Cli (not served on NuGet): one decoded MessagePack value (nil, scalar, raw or array/map),
// with the readers the project calls. Written from the project's callers.
using System;
using System.Buffers;
using System.Collections.Generic;
using MessagePack;

namespace MsgPack
{
    public struct MessagePackObject
    {
        readonly object _value;

        internal MessagePackObject(object value)
        {
            _value = value;
        }

        internal object Value => _value;
        public bool IsNil => _value == null;

        public IList<MessagePackObject> AsList() => (IList<MessagePackObject>)_value;
        public byte AsByte() => checked((byte)Convert.ToInt64(_value));
        public int AsInt32() => checked((int)Convert.ToInt64(_value));

        internal static MessagePackObject Read(ref MessagePackReader reader)
        {
            switch (reader.NextMessagePackType)
            {
                case MessagePackType.Nil:
                    reader.ReadNil();
                    return new MessagePackObject(null);
                case MessagePackType.Boolean:
                    return new MessagePackObject(reader.ReadBoolean());
                case MessagePackType.Integer:
                    return new MessagePackObject(reader.ReadInt64());
                case MessagePackType.Float:
                    return new MessagePackObject(reader.ReadDouble());
                case MessagePackType.String:
                    return new MessagePackObject(reader.ReadString());
                case MessagePackType.Binary:
                    return new MessagePackObject(reader.ReadBytes()?.ToArray());
                case MessagePackType.Array:
                    var count = reader.ReadArrayHeader();
                    var list = new List<MessagePackObject>(count);
                    for (int i = 0; i < count; i++)
                    {
                        list.Add(Read(ref reader));
                    }
                    return new MessagePackObject(list);
                case MessagePackType.Map:
                    var pairs = reader.ReadMapHeader();
                    var map = new Dictionary<object, MessagePackObject>();
                    for (int i = 0; i < pairs; i++)
                    {
                        var key = Read(ref reader).Value;
                        map[key] = Read(ref reader);
                    }
                    return new MessagePackObject(map);
                default:
                    throw new InvalidOperationException($"Unsupported MessagePack type {reader.NextMessagePackType}");
            }
        }

        internal void Write(ref MessagePackWriter writer)
        {
            switch (_value)
            {
                case null:
                    writer.WriteNil();
                    break;
                case bool b:
                    writer.Write(b);
                    break;
                case long l:
                    writer.Write(l);
                    break;
                case ulong u:
                    writer.Write(u);
                    break;
                case double d:
                    writer.Write(d);
                    break;
                case string s:
                    writer.Write(s);
                    break;
                case byte[] bytes:
                    writer.Write(bytes);
                    break;
                case IList<MessagePackObject> list:
                    writer.WriteArrayHeader(list.Count);
                    foreach (var item in list)
                    {
                        item.Write(ref writer);
                    }
                    break;
                case IDictionary<object, MessagePackObject> map:
                    writer.WriteMapHeader(map.Count);
                    foreach (var pair in map)
                    {
                        new MessagePackObject(pair.Key).Write(ref writer);
                        pair.Value.Write(ref writer);
                    }
                    break;
                default:
                    throw new InvalidOperationException($"Unsupported value {_value.GetType()}");
            }
        }
    }
}
