/*
 * Application-wide message filter that reports user activity to the screensaver: a key press, a
 * mouse click, or a mouse movement. The first mouse position it sees is only remembered, since a
 * window gets a mouse move when it opens under the cursor; a move away from it counts.
 */
using System;
using System.Windows.Forms;

namespace VelriTra
{
    public class ActivityChecker : IMessageFilter
    {
        private const int WM_KEYDOWN = 0x0100;
        private const int WM_SYSKEYDOWN = 0x0104;
        private const int WM_MOUSEMOVE = 0x0200;
        private const int WM_LBUTTONDOWN = 0x0201;
        private const int WM_RBUTTONDOWN = 0x0204;
        private const int WM_MBUTTONDOWN = 0x0207;

        private IntPtr? _firstMousePosition;

        public event EventHandler Activity;

        /// <summary>
        /// Never swallows a message; it only watches them.
        /// </summary>
        public bool PreFilterMessage(ref Message m)
        {
            switch (m.Msg)
            {
                case WM_KEYDOWN:
                case WM_SYSKEYDOWN:
                case WM_LBUTTONDOWN:
                case WM_RBUTTONDOWN:
                case WM_MBUTTONDOWN:
                    Activity?.Invoke(this, EventArgs.Empty);
                    break;
                case WM_MOUSEMOVE:
                    // The position is packed in LParam, x in the low and y in the high word.
                    if (_firstMousePosition == null)
                        _firstMousePosition = m.LParam;
                    else if (_firstMousePosition != m.LParam)
                        Activity?.Invoke(this, EventArgs.Empty);
                    break;
            }
            return false;
        }
    }
}
