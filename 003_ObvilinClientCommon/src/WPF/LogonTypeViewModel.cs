/*
 * Converts between a stored list of logon type IDs, held as text or as integers, and selectable
 * view models, one per allowed ID. Parsing starts from a fresh model for each allowed type, marks
 * the listed ones, and treats an empty list as every type selected; the GetData methods write the
 * selected IDs back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Obvilin.ClientCommon.WPF
{
    public class LogonTypeViewModel
    {
        /// <summary>
        /// Only these IDs can be selected and unknown IDs in input are skipped; keys are unique, so
        /// each Single lookup below finds exactly one model.
        /// </summary>
        private static readonly Dictionary<int, string> _allowedTypes = new Dictionary<int, string>()
        {
            {2,   "Interactive"},
            {3,   "Network"},
            {4,   "Batch"},
            {5,   "Service"},
            {7,   "Unlock"},
            {8,   "Network Cleartext"},
            {9,   "New Credentials"},
            {10,  "Remote Interactive"},
            {11,  "Cached Interactive"},
        };

        public string Name { get; set; }
        public int ID { get; set; }
        public bool IsSelected { get; set; }

        public static IEnumerable<LogonTypeViewModel> AllowedLogonTypes
        {
            get
            {
                // Builds new objects on every enumeration, so each caller's array can be changed
                // without affecting others.
                return _allowedTypes.Select(item => new LogonTypeViewModel {ID = item.Key, Name = item.Value, IsSelected = false});
            }
        } 

        public static LogonTypeViewModel[] GetTypesFromString(string logonTypes)
        {
            var models = AllowedLogonTypes.ToArray();

            if (!string.IsNullOrWhiteSpace(logonTypes))
            {
                // For example " 3, 10,x,3" loses its whitespace, splits into 3, 10, x and 3, keeps
                // 3 once, and marks types 3 and 10; "x" fails to parse and is skipped.
                var split = Regex.Replace(logonTypes, @"\s", String.Empty).Split(',').Distinct().ToArray();

                foreach (string s in split)
                {
                    int typeID;

                    if (Int32.TryParse(s, out typeID) && _allowedTypes.Keys.Contains(typeID))
                    {
                        models.Single(l => l.ID == typeID).IsSelected = true;
                    }
                }
            }
            else
            {
                // don't set any types = all types matches the detector. Variable config field is empty, all logons are allowed
                foreach (LogonTypeViewModel model in models)
                {
                    model.IsSelected = true;
                }
            }

            return models;
        }
        public static LogonTypeViewModel[] GetTypesFromInts(IEnumerable<int> logonTypes)
        {
            var models = AllowedLogonTypes.ToArray();

            // Null or empty input selects every type, as a blank string does; duplicate IDs only
            // set the flag again.
            if (logonTypes != null && logonTypes.Any())
            {
                foreach (int typeID in logonTypes)
                {
                    if (_allowedTypes.Keys.Contains(typeID))
                    {
                        models.Single(l => l.ID == typeID).IsSelected = true;
                    }
                }
            }
            else
            {
                // don't set any types = all types matches the detector. Variable config field is empty, all logons are allowed
                foreach (LogonTypeViewModel model in models)
                {
                    model.IsSelected = true;
                }
            }

            return models;
        }

        public static string GetDataStringFromTypes(IEnumerable<LogonTypeViewModel> models)
        {
            StringBuilder sb = new StringBuilder();

            foreach (LogonTypeViewModel model in models)
            {
                if (model.IsSelected)
                {
                    // Each selected ID is followed by ", ", so types 3 and 10 give "3, 10, ";
                    // GetTypesFromString reads this back because the empty piece after the last
                    // comma fails to parse. No selection gives an empty string, which reads back
                    // as all types.
                    sb.Append(model.ID + ", ");
                }
            }

            return sb.ToString();
        }

        public static int[] GetDataIntsFromTypes(IEnumerable<LogonTypeViewModel> models)
        {
            // Selected IDs in the order the models are given.
            return models.Where(m => m.IsSelected).Select(m => m.ID).ToArray();
        }
    }
}
