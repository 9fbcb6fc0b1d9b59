/*
 * Wraps one global blacklist entry for WPF display by copying its range, score, hostname, country
 * and counters into settable properties. Enabled is derived from the entry's timestamp by
 * UpdateEnabled, and setting it raises PropertyChanged so bound views refresh.
 */
using Obvilin.API.Client.Messaging;
using Obvilin.ClientCommon.WPF.RadarModels;
using Obvilin.Localization;
using System;
using System.ComponentModel;

namespace Obvilin.ClientCommon.WPF
{
    public class GlobalBlacklistItemViewModel : INotifyPropertyChanged
    {
        #region Private fields

        private bool _enabled;

        #endregion

        public GlobalBlacklistItemViewModel()
        {
        }

        /// <summary>
        /// UpdateEnabled must run after LastUpdate is copied, since it reads that value.
        /// </summary>
        public GlobalBlacklistItemViewModel(RGlobalBlacklistEntryModel gblItem, int days)
        {
            IP = gblItem.IPRange.ToString();
            Score = gblItem.Score;
            ResolvedHostname = gblItem.Hostname;
            CountryCode = gblItem.GeographicCode;
            BlockCount = gblItem.BlockCount;
            CustomerCount = gblItem.CustomerCount;
            ComputerCount = gblItem.ComputerCount;
            LastUpdate = gblItem.Timestamp;
            UpdateEnabled(days);
        }

        public string IP { get; set; }

        public int Score { get; set; }

        public string ResolvedHostname { get; set; }

        public string CountryCode { get; set; }

        public int BlockCount { get; set; }

        public int CustomerCount { get; set; }

        public int ComputerCount { get; set; }

        public DateTime LastUpdate { get; set; }

        public bool Enabled
        {
            get
            {
                return _enabled;
            }
            set
            {
                _enabled = value;
                // This is raised on every set, even when the value is unchanged.
                onPropertyChanged(this, Strings.Enabled);
            }
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        private void onPropertyChanged(object sender, string propertyName)
        {
            if (PropertyChanged != null)
            {
                var eventArgs = new PropertyChangedEventArgs(propertyName);
                PropertyChanged(sender, eventArgs);
            }
        }


        #endregion

        #region Public functions

        public void UpdateEnabled(int days)
        {
            // Only calendar dates are compared. For example, with LastUpdate on the 1st and today
            // the 4th, the gap is 3, so Enabled is true for days 4 and false for days 3.
            Enabled = (DateTime.UtcNow.Date - LastUpdate.Date).Days < days;
        }

        #endregion
    }
}
