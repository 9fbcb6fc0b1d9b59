using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Obvilin.Common;
using Obvilin.Service.Shared;

namespace Obvilin.Console.Windows.Controls
{
    public partial class AccessReportViewModel
    {
        /// <summary>
        /// Builds the report's rows from the observations, as the settings ask: the top rows are
        /// the IP groups (the address, or its subnet when grouping by subnet) or the account names
        /// (ignoring case when asked), counted and sorted as chosen; each has a row per account
        /// name (or IP group) it was seen with, with its number of logged observations.
        /// </summary>
        private void SliceAndDice(IReadOnlyList<ObservationViewModel> observations, SettingSelection selection)
        {
            bool byIPGroup = selection.GetView() == ViewMode.IPAccount;
            StringComparer accountComparer = selection.GetUsernameCaseInsensitive() ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal;
            var rows = observations
                .Select(o => o.GetObservation())
                .Select(o => (IPGroup: GetIPGroup(o, selection.GetGroupSubnet()), Account: o.Username ?? _emptyUsername))
                .ToList();

            IEnumerable<(IPRange IPGroup, string Account)> Distinct(IEnumerable<(IPRange IPGroup, string Account)> items, bool keyByIPGroup)
                => keyByIPGroup ? items.DistinctBy(r => r.IPGroup) : items.DistinctBy(r => r.Account, accountComparer);

            var masters = byIPGroup
                ? rows.GroupBy(r => (object)r.IPGroup).Select(g => (Key: g.Key, Rows: g.ToList()))
                : rows.GroupBy(r => r.Account, accountComparer).Select(g => (Key: (object)g.Key, Rows: g.ToList()));

            IEnumerable<(TreeNode Node, object Key)> nodes = masters.Select(master =>
            {
                int count = selection.GetMasterCount() == MasterCountKind.Log
                    ? master.Rows.Count
                    : Distinct(master.Rows, !byIPGroup).Count();
                var details = byIPGroup
                    ? master.Rows.GroupBy(r => r.Account, accountComparer).Select(g => (Key: (object)g.Key, Count: g.Count()))
                    : master.Rows.GroupBy(r => (object)r.IPGroup).Select(g => (Key: g.Key, Count: g.Count()));
                details = selection.GetDetailSort() switch
                {
                    DetailSortKind.IPLogCount or DetailSortKind.AccountLogCount => details.OrderByDescending(d => d.Count),
                    _ => details.OrderBy(d => d.Key, KeyComparer(accountComparer)),
                };
                var children = details.Select(d => new TreeNode(d.Key.ToString() ?? string.Empty, d.Count, Array.Empty<TreeNode>())).ToList();
                return (new TreeNode(master.Key.ToString() ?? string.Empty, count, children), master.Key);
            });

            nodes = selection.GetMasterSort() switch
            {
                MetricKind.AccountName or MetricKind.IPAddress => nodes.OrderBy(n => n.Key, KeyComparer(accountComparer)),
                _ => nodes.OrderByDescending(n => n.Node.Count),
            };
            ActiveDiscriminator = byIPGroup ? DiscriminatorKind.IPGroup : DiscriminatorKind.AccountName;
            TreeNodes = nodes.Select(n => n.Node).ToList();
        }

        /// <summary>
        /// An observation's IP group: its address, or the address's subnet; an address that does
        /// not parse counts as the fallback address.
        /// </summary>
        private static IPRange GetIPGroup(BlipObservation observation, bool groupSubnet)
        {
            IPAddress address = IpAddressConverter.ParseAddress(observation.IPAddress) ?? _fallbackAddress;
            return groupSubnet ? IPAddressMaskGroup.GetOrCreateBipGroup(address).Range : new IPSingle(address);
        }

        /// <summary>
        /// IP groups in address order, account names as the report compares them.
        /// </summary>
        private static IComparer<object> KeyComparer(StringComparer accountComparer)
            => Comparer<object>.Create((x, y) => x is IPRange a && y is IPRange b ? a.CompareTo(b) : accountComparer.Compare(x as string, y as string));
    }
}
