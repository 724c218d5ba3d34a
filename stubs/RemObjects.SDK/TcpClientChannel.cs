// Stand-in for the messaging library's TCP client channel: each message goes to Hostname:Port on
// a connection of its own, and the reply is read back into the same message.
using System;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace RemObjects.SDK
{
    public class TcpClientChannel : IClientChannel
    {
        public string Hostname { get; set; }
        public int Port { get; set; }

        public void Dispatch(IMessage aMessage)
        {
            BinMessage message = (BinMessage)aMessage;
            using (TcpClient client = new TcpClient(Hostname, Port))
            {
                NetworkStream stream = client.GetStream();
                message.WriteTo(stream);
                message.ReadFrom(stream);
            }
        }

        /// <summary>
        /// Dispatches off the calling thread; the callback is called once the reply is in.
        /// </summary>
        public IClientAsyncResult AsyncDispatch(IMessage aMessage, AsyncCallback aCallback, object aUserData)
        {
            Task task = Task.Run(() => Dispatch(aMessage));
            ClientAsyncResult result = new ClientAsyncResult(task, aMessage, aUserData);
            if (aCallback != null)
            {
                task.ContinueWith(done => aCallback(result));
            }
            return result;
        }

        private class ClientAsyncResult : IClientAsyncResult
        {
            private readonly Task fTask;
            private readonly IMessage fMessage;

            public ClientAsyncResult(Task aTask, IMessage aMessage, object aUserData)
            {
                fTask = aTask;
                fMessage = aMessage;
                AsyncState = aUserData;
            }

            public IMessage Message
            {
                get
                {
                    fTask.GetAwaiter().GetResult();
                    return fMessage;
                }
            }

            public object AsyncState { get; }
            public WaitHandle AsyncWaitHandle => ((IAsyncResult)fTask).AsyncWaitHandle;
            public bool CompletedSynchronously => false;
            public bool IsCompleted => fTask.IsCompleted;
        }
    }
}
