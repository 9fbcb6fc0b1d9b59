/*
 * Decides once, in the static constructor, whether the assembly defining NetFwTypeLib.INetFwRule
 * permits partially trusted callers, and IsPartialTrustAllowed returns that cached answer. A true
 * answer needs runtime major version 4 or higher and the AllowPartiallyTrustedCallers attribute on
 * that assembly. If the assembly also carries SecurityRulesAttribute, its rule set level must be
 * 2.
 */
using System;
using System.Reflection;
using System.Security;

internal static class PartialTrustChecker
{
    private static readonly Boolean IsConfigOk;


    static PartialTrustChecker()
    {
        IsConfigOk = VerifyAssemblyConfiguration();
    }

    private static Boolean VerifyAssemblyConfiguration()
    {
        try
        {
            // APTCA is only applicable to .Net 4 and higher.
            if (!(Environment.Version.Major >= 4))
                return false;

            Assembly assm = typeof(NetFwTypeLib.INetFwRule).Assembly;
            Assembly securityAssm = typeof(SecurityCriticalAttribute).Assembly;
            Boolean hasAPTCA = false;

            foreach (Object atr in assm.GetCustomAttributes(false))
            {
                if (atr is AllowPartiallyTrustedCallersAttribute)
                    hasAPTCA = true;

                else
                {
                    Type t = atr.GetType();
                    // SecurityRulesAttribute is matched by full name and defining assembly, and
                    // its RuleSet is read through reflection and unboxed to Byte.
                    if (t.Assembly == securityAssm)
                    {
                        if ("System.Security.SecurityRulesAttribute".Equals(t.FullName, StringComparison.Ordinal))
                        {
                            Byte level = (Byte)t.GetProperty("RuleSet").GetValue(atr, null);

                            // A level other than 2 returns false at once, even when APTCA was
                            // already seen: APTCA plus level 1 gives false, while APTCA with no
                            // rules attribute gives true.
                            if (level != 2) // 2 == Level2
                                return false;
                        }
                    }
                }
            }

            return hasAPTCA;
        }
        catch
        {
            // Default to false if an exception was thrown.
            return false;
        }
    }

    public static Boolean IsPartialTrustAllowed()
    {
        return IsConfigOk;
    }
}
