// Stand-in for the messaging library's contracts: only the members the project calls.
using System;

namespace RemObjects.SDK
{
    public interface IROService
    {
    }

    public interface IROService_Async
    {
    }

    public enum StreamingFormat
    {
        Default
    }

    /// <summary>
    /// A named list of values that a proxy writes for a request and reads back from the reply.
    /// </summary>
    public interface IMessage
    {
        void InitializeRequestMessage(IClientChannel aChannel, string aLibraryName, string aInterfaceName, string aMessageName);
        void WriteAnsiString(string aName, string aValue);
        void WriteInt32(string aName, int aValue);
        void WriteBoolean(string aName, bool aValue);
        void Write(string aName, object aValue, Type aType, StreamingFormat aFormat);
        void FinalizeMessage();
        bool ReadBoolean(string aName);
        int ReadInt32(string aName);
        void Clear();
    }

    /// <summary>
    /// Sends a finalized message to the server and puts the reply into the same message.
    /// </summary>
    public interface IClientChannel
    {
        void Dispatch(IMessage aMessage);
        IClientAsyncResult AsyncDispatch(IMessage aMessage, AsyncCallback aCallback, object aUserData);
    }

    public interface IClientAsyncResult : IAsyncResult
    {
        /// <summary>
        /// Waits until the reply is in, then gives the message holding it.
        /// </summary>
        IMessage Message { get; }
    }

    public interface IRemoteService
    {
        IMessage Message { get; }
        IClientChannel ClientChannel { get; }
    }
}
