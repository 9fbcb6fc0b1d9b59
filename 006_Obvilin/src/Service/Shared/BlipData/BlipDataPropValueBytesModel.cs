/*
 * Carries a raw byte array for MessagePack. When dumped, it goes through an interpreter registered
 * for the context's current key, or through the context's default object dump otherwise.
 * Interpreters live in one static table shared by all instances.
 */
using MessagePack;
using Obvilin.Core.Common;
using System;
using System.Collections.Generic;
using System.Text;

namespace Obvilin.Service.Shared.BlipData
{
    [MessagePackObject]
    public class BlipDataPropValueBytesModel : BlipDataPropValueModel, ICustomDumpable
    {
        public BlipDataPropValueBytesModel(byte[] value)
        {
            Value = value;
        }

        [Key(0)]
        public byte[] Value { get; }

        // This static dictionary key is a key into the serialized context
        private static Dictionary<string, Action<(byte[], StringBuilder, ICustomDumpableContext)>> _bytesInterpreters
            = new Dictionary<string, Action<(byte[], StringBuilder, ICustomDumpableContext)>>();

        public static void AddInterpreter(string key, Action<(byte[] bytes, StringBuilder sb, ICustomDumpableContext custom)> act)
        {
            // A later registration for the same key replaces the earlier one.
            _bytesInterpreters[key] = act;
        }

        public void Dump(StringBuilder sb, ICustomDumpableContext context)
        {
            string pKey = context.PeekInfo("Key");
            byte[] value = Value;
            // The interpreter runs only when the context has a Key, the bytes are not null, and a
            // matching entry exists.
            if(pKey != null && value != null && _bytesInterpreters.TryGetValue(pKey, out var interpreter))
            {
                interpreter((value, sb, context));
            }
            else
            {
                context.DumpObject(Value, context.PeekInfo("Key"));
            }
        }
    }
}
