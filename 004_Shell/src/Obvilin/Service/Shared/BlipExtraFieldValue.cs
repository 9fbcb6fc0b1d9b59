/*
 * Models a keyed extra field serialized with MessagePack, where the abstract base holds the key at
 * index 0 and the string subtype adds its value at index 1.
 */
using MessagePack;

namespace Obvilin.Service.Shared
{
    /// <summary>
    /// Union tags are written into the serialized data to pick the concrete subtype, so renumbering
    /// them breaks reading previously stored values.
    /// </summary>
    [Union(0, typeof(BlipExtraFieldBooleanValue))]
    [Union(1, typeof(BlipExtraFieldLongValue))]
    [Union(2, typeof(BlipExtraFieldStringValue))]
    [Union(3, typeof(BlipExtraFieldTimestampUTCValue))]
    [MessagePackObject]
    public abstract class BlipExtraFieldValue
    {
        protected BlipExtraFieldValue(string key)
        {
            Key = key;
        }

        [Key(0)]
        public string Key { get; }
    }

    [MessagePackObject]
    public class BlipExtraFieldStringValue : BlipExtraFieldValue
    {
        public BlipExtraFieldStringValue(string key, string value) : base(key)
        {
            Value = value;
        }

        /// <summary>
        /// Index 1 follows the base's Key(0); reusing index 0 would collide with the key.
        /// </summary>
        [Key(1)]
        public string Value { get; }
    }
}
