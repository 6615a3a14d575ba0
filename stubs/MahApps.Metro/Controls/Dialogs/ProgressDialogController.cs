// Stand-in for MahApps.Metro's ProgressDialogController: drives a progress window from any thread.
// The window closes only through CloseAsync; its close box and its cancel button set IsCanceled while it is cancelable.
// CloseAsync marks the dialog closed at once; the window is closed from the dispatcher, which then completes the task,
// so an awaiting caller gets control back first, as with the package.
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls.Dialogs
{
    public class ProgressDialogController
    {
        private readonly DialogWindow dialog;
        private readonly ProgressBar bar = new ProgressBar { Maximum = 1, Height = 12, IsIndeterminate = true, Margin = new Thickness(0, 0, 0, 12) };
        private readonly Button cancel;
        private bool cancelable;

        internal ProgressDialogController(DialogWindow dialog, bool isCancelable, string cancelText)
        {
            this.dialog = dialog;
            dialog.Body.Children.Insert(1, bar);
            cancel = dialog.AddButton(cancelText, () => IsCanceled = true);
            Cancelable(isCancelable);
            dialog.Closing += (s, e) =>
            {
                if (!IsOpen) return;
                e.Cancel = true;
                if (cancelable) IsCanceled = true;
            };
            dialog.Show();
        }

        public bool IsOpen { get; private set; } = true;

        public bool IsCanceled { get; private set; }

        public void SetProgress(double value)
        {
            dialog.Dispatcher.Invoke(() => { bar.IsIndeterminate = false; bar.Value = value; });
        }

        public void SetCancelable(bool value)
        {
            dialog.Dispatcher.Invoke(() => Cancelable(value));
        }

        public Task CloseAsync()
        {
            IsOpen = false;
            var closed = new TaskCompletionSource<bool>();
            dialog.Dispatcher.BeginInvoke(new System.Action(() => { dialog.Close(); closed.TrySetResult(true); }));
            return closed.Task;
        }

        private void Cancelable(bool value)
        {
            cancelable = value;
            cancel.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
