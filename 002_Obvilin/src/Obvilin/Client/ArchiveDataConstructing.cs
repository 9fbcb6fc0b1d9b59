/*
 * Builds observation objects from ArchiveData records by looking up a constructor keyed by the
 * record's Type string. The lookup table comes from reflection over this assembly. Every type
 * carrying ArchiveDataObservationAttribute that has a public constructor taking a single
 * ArchiveData is registered under the attribute's string. The table is built lazily on the first
 * call to ConstructObservation or ObservationTypesSupported, and both then share it.
 */
using Obvilin.Client;
using Obvilin.ClientCommon.WPF;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Obvilin.Client
{
    /// <summary>
    /// Although AllowMultiple is set, discovery reads only the first instance found on a type, so
    /// each type registers under one name.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, Inherited = false, AllowMultiple = true)]
    internal sealed class ArchiveDataObservationAttribute : Attribute
    {
        readonly string _type;

        public ArchiveDataObservationAttribute(string type)
        {
            _type = type;
        }

        public string Type
        {
            get { return _type; }
        }
    }




    public static class ArchiveDataConstructing
    {
        /// <summary>
        /// Null until first use. LazyInitializer fills it once, and if DiscoverConstructors throws
        /// it stays null and the next call retries.
        /// </summary>
        private static Dictionary<string, System.Reflection.ConstructorInfo> _observationConstructors;

        public static IObservation ConstructObservation(ArchiveData archiveData)
        {
            System.Threading.LazyInitializer.EnsureInitialized(ref _observationConstructors, DiscoverConstructors);

            ConstructorInfo ctor;
            // Unregistered types give null rather than an exception, while a null Type makes
            // TryGetValue throw.
            if (_observationConstructors.TryGetValue(archiveData.Type, out ctor))
            {
                var ret = ctor.Invoke(new object[] { archiveData });
                // If the constructed type does not implement IObservation, the as-cast yields
                // null.
                return ret as IObservation;
            }
            return null;
        }

        private static Dictionary<string, ConstructorInfo> DiscoverConstructors()
        {
            var executingAssembly = typeof(ArchiveDataConstructing).Assembly;
            var archivedataObservationTypesAndAttrs = from type in executingAssembly.GetTypes()
                                                      let attr = (from a in type.GetCustomAttributes(typeof(ArchiveDataObservationAttribute), inherit: false)
                                                                  select (ArchiveDataObservationAttribute)a).FirstOrDefault()
                                                      where attr != null
                                                      select new
                                                      {
                                                          type = type,
                                                          archiveDataType = attr.Type,
                                                      };
            // Types without an (ArchiveData) constructor are dropped, and ToDictionary throws if
            // two types share the same attribute string.
            var dict = (from txx in
                            (from tx in archivedataObservationTypesAndAttrs
                             select new { tx = tx, ctor = tx.type.GetConstructor(new Type[] { typeof(ArchiveData) }) })
                        where txx.ctor != null
                        select new
                        {
                            adType = txx.tx.archiveDataType,
                            ctor = txx.ctor
                        })
                            .ToDictionary(x => x.adType, x => x.ctor);

            return dict;
        }

        public static string[] ObservationTypesSupported
        {
            get
            {
                System.Threading.LazyInitializer.EnsureInitialized(ref _observationConstructors, DiscoverConstructors);
                var ret = _observationConstructors.Keys.ToArray();
                return ret;
            }
        }
    }
}
