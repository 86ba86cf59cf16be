using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;

namespace Vector.PopupList
{
    /// <summary>
    /// Class for observing visibility of the parent form of PopupList
    /// </summary>
    class PopupListParentFormObserver
    {
        /// <summary>
        /// Holds both WinForms Form and WPF Window instances, in the order found from the innermost
        /// parent outward; detach uses the runtime type to pick which handlers to remove.
        /// </summary>
        private List<object> mObservedParentForms = new List<object>();

        public event EventHandler ParentFormMoved;
        public event EventHandler ParentFormResized;
        public event EventHandler ParentFormMinimized;
        public event EventHandler ParentFormDeactivated;

        /// <summary>
        /// Constructor
        /// </summary>
        public PopupListParentFormObserver()
        {
        }

        /// <summary>
        /// Observed control, which is used to find system (WPF or WinForms) window to observe
        /// </summary>
        public Control ObservedControl
        {
            set
            {
                // Always detach first, so switching controls never leaves handlers on the old
                // windows and the list does not keep growing; assigning null only detaches.
                DetachObservedForms();
                if (value != null)
                    AttachObservedForms(value);
            }
        }

        /// <summary>
        /// Detaches system windows which form deactivated and move or size handlers
        /// </summary>
        private void DetachObservedForms()
        {
            foreach (var form in mObservedParentForms)
            {
                // Anything that is not a Form is treated as a WPF Window, since only those two
                // kinds are ever added to the list.
                if (form is Form)
                    DetachFromParentForm(form);
                else
                    DetachFromParentWpfWindow(form);
            }
            // Cleared after detaching so the next attach starts from an empty list and no window
            // receives its handlers twice.
            mObservedParentForms.Clear();
        }

        /// <summary>
        /// Removes resized, deactivated and moved handlers (WinForms) from observation
        /// </summary>
        /// <param name="o">System (WinForms) window being observed</param>
        private void DetachFromParentForm(object o)
        {
            var f = o as Form;
            f.LocationChanged -= ParentForm_LocationChanged;
            f.SizeChanged -= ParentForm_SizeChanged;
            f.Deactivate -= ParentForm_Deactivate;
        }

        /// <summary>
        /// Removes resized, deactivated and moved handlers (WPF) from observation
        /// </summary>
        /// <param name="o">System (WPF) window being observed</param>
        private void DetachFromParentWpfWindow(object o)
        {
            var w = o as Window;
            w.LocationChanged -= ParentWindow_LocationChanged;
            w.SizeChanged -= ParentForm_SizeChanged;
            w.Deactivated -= ParentForm_Deactivate;
        }

        /// <summary>
        /// Attaches windows found in parent chain of PopupList
        /// </summary>
        /// <param name="observedControl">Control located inside observed system window</param>
        private void AttachObservedForms(Control observedControl)
        {
            // The list must be filled before the loop below, because attaching walks exactly the
            // windows collected here.
            FindFormsRecursive(observedControl);
            foreach (var form in mObservedParentForms)
            {
                if (form is Form)
                    AttachToParentForm(form);
                else
                    AttachToParentWpfWindow(form);
            }
        }

        /// <summary>
        /// Adds resized, deactivated and moved handlers (WinForms) for observation
        /// </summary>
        /// <param name="o">System (WinForms) window being observed</param>
        private void AttachToParentForm(object o)
        {
            var f = o as Form;
            f.LocationChanged += ParentForm_LocationChanged;
            f.SizeChanged += ParentForm_SizeChanged;
            f.Deactivate += ParentForm_Deactivate;
        }

        /// <summary>
        /// Adds resized, deactivated and moved handlers (WPF) for observation
        /// </summary>
        /// <param name="o">System (WPF) window being observed</param>
        private void AttachToParentWpfWindow(object o)
        {
            var w = o as Window;
            w.LocationChanged += ParentWindow_LocationChanged;
            // WPF SizeChanged uses SizeChangedEventArgs, which derives from EventArgs, so the
            // shared WinForms handler can serve both.
            w.SizeChanged += ParentForm_SizeChanged; 
            w.Deactivated += ParentForm_Deactivate;
        }

        /// <summary>
        /// Handles parent window deactivation (changing focus)
        /// </summary>
        /// <param name="sender">Deactivated window</param>
        /// <param name="e">Event parameters</param>
        void ParentForm_Deactivate(object sender, EventArgs e)
        {
            if (ParentFormDeactivated != null)
                ParentFormDeactivated(this, new EventArgs());
        }

        /// <summary>
        /// Handles parent window resizing
        /// </summary>
        /// <param name="sender">Resized window</param>
        /// <param name="e">Event parameters</param>
        void ParentForm_SizeChanged(object sender, EventArgs e)
        {
            if (ParentFormResized != null)
                ParentFormResized(this, new EventArgs());
        }

        /// <summary>
        /// Handles parent window moving (if parent is a WinForms window)
        /// </summary>
        /// <param name="sender">Moved window</param>
        /// <param name="e">Event parameters</param>
        void ParentForm_LocationChanged(object sender, EventArgs e)
        {
            // Moving and minimizing both arrive through LocationChanged, so window state decides
            // which event to raise; a sender that is not a Form is reported as a move.
            Form f = sender as Form;
            if (f != null && f.WindowState == FormWindowState.Minimized)
            {
                if (ParentFormMinimized != null)
                    ParentFormMinimized(this, new EventArgs());
            }
            else
            {
                if (ParentFormMoved != null)
                    ParentFormMoved(this, new EventArgs());
            }
        }

        /// <summary>
        /// Handles parent window moving (if parent is a WPF window)
        /// </summary>
        /// <param name="sender">Moved window</param>
        /// <param name="e">Event parameters</param>
        private void ParentWindow_LocationChanged(object sender, EventArgs e)
        {
            // Same rule as the WinForms handler, checked against the WPF WindowState.
            Window w = sender as Window;
            if (w != null && w.WindowState == WindowState.Minimized)
            {
                if (ParentFormMinimized != null)
                    ParentFormMinimized(this, new EventArgs());
            }
            else
            {
                if (ParentFormMoved != null)
                    ParentFormMoved(this, new EventArgs());
            }
        }

        /// <summary>
        /// Finds parent windows (WinForms or WPF) recursively for the given control
        /// </summary>
        /// <param name="control">Control whose parent windows are searched</param>
        private void FindFormsRecursive(Control control)
        {
            // The walk starts at the control's native parent, so a control that is itself a Form
            // is not added; reading Handle creates the handle if it does not exist yet.
            IntPtr hWnd = WinAPI.GetParent(control.Handle);
            while (hWnd != IntPtr.Zero)
            {
                Form form = Control.FromHandle(hWnd) as Form;
                if (form != null)
                {
                    // Once the nearest Form is found, the search restarts from that form to
                    // collect its own parent forms, and the current loop stops.
                    mObservedParentForms.Add(form);
                    FindFormsRecursive(form);
                    break;
                }
                else
                {
                    // A handle with no WinForms control behind it may belong to a WPF host, so
                    // each such ancestor is checked for a WPF window while the walk goes on.
                    hWnd = WinAPI.GetParent(hWnd);
                    if (hWnd != IntPtr.Zero)
                    {
                        Control c = Control.FromHandle(hWnd);
                        if (c == null)
                        {
                            //WPF window
                            FindWpfWindow(hWnd);
                        }
                    }
                    
                }
            }
        }

        /// <summary>
        /// Finds parent WPF window for the given handle
        /// </summary>
        /// <param name="hWnd">Handle of WPF window</param>
        private void FindWpfWindow(IntPtr hWnd)
        {
            //WPF window
            var wpfSource = HwndSource.FromHwnd(hWnd);
            if (wpfSource != null)
            {
                var window = wpfSource.RootVisual as Window;
                // Several native ancestors can lead to the same WPF window, so the duplicate check
                // keeps it from being attached twice.
                if (window != null && !mObservedParentForms.Contains(window))
                    mObservedParentForms.Add(window);
            }
        }
    }
}
