// Stand-in for the server side of the messaging library: listens on a TCP port, reads one request
// message per connection, lets the invoker fill the reply and sends it back; an exception from the
// invoker goes back as an error reply.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace RemObjects.SDK.Server
{
    public delegate void MessageInvoker(BinMessage aRequest, BinMessage aResponse);

    public class TcpServerChannel : IDisposable
    {
        private readonly TcpListener fListener;
        private readonly MessageInvoker fInvoker;

        public TcpServerChannel(IPAddress aAddress, int aPort, MessageInvoker aInvoker)
        {
            fListener = new TcpListener(aAddress, aPort);
            fInvoker = aInvoker;
        }

        /// <summary>
        /// The port listened on, which the system picks when 0 was asked for.
        /// </summary>
        public int Port => ((IPEndPoint)fListener.LocalEndpoint).Port;

        public void Open()
        {
            fListener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            fListener.Stop();
        }

        private void Listen()
        {
            try
            {
                while (true)
                {
                    TcpClient client = fListener.AcceptTcpClient();
                    ThreadPool.QueueUserWorkItem(state => Serve(client));
                }
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
            {
                // The listener was stopped.
            }
        }

        private void Serve(TcpClient aClient)
        {
            using (aClient)
            {
                try
                {
                    NetworkStream stream = aClient.GetStream();
                    BinMessage request = new BinMessage();
                    request.ReadFrom(stream);
                    BinMessage response = new BinMessage();
                    response.InitializeRequestMessage(null, request.LibraryName, request.InterfaceName, request.MessageName);
                    try
                    {
                        fInvoker(request, response);
                    }
                    catch (Exception e)
                    {
                        response.WriteException(e);
                    }
                    response.FinalizeMessage();
                    response.WriteTo(stream);
                }
                catch (IOException)
                {
                    // The client went away before the exchange was done.
                }
            }
        }
    }
}
