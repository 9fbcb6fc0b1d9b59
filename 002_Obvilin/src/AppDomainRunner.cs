using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using Obvilin.ClientCommon;

/// <summary>
/// Runs delegates in a lazily created child application domain, reused by name, so that work stays
/// out of the caller's domain.
/// </summary>
public static class AppDomainRunner
{
    #region Static members

    /// <summary>
    /// Keyed by child name. Not synchronized, so callers must not create domains concurrently.
    /// </summary>
    private static readonly Dictionary<string, AppDomain> appDomains = new Dictionary<string, AppDomain>();

    private static AppDomain GetAppDomain(string childAppDomainName)
    {
        AppDomain appDomain;

        // Is app domain already created?
        if (!appDomains.TryGetValue(childAppDomainName, out appDomain))
        {
            // Create new app domain
            var ads = new AppDomainSetup { ApplicationBase = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) };

            // The friendly name is prefixed, so "X" becomes "AppDomainProxy.Private+X". Assemblies
            // resolve from this assembly's folder.
            appDomain = AppDomain.CreateDomain("AppDomainProxy.Private+" + childAppDomainName, null, ads);
            appDomain.UnhandledException += AppDomain_UnhandledException;

            // Set the principal policy in the new app domain
            appDomain.DoCallBack(AppDomainSecurity);

            // Cached only after the principal policy is set, so a reused domain already has that
            // policy applied.
            appDomains[childAppDomainName] = appDomain;
        }

        return appDomain;
    }

    /// <summary>
    /// Unloads every cached domain, then empties the cache so the next call creates fresh ones.
    /// </summary>
    internal static void UnloadAll()
    {
        foreach (var appDomain in appDomains.Values)
            AppDomain.Unload(appDomain);

        appDomains.Clear();
    }

    #endregion

    #region Cross domain calls

    internal static TOutput RunInDomain<TInput, TOutput>(TInput request, Func<TInput, TOutput> method)
    {
        // Every call shares the one child domain named "GinTypeConverter".
        var childAppDomain = GetAppDomain("GinTypeConverter");
        return AppDomainCall(childAppDomain, request, method);
    }

    /// <summary>
    /// The proxy type must be loadable from the child's application base. The request, delegate and
    /// result cross the domain boundary, so they must be serializable or remotable.
    /// </summary>
    private static TOutput AppDomainCall<TInput, TOutput>(AppDomain childAppDomain, TInput request, Func<TInput, TOutput> method)
    {
        Type type = typeof(AppDomainContextProxy<TInput, TOutput>);

        // Create a proxy in child app domain which will invoke the object's methods for us
        var proxy = (AppDomainContextProxy<TInput, TOutput>)childAppDomain.CreateInstanceAndUnwrap(type.Assembly.GetName().Name, type.FullName);

        // Do the actual work
        TOutput output = proxy.Invoke(request, method);

        return output;
    }

    /// <summary>
    /// Only logs. The exception is not handled further, so it does not stop process termination.
    /// </summary>
    private static void AppDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        object exceptionObject = e.ExceptionObject;

        // Just log the exception
        wLog2.Log("AppDomain_UnhandledException from AppDomainProxy, exception is " + e.ExceptionObject);
    }

    /// <summary>
    /// Runs in the child app domain and sets its principal policy
    /// </summary>
    private static void AppDomainSecurity()
    {
        // Threads in the child domain get no principal attached, so no role checks run against the
        // caller's identity.
        AppDomain.CurrentDomain.SetPrincipalPolicy(PrincipalPolicy.NoPrincipal);
    }

    #endregion
}
