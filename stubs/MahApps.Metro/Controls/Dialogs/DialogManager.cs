// Stand-in for MahApps.Metro's dialogs (DialogManager, MessageDialogStyle, MessageDialogResult, MetroDialogSettings):
// each dialog is a small WPF window over the MetroWindow. As with the package, an awaiting caller always gets control
// back first: ShowMessageAsync's task ends when the user closes the dialog, and ShowProgressAsync's task is completed
// from the dispatcher, once the window has been shown and laid out, after the caller's current work is done.
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls.Dialogs
{
    public enum MessageDialogStyle { Affirmative, AffirmativeAndNegative }

    public enum MessageDialogResult { Negative, Affirmative }

    public class MetroDialogSettings
    {
        public string AffirmativeButtonText { get; set; } = "OK";
        public string NegativeButtonText { get; set; } = "Cancel";
        // Plain WPF windows open and close without animation; these are kept as set.
        public bool AnimateShow { get; set; } = true;
        public bool AnimateHide { get; set; } = true;
    }

    public static class DialogManager
    {
        public static Task<MessageDialogResult> ShowMessageAsync(this MetroWindow window, string title, string message,
            MessageDialogStyle style = MessageDialogStyle.Affirmative, MetroDialogSettings settings = null)
        {
            settings = settings ?? new MetroDialogSettings();
            var result = new TaskCompletionSource<MessageDialogResult>();
            DispatcherOf(window).Invoke(() =>
            {
                var dialog = new DialogWindow(window, title, message);
                var answer = MessageDialogResult.Negative;
                dialog.AddButton(settings.AffirmativeButtonText, () => { answer = MessageDialogResult.Affirmative; dialog.Close(); });
                if (style == MessageDialogStyle.AffirmativeAndNegative)
                    dialog.AddButton(settings.NegativeButtonText, () => dialog.Close());
                dialog.Closed += (s, e) => result.TrySetResult(answer);
                dialog.Show();
            });
            return result.Task;
        }

        public static Task<ProgressDialogController> ShowProgressAsync(this MetroWindow window, string title, string message,
            bool isCancelable = false, MetroDialogSettings settings = null)
        {
            settings = settings ?? new MetroDialogSettings();
            var shown = new TaskCompletionSource<ProgressDialogController>();
            var dispatcher = DispatcherOf(window);
            dispatcher.BeginInvoke(new System.Action(() =>
            {
                var controller = new ProgressDialogController(new DialogWindow(window, title, message), isCancelable, settings.NegativeButtonText);
                // Loaded comes after the layout pass in which the shown window (and any page the caller put up) is laid out.
                dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, new System.Action(() => shown.TrySetResult(controller)));
            }));
            return shown.Task;
        }

        private static System.Windows.Threading.Dispatcher DispatcherOf(Window window)
        {
            return window?.Dispatcher ?? Application.Current.Dispatcher;
        }
    }

    internal class DialogWindow : Window
    {
        internal readonly StackPanel Body = new StackPanel { Margin = new Thickness(12) };
        private readonly StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };

        internal DialogWindow(Window owner, string title, string message)
        {
            Title = title;
            SizeToContent = SizeToContent.WidthAndHeight;
            MinWidth = 320;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            if (owner != null && owner.IsLoaded) Owner = owner;
            Body.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, MaxWidth = 560, Margin = new Thickness(0, 0, 0, 12) });
            Body.Children.Add(buttons);
            Content = Body;
        }

        internal Button AddButton(string text, System.Action click)
        {
            var button = new Button { Content = text, MinWidth = 80, Margin = new Thickness(6, 0, 0, 0) };
            button.Click += (s, e) => click();
            buttons.Children.Add(button);
            return button;
        }
    }
}
