/*
 * Stand-in for the PmaxFlash panorama player control, a renderer that is not part of this project.
 * It plays nothing: it keeps the view it was told to show (from FlashVars at Start, then from
 * ChangeInstance) in its Text and draws that text, so a screenshot tells which view is on.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace PmaxFlash
{
    public class TraceEventArgs : EventArgs
    {
        public string TraceMessage { get; set; }
    }

    public class PmaxFlashControl : Control
    {
        public string AppPath { get; set; }
        public Dictionary<string, string> FlashVars { get; set; } = new Dictionary<string, string>();
        public event EventHandler<TraceEventArgs> Trace;

        public PmaxFlashControl()
        {
            BackColor = Color.Black;
            ForeColor = Color.White;
            Font = new Font(FontFamily.GenericSansSerif, 24f);
        }

        public void Start()
        {
            FlashVars.TryGetValue("iid", out var id);
            FlashVars.TryGetValue("did", out var domainId);
            FlashVars.TryGetValue("previewName", out var name);
            Show(id, domainId, name);
        }

        public void ChangeInstance(int id, int domainId, string name, int n)
        {
            Show(id.ToString(), domainId.ToString(), name);
        }

        private void Show(string id, string domainId, string name)
        {
            Text = string.Format("View {0} (domain {1}): {2}", id, domainId, name);
            Trace?.Invoke(this, new TraceEventArgs() { TraceMessage = Text });
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle, ForeColor,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
        }
    }
}
