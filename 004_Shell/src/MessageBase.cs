/*
 * Abstract MessagePack union root; the one registered subtype is TextSetting2 under tag 0.
 */
using System.Buffers;
using M = MessagePack;
using Obvilin.BlipData.Common;
using MessagePack;
using System.Collections.Immutable;

[global::MessagePack.UnionAttribute(0, typeof (global::TextSetting2))]
[global::MessagePack.MessagePackObjectAttribute(false)]
public abstract class MessageBase {
    
    protected MessageBase() { }
}
