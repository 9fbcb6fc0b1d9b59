using System;
using Obvilin.ClientCommon;
using Obvilin.ClientCommon.Core;
using Obvilin.ClientCommon.WPF;

namespace Obvilin.Client
{
	/// <summary>
	/// This describes if and how a detector is a meta detector, that is, a detector that detects malice within the set of input that Obvilin observes based on some arbitrary rules.
	/// </summary>
	internal struct MetaDetectorBehavior
	{
		private readonly bool _isMetaDetector;

		private readonly Action<BaseObservationAndID> _reportForMetaDetection;
		private readonly IObservable<ObservationAndObservationType> _metaDetectorObservationSource;
		private readonly CurrentValue<IGeographicalCountryLookup> _currentGeographicalCountryLookup;

		/// <summary>
		/// For detectors that are not meta detectors: observations are forwarded to the given
		/// callback, and the meta-detector source and lookup stay null.
		/// </summary>
		public MetaDetectorBehavior(Action<BaseObservationAndID> reportForMetaDetection)
			: this()
		{
			_reportForMetaDetection = reportForMetaDetection;
			_isMetaDetector = false;
		}

		/// <summary>
		/// For meta detectors: they get the stream of observations and the country lookup, and have
		/// no report callback.
		/// </summary>
		public MetaDetectorBehavior(IObservable<ObservationAndObservationType> metaDetectorObservationSource, CurrentValue<IGeographicalCountryLookup> currentGeographicalCountryLookup)
			: this()
		{
			_metaDetectorObservationSource = metaDetectorObservationSource;
			_currentGeographicalCountryLookup = currentGeographicalCountryLookup;
			_isMetaDetector = true;
		}

		public bool IsMetaDetector { get { return _isMetaDetector; } }

		public CurrentValue<IGeographicalCountryLookup> CurrentGeographicalCountryLookup { get { return _currentGeographicalCountryLookup; } }
		public void ReportObservationForMetaDetection(BaseObservationAndID baseObservationAndID)
		{
			// Reporting is skipped when no callback was given, so a meta detector, or a
			// default-constructed instance, silently ignores reports.
			if (_reportForMetaDetection != null)
			{
				_reportForMetaDetection(baseObservationAndID);
			}
		}

		public IObservable<ObservationAndObservationType> MetaDetectorObservationSource { get { return _metaDetectorObservationSource; } }
	}
}
