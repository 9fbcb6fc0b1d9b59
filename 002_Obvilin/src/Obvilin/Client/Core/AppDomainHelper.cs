/*
 * Runs a delegate inside a separate, cached AppDomain and returns its result to the caller. The
 * first call for a domain name creates the domain next to the executing assembly, hooks its
 * unhandled-exception logging, sets its principal policy and stores it in the static dictionary.
 * Later calls with that name reuse the stored domain until ShutDownAllExtraAppDomains unloads
 * every domain and empties the cache. ExecuteInMailAppDomain is the entry point.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Policy;
using System.Security.Principal;

namespace Obvilin.Client.Core
{
    public static class AppDomainHelper
    {
        private const string MailAppDomain = "MailAppDomain";
        /// <summary>
        /// Cache of created domains keyed by the name passed to GetSecondaryAppDomain; it is filled
        /// lazily and emptied only by ShutDownAllExtraAppDomains.
        /// </summary>
        private static Dictionary<string, AppDomain> _appDomains = new Dictionary<string, AppDomain>();

        private static AppDomain GetSecondaryAppDomain(string domain)
        {
            AppDomain appDomain;

            if (!_appDomains.TryGetValue(domain, out appDomain))
            {
                // ApplicationBase points at this assembly's folder, so the new domain can load
                // this assembly and create RemoteSandbox there.
                var setup = new AppDomainSetup
                        {
                            ApplicationBase = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                        };

                appDomain = AppDomain.CreateDomain("ExtraAppDomains." + domain, (Evidence)null, setup);
                appDomain.UnhandledException += AppDomainOnUnhandledException;
                // The lambda runs inside the new domain, so the NoPrincipal policy applies to that
                // domain's threads and not to the caller's domain.
                appDomain.DoCallBack(() => { AppDomain.CurrentDomain.SetPrincipalPolicy(PrincipalPolicy.NoPrincipal); });
                _appDomains[domain] = appDomain;
            }

            return appDomain;
        }

        internal static void ShutDownAllExtraAppDomains()
        {
            foreach (var appDomain in _appDomains.Values)
            {
                AppDomain.Unload(appDomain);
            }
            // Clearing after unloading means the next request builds a fresh domain instead of
            // returning an unloaded one.
            _appDomains.Clear();
        }

        /// <summary>
        /// The input and the delegate cross the domain boundary, so they must be serializable or
        /// MarshalByRefObject instances, and so must the returned value.
        /// </summary>
        internal static TOut ExecuteInMailAppDomain<TIn, TOut>(TIn input, Func<TIn, TOut> method)
        {
            var appDomain = GetSecondaryAppDomain(MailAppDomain);
            return ExecuteInSpecificAppDomain(appDomain, input, method);
        }

        private static TOut ExecuteInSpecificAppDomain<TIn, TOut>(AppDomain appDomain, TIn input, Func<TIn, TOut> method)
        {
            var type = typeof(RemoteSandbox<TIn, TOut>);
            var assemblyName = type.Assembly.GetName().Name;
            var fullTypeName = type.FullName;
            // RemoteSandbox derives from MarshalByRefObject, so this returns a proxy and the
            // object itself lives in the other domain.
            var remotingObject = (RemoteSandbox<TIn, TOut>)appDomain.CreateInstanceAndUnwrap(assemblyName, fullTypeName);
            var result = remotingObject.Execute(input, method); // Runs RemoteSandbox<TIn, TOut>.Execute inside Obvilin's external AppDomain.

            return result;
        }

        private static void AppDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs unhandledExceptionEventArgs)
        {
            ClientCommon.wLog2.Log("AppDomain Unhandled: " + unhandledExceptionEventArgs.ExceptionObject, 0);
        }
    }
}
