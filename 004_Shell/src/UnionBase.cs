/*
 * Abstract MessagePack union root. The tag written with each value selects the subtype: tags 0 to
 * 5 map to BoolLiteral, RuleValue, TimestampMessage, LongValue, CountryCodeList and
 * LongListPayload.
 */
using MessagePack;

[MessagePack.MessagePackObjectAttribute(false)]
[global::MessagePack.UnionAttribute(1, typeof (global::RuleValue))]
[global::MessagePack.UnionAttribute(0, typeof (global::BoolLiteral))]
[global::MessagePack.UnionAttribute(3, typeof (global::LongValue))]
[global::MessagePack.UnionAttribute(2, typeof (global::TimestampMessage))]
[global::MessagePack.UnionAttribute(5, typeof (global::LongListPayload))]
[global::MessagePack.UnionAttribute(4, typeof (global::CountryCodeList))]
public abstract class UnionBase
{
    
    protected UnionBase()
    {
    }
}
