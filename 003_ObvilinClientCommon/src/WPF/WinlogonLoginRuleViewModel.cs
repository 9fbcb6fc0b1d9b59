/*
 * Editable form of a Winlogon rule that derives from the row base, so it can sit in the same
 * collections as the new-entry row. Unlike the detector rule model, every property here has a
 * public setter. The trigger settings go by different names, and logon types are held as
 * LogonTypeViewModel objects rather than plain integers.
 */
using System;
using System.Collections.Generic;

namespace Obvilin.ClientCommon.WPF
{
    public class WinlogonLoginRuleViewModel : WinlogonLoginFailRow
    {
        //---------------------------------------------------------------------------------------------//

        public WinlogonLoginRuleViewModel()
        {
        }

        //---------------------------------------------------------------------------------------------//

        public string Name { get; set; }
        public bool Enabled { get; set; }
        public Guid ID { get; set; }
        public int Priority { get; set; }
        public HashSet<string> Accounts { get; set; }
        public HashSet<string> Domains { get; set; }
        /// <summary>
        /// These correspond to the detector rule model's Period, TriggerCount and BlockDuration.
        /// </summary>
        public TimeSpan TriggerTimeSpan { get; set; }
        public int TriggingCount { get; set; }
        public TimeSpan LockoutTimeSpan { get; set; }
        public LogonTypeViewModel[] LogonTypes { get; set; }

        /// <summary>
        /// Nullable, like the model's Status and SubStatus, so a rule can leave either code unset.
        /// </summary>
        public int? Status2008 { get; set; }
        public int? SubStatus2008 { get; set; }

        //---------------------------------------------------------------------------------------------//
    }
}
