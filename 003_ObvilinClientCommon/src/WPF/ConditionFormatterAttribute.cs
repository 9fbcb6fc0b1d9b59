/*
 * Marks a class whose public methods returning FormattedCondition join the formatter chain that
 * ConditionFormatting discovers.
 */
using System;

namespace Obvilin.ClientCommon.WPF
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    internal sealed class ConditionFormatterAttribute : Attribute
    {
    }
}
