/*
 * A class whose constructor takes no arguments and does nothing.
 */
using System.Net.Sockets;

namespace Network
{
    public class SocketClient
    {

        public SocketClient()
        {
        }

    }
}
