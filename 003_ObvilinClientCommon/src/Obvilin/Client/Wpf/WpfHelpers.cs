/*
 * Extension helpers for WPF code. They run an action on a control's dispatcher thread, walk up the
 * visual or logical tree to the nearest element of a given type, show a localized
 * saved-confirmation message box, and read rendering and animation settings.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace Obvilin.Client.Wpf
{
    static class WpfHelpers
    {
        /// <summary>
        /// The text of a "no choice" entry in a list of choices.
        /// </summary>
        public const string NoneLabel = "None";

        /// <summary>
        /// Gives ShowSavedMsgBox its title and default body, looked up under this assembly's name.
        /// </summary>
        static UIStringsHelper _generalUIStrings = new UIStringsHelper(bs.ow(-1381084008), System.Reflection.Assembly.GetExecutingAssembly());

        public static void InvokeIfRequired(
            this DispatcherObject control,
            Action methodcall, // closure
            DispatcherPriority priorityForCall = DispatcherPriority.Background
        )
        {
            // Both branches run the action synchronously. Dispatcher.Invoke blocks the caller
            // until the dispatcher thread has run it, and priorityForCall matters only on that
            // path.
            if (control.Dispatcher.Thread != Thread.CurrentThread)
            {
                control.Dispatcher.Invoke(
                    priorityForCall,
                    methodcall
                );
            }
            else
            {
                methodcall();
            }
        }

        /// <summary>
        /// The search starts at element itself, so element is returned when it is already a T; null
        /// means no ancestor was a T.
        /// </summary>
        public static T FindVisualParent<T>(this UIElement element) where T : UIElement
        {
            UIElement current = element;
            while (current != null)
            {
                T correctlyTyped = current as T;
                if (correctlyTyped != null)
                {
                    return correctlyTyped;
                }

                // A parent that is not a UIElement ends the walk with null, even if a T lies
                // further up.
                current = VisualTreeHelper.GetParent(current) as UIElement;
            }
            return null;
        }

        public static T FindLogicalParent<T>(this UIElement element) where T : UIElement
        {
            UIElement current = element;
            while (current != null)
            {
                T correctlyTyped = current as T;
                if (correctlyTyped != null)
                {
                    return correctlyTyped;
                }

                // Logical parents can be non-UIElement objects such as a FrameworkContentElement,
                // and these also end the search.
                current = LogicalTreeHelper.GetParent(current) as UIElement;
            }
            return null;
        }

        public static void ShowSavedMsgBox(string msg = null)
        {
            // A null msg shows the localized default body; the title is localized in every case.
            string body = msg ?? _generalUIStrings.LocalizedString(bs.ow(-1381083917));
            string title = _generalUIStrings.LocalizedString(bs.ow(-1381083962));
            MessageBox.Show(body, title, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Check this before having UIElements implement IClosable</summary>
        public static bool PoorMode { get { return RenderCapability.Tier == 0; } }

        /// <summary>
        /// Whether the user has animations turned on, in Control Panel.
        /// </summary>
        public static bool AnimationsWanted { get { return System.Windows.SystemParameters.ClientAreaAnimation; } }

        /// <summary>
        /// Safe = not PoorMode
        /// </summary>
        public static bool AnimationsWantedAndSafe { get { return System.Windows.SystemParameters.ClientAreaAnimation && !PoorMode; } }
    }
}
