/*
 * Carries a nullable Guid for MessagePack at key 0 and dumps it by passing the value and the
 * context's current Key to DumpObject.
 */
using MessagePack;
using Obvilin.Core.Common;
using System;
using System.Text;

namespace Obvilin.Service.Shared.BlipData
{
    [MessagePackObject]
    public class BlipDataPropValueGuidModel : BlipDataPropValueModel, ICustomDumpable
    {
        public BlipDataPropValueGuidModel(Guid? value)
        {
            Value = value;
        }

        [Key(0)]
        public Guid? Value { get; }

        public void Dump(StringBuilder sb, ICustomDumpableContext context)
        {
            context.DumpObject(Value, context.PeekInfo("Key"));
        }
    }
}
