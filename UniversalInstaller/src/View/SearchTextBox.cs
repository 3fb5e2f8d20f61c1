/*
 * Debounces typing: each text change restarts a half-second DispatcherTimer, and the bubbling
 * Search routed event is raised only when the timer ticks, so a handler runs once per pause in
 * typing, not once per keystroke.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace UniversalInstaller.View
{
    /// <summary>
    /// A TextBox that raises the routed Search event once typing pauses.
    /// </summary>
    public class SearchTextBox : TextBox
    {
        public static readonly RoutedEvent SearchEvent = EventManager.RegisterRoutedEvent("Search", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SearchTextBox));

        private DispatcherTimer _searchTimer = new DispatcherTimer();

        public SearchTextBox()
        {
            _searchTimer.Interval = TimeSpan.FromMilliseconds(500);
            _searchTimer.Tick += OnSearchTimerTick;
        }

        public event RoutedEventHandler Search
        {
            add { AddHandler(SearchEvent, value); }
            remove { RemoveHandler(SearchEvent, value); }
        }

        /// <summary>
        /// True while typed text waits for its Search event.
        /// </summary>
        public bool IsTimerRunning()
        {
            return _searchTimer.IsEnabled;
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            // Stopping before starting gives each keystroke a fresh 500 ms wait: typing three
            // letters quickly yields one Search, 500 ms after the last.
            _searchTimer.Stop();
            _searchTimer.Start();
        }

        private void OnSearchTimerTick(object sender, EventArgs e)
        {
            // Stopped first so a pause raises Search once instead of every 500 ms.
            _searchTimer.Stop();
            RaiseEvent(new RoutedEventArgs(SearchEvent));
        }
    }
}
