/*
 * Shows a WPF message box owned by a given window, running the call on that window's dispatcher
 * thread. The arguments are packed into a small state object, and the dispatcher synchronously
 * invokes that object's method.
 */
using System.Windows;

namespace Dialogs;

internal class MessageBoxHelper
{
    // 2022-09-28 增加Asterisk
    public static void ShowMessage(Window ctrlOwner, string strMessage, string strCaption = null
        , MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage image = MessageBoxImage.Asterisk)
    {
        var state = new MessageBoxState();
        state.ctrlOwner = ctrlOwner;
        state.strMessage = strMessage;
        state.strCaption = strCaption;
        state.button = button;
        state.image = image;
        // Invoke blocks the caller until the box closes, and the button result is discarded; a
        // null owner throws here before anything is shown.
        state.ctrlOwner.Dispatcher.Invoke(state.ShowOnUiThread);
    }

#region Nested type: MessageBoxState

    private sealed class MessageBoxState
    {
        public Window ctrlOwner;
        public string strMessage;
        public string strCaption;
        public MessageBoxButton button;
        public MessageBoxImage image;

        internal void ShowOnUiThread() => MessageBox.Show(ctrlOwner, strMessage, strCaption, button, image);
    }

#endregion
}
