/*
 * Finds detector bundle classes in the loaded assemblies and, in development mode, in provider
 * DLLs, creates one instance of each and hands every bundle to a caller-supplied generic
 * initializer. Discover scans only on its first call and keeps the resulting DetectorBundleInfo
 * list in a static field. Each call then closes the initializer over each bundle's rule and
 * observation types through MakeGenericMethod and invokes it. Problems with loading types,
 * constructing instances or the observation type are collected by ErrorLogger and returned as
 * messages, and the scan carries on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Obvilin.ProviderInterface;
using Obvilin.ProviderInterface.Annotations;

namespace Obvilin.ClientCommon.Core
{
    public static class DetectorBundleDiscovery
    {
        /// <summary>
        /// Filled by the first Discover call and reused afterwards, so a developmentMode value
        /// passed on a later call does not change which bundles are used.
        /// </summary>
        private static DetectorBundleInfo[] _bundleInfos;

        /// <summary>
        /// Shows the shape initializerMethodInfo must have: two type parameters under the IDetector
        /// constraints and a single detector parameter.
        /// </summary>
        private static void DocumentationPurposesInitializerMethod<TRule, TObservation>(IDetector<TRule, TObservation> detectorBundle)
            where TRule : BaseRule
            where TObservation : BaseObservation, new()
        {

        }

        public static Assembly InspectAssemblyForDetector(string pathToAssembly, bool developmentMode)
        {
            // Outside development mode nothing is loaded, so FindProviderAssemblies then returns
            // no assemblies.
            if (developmentMode)
            {
                return Assembly.LoadFrom(pathToAssembly);
            }

            return null;
        }

        public static Assembly[] FindProviderAssemblies(bool developmentMode)
        {
            var exeDir = Path.GetDirectoryName(typeof(DetectorBundleDiscovery).Assembly.Location);
            // The expected layout is Providers/<Name>/<Name>.dll next to this assembly, for
            // example Providers/Foo/Foo.dll; folders without a matching DLL are skipped.
            var providersDir = Path.Combine(exeDir, "Providers");
            if (!Directory.Exists(providersDir))
            {
                return new Assembly[0];
            }

            return Directory.EnumerateDirectories(providersDir, "*")
                .Select(specificProviderFolderPath => new { specificProviderFolderPath, dllPath = Path.Combine(specificProviderFolderPath, Path.GetFileName(specificProviderFolderPath) + ".dll") })
                .Where(a => File.Exists(a.dllPath))
                .Select(a => a.dllPath)
                .Select(p => InspectAssemblyForDetector(p, developmentMode))
                .Where(assembly => assembly != null)
                .ToArray();
        }

        private static Type[] GetTypesFromAssembly(Assembly assembly, ErrorLogger errorLogger)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                // When type loading fails, each loader exception is logged and the assembly
                // contributes no types at all.
                foreach (var loaderException in ex.LoaderExceptions)
                {
                    errorLogger.LogErrorAssembly(assembly, loaderException);
                }
            }
            catch (Exception ex)
            {
                errorLogger.LogErrorAssembly(assembly, ex);
            }

            return new Type[0];
        }

        private static object CreateDetectorInstance(Type type, ErrorLogger errorLogger)
        {
            try
            {
                // Needs a parameterless constructor; a type that fails to construct is logged and
                // skipped.
                return Activator.CreateInstance(type);
            }
            catch (Exception ex)
            {
                errorLogger.LogErrorAssembly(type.Assembly, ex);
                return null;
            }
        }

        // we discover the types by name in order to avoid generic constraint checks at compile time

        // returns error messages
        public static string[] Discover(MethodInfo initializerMethodInfo, object methodInfoInvokeOnInstance, bool developmentMode)
        {
            // A new logger is created per call, so scan errors are reported only by the call that
            // performed the scan.
            var errorLogger = new ErrorLogger();

            DetectorBundleInfo[] bundleInfos = null;
            if (_bundleInfos == null)
            {
                var bundleInfosAccumulator = new List<DetectorBundleInfo>();
                var currentDomainAssemblies = AppDomain.CurrentDomain.GetAssemblies();
                var providerAssemblies = FindProviderAssemblies(developmentMode);
                var assemblies = currentDomainAssemblies.Concat(providerAssemblies);

                var targetInterface = typeof(IDetector<,>);
                // The attribute is looked up with inherit false, and only the first IDetector<,>
                // interface of a type is used. Distinct drops repeated type/interface pairs, such
                // as those from an assembly that is enumerated twice.
                var allDetectorBundleEnumerableInfo = assemblies
                    .SelectMany(a => GetTypesFromAssembly(a, errorLogger))
                    .Where(type => type.IsClass && !type.IsAbstract && !type.IsGenericTypeDefinition && type.GetCustomAttributes(typeof(DetectorAttribute), inherit: false).Any())
                    .Select(type => new
                    {
                        type,
                        firstMatchingInterface = type.GetInterfaces().FirstOrDefault(it => it.IsGenericType && it.GetGenericTypeDefinition() == targetInterface)
                    }).Where(a => a.firstMatchingInterface != null)
                        .Select(a => new { a.type, a.firstMatchingInterface })
                      .Distinct().ToArray();

                var detectorBundleEnumerableInfo = allDetectorBundleEnumerableInfo
                    .Select(x => new { x, instance = CreateDetectorInstance(x.type, errorLogger) })
                    .Where(a => a.instance != null)
                    .Select(a => new { a.x.type, a.instance, a.x.firstMatchingInterface });

                foreach (var typeInstanceAndInterface in detectorBundleEnumerableInfo)
                {
                    var type = typeInstanceAndInterface.type;
                    var bundleInstance = typeInstanceAndInterface.instance;
                    // The arguments follow IDetector<TRule, TObservation>, so index 0 is the rule
                    // type and index 1 the observation type.
                    var genericInterfaceTypes = typeInstanceAndInterface.firstMatchingInterface.GetGenericArguments();

                    var ruleType = genericInterfaceTypes[0];
                    var observationType = genericInterfaceTypes[1];

                    // A non-serializable observation type is reported, and that bundle is left out
                    // of the cache.
                    if (!observationType.IsSerializable)
                    {
                        errorLogger.LogErrorUsage(type.Assembly, type, $@"Detectors require their observation type to be serializable. '{observationType}'.");
                        continue;
                    }

                    bundleInfosAccumulator.Add(new DetectorBundleInfo(ruleType, observationType, bundleInstance));
                }

                bundleInfos = bundleInfosAccumulator.ToArray();
                _bundleInfos = bundleInfos;
            }
            else
            {
                bundleInfos = _bundleInfos;
            }

            foreach (var bundleInfo in bundleInfos)
            {
                var ruleType = bundleInfo.RuleType;
                var observationType = bundleInfo.ObservationType;

                // MakeGenericMethod checks the initializer's constraints at run time and throws if
                // the types do not satisfy them; neither that exception nor one from Invoke is
                // caught here.
                var realInitializerMethod = initializerMethodInfo.MakeGenericMethod(ruleType, observationType);
                var bundleObject = bundleInfo.DetectorBundleObject;
                // methodInfoInvokeOnInstance is the target for an instance initializer, and the
                // bundle is passed as the only argument.
                realInitializerMethod.Invoke(methodInfoInvokeOnInstance, new[] { bundleObject });
            }

            if (errorLogger.HasErrors)
            {
                return errorLogger.Errors;
            }

            // null, not an empty array, means no errors.
            return null;
        }

        private class DetectorBundleInfo
        {
            private readonly Type _ruleType;
            private readonly Type _observationType;
            private readonly object _detectorBundleObject;

            public DetectorBundleInfo(Type ruleType, Type observationType, object detectorBundleObject)
            {
                _ruleType = ruleType;
                _observationType = observationType;
                _detectorBundleObject = detectorBundleObject;
            }

            public object DetectorBundleObject
            {
                get { return _detectorBundleObject; }
            }

            public Type ObservationType
            {
                get { return _observationType; }
            }

            public Type RuleType
            {
                get { return _ruleType; }
            }
        }

        private class ErrorLogger
        {
            private readonly List<string> _errors = new List<string>();

            public void LogErrorAssembly(Assembly assembly, Exception ex)
            {
                _errors.Add(string.Format(@"Error processing [{0}] for detector extension: {1}", assembly, ex));
            }

            public void LogErrorUsage(Assembly assembly, Type providerType, string usage)
            {
                _errors.Add(string.Format(@"Provider [{0}] from assembly [{1}] incorrectly used: {2}", providerType, assembly, usage));
            }

            public string[] Errors
            {
                // Returns a copy, so later logging does not change an array already handed out.
                get { return _errors.ToArray(); }
            }

            public bool HasErrors
            {
                get { return _errors.Any(); }
            }
        }
    }
}
