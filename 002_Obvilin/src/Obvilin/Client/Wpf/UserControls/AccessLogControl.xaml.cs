/*
 * Connects an embedded access log view to a universe. When a universe is supplied, a private
 * contract is built from it and the control's window and handed to the view. The contract copies
 * all known detector metadata into an array once, at construction, so the view reads a fixed list.
 * Shutdown reaches the view before the base class.
 */
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using Obvilin.Client;
using Obvilin.ClientCommon;
using Obvilin.ClientCommon.Core;
using Obvilin.ClientCommon.WPF;

namespace Obvilin.Client.Wpf.UserControls
{
    /// <summary>
    /// Interaction logic for AccessLogControl.xaml
    /// </summary>
    public partial class AccessLogControl : SettingsControlWithUniverse
    {
        private Universe _universe = null;

        public AccessLogControl()
            : base()
        {
            this.InitializeComponent();
        }

        internal override void SetUniverse(Universe universe)
        {
            _universe = universe;

            // Each call builds a fresh contract from the current Window value and the given
            // universe.
            Contract contract = new Contract(universe, Window);
            this.accessLog.SetContract(contract);
        }

        public override void ShuttingDown()
        {
            // The view is shut down first, then the base class, in that order.
            this.accessLog.ShuttingDown();
            base.ShuttingDown();
        }

        private class Contract : AccessLog.IContract
        {
            private readonly Universe _universe;
            private readonly Window _window;
            private readonly AccessLog.DetectorAndFieldMetadata[] _detectorsAndFields;

            public Contract(Universe universe, Window window)
            {
                _universe = universe;
                _window = window;

                // ToArray fixes the detector list at construction and keeps the order given by
                // GetAllMetadataInDetectorOrder.
                AllKnownDetectors.DetectorMetadata[] detectorMetadatas =
                    AllKnownDetectors.GetAllMetadataInDetectorOrder().ToArray();

                // Each entry keeps the original metadata object as its last argument. Observation
                // fields are copied to an array, and custom condition editors are fetched here by
                // calling GetConditionCustomFieldEditors.
                _detectorsAndFields = detectorMetadatas.Select(d => new AccessLog.DetectorAndFieldMetadata(
                    d.FriendlyName,
                    d.DetectorName,
                    d.ObservationTypeName,
                    d.IsMetaDetector,
                    d.ObservationType,
                    d.ObservationFields.ToArray(),
                    d.ConditionDefaultFieldEditors,
                    d.QueryObservationsDelegate,
                    d.GetConditionCustomFieldEditors(),
                    d)).ToArray();
            }

            public AccessLog.DetectorAndFieldMetadata[] DetectorsAndFields
            {
                get
                {
                    return _detectorsAndFields;
                }
            }

            public Window Window
            {
                get
                {
                    return _window;
                }
            }

            public IIPLinkHandler IPLinkHandler
            {
                get
                {
                    // Each read builds a new UniverseIPLinkHandler for the same universe, and nothing is
                    // cached between calls.
                    return new Core.UniverseIPLinkHandler(_universe);
                }
            }
        }
    }
}
