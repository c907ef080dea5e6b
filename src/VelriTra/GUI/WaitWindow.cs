/*
 * Small dialog that shows a message while the settings dialog loads the location list.
 */
using System.Windows;

namespace VelriTra.GUI
{
    internal partial class WaitWindow : Window
    {
        public string Message
        {
            get { return messageTextBlock.Text; }
            set { messageTextBlock.Text = value; }
        }

        public WaitWindow()
        {
            InitializeComponent();
        }
    }
}
