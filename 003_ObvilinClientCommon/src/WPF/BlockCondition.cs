/*
 * Records which provider and rule caused a block, with optional observations and string info
 * pairs, and converts itself to an RBlockCondition for the radar model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obvilin.ClientCommon.WPF.RadarModels;

namespace Obvilin.ClientCommon.WPF
{
    [Serializable]
    public class BlockCondition : IHasRadarModel<RBlockCondition>
    {
        private readonly string _providerName;
        private readonly string _ruleName;
        private readonly IObservation[] _observations;
        private readonly Dictionary<string, string> _info;

        public BlockCondition(string providerName, string ruleName, Dictionary<string, string> info = null, IEnumerable<IObservation> observations = null)
        {
            _providerName = providerName;
            _ruleName = ruleName;
            // Observations stay null when none are given rather than becoming empty; ToRadarModel
            // keeps that distinction.
            _observations = observations == null ? null : observations.ToArray();
            // Info is never null after construction, so readers can look up keys without a null
            // check.
            _info = info ?? new Dictionary<string, string>();
        }
        
        public string ProviderName
        {
            get { return _providerName; }
        }

        public string RuleName
        {
            get { return _ruleName; }
        }

        public IObservation[] Observations
        {
            get { return _observations; }
        }

        public Dictionary<string, string> Info
        {
            get { return _info; }
        }

        public RBlockCondition ToRadarModel()
        {
            return new RBlockCondition(_providerName, _ruleName, _observations == null ? null : _observations.Select(o => o.ToRObservation()).ToArray(), _info);
        }
    }
}
