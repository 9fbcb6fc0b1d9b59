/*
 * Event data that carries the detector engine an activity event concerns; the engine is set once
 * in the constructor and can only be read after that.
 */
using System;

namespace Obvilin.Client
{
    public class DetectorActivityEventArgs : EventArgs
    {
        private readonly IDetectorEngine _detectorEngine;

        public IDetectorEngine DetectorEngine
        {
            get
            {
                return _detectorEngine;
            }
        }

        public DetectorActivityEventArgs(IDetectorEngine detectorEngine)
        {
            _detectorEngine = detectorEngine;
        }
    }
}
