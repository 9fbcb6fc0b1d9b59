/*
 * Serializes an entity-tagging object with MessagePack, hashes the packed bytes with 32-bit
 * MurmurHash3 to get an entity tag, and returns the bytes and the tag together so a caller gets
 * both from a single serialization.
 */
using MsgPack;
using MsgPack.Serialization;

using Obvilin.ClientCommon.Core;

using Obvilin.RemoteStatus.Common.Communication;

namespace Obvilin.Client {
    public struct EntityTagInfo {
        readonly byte[] _bytes;
        readonly int _entityTag;

        public EntityTagInfo(byte[] bytes, int entityTag) {
            _bytes = bytes;
            _entityTag = entityTag;
        }

        public byte[] Bytes { get { return _bytes; } }

        public int EntityTag { get { return _entityTag; } }
    }

    public static class EntityTaggingExtensions {
        /// <summary>
        /// Tags are only comparable when computed with the same seed.
        /// </summary>
        static uint _murmur3Seed = 4;

        public static EntityTagInfo GetEntityTagInfo<T>(this T o)
            where T : IRemoteStatusRelayEntityTagging {

            MessagePackSerializer<T> s = MessagePackSerializer.Get<T>();
            byte[] bytes = s.PackSingleObject(o);

            uint hash = HashDepot.MurmurHash3.Hash32(bytes, _murmur3Seed);
            // In the default unchecked context the cast keeps the hash bits, so hashes above
            // int.MaxValue become negative tags.
            int entityTag = (int)hash;

            return new EntityTagInfo(bytes, entityTag);
        }
    }
}
