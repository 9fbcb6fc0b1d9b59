/*
 * Groups child settings controls in an observable collection; replacing the collection raises
 * PropertyChanged, but assigning the same instance again does not.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;



namespace Obvilin.Client.Wpf
{
  public class SettingsControlGroup : SettingsControl, INotifyPropertyChanged
  {
    private ObservableCollection<SettingsControl> _settingsControls;

    public ObservableCollection<SettingsControl> SettingsControls
    {
      get { return this._settingsControls; }
      set
      {
        // object.Equals counts two nulls as equal, so setting null on a property that is already
        // null raises no notification.
        if (object.Equals(value, this._settingsControls))
          return;
        this._settingsControls = value;
        this.OnPropertyChanged(StringResolver.GetString(2036331137));
      }
    }

  }
}
