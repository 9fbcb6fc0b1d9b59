using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Obvilin.ClientCommon.WPF;
using Obvilin.Shared;
using Obvilin.Shared.Wpf;


namespace Obvilin.Client.Wpf
{
  /// <summary>
  /// This is the base-class for all settings-controls that needs access to the <see cref="Universe">Universe</see> instance.
  /// </summary>
  public class SettingsControlWithUniverse : UserControl, ILocalServiceEventListener, ISettingsControl
  {
    SettingsWindow settingsWindow;

    internal void HideStatus()
    {
      // Queued on the control's dispatcher so callers on any thread can request this.
      // SettingsWindow is read only when the queued action runs, so it must be set by then.
      this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => { this.SettingsWindow.HideStatusForControl(this); }));
    }
    /// <summary>
    /// Same dispatcher queuing as HideStatus; a null foreground is passed through unchanged to the
    /// settings window.
    /// </summary>
    internal void UpdateStatus(string text, string tooltip, Brush background, Brush foreground = null)
    {
      this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => { this.SettingsWindow.UpdateStatusForControl(this, text, tooltip, background, foreground); }));
    }
    internal void UpdateIndicatorImage(ImageSource image)
    {
      this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => { this.SettingsWindow.UpdateIndicatorImageForControl(this, image); }));
    }
    internal void SetStruck(bool struck)
    {
      this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => { this.SettingsWindow.SetStruck(this, struck); }));
    }


    void ISettingsControl.UpdateStatus(string text, string tooltip, Brush background, Brush foreground)
    {
      this.UpdateStatus(text, tooltip, background, foreground);
    }
    void ISettingsControl.UpdateIndicatorImage(ImageSource image)
    {
      this.UpdateIndicatorImage(image);
    }
    void ISettingsControl.SetStruck(bool struck)
    {
      this.SetStruck(struck);
    }
    void ISettingsControl.HideStatus()
    {
      this.HideStatus();
    }


    /// <summary>
    /// Loading errors are handled by the settings window, so SettingsWindow must be set before this
    /// is called.
    /// </summary>
    public void HandleException(string type, Exception ex)
    {
      this.SettingsWindow.HandleLoadingError(type, ex);
    }

    public Window Window
    {
      get { return this.SettingsWindow; }
    }


    /// <summary>
    /// Registration happens on construction, so every instance receives local events until
    /// ShuttingDown removes it.
    /// </summary>
    public SettingsControlWithUniverse()
    {
      // Indicate interest in the local events of the UILocalServiceEventCenter.
      UILocalServiceEventCenter.AddLocalServiceEventListener(this);
    }


    internal virtual void SetUniverse(Universe universe)
    {
    }


    public virtual void ProvideStatus()
    {
    }


    public virtual void WillShow()
    {
    }

    internal SettingsWindow SettingsWindow
    {
      get { return this.settingsWindow; }
      set { this.settingsWindow = value; }
    }


    /// <summary>
    /// The event goes to the other settings controls, never back to this one.
    /// </summary>
    internal void SendEventLocal(ServiceEvent serviceEvent)
    {
      this.SettingsWindow.SendEventLocalExceptTo(serviceEvent, this);
    }


    /// <summary>
    /// Get an array of all the local event-types that this object is interested in.
    /// </summary>
    internal virtual string[] LocalServiceEventTypes
    {
      // The default empty array means WantsEvent is always false unless a subclass overrides this.
      get { return new string[0]; }
    }
    /// <summary>
    /// Return whether a specific local <see cref="ServiceEvent"/> is interesting and should be sent to <see cref="LocalEventReceived"/>.
    /// Called by <see cref="UILocalServiceEventCenter"/>.
    /// </summary>
    bool ILocalServiceEventListener.WantsEvent(ServiceEvent serviceEvent)
    {
      // Exact match on event type.
      return this.LocalServiceEventTypes.Contains(serviceEvent.ServiceEventType);
    }
    /// <summary>
    /// This is called when a local <see cref="ServiceEvent"/> has occured,
    /// and WantsEvent(<em>serviceEvent</em>) returned <c>true</c>.
    /// </summary>
    /// <param name="serviceEvent">An object of a class derived from <see cref="ServiceEvent"/>.</param>
    public virtual void LocalEventReceived(ServiceEvent serviceEvent)
    {
    }


    /// <summary>
    /// Overrides should call this base method, otherwise the listener stays registered with the
    /// event center.
    /// </summary>
    public virtual void ShuttingDown()
    {
      UILocalServiceEventCenter.RemoveLocalServiceEventListener(this);
    }

  }
}
