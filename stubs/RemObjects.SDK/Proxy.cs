// Stand-in for the messaging library's proxy base classes.

namespace RemObjects.SDK
{
    public abstract class Proxy : IROService
    {
        private readonly IMessage fMessage;
        private readonly string fOverrideInterfaceName;

        protected Proxy(IMessage aMessage, IClientChannel aClientChannel)
            : this(aMessage, aClientChannel, null)
        {
        }

        protected Proxy(IMessage aMessage, IClientChannel aClientChannel, string aOverrideInterfaceName)
        {
            fMessage = aMessage;
            __ClientChannel = aClientChannel;
            fOverrideInterfaceName = aOverrideInterfaceName;
        }

        protected Proxy(IRemoteService aRemoteService)
            : this(aRemoteService, null)
        {
        }

        protected Proxy(IRemoteService aRemoteService, string aOverrideInterfaceName)
            : this(aRemoteService.Message, aRemoteService.ClientChannel, aOverrideInterfaceName)
        {
        }

        protected IClientChannel __ClientChannel { get; }

        protected abstract string __GetInterfaceName();

        protected IMessage __GetMessage()
        {
            return fMessage;
        }

        protected string __GetActiveInterfaceName()
        {
            return fOverrideInterfaceName ?? __GetInterfaceName();
        }
    }

    public abstract class AsyncProxy : Proxy, IROService_Async
    {
        protected AsyncProxy(IMessage aMessage, IClientChannel aClientChannel)
            : base(aMessage, aClientChannel)
        {
        }

        protected AsyncProxy(IMessage aMessage, IClientChannel aClientChannel, string aOverrideInterfaceName)
            : base(aMessage, aClientChannel, aOverrideInterfaceName)
        {
        }

        protected AsyncProxy(IRemoteService aRemoteService)
            : base(aRemoteService)
        {
        }

        protected AsyncProxy(IRemoteService aRemoteService, string aOverrideInterfaceName)
            : base(aRemoteService, aOverrideInterfaceName)
        {
        }
    }
}
