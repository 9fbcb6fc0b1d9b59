/*
 * Holds one login rule's settings as plain auto-properties on top of the members inherited from
 * WinlogonLoginFailRow; none of these setters checks its value or raises change notifications.
 */
using System;
using Obvilin.ClientCommon.WPF;

namespace Obvilin.Client.Wpf.UserControls
{
    public class WinlogonLoginRuleViewModel : WinlogonLoginFailRow
    {
        public string Name { get; set; }

        public Boolean Enabled { get; set; }

        public Guid ID { get; set; }

        public int Priority { get; set; }

        public string Accounts { get; set; }

        public string Domains { get; set; }

        public TimeSpan TriggerTimeSpan { get; set; }

        public int TriggingCount { get; set; }

        public TimeSpan LockoutTimeSpan { get; set; }

        /// <summary>
        /// Null until a caller assigns it, as are the string properties.
        /// </summary>
        public LogonTypeViewModel[] LogonTypes { get; set; }

    } // End class WinlogonLoginRuleViewModel
} // End namespace Obvilin.Client.Wpf.UserControls
