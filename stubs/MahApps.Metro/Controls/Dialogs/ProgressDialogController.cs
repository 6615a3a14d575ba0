// Stand-in for MahApps.Metro's ProgressDialogController: drives a progress window from any thread.
// The window closes only through CloseAsync; its close box and its cancel button set IsCanceled while it is cancelable.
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
            dialog.Dispatcher.Invoke(() => { IsOpen = false; dialog.Close(); });
            return Task.CompletedTask;
        }

        private void Cancelable(bool value)
        {
            cancelable = value;
            cancel.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
