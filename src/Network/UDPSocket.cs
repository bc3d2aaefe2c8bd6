/*
 * Wraps an IPv4 UDP socket with blocking calls built on SocketAsyncEventArgs. Send and Receive
 * each start one operation, wait up to five seconds on _clientDone, and return either a status
 * text or the received text. Sends go to PeerAddress on port 8887, and receives accept datagrams
 * from any address on that port. StartReceiveThread runs ReceiveLoop on its own thread, and that
 * loop waits on mReceiveDone instead.
 */
using System;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Net;
using System.Threading;

namespace Network
{
    public class UDPSocket {
        /// <summary>
        /// Each socket waits on its own handles.
        /// </summary>
        private ManualResetEvent _clientDone = new ManualResetEvent(false);
        private ManualResetEvent mReceiveDone = new ManualResetEvent(false);
        private ManualResetEvent mSendDone = new ManualResetEvent(false);
        /// <summary>
        /// If the wait runs out before the callback fires, the starting text "Operation Timeout" is
        /// what gets returned.
        /// </summary>
        const int TIMEOUT_MILLISECONDS = 5000;
        const int MAX_BUFFER_SIZE = 2048;
        const int ECHO_PORT = 7;
        const int QOTD_PORT = 17;

        public Socket NativeSocket { get { return mSocket; } }

        /// <summary>
        /// The peer that Send talks to.
        /// </summary>
        public IPAddress PeerAddress { get; set; } = new IPAddress(new byte[] { 192, 168, 0, 100 });

        private Socket mSocket;
        private int portNumber = 8887;
        private Thread mReceiveThread;

        public UDPSocket() {
            mSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        }

        /// <summary>
        /// Encodes the text as UTF-8 and returns the SocketError name ("Success" when the send
        /// worked), or the timeout text. When SendToAsync returns false, the operation finished
        /// synchronously and Completed is not raised, so the handler is called directly.
        /// </summary>
        public string Send(string data) {
            string response = "Operation Timeout";

            if (mSocket != null) {
                SocketAsyncEventArgs socketEventArg = new SocketAsyncEventArgs();
                socketEventArg.RemoteEndPoint = new IPEndPoint(PeerAddress, portNumber);

                var completed = new EventHandler<SocketAsyncEventArgs>((s, e) => {
                    response = e.SocketError.ToString();
                    _clientDone.Set();
                });
                socketEventArg.Completed += completed;

                byte[] payload = Encoding.UTF8.GetBytes(data);
                socketEventArg.SetBuffer(payload, 0, payload.Length);

                // The event is reset before the operation starts, so a signal left from an earlier
                // call cannot end this wait early.
                _clientDone.Reset();
                if (!mSocket.SendToAsync(socketEventArg)) completed(mSocket, socketEventArg);
                _clientDone.WaitOne(TIMEOUT_MILLISECONDS);
            }
            else {
                response = "Socket is not initialized";
            }

            return response;
        }

        /// <summary>
        /// A ManualResetEvent stays set until it is reset, so this returns at once if the last
        /// operation has already finished.
        /// </summary>
        public void WaitForSendReceived() {
            _clientDone.WaitOne(TIMEOUT_MILLISECONDS);
        }

        /// <summary>
        /// Receives one datagram of up to 2048 bytes and returns it decoded as UTF-8. On failure it
        /// returns the SocketError name.
        /// </summary>
        public string Receive() {
            string response = "Operation Timeout";

            if (mSocket != null) {
                SocketAsyncEventArgs socketEventArg = new SocketAsyncEventArgs();
                socketEventArg.RemoteEndPoint = new IPEndPoint(IPAddress.Any, portNumber);
                socketEventArg.SetBuffer(new byte[MAX_BUFFER_SIZE], 0, MAX_BUFFER_SIZE);

                var completed = new EventHandler<SocketAsyncEventArgs>((s, e) => {
                    if (e.SocketError == SocketError.Success) {
                        response = Encoding.UTF8.GetString(e.Buffer, e.Offset, e.BytesTransferred);
                        // Removes NUL characters from both ends of the text.
                        response = response.Trim('\0');
                    }
                    else {
                        response = e.SocketError.ToString();
                    }

                    _clientDone.Set();
                });
                socketEventArg.Completed += completed;

                _clientDone.Reset();
                if (!mSocket.ReceiveFromAsync(socketEventArg)) completed(mSocket, socketEventArg);
                _clientDone.WaitOne(TIMEOUT_MILLISECONDS);
            }
            else {
                response = "Socket is not initialized";
            }

            return response;
        }

        /// <summary>
        /// New threads are foreground by default, so this one keeps the process alive until
        /// ReceiveLoop returns after Close.
        /// </summary>
        public void StartReceiveThread(){
            ThreadStart threadFunction = new ThreadStart(ReceiveLoop);
            mReceiveThread = new Thread(threadFunction);
            mReceiveThread.Start();
        }

        /// <summary>
        /// Returns when the socket is closed; each received message overwrites the same local
        /// variable.
        /// </summary>
        public void ReceiveLoop() {
            string response = "Operation Timeout";

            while (true) {
                // Each pass gets fresh event args and a fresh buffer.
                SocketAsyncEventArgs socketEventArg = new SocketAsyncEventArgs();
                socketEventArg.RemoteEndPoint = new IPEndPoint(IPAddress.Any, portNumber);
                socketEventArg.SetBuffer(new byte[MAX_BUFFER_SIZE], 0, MAX_BUFFER_SIZE);

                var completed = new EventHandler<SocketAsyncEventArgs>((s, e) => {
                    if (e.SocketError == SocketError.Success) {
                        response = Encoding.UTF8.GetString(e.Buffer, e.Offset, e.BytesTransferred);
                        response = response.Trim('\0');
                    }
                    else {
                        response = e.SocketError.ToString();
                    }
                    mReceiveDone.Set();
                });
                socketEventArg.Completed += completed;

                mReceiveDone.Reset();
                try {
                    if (!mSocket.ReceiveFromAsync(socketEventArg)) completed(mSocket, socketEventArg);
                }
                catch (ObjectDisposedException) {
                    return;
                }
                // Waits for this receive to complete, so receives never stack up.
                mReceiveDone.WaitOne();
            }
        }

        public void Close() {
            if (mSocket != null)
                mSocket.Close();
        }
    }
}
