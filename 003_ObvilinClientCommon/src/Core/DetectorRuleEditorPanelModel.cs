/*
 * Declares an abstract settings-panel model whose subclasses must supply a manual-mode flag as a
 * CurrentValue<bool>, with a private DataModelObservable getter that returns null, plus a plain
 * holder for an ordered array of IXDetectorRule.
 */
using System;
using System.Reactive.Linq;
using Obvilin.ClientCommon.WPF;

namespace Obvilin.ClientCommon.Core
{
    abstract class DetectorRuleEditorPanelModel : ISettingsPanelModel, IRadarModel
    {
        private IObservable<DetectorRuleEditorDataModel> DataModelObservable
        {
            get
            {
                return null;
            }
        }

        public abstract CurrentValue<bool> IsManualModeCurrentValue { get; }
    }

    class DetectorRuleEditorDataModel
    {
        public IXDetectorRule[] RulesInOrder                        { get; set; }
    }
}
