/*
 * Gives the page control of its hosting window. It reads and sets the form's size, position,
 * title, visibility and border, reports DPI and screen size, and shows modal message boxes. Most
 * methods act directly on the form passed to the constructor, and reloadPage acts on the browser.
 * The two event handlers log, and the closing handler also detaches the display-settings handler.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace PowerRegister
{
    /// <summary>
    /// Window control for the page: size, position, visibility, title, DPI and message boxes.
    /// </summary>
    public class LTJsWindow
    {
        private Form form;
        private WebBrowser browser;
        private TalranixJsBridge bridge;

        public LTJsWindow(Form form, WebBrowser browser, TalranixJsBridge bridge)
        {
            this.form = form;
            this.browser = browser;
            this.bridge = bridge;
        }

        public string getDPI()
        {
            using (Graphics g = form.CreateGraphics())
            {
                // Returns the horizontal DPI only, as text.
                return g.DpiX.ToString();
            }
        }

        public Dictionary<string, int> getWindowSize()
        {
            // Form.Width and Form.Height are the outer size, borders and title bar included.
            return new Dictionary<string, int>() { { "width", form.Width }, { "height", form.Height } };
        }

        public void setWindowSize(int width, int height)
        {
            form.Size = new Size(width, height);
        }

        /// <summary>
        /// The arguments are top then left, while Point takes x (left) first. Setting StartPosition
        /// to Manual keeps the location when the form is shown.
        /// </summary>
        public void setWindowPosition(int top, int left)
        {
            form.StartPosition = FormStartPosition.Manual;
            form.Location = new Point(left, top);
        }

        public Dictionary<string, int> getWindowPosition()
        {
            return new Dictionary<string, int>() { { "top", form.Top }, { "left", form.Left } };
        }

        public Dictionary<string, int> GetScreenSize()
        {
            // These are the full bounds of the monitor showing the form, taskbar included.
            Rectangle bounds = Screen.FromControl(form).Bounds;
            return new Dictionary<string, int>() { { "width", bounds.Width }, { "height", bounds.Height } };
        }

        public void centerWindow()
        {
            // The working area excludes the taskbar. For an 800x600 form on a 1920x1040 area at
            // 0,0, top is (1040-600)/2=220 and left is (1920-800)/2=560.
            Rectangle area = Screen.FromControl(form).WorkingArea;
            setWindowPosition(area.Top + (area.Height - form.Height) / 2, area.Left + (area.Width - form.Width) / 2);
        }

        public void reloadPage()
        {
            browser.Refresh();
        }

        public void hideWindow()
        {
            form.Hide();
        }

        public void showWindow()
        {
            form.Show();
        }

        public bool windowVisible()
        {
            return form.Visible;
        }

        public string getWindowTitle()
        {
            return form.Text;
        }

        public void setWindowTitle(string title)
        {
            form.Text = title;
        }

        /// <summary>
        /// messageType 0 shows OK, 1 shows Yes and No; the dialog result comes back as an int.
        /// </summary>
        public int MessageBox(string msg, string title, int messageType)
        {
            // Any messageType other than 1 gets OK only.
            MessageBoxButtons buttons = (messageType == 1) ? MessageBoxButtons.YesNo : MessageBoxButtons.OK;
            return (int)System.Windows.Forms.MessageBox.Show(form, msg, title, buttons);
        }

        public void showWindowBorder(bool visible)
        {
            // FixedSingle gives a border that can't be dragged to resize; None removes the border
            // and title bar.
            form.FormBorderStyle = visible ? FormBorderStyle.FixedSingle : FormBorderStyle.None;
        }

        public void onFormClosing(object sender, FormClosingEventArgs e)
        {
            AppLog.Logger.Trace("Window is closing ({0})", e.CloseReason);
            // SystemEvents is static, so its event keeps this handler's object referenced until it
            // is removed.
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= displaySettingsChangedEvent;
        }

        public void displaySettingsChangedEvent(object sender, EventArgs e)
        {
            AppLog.Logger.Trace("Display settings changed");
        }
    }
}
