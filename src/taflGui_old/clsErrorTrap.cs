/*
 * Shows only an exception's message, not its stack trace, in a modal WPF error box.
 */
using System;
using System.Windows;

namespace taflGui
{
    static class clsErrorTrap
    {
        public static void showException(Exception e)
        {
            MessageBox.Show(e.Message, "Tafler", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
