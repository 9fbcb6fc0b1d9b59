using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

using Obvilin.ProviderInterface.Annotations;
using System.Text.RegularExpressions;
using System.Text;

namespace Obvilin.ClientCommon.WPF
{
    public class WinlogonTypeViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Only these keys are accepted by the parsers below; any other ID, such as 6, is ignored.
        /// </summary>
        private static readonly Dictionary<long, string> _allowedTypes = new Dictionary<long, string>()
            {
                { 2, Specialized.Resources.Localizations.Resources.WinlogonType_interactivesession },       //LOGON_SESSION_INT (Interactive session)
                { 3, Specialized.Resources.Localizations.Resources.WinlogonType_networksession },           //LOGON_SESSION_NET (Network session)
                { 4, Specialized.Resources.Localizations.Resources.WinlogonType_batchsession },             //LOGON_SESSION_BAT (Batch job session)
                { 5, Specialized.Resources.Localizations.Resources.WinlogonType_systemsession },            //LOGON_SESSION_SYS (System session)
                { 7, Specialized.Resources.Localizations.Resources.WinlogonType_unlocksession },            //LOGON_SESSION_UL (Interactive unlock session)
                { 8, Specialized.Resources.Localizations.Resources.WinlogonType_networkcleartext },         //LOGON_SESSION_CT (Network cleartext session)
                { 9, Specialized.Resources.Localizations.Resources.WinlogonType_newcredentialstolocate },  //LOGON_SESSION_RAC (Alternative credentials session, e.g. "run as")
                { 10, Specialized.Resources.Localizations.Resources.WinlogonType_remotesession},            //LOGON_SESSION_RI (Remote interactive session)
                { 11, Specialized.Resources.Localizations.Resources.WinlogonType_cachedsession }            //LOGON_SESSION_CI (Cached interactive session)
            };

        private bool _isSelected;
        public WinlogonTypeViewModel()
        {}

        public string Name { get; set; }
        public long ID { get; set; }

        public string FormattedName
        {
            get
            {
                // Only the closing parenthesis is appended here.
                return Name + Specialized.Resources.Localizations.Resources.CommaSpacing + ID + ")";
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // PropertyChanged is raised only when the value actually changes.
                if (value.Equals(_isSelected)) return;
                _isSelected = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Enumerates all allowed logon types which were swiched off by default.
        /// </summary>
        public static IEnumerable<WinlogonTypeViewModel> AllowedLogonTypes
        {
            get
            {
                // Each enumeration builds new instances, so selecting items in one result never
                // changes another result or a later call.
                return _allowedTypes.Select(item => new WinlogonTypeViewModel
                {
                    ID = item.Key,
                    Name = item.Value,
                    IsSelected = false
                });
            }
        }

        /// <summary>
        /// Enumerates allowed logon type ids and labels, depending if they are selected or not.
        /// </summary>
        /// <param name="logonTypes">Currently selected logon types as string (separated by comma).</param>
        /// <returns>List of all logon types with their usability marked.</returns>
        public static WinlogonTypeViewModel[] GetTypesFromString(string logonTypes)
        {
            var types = AllowedLogonTypes.ToArray();
            // Null or whitespace selects every type, while text without any allowed ID, such as
            // ",", selects none.
            if (!string.IsNullOrWhiteSpace(logonTypes))
            {
                // Listed characters and whitespace are stripped before splitting, so " 2,
                // 10,x,,99" yields "2", "10", "x", "" and "99"; only 2 and 10 get selected.
                var id = Regex.Replace(logonTypes, @"[\\|/|:|\*|\?|<|>|\|| |\t|\n|\r]", string.Empty).Split(',').Distinct().ToArray();
                foreach (var s in id)
                {
                    int typeID;
                    // TryParse rejects empty tokens, such as the one after a trailing comma, and
                    // values beyond the int range.
                    if (int.TryParse(s, out typeID) && _allowedTypes.Keys.Contains(typeID))
                    {
                        // Single cannot throw here, because dictionary keys are unique and
                        // Contains was checked first.
                        types.Single(l => l.ID == typeID).IsSelected = true;
                    }
                }
            }
            else
            {
                // Set default:
                foreach (var model in types)
                {
                    model.IsSelected = true;
                }
            }
            return types;
        }

        /// <summary>
        /// Enumerates allowed logon type ids and labels, depending if they are selected or not.
        /// </summary>
        /// <param name="logonTypes">Currently selected logon types as integers.</param>
        /// <returns>List of all logon types with their usability marked.</returns>
        public static WinlogonTypeViewModel[] GetTypesFromIntegers(IEnumerable<long> logonTypes)
        {
            var types = AllowedLogonTypes.ToArray();
            // Null or empty selects every type; a non-empty sequence without any allowed ID
            // selects none. The sequence is enumerated twice.
            if (logonTypes != null && logonTypes.Any())
            {
                foreach (var typeID in logonTypes)
                {
                    if (_allowedTypes.Keys.Contains(typeID))
                    {
                        types.Single(l => l.ID == typeID).IsSelected = true;
                    }
                }
            }
            else
            {
                // Set default:
                foreach (var model in types)
                {
                    model.IsSelected = true;
                }
            }
            return types;
        }

        /// <summary>
        /// Converts all selected logon type models to a data string that can be directly read.
        /// </summary>
        /// <param name="models">Models defining usage of logon types.</param>
        /// <returns>Data string of all selected logon types (each followed by a comma)</returns>
        public static string GetDataStringFromTypes(IEnumerable<WinlogonTypeViewModel> models)
        {
            var sb = new StringBuilder();
            foreach (var model in models)
            {
                if (model.IsSelected)
                {
                    // Every ID gets a trailing comma, e.g. "2,3,10,", whose empty last token
                    // GetTypesFromString ignores. With nothing selected the result is "", which
                    // reads back as all types selected.
                    sb.Append(model.ID.ToString() + ',');
                }
            }
            
            return sb.ToString();
        }

        /// <summary>
        /// Converts all selected logon type models to a valid data numerical array that can be directly read.
        /// </summary>
        /// <param name="models">Models defining usage of logon types.</param>
        /// <returns>Array of the ids of all selected logon types</returns>
        public static long[] GetDataIntegersFromTypes(IEnumerable<WinlogonTypeViewModel> models)
        {
            // An empty array reads back through GetTypesFromIntegers as all types selected.
            return models.Where(m => m.IsSelected).Select(m => m.ID).ToArray();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The local copy keeps a concurrent unsubscribe from nulling the handler between the
            // check and the call.
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
