/*
 * A WPF window that serves as a command's output. Each UI change goes through Dispatcher.Invoke,
 * so commands can write to it from other threads. Each write replaces the text box content, and
 * between StartBuffer and FlushBuffer, lines are collected and then shown joined together. The
 * window refuses to close until Close or AllowClose enables the close button, and the action
 * stored by those calls runs when closing goes ahead. The cancel button becomes usable only after
 * a cancellation action is set.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Mtc.Outputs
{
    public partial class OutputWindow : Window, IOutput
    {
        /// <summary>
        /// Null means writes go straight to the text box.
        /// </summary>
        private List<string> _buffer;
        private Action _actionAfterClose;
        private Action _actionOnCancel;

        public OutputWindow()
        {
            InitializeComponent();

            SetConsoleMode(false);
        }

        public void SetTitle(string title)
        {
            // "Wait" gives "Wait - ManicTime", and a null or empty title gives "ManicTime".
            Title = string.IsNullOrEmpty(title) ? "ManicTime" : $"{title} - ManicTime";
        }

        private void Write(string value)
        {
            // A blank value leaves the current text in place.
            if (string.IsNullOrEmpty(value)) return;

            InvokeUi(() => OutputTextBox.Text = value);
        }

        public void Close(Action actionAfterClose)
        {
            // The action is stored before the dispatch so that OutputWindow_OnClosing finds it
            // when Close() runs.
            _actionAfterClose = actionAfterClose;

            InvokeUi(() =>
            {
                CancelButton.Visibility = Visibility.Collapsed;
                // The close button must be enabled before Close(), or OutputWindow_OnClosing would
                // cancel the close.
                CloseButton.IsEnabled = true;

                Close();
            });
        }

        public void AllowClose(Action actionAfterClose)
        {
            _actionAfterClose = actionAfterClose;

            InvokeUi(() =>
            {
                CancelButton.Visibility = Visibility.Collapsed;
                CloseButton.IsEnabled = true;
                CloseButton.Visibility = Visibility.Visible;
            });
        }

        public void SetCancellationAction(Action action)
        {
            // A null action is ignored, and the cancel button keeps its current state.
            if (action == null) return;
            InvokeUi(() => CancelButton.IsEnabled = true);
            _actionOnCancel = action;
        }

        private void CloseButton_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            // After one click the button stays disabled, so the action runs once until
            // SetCancellationAction is called again.
            CancelButton.IsEnabled = false;

            _actionOnCancel?.Invoke();
        }

        private void InvokeUi(Action action)
        {
            // Invoke is synchronous, so the caller blocks until the UI thread has run the action.
            Dispatcher.Invoke(action);
        }

        private void OutputWindow_OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // A close from the title bar before the close button is enabled is cancelled, and the
            // after-close action does not run.
            if (CloseButton.IsEnabled) _actionAfterClose?.Invoke();
            else e.Cancel = true;

            e.Cancel = !CloseButton.IsEnabled;
        }
        #region IOutput
        public void WriteLine(string format, params object[] args)
        {
            if (_buffer != null)
            {
                _buffer.Add(string.Format(format, args));
                return;
            }

            Write(string.Format(format, args));
        }

        public void StartBuffer()
        {
            _buffer = new List<string>();
        }

        public void FlushBuffer()
        {
            // StartBuffer must have been called first, because a null buffer cannot be joined.
            Write(string.Join(Environment.NewLine, _buffer));
            _buffer = null;
        }

        public void SetConsoleMode(bool consoleMode)
        {
            InvokeUi(() =>
            {
                OutputTextBox.TextAlignment = consoleMode ? TextAlignment.Left : TextAlignment.Center;
                OutputTextBox.FontFamily = consoleMode ? new FontFamily("Consolas") : FontFamily;
                // Console mode uses left-aligned Consolas at a height of 300; otherwise the text
                // is centred in the window's font at a height of 150.
                Height = consoleMode ? 300 : 150;
            });
        }
        #endregion
    }
}
