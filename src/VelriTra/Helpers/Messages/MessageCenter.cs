/*
 * Messages for the user, shared by the whole program; the panorama window lists them.
 */
using System.ComponentModel;

namespace VelriTra.Helpers.Messages
{
    public static class MessageCenter
    {
        public static BindingList<string> Messages { get; } = new BindingList<string>();
    }
}
