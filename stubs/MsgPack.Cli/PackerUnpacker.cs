// Stand-in for MsgPack.Cli (not served on NuGet): the hooks a type uses to write and read itself
// (IPackable/IUnpackable) and the Packer/Unpacker members the project calls. Written from the project's callers.
using System.Collections.Generic;

namespace MsgPack
{
    public interface IPackable
    {
        void PackToMessage(Packer packer, PackingOptions options);
    }

    public interface IUnpackable
    {
        void UnpackFromMessage(Unpacker unpacker);
    }

    public sealed class PackingOptions
    {
    }

    /// <summary>Builds one value from the calls of a PackToMessage; an array header opens a list that the next items fill.</summary>
    public sealed class Packer
    {
        readonly Stack<KeyValuePair<List<MessagePackObject>, int>> _open = new Stack<KeyValuePair<List<MessagePackObject>, int>>();

        internal MessagePackObject Result { get; private set; }

        void Add(MessagePackObject value)
        {
            while (true)
            {
                if (_open.Count == 0)
                {
                    Result = value;
                    return;
                }
                var top = _open.Peek();
                top.Key.Add(value);
                if (top.Key.Count < top.Value)
                {
                    return;
                }
                _open.Pop();
                value = new MessagePackObject(top.Key);
            }
        }

        public Packer PackNull()
        {
            Add(new MessagePackObject(null));
            return this;
        }

        public Packer Pack(byte value)
        {
            Add(new MessagePackObject((long)value));
            return this;
        }

        public Packer PackArrayHeader<T>(IList<T> array)
        {
            if (array.Count == 0)
            {
                Add(new MessagePackObject(new List<MessagePackObject>()));
            }
            else
            {
                _open.Push(new KeyValuePair<List<MessagePackObject>, int>(new List<MessagePackObject>(array.Count), array.Count));
            }
            return this;
        }
    }

    /// <summary>Holds the value a UnpackFromMessage reads; for an array, LastReadData is its length, as after reading its header.</summary>
    public sealed class Unpacker
    {
        readonly MessagePackObject _value;

        internal Unpacker(MessagePackObject value)
        {
            _value = value;
        }

        public bool IsArrayHeader => _value.Value is IList<MessagePackObject>;

        public MessagePackObject LastReadData => IsArrayHeader ? new MessagePackObject((long)_value.AsList().Count) : _value;

        public MessagePackObject? UnpackSubtree() => _value;
    }
}
