/*
 * Reflection helpers that classify types and that take apart and rebuild array, pointer and by-ref
 * modifiers. GetTypeModifiers reads modifiers from a Type and ParseTypeModifiers reads them from a
 * type-name string. Both produce a stack of IntPair entries, with the kind in First and the array
 * rank in Second, and the innermost modifier on top. ApplyTypeModifiers consumes such a stack to
 * rebuild the modified type from its root. GetTypeCode maps a type to an integer code from a fixed
 * table, falling back to category codes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

#nullable enable

internal static class TypeHelper
{
    /// <summary>
    /// Modifier kinds stored in IntPair.First. Second is set only for arrays, where it holds the
    /// rank.
    /// </summary>
    private const int ByRefModifier = 0;
    private const int PointerModifier = 1;
    private const int ArrayModifier = 2;

    public static readonly Type ObjectType = typeof(object);
    public static readonly Type ValueTypeType = typeof(ValueType);
    public static readonly Type EnumType = typeof(System.Enum);
    public static readonly Type NullableTypeDefinition = typeof(Nullable<>);
    public static readonly Type VoidType = typeof(void);
    public static readonly System.Reflection.Assembly DeclaringAssembly = typeof(TypeHelper).Assembly;

    public static bool IsNullableType(Type type)
    {
        // Only closed Nullable<T> types such as int? match. typeof(Nullable<>) itself is excluded
        // by the IsGenericTypeDefinition test.
        return type.IsGenericType && !type.IsGenericTypeDefinition && type.GetGenericTypeDefinition() == NullableTypeDefinition;
    }

    public static Type GetRootElementType(Type type)
    {
        // Strips every array, pointer and by-ref layer, so int[][]* yields int.
        while (type.HasElementType)
            type = type.GetElementType()!;
        return type;
    }

    public static Type GetNonArrayElementType(Type type)
    {
        // Strips one layer at most, and only a pointer or by-ref layer. int*[] is returned
        // unchanged, while int[]& becomes int[].
        if (type.HasElementType && !type.IsArray)
            type = type.GetElementType()!;
        return type;
    }

    /// <summary>
    /// Walks from the outer type inward, so the innermost modifier ends on top. For int[,]&amp; it
    /// pushes ByRef, then Array with rank 2.
    /// </summary>
    public static Stack<IntPair> GetTypeModifiers(Type type)
    {
        var stack = new Stack<IntPair>();
        var cur = type;
        for (;;)
        {
            if (cur.IsArray)
                stack.Push(new IntPair() { First = ArrayModifier, Second = cur.GetArrayRank() });
            else if (cur.IsByRef)
                stack.Push(new IntPair() { First = ByRefModifier });
            else if (cur.IsPointer)
                stack.Push(new IntPair() { First = PointerModifier });
            else
                break;
            cur = cur.GetElementType()!;
        }
        return stack;
    }

    /// <summary>
    /// Peels suffixes off the end of a name such as "Foo[,]*", so the order matches
    /// GetTypeModifiers. The stripped stem stays local and is not returned.
    /// </summary>
    public static Stack<IntPair> ParseTypeModifiers(string stem)
    {
        var stack = new Stack<IntPair>();
        for (;;)
        {
            if (stem.EndsWith("&", StringComparison.Ordinal))
            {
                stack.Push(new IntPair() { First = ByRefModifier });
                stem = stem.Substring(0, stem.Length - 1);
            }
            else if (stem.EndsWith("*", StringComparison.Ordinal))
            {
                stack.Push(new IntPair() { First = PointerModifier });
                stem = stem.Substring(0, stem.Length - 1);
            }
            else if (stem.EndsWith("[]", StringComparison.Ordinal))
            {
                // Plain [] is handled before the general ']' branch, which gives rank 1 without a
                // scan.
                stack.Push(new IntPair() { First = ArrayModifier, Second = 1 });
                stem = stem.Substring(0, stem.Length - 2);
            }
            else if (stem.EndsWith("]", StringComparison.Ordinal))
            {
                var rank = 1;
                var openBracketIndex = -1;
                // Scans left from just before ']' and counts commas, so "[,,]" gives rank 3. Any
                // other character, such as '*' or a digit, throws.
                for (var n = stem.Length - 2; n >= 0; n--)
                {
                    switch (stem[n])
                    {
                        case ',':
                            rank++;
                            break;
                        case '[':
                            openBracketIndex = n;
                            n = -1; // Exit loop
                            break;
                        default:
                            throw new InvalidOperationException("Invalid modifier detected in type description");
                    }
                }
                // Reached when no '[' appears before the scan ends, as with "]" or ",]".
                if (openBracketIndex < 0)
                    throw new InvalidOperationException("Invalid bracket nesting encountered in type description when trying to match modifiers");
                stem = stem.Substring(0, openBracketIndex);
                stack.Push(new IntPair() { First = ArrayModifier, Second = rank });
            }
            else
                break;
        }
        return stack;
    }

    /// <summary>
    /// Pops innermost first. Given int and the stack for int[,]&amp;, it builds int[,] and then
    /// int[,]&amp;. The stack is left empty, and unknown kinds are skipped.
    /// </summary>
    public static Type ApplyTypeModifiers(Type type, Stack<IntPair> stack)
    {
        var cur = type;
        while (stack.Count > 0)
        {
            var item = stack.Pop();
            switch (item.First)
            {
                case ArrayModifier:
                    // MakeArrayType(1) would produce the rank-1 multidimensional type int[*]
                    // rather than the vector int[], so rank 1 uses the parameterless overload.
                    if (item.Second == 1)
                        cur = cur.MakeArrayType();
                    else
                        cur = cur.MakeArrayType(item.Second);
                    break;
                case ByRefModifier:
                    cur = cur.MakeByRefType();
                    break;
                case PointerModifier:
                    cur = cur.MakePointerType();
                    break;
            }
        }
        return cur;
    }

    /// <summary>
    /// Exact table entries win, so string and object get their own codes rather than the
    /// reference-type fallback. Other types are tested in order: arrays, then enums, nullables and
    /// other structs, then everything else.
    /// </summary>
    public static int GetTypeCode(Type type)
    {
        int typeCode;
        if (PrimitiveTypeCodeMap.Codes.TryGetValue(type, out typeCode))
            return typeCode;
        // Type is not known
        if (type.IsArray)
            return PrimitiveTypeCodeMap.TypeCode_Array;
        else if (type.IsValueType)
        {
            // Enums are tested before Nullable. A nullable enum is not a subclass of Enum, so it
            // gets the nullable code.
            if (type.IsSubclassOf(EnumType))
                return PrimitiveTypeCodeMap.TypeCode_EnumValue;
            else if (IsNullableType(type))
                return PrimitiveTypeCodeMap.TypeCode_NullableValue;
            // Value types absent from the table, such as decimal or DateTime, land here.
            return PrimitiveTypeCodeMap.TypeCode_StructValue;
        }
        // Classes other than string and object, and interfaces, end up here.
        return PrimitiveTypeCodeMap.TypeCode_RefType;
    }

    private static class PrimitiveTypeCodeMap
    {
        /// <summary>
        /// Keys match by exact type identity. None of these codes equals a fallback code below, so
        /// each code identifies one category.
        /// </summary>
        public static readonly Dictionary<Type, int> Codes = new Dictionary<Type, int>() {
            { typeof(object),     14 },
            { typeof(byte),       10 },
            { typeof(sbyte),      1 },
            { typeof(short),      20 },
            { typeof(int),        21 },
            { typeof(long),       7 },
            { typeof(ushort),     0 },
            { typeof(uint),       19 },
            { typeof(ulong),      16 },
            { typeof(nint),       12 },
            { typeof(nuint),      11 },
            { typeof(float),      26 },
            { typeof(double),     18 },
            { typeof(bool),       5 },
            { typeof(char),       9 },
            { typeof(string),     3 },
        };
        public const int TypeCode_Array = 25;
        public const int TypeCode_EnumValue = 23;
        public const int TypeCode_NullableValue = 13;
        public const int TypeCode_StructValue = 6;
        public const int TypeCode_RefType = 8;
    }
}
