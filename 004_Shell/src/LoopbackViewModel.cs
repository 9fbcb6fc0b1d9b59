using Obvilin.Service.Shared;
using Obvilin.Console.Common.Connections;
using Obvilin.RelayCommunicationCommon;
namespace Shell;

using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using Microsoft.Win32;
using ReactiveUI;

/// <summary>
/// The menu of a connected node whose services are known (MainWindow.BuildNodeMenu). Every command
/// acts on the service the node is connected to at click time; with no connection it does nothing.
/// </summary>
internal sealed class LoopbackViewModel
{
    private readonly ICurrentValue<AvailableObvilinService> _services;

    /// <summary>Owner of the dialogs the commands open.</summary>
    private readonly Window _owner;

    private readonly ReactiveCommand<Unit, Unit> _openSettingsCommand;
    private readonly ReactiveCommand<Unit, Unit> _refreshCommand;
    private readonly ReactiveCommand<Unit, Unit> _showCertificateCommand;
    private readonly ReactiveCommand<Unit, Unit> _resetCommand;
    private readonly ReactiveCommand<Unit, Unit> _saveCommand;
    private readonly ReactiveCommand<Unit, Unit> _enableLoopbackCommand;
    private readonly ReactiveCommand<Unit, Unit> _disableLoopbackCommand;

    public LoopbackViewModel(ICurrentValue<AvailableObvilinService> services, Window owner)
    {
        this._services = services;
        this._owner = owner;
        this._openSettingsCommand = ReactiveCommand.Create(this.OpenSettings);
        this._refreshCommand = ReactiveCommand.Create(() => this.GetConnection()?.AskForRTT());
        this._showCertificateCommand = ReactiveCommand.Create(this.ShowCertificate);
        this._resetCommand = ReactiveCommand.Create(
            () => this.GetConnection()?.SendMessage(new BlipOperationalCommandMessageToService(BlipOperationalCommand.Restart, string.Empty)));
        this._saveCommand = ReactiveCommand.Create(this.SaveCertificate);
        this._enableLoopbackCommand = ReactiveCommand.Create(
            () => this.GetConnection()?.SendMessage(new BlipChangeAllowLoopbackMessageToService(true)));
        this._disableLoopbackCommand = ReactiveCommand.Create(
            () => this.GetConnection()?.SendMessage(new BlipChangeAllowLoopbackMessageToService(false)));
    }

    public ReactiveCommand<Unit, Unit> GetOpenSettingsCommand() => this._openSettingsCommand;

    public ReactiveCommand<Unit, Unit> GetRefreshCommand() => this._refreshCommand;

    public ReactiveCommand<Unit, Unit> GetShowCertificateCommand() => this._showCertificateCommand;

    public ReactiveCommand<Unit, Unit> GetResetCommand() => this._resetCommand;

    public ReactiveCommand<Unit, Unit> GetSaveCommand() => this._saveCommand;

    public ReactiveCommand<Unit, Unit> GetEnableLoopbackCommand() => this._enableLoopbackCommand;

    public ReactiveCommand<Unit, Unit> GetDisableLoopbackCommand() => this._disableLoopbackCommand;

    private IServiceConfigurationConnection? GetConnection() => this._services.Value?.CurrentServiceConfigurationEndpoint.Value;

    /// <summary>
    /// The default item does what a double-click on the node does: it asks MainWindow, through the
    /// message bus, to open the node's document.
    /// </summary>
    private void OpenSettings()
    {
        var service = this._services.Value;
        var node = App.Current().GetDiscoveredNodes().GetNodeStream().Value.FirstOrDefault(n => n.NodeID == service?.NodeID);
        if (node != null)
        {
            MessageBus.Current.SendMessage(new App.ValueRecord(node));
        }
    }

    /// <summary>Opens the service's last validated certificate in the system's certificate viewer.</summary>
    private void ShowCertificate()
    {
        var service = this._services.Value;
        if (service?.LatestSeenAndValidatedCertificate.Value is { } certificate)
        {
            var path = Path.Combine(Path.GetTempPath(), $"{service.NodeID}.cer");
            File.WriteAllBytes(path, certificate.Export(X509ContentType.Cert));
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
        }
    }

    /// <summary>Saves the service's last validated certificate to a file the user picks.</summary>
    private void SaveCertificate()
    {
        var service = this._services.Value;
        if (service?.LatestSeenAndValidatedCertificate.Value is { } certificate)
        {
            var dialog = new SaveFileDialog { FileName = $"{service.NodeID}.cer", DefaultExt = ".cer" };
            if (dialog.ShowDialog(this._owner) == true)
            {
                File.WriteAllBytes(dialog.FileName, certificate.Export(X509ContentType.Cert));
            }
        }
    }

    /// <summary>A node's loopback setting and the signed-in user's role on it.</summary>
    public sealed record LoopbackState(bool LoopbackEnabled, AuthenticationTicketUserPermission? Role)
    {
        public bool IsLoopbackEnabled() => this.LoopbackEnabled;

        public AuthenticationTicketUserPermission? GetRole() => this.Role;
    }
}
