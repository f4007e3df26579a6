/*
 * Keeps the progress state (nested segments, texts, visibility and owner) in static fields guarded
 * by one lock, and mirrors it in a window on a dedicated dispatcher thread. Every setter changes
 * the state under the lock and calls Update. Update starts the thread the first time something is
 * to be shown and keeps at most one Refresh queued. Refresh copies the state under the lock and
 * applies it to the window on the dialog's thread, creating the window on its first showing. Add
 * and Remove nest sub-ranges, but the bar draws only the innermost segment's Value against its
 * Maximum.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;

namespace ControlLibrary.Popups
{
    // Non-modal topmost progress window. It lives on its own STA thread, so it repaints while the caller
    // blocks its thread, works before an Application exists and may be driven from any thread.
    public static class ProgressBarDialog
    {
        /// <summary>
        /// One level of the range. Step is how far the enclosing level moves when Remove closes
        /// this one.
        /// </summary>
        private sealed class Segment
        {
            public double Value;
            public double Maximum;
            public double Step;
        }

        private static readonly object sync = new object();
        private static readonly Stack<Segment> segments = new Stack<Segment>();
        /// <summary>
        /// The innermost segment and the only one Refresh draws; the enclosing ones wait on
        /// segments.
        /// </summary>
        private static Segment current = new Segment();
        private static string message = string.Empty;
        private static string description = string.Empty;
        private static bool visible;
        /// <summary>
        /// Set while a Refresh is queued, so a burst of updates from a loop posts one Refresh,
        /// which reads the latest state, instead of one per call.
        /// </summary>
        private static bool updatePending;
        private static Window ownerWindow;
        /// <summary>
        /// The owner's native handle, read in Update on the owner's own thread. The dialog's thread
        /// uses only this handle, never the owner Window object.
        /// </summary>
        private static IntPtr ownerHandle;

        private static Dispatcher dispatcher;
        private static Window window;
        private static TextBlock messageText;
        private static TextBlock descriptionText;
        private static ProgressBar bar;

        public static Window OwnerWindow
        {
            set
            {
                lock (sync)
                {
                    ownerWindow = value;
                    // Cleared so the next Update reads the handle of the new owner.
                    ownerHandle = IntPtr.Zero;
                }
            }
        }

        // The value inside the innermost segment (see Add).
        public static double Value
        {
            get
            {
                lock (sync)
                {
                    return current.Value;
                }
            }
            set
            {
                lock (sync)
                {
                    // Stored as given; Refresh clamps it into 0 to Maximum only for drawing.
                    current.Value = value;
                }
                Update();
            }
        }

        // A second line of text under the message.
        public static string Description
        {
            set
            {
                lock (sync)
                {
                    description = value ?? string.Empty;
                }
                Update();
            }
        }

        // Shows the dialog again as it was (range, value and texts are kept over a Hide).
        public static void Show()
        {
            lock (sync)
            {
                visible = true;
            }
            Update();
        }

        // Shows a message with a running bar of unknown length.
        public static void Show(string text)
        {
            lock (sync)
            {
                // A maximum of 0 makes Refresh set IsIndeterminate, which gives the running bar.
                // Reset also drops any nested segments and the description.
                Reset(0, 0);
                message = text ?? string.Empty;
            }
            Show();
        }

        public static void Show(double value, double maximum)
        {
            lock (sync)
            {
                // A maximum of 0 or less still shows the running bar instead of a range.
                Reset(value, maximum);
                message = string.Empty;
            }
            Show();
        }

        // Opens a nested segment: the next `maximum` steps of Value fill `step` units of the enclosing range.
        public static void Add(double step, double maximum)
        {
            lock (sync)
            {
                segments.Push(current);
                // The new segment starts at 0. Example: at 40 of 100, Add(10, 5) shows 0 of 5, and
                // after Remove the outer segment shows 50 of 100.
                current = new Segment { Maximum = maximum, Step = step };
            }
            Update();
        }

        // Closes the innermost segment and moves the enclosing one on by its step.
        public static void Remove()
        {
            lock (sync)
            {
                // With no open segment this does nothing, so an extra Remove leaves the outermost
                // range in place.
                if (segments.Count == 0)
                {
                    return;
                }
                var step = current.Step;
                current = segments.Pop();
                // The whole step is added whatever the inner Value reached, so a segment closed
                // early still counts in full.
                current.Value += step;
            }
            Update();
        }

        public static void Hide()
        {
            lock (sync)
            {
                // Hiding twice, or before any Show, returns at once without posting a Refresh.
                if (!visible)
                {
                    return;
                }
                visible = false;
            }
            Update();
        }

        /// <summary>
        /// Called with sync already held, from the Show overloads.
        /// </summary>
        private static void Reset(double value, double maximum)
        {
            segments.Clear();
            current = new Segment { Value = value, Maximum = maximum };
            description = string.Empty;
        }

        private static void Update()
        {
            lock (sync)
            {
                // The handle can be read only on the owner's thread. From any other thread, or
                // while the owner has no handle yet, it stays zero and is tried again on the next
                // Update.
                if (ownerHandle == IntPtr.Zero && ownerWindow != null && ownerWindow.CheckAccess())
                {
                    ownerHandle = new WindowInteropHelper(ownerWindow).Handle;
                }
                if (dispatcher == null)
                {
                    // No thread is started just to stay hidden. Changes made before the first Show
                    // only update the stored state, which the first Refresh picks up.
                    if (!visible)
                    {
                        return;
                    }
                    // StartThread waits until the new thread has set dispatcher, so the
                    // BeginInvoke below finds it set.
                    StartThread();
                }
                if (updatePending)
                {
                    return;
                }
                updatePending = true;
            }
            dispatcher.BeginInvoke(new Action(Refresh));
        }

        /// <summary>
        /// Runs a dispatcher loop on an STA thread, as WPF windows need, for the rest of the
        /// process. As a background thread it does not keep the process alive.
        /// </summary>
        private static void StartThread()
        {
            using (var ready = new ManualResetEvent(false))
            {
                var thread = new Thread(() =>
                {
                    dispatcher = Dispatcher.CurrentDispatcher;
                    ready.Set();
                    Dispatcher.Run();
                });
                thread.SetApartmentState(ApartmentState.STA);
                thread.IsBackground = true;
                thread.Name = "ProgressBarDialog";
                thread.Start();
                ready.WaitOne();
            }
        }

        // Runs on the dialog's own thread.
        private static void Refresh()
        {
            bool show;
            string text, desc;
            double value, maximum;
            IntPtr owner;
            lock (sync)
            {
                // Cleared before the state is read, so an Update arriving during this Refresh
                // queues another one with the newer state.
                updatePending = false;
                show = visible;
                text = message;
                desc = description;
                value = current.Value;
                maximum = current.Maximum;
                owner = ownerHandle;
            }
            if (window == null)
            {
                // Hiding before any window exists needs no window.
                if (!show)
                {
                    return;
                }
                CreateWindow();
            }
            messageText.Text = text;
            messageText.Visibility = text.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
            descriptionText.Text = desc;
            descriptionText.Visibility = desc.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
            // A maximum of 0 or less gives the running bar. bar.Maximum is kept at least 1, and
            // the value is clamped into 0 to Maximum. For example, Value 120 of 100 draws a full
            // bar and Value -5 an empty one.
            bar.IsIndeterminate = maximum <= 0;
            bar.Maximum = Math.Max(maximum, 1);
            bar.Value = Math.Max(0, Math.Min(value, maximum));
            if (show && !window.IsVisible)
            {
                var helper = new WindowInteropHelper(window);
                // The owner is attached only while the window has no handle yet, that is at its
                // first showing; an owner set later is not applied to this window.
                if (helper.Handle == IntPtr.Zero && owner != IntPtr.Zero)
                {
                    helper.Owner = owner;
                    window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
                // ShowActivated is false, so showing the window does not take focus from the
                // caller's window.
                window.Show();
            }
            else if (!show && window.IsVisible)
            {
                window.Hide();
            }
        }

        private static void CreateWindow()
        {
            messageText = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 4) };
            descriptionText = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 4) };
            bar = new ProgressBar { Height = 18 };
            var panel = new StackPanel { Margin = new Thickness(12), Width = 360 };
            panel.Children.Add(messageText);
            panel.Children.Add(descriptionText);
            panel.Children.Add(bar);
            window = new Window
            {
                Content = panel,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                WindowStyle = WindowStyle.ToolWindow,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ShowInTaskbar = false,
                ShowActivated = false,
                Topmost = true
            };
            // The user can't close it; the callers hide it when their work ends.
            window.Closing += (s, e) => e.Cancel = true;
        }
    }
}
