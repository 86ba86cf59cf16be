/*
 * Shows a borderless popup holding a PopupListView just below or above an editor control, without
 * taking activation or focus from the editor. ShowPopup stores the editor bounds, places and shows
 * the form, attaches it to the editor's form and then starts a parent-form observer; HidePopup
 * undoes these steps. When the parent form moves, resizes, minimizes or deactivates,
 * ParentFormDeactivated is raised and the popup hides. Bound changes made while the form is
 * visible are applied on a one-shot timer tick rather than at once.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace Vector.PopupList {
    internal partial class PopupListForm : Form {
        public delegate void ParentFormDeactivatedHandler(object sender, EventArgs args);
        public event ParentFormDeactivatedHandler ParentFormDeactivated;

        protected virtual void OnParentFormDeactivated(EventArgs e) {
            ParentFormDeactivatedHandler temp = ParentFormDeactivated;
            if (temp != null) {
                temp(this, e);
            }
        }

        public PopupListForm(Control editorControl) {

            // The observer and its handlers are wired before InitializeComponent; they are removed
            // again in Dispose.
            mPopupListParentFormObserver = new PopupListParentFormObserver();
            mPopupListParentFormObserver.ParentFormDeactivated += new EventHandler(mPopupListParentFormObserver_ParentFormDeactivated);
            mPopupListParentFormObserver.ParentFormMinimized += new EventHandler(mPopupListParentFormObserver_ParentFormMinimized);
            mPopupListParentFormObserver.ParentFormMoved += new EventHandler(mPopupListParentFormObserver_ParentFormMoved);
            mPopupListParentFormObserver.ParentFormResized += new EventHandler(mPopupListParentFormObserver_ParentFormResized);

            mEditorControl = editorControl;
            InitializeComponent();
            
            // A form that cannot be selected does not draw focus away from the editor.
            this.SetStyle(ControlStyles.Selectable, false);
            this.SetStyle(ControlStyles.AllPaintingInWmPaint |  ControlStyles.OptimizedDoubleBuffer, true);
        }
        
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                mPopupListParentFormObserver.ParentFormDeactivated -= new EventHandler(mPopupListParentFormObserver_ParentFormDeactivated);
                mPopupListParentFormObserver.ParentFormMinimized -= new EventHandler(mPopupListParentFormObserver_ParentFormMinimized);
                mPopupListParentFormObserver.ParentFormMoved -= new EventHandler(mPopupListParentFormObserver_ParentFormMoved);
                mPopupListParentFormObserver.ParentFormResized -= new EventHandler(mPopupListParentFormObserver_ParentFormResized);

                components.Dispose();
            }
            base.Dispose(disposing);
        }
        
        protected override CreateParams CreateParams {
            get {
                CreateParams cp = base.CreateParams;
                // WS_EX_NOACTIVATE keeps the window from becoming active when shown or clicked, so
                // the editor keeps keyboard input.
                cp.ExStyle |= WinAPI.WS_EX_NOACTIVATE;
                return cp;
            }
        }

        public void ShowPopup(Rectangle editorBounds) {
            mEditorBounds = editorBounds;
            // Bounds are set before Show, so the form first appears in its final place.
            AdjustAndSetPopupBounds(Size.Empty);
            
            this.Show();

            Form parentForm = mEditorControl.FindForm();

            if (parentForm != null) {
                parentForm.AddOwnedForm(this);
            } else {
                // This has to be done to prevent our editors' forms from becoming the parent
                // of the popup form because this breaks IE.
                IntPtr thisHandle = this.Handle;
                IntPtr activeHandle = Vector.PopupList.WinAPI.GetActiveWindow();
                
                if (IntPtr.Zero != thisHandle && IntPtr.Zero != activeHandle) {
                    WinAPI.SetWindowLongPtr(new HandleRef(this, thisHandle), activeHandle);
                }
            }

            this.Refresh();
            // Observing starts only once the popup is shown, so events that occur while showing it
            // do not hide it.
            mPopupListParentFormObserver.ObservedControl = mEditorControl;
        }

        public void HidePopup() {
            Form parentForm = mEditorControl.FindForm();
            if (parentForm != null) {
                parentForm.RemoveOwnedForm(this);
            }

            // Observing stops before Hide, so that hiding does not trigger the observer handlers.
            mPopupListParentFormObserver.ObservedControl = null;
            this.Hide();
        }

        protected override void SetVisibleCore(bool newVisible) {
            if (!this.DesignMode) {
                Form parentForm = mEditorControl.FindForm();
                // Focus is read before showing, because showing may move it.
                bool editorFocused = mEditorControl.Focused;
                SetSimpleVisibleCore(this, parentForm == null ? IntPtr.Zero : parentForm.Handle, newVisible);
                base.SetVisibleCore(newVisible);
                // Mono focuses a form that it shows, whatever its styles: the focus goes back to the editor.
                if (editorFocused && !mEditorControl.Focused) {
                    mEditorControl.Focus();
                }
            } else {
                base.SetVisibleCore(newVisible);
            }
        }

        private bool SetSimpleVisibleCore(Control control, IntPtr parentForm, bool newVisible) {
            if (newVisible) {
                // The form is placed next to the parent form's handle in z-order and shown without
                // activation; the move and size flags keep the bounds already set.
                WinAPI.SetWindowPos(control.Handle, parentForm, 0, 0, 0, 0, WinAPI.SWP_NOACTIVATE | WinAPI.SWP_NOMOVE | WinAPI.SWP_SHOWWINDOW | WinAPI.SWP_NOSIZE);
                if (parentForm != IntPtr.Zero) {
                    ReparentWindow(control, parentForm);
                }
                WinAPI.ShowWindow(control.Handle, WinAPI.SW_SHOWNA);
            }

            // Only the show path does anything here; the result is true either way.
            return true;
        }

        private void ReparentWindow(Control control, IntPtr parentForm) {
            if (control.IsHandleCreated) {
                // The window-parent value is set to the desktop window rather than to parentForm,
                // and only once a handle exists.
                IntPtr hParent = WinAPI.GetDesktopWindow();
                WinAPI.SetWindowLong(control.Handle, WinAPI.GWL_HWNDPARENT, hParent);
            }
        }

		public void AdjustAndSetPopupBounds(Size newSize) {
			if (mEditorControl == null || !mEditorControl.IsHandleCreated) {
				return;
			}

			if (newSize == Size.Empty) {
				newSize = this.Size;
			}

			// For example, with editor bounds (100, 200, 150, 20) and a current size of 196x108,
			// the width is max(196, 150) = 196 and the height is max(108, 22) = 108, giving (100,
			// 220, 196, 108). With a working-area bottom of 300, 328 > 300, so Y becomes 200 - 108
			// = 92. With a right edge of 250, X becomes 100 - 46 = 54.
			int width = Math.Max(newSize.Width, mEditorBounds.Width);
			int height = Math.Max(newSize.Height, mMinPopupHeight);

			Rectangle newBounds = new Rectangle(mEditorBounds.X, mEditorBounds.Y + mEditorBounds.Height, width, height);

			if (newBounds.Y + newBounds.Height > Screen.FromControl(mEditorControl).WorkingArea.Bottom) {
				//	show the popup above the editor
				newBounds = new Rectangle(newBounds.X, mEditorBounds.Y - newBounds.Height, newBounds.Width, newBounds.Height);
			}

			if (newBounds.X + newBounds.Width > Screen.FromControl(mEditorControl).WorkingArea.Right) {
				// adjust location so that it doesn't go over screen right border
				newBounds = new Rectangle(newBounds.X - (newBounds.X + newBounds.Width -
					Screen.FromControl(mEditorControl).WorkingArea.Right), newBounds.Y, newBounds.Width, newBounds.Height);
			}

			//
			//	In CallGroup, account number field has Shrink options enabled
			//	and this means: opening main popup.....scrolling it to the right
			//	....typing something in it
			//	----> the columns would be not resized to fit the current bounds.
			//	the reason could be that ListView implementation doesn't
			//	set bounds immediately while I call a resize function
			//	immediately.
			//
			if (Visible) {
				// Calls made before the tick overwrite mTimerResetBounds, so the tick applies only
				// the latest bounds.
				mTimerResetBounds = newBounds;
				mBoundsResetTimer.Start();
			}
			else {
				// A hidden form, as in ShowPopup before Show, takes its bounds at once.
				RefreshBounds(newBounds);
			}
		}

		protected override void OnVisibleChanged(EventArgs e) {
			base.OnVisibleChanged(e);

			// Lets the list view follow each change in visibility.
			PopupListView.SetVisibleChanged(Visible);
		}

		private void mBoundsResetTimer_Tick(object sender, EventArgs e) {
			RefreshBounds(mTimerResetBounds);
			// Stopping after the first tick makes the timer one-shot.
			mBoundsResetTimer.Stop();
		}

		private void RefreshBounds(Rectangle bounds) {
			this.Bounds = bounds;
			// Column widths depend on the new width, so they are recalculated after Bounds is set.
			PopupListView.RecalculateColumnWidth();
			this.Refresh();
		}

		private void mPopupListParentFormObserver_ParentFormMoved(object sender, EventArgs e) {
			// The event is raised first and the popup then hides; the other three observer
			// handlers follow the same order.
			this.OnParentFormDeactivated(EventArgs.Empty);
			if (this.Visible) {
				HidePopup();
			}
		}

		private void mPopupListParentFormObserver_ParentFormResized(object sender, EventArgs e) {
			this.OnParentFormDeactivated(EventArgs.Empty);
			if (this.Visible) {
				HidePopup();
			}
		}

		private void mPopupListParentFormObserver_ParentFormMinimized(object sender, EventArgs e) {
			this.OnParentFormDeactivated(EventArgs.Empty);
			if (this.Visible) {
				HidePopup();
			}
		}

		private void mPopupListParentFormObserver_ParentFormDeactivated(object sender, EventArgs e) {
			this.OnParentFormDeactivated(EventArgs.Empty);
			if (this.Visible) {
				HidePopup();
			}
		}

		private PopupListView mPopupListView;
		public PopupListView PopupListView {
			get {
				return mPopupListView;
			}
		}

		private bool WndProcFilter(ref Message m) {
			switch (m.Msg) {
				case WinAPI.WM_MOUSEACTIVATE:
					// Answering MA_NOACTIVATE lets a click reach the popup without activating it;
					// returning true skips base.WndProc.
					m.Result = (IntPtr)WinAPI.MA_NOACTIVATE;
					return true;
			}

			return false;
		}
		
		protected override void WndProc(ref Message m) {
			if (!this.DesignMode) {
				if (WndProcFilter(ref m)) {
					return;
				}
				
				if (m.Msg == WM_SYSCOMMAND) {
					// The low four bits of wParam are masked off before the compare, so any system
					// move request is dropped and the popup stays tied to the editor.
					if ((m.WParam.ToInt32() & SC_COMMAND_MASK) == SC_MOVE) {
						return;
					}
				}
			}

			base.WndProc(ref m);
		}

        private const int WM_SYSCOMMAND = 0x0112;
        private const int SC_COMMAND_MASK = 0xFFF0;
        private const int SC_MOVE = 0xF010;
        /// <summary>
        /// Lower limit for the popup height; the width has the editor's width as its lower limit.
        /// </summary>
        private const int mMinPopupHeight = 22;

        /// <summary>
        /// Compared with the screen working area, so these bounds are expected in screen
        /// coordinates.
        /// </summary>
        private Rectangle mEditorBounds = Rectangle.Empty;
        private Rectangle mTimerResetBounds = Rectangle.Empty;
        /// <summary>
        /// Supplies the parent form, the screen for placement and the focus that is restored.
        /// </summary>
        private Control mEditorControl;
        private PopupListParentFormObserver mPopupListParentFormObserver;
    }
}
