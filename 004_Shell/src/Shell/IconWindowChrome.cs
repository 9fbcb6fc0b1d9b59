/*
 * Window chrome that always shows an icon: it sets HasIcon, loads the icon bitmap from a packed
 * application resource, and then initializes the chrome in default mode.
 */
namespace Shell
{
    using System;
    using System.ComponentModel;

    internal sealed class IconWindowChrome : HelpAwareWindowChrome
    {
        public IconWindowChrome()
        {
            HasIcon = true;
            // In design mode the bitmap is not loaded, so IconSource keeps its default value.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                IconSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Editor.PasswordManager;component/Static_Graphics/Icons/sys_128x_systemKeyIco_ffFF_1816x_png.png"));
            }
            InitializeChrome(ChromeMode.Default);
        }
    }
}
