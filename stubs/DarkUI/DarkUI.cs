// Stand-in for the DarkUI library (dark themed WinForms controls and docking), which no registry serves here.
// Only the members that Program calls: the tool window keeps a header with its text and a close button, and the
// controls are plain WinForms controls.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DarkUI.Docking
{
    public enum DarkDockArea { None, Document, Left, Right, Bottom }

    public class DarkToolWindow : UserControl
    {
        private readonly Button closeButton = new Button { Text = "x", Size = new Size(22, 22) };
        private string dockText;

        public DarkToolWindow()
        {
            Padding = new Padding(0, 25, 0, 0);
            BackColor = Color.FromArgb(60, 63, 65);
            closeButton.Click += (s, e) => Close();
            Controls.Add(closeButton);
        }

        public string DockText { get => dockText; set { dockText = value; Invalidate(); } }
        public DarkDockArea DefaultDockArea { get; set; }
        public string SerializationKey { get; set; }
        public event EventHandler WindowClosed;

        /// <summary>Removes the window from its dock, as its close button does, and raises WindowClosed.</summary>
        public void Close()
        {
            Parent?.Controls.Remove(this);
            WindowClosed?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            closeButton.Location = new Point(Width - 24, 1);
            base.OnLayout(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.DrawString(dockText, Font, Brushes.Gainsboro, 4, 6);
        }
    }
}

namespace DarkUI.Controls
{
    public class DarkButton : Button
    {
        /// <summary>The dark button draws its text over its whole face, so the padding is kept apart.</summary>
        public new Padding Padding { get; set; }
    }

    public class DarkTextBox : TextBox { }
    public class DarkLabel : Label { }
    public class DarkContextMenu : ContextMenuStrip { }
    public class DarkStatusStrip : StatusStrip { }
}
