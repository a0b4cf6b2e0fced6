/*
 * Text box that delays reporting typed text: each text change restarts a 500 ms timer, and only
 * when the timer fires is Text copied into the bindable DelayText property. Typing "abc" with gaps
 * under 500 ms thus gives one DelayText update, 500 ms after the last key. Setting DelayText from
 * outside writes Text back, which restarts the timer once.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ObdaDor.OutlookAddin.Controls
{
    public class DelayTextBox : TextBox
    {
        public static readonly DependencyProperty DelayTextProperty =
            DependencyProperty.Register("DelayText", typeof(string), typeof(DelayTextBox),
                new PropertyMetadata(OnDelayTextPropertyChanged));

        private const int DELAY_IN_MS = 500;

        private readonly DispatcherTimer _delayTextBoxTimer;

        public DelayTextBox()
        {

            _delayTextBoxTimer = new DispatcherTimer()
            {
                Interval = TimeSpan.FromMilliseconds(DELAY_IN_MS)
            };

            _delayTextBoxTimer.Tick += _delayTextBoxTimer_Tick;
            TextChanged += delayTextBox_TextChanged;
        }

        public string DelayText
        {
            get { return (string)GetValue(DelayTextProperty); }
            set { SetValue(DelayTextProperty, value); }
        }

        private void delayTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Stopping first makes each change restart the full interval rather than keeping an
            // earlier countdown.
            _delayTextBoxTimer.Stop();

            if (Text == null)
            {
                return;
            }

            _delayTextBoxTimer.Start();
        }

        private void _delayTextBoxTimer_Tick(object sender, EventArgs e)
        {
            // The timer is stopped on its first tick so DelayText is pushed once per pause, not
            // every 500 ms.
            _delayTextBoxTimer.Stop();
            DelayText = Text;
        }

        private static void OnDelayTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TextBox)d).Text = e.NewValue as string;
        }
    }
}
