#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using Obvilin.ProtocolModel;
using Obvilin.RelayCommunicationCommon;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace Obvilin.Console.Windows.Controls
{
    /// <summary>
    /// One node of the edited account.
    /// </summary>
    internal sealed class ServiceNode
    {
        private readonly HostKind nodeType;

        public ServiceNode(Guid serviceNodeID, string name, Guid licenseGroupID, HostKind nodeType)
        {
            ServiceNodeID = serviceNodeID;
            Name = name;
            LicenseGroupID = licenseGroupID;
            this.nodeType = nodeType;
        }

        public Guid ServiceNodeID { get; }

        public string Name { get; }

        public Guid LicenseGroupID { get; }

        /// <summary>
        /// Every node the directory lists for an account speaks this product's protocol.
        /// </summary>
        public ServiceNodeProtocolKind ProtocolKind => ServiceNodeProtocolKind.Obvilin;

        public HostKind GetNodeType() => nodeType;
    }

    /// <summary>
    /// One user of the edited account in the users list.
    /// </summary>
    public sealed class UserViewModel : ReactiveObject
    {
        internal UserViewModel(Guid userID, string name, string email, AccountInfoAccountUserPermission accountUserPermission, bool twoFactorAuthEnabled)
        {
            UserID = userID;
            Name = name;
            Email = email;
            AccountUserPermission = accountUserPermission;
            TwoFactorAuthEnabled = twoFactorAuthEnabled;
        }

        public Guid UserID { get; }

        public string Name { get; }

        public string Email { get; }

        public AccountInfoAccountUserPermission AccountUserPermission { get; }

        public bool TwoFactorAuthEnabled { get; }
    }

    /// <summary>
    /// One tag of the edited account, with the nodes connected to it.
    /// </summary>
    public sealed class TagViewModel : ReactiveObject
    {
        public TagViewModel(Guid tagID, string tagName, IEnumerable<Guid> connectedNodes)
        {
            TagID = tagID;
            this.tagName = tagName;
            this.connectedNodes = connectedNodes.ToArray();
        }

        private string tagName;
        private IReadOnlyList<Guid> connectedNodes;

        public Guid TagID { get; }

        [Reactive]
        public string TagName
        {
            get => tagName;
            set => this.RaiseAndSetIfChanged(ref tagName, value);
        }

        [Reactive]
        public IReadOnlyList<Guid> ConnectedNodes
        {
            get => connectedNodes;
            set => this.RaiseAndSetIfChanged(ref connectedNodes, value);
        }
    }
}

namespace Obvilin.ProtocolModel
{
    /// <summary>
    /// The protocol a node of an account speaks.
    /// </summary>
    public enum ServiceNodeProtocolKind
    {
        Obvilin,
    }
}
