/*
 * Declares a ReactiveUI user control for GlobalBlockListSettingsViewModel whose empty constructor
 * loads no content and sets up no bindings.
 */
#pragma warning disable CS1591

namespace Shell
{
    using Obvilin.Console.Windows;
    using Obvilin.Console.Windows.Controls;
    using System;
    using System.Reactive;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using ReactiveUI;
    
    
    /// <summary>
    /// The generic argument sets the type of the inherited ViewModel property.
    /// </summary>
    public class GlobalBlockListSettingsView : 
        ReactiveUI.ReactiveUserControl<Obvilin.Console.Windows.Controls.GlobalBlockListSettingsViewModel> {
        
        public GlobalBlockListSettingsView()
        {
        }
    }
}

#pragma warning restore CS1591
