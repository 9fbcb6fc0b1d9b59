/*
 * Defines the rows shown in a detector rule editor list, all deriving from one abstract row type.
 * Placeholder rows only carry prompt text, and two shared placeholder instances are exposed
 * through static properties. The rule view model row holds a rule's editable settings. Its
 * ToEditingRule turns them into a new DetectorRule, then copies the row's criteria into that rule.
 */
using System;
using System.Collections.Generic;
using Obvilin.Client;

namespace Obvilin.ClientCommon.WPF
{
    public class DetectorRuleEditorNewEntryRow : DetectorRuleEditorRow
    {
        public DetectorRuleEditorNewEntryRow(string text)
        {
            NewRuleText = text;
        }

        /// <summary>
        /// Created once per type load, so every caller of InstanceLoginRule gets this same object,
        /// and setting NewRuleText on it affects all users.
        /// </summary>
        static readonly DetectorRuleEditorNewEntryRow _instanceLoginRule = new DetectorRuleEditorNewEntryRow("Click To Add New Rule With Condition On Weaknesses...");

        static readonly DetectorRuleEditorNewEntryRow _instanceRule = new DetectorRuleEditorNewEntryRow("Click To Add New Rule With Condition On Non-Weakness Observations...");

        public static DetectorRuleEditorNewEntryRow InstanceLoginRule
        {
            get { return _instanceLoginRule; }
        }

        public static DetectorRuleEditorNewEntryRow InstanceRule
        {
            get { return _instanceRule; }
        }

        public string NewRuleText { get; set; }
    }

    public abstract class DetectorRuleEditorRow
    {
        protected DetectorRuleEditorRow()
        {
        }
    }

    public class DetectorRuleEditorRuleViewModel : DetectorRuleEditorRow
    {
        public DetectorRuleEditorRuleViewModel()
        {
        }

        public string Name { get; set; }

        public bool Enabled { get; set; }

        public Guid ID { get; set; }

        public int Priority { get; set; }

        public TimeSpan TriggerTimeSpan { get; set; }

        public int TriggingCount { get; set; }

        public TimeSpan LockoutTimeSpan { get; set; }

        public IDetectorExtraDataBag Criteria { get; set; }

        /// <summary>
        /// ToEditingRule does not read this property.
        /// </summary>
        public IDetectorRule OriginalRule { get; set; }

        /// <summary>
        /// The caller supplies the observation type and fields, and every other constructor
        /// argument comes from this row's current property values.
        /// </summary>
        public IDetectorRule ToEditingRule(string observationType, IEnumerable<DetectorExtraFieldInfo> fields)
        {
            var res = new DetectorRule(
                Name,
                Priority,
                Enabled,
                TriggerTimeSpan,
                TriggingCount,
                LockoutTimeSpan,
                observationType,
                fields
                );
            // Criteria are not passed to the constructor; they are applied afterwards by
            // populating the new rule's own Criteria from this row's Criteria.
            res.Criteria.PopulateFromOther(Criteria);
            return res;
        }
    }

}
