/*
 * Client proxies turn calls to the three file-transfer operations into request messages sent over
 * a client channel. Each call starts a message for "FileTransferLibrary", writes its arguments as
 * named fields, finalizes the message and dispatches it. The synchronous proxy then reads the
 * "Result" field and clears the message. The asynchronous proxy splits this into a Begin that
 * dispatches and an End that reads. CoFileTransferService builds synchronous proxies without
 * exposing the proxy type.
 */
using System;
using RemObjects.SDK;
using RemObjects.SDK.Types;

namespace BelviNor
{
    /// <summary>
    /// Each method blocks on Dispatch and then reads the reply from the same message object it
    /// sent.
    /// </summary>
    public class FileTransferService_Proxy : Proxy, IFileTransferService
    {
        public FileTransferService_Proxy(IMessage aMessage, IClientChannel aClientChannel)
            : base(aMessage, aClientChannel)
        {
        }

        public FileTransferService_Proxy(IMessage aMessage, IClientChannel aClientChannel, string aOverrideInterfaceName)
            : base(aMessage, aClientChannel, aOverrideInterfaceName)
        {
        }

        public FileTransferService_Proxy(IRemoteService aRemoteService)
            : base(aRemoteService)
        {
        }

        public FileTransferService_Proxy(IRemoteService aRemoteService, string aOverrideInterfaceName)
            : base(aRemoteService, aOverrideInterfaceName)
        {
        }

        /// <summary>
        /// This is the default interface name; the constructors that take aOverrideInterfaceName
        /// pass a different name to the base class.
        /// </summary>
        protected override string __GetInterfaceName()
        {
            return "FileTransferService";
        }

        /// <summary>
        /// The steps run in a fixed order: initialize, write fields, finalize, dispatch, read and
        /// clear. The result is copied into a local before Clear so the message can be emptied
        /// before returning.
        /// </summary>
        public virtual bool UploadFile(string name, Binary @file)
        {
            IMessage __Msg = __GetMessage();
            __Msg.InitializeRequestMessage(__ClientChannel, "FileTransferLibrary", __GetActiveInterfaceName(), "UploadFile");
            __Msg.WriteAnsiString("name", name);
            // The whole Binary payload goes in this one message, and nothing here checks its size.
            __Msg.Write("file", @file, typeof(Binary), StreamingFormat.Default);
            __Msg.FinalizeMessage();
            __ClientChannel.Dispatch(__Msg);
            bool __Value = __Msg.ReadBoolean("Result");
            __Msg.Clear();
            return __Value;
        }

        /// <summary>
        /// Sends one numbered part, writing the five fields in parameter order. partno, partsize
        /// and bIsLastPart are passed through as given, and nothing here ties them to the length of
        /// filepart.
        /// </summary>
        public virtual bool UploadBulkFilePart(string name, int partno, int partsize, Binary filepart, bool bIsLastPart)
        {
            IMessage __Msg = __GetMessage();
            __Msg.InitializeRequestMessage(__ClientChannel, "FileTransferLibrary", __GetActiveInterfaceName(), "UploadBulkFilePart");
            __Msg.WriteAnsiString("name", name);
            __Msg.WriteInt32("partno", partno);
            __Msg.WriteInt32("partsize", partsize);
            __Msg.Write("filepart", filepart, typeof(Binary), StreamingFormat.Default);
            __Msg.WriteBoolean("bIsLastPart", bIsLastPart);
            __Msg.FinalizeMessage();
            __ClientChannel.Dispatch(__Msg);
            bool __Value = __Msg.ReadBoolean("Result");
            __Msg.Clear();
            return __Value;
        }

        /// <summary>
        /// Sends only the integer orgid and reads an Int32 "Result"; any orgid, including zero or a
        /// negative value, is sent unchanged.
        /// </summary>
        public virtual int ErrorFilesCount(int orgid)
        {
            IMessage __Msg = __GetMessage();
            __Msg.InitializeRequestMessage(__ClientChannel, "FileTransferLibrary", __GetActiveInterfaceName(), "ErrorFilesCount");
            __Msg.WriteInt32("orgid", orgid);
            __Msg.FinalizeMessage();
            __ClientChannel.Dispatch(__Msg);
            int __Value = __Msg.ReadInt32("Result");
            __Msg.Clear();
            return __Value;
        }
    }

    /// <summary>
    /// Factory that returns the synchronous proxy typed as IFileTransferService. Only the two
    /// constructors without an override name can be reached through it.
    /// </summary>
    public class CoFileTransferService
    {
        public static IFileTransferService Create(IMessage aMessage, IClientChannel aClientChannel)
        {
            return new FileTransferService_Proxy(aMessage, aClientChannel);
        }

        public static IFileTransferService Create(IRemoteService aRemoteService)
        {
            return new FileTransferService_Proxy(aRemoteService);
        }
    }

    /// <summary>
    /// Begin methods build the request the same way as the synchronous proxy but dispatch it
    /// without waiting. End methods read the reply from the message carried by the returned
    /// IAsyncResult.
    /// </summary>
    public class FileTransferService_AsyncProxy : AsyncProxy, IFileTransferService_Async
    {
        public FileTransferService_AsyncProxy(IMessage aMessage, IClientChannel aClientChannel)
            : base(aMessage, aClientChannel)
        {
        }

        public FileTransferService_AsyncProxy(IMessage aMessage, IClientChannel aClientChannel, string aOverrideInterfaceName)
            : base(aMessage, aClientChannel, aOverrideInterfaceName)
        {
        }

        public FileTransferService_AsyncProxy(IRemoteService aRemoteService)
            : base(aRemoteService)
        {
        }

        public FileTransferService_AsyncProxy(IRemoteService aRemoteService, string aOverrideInterfaceName)
            : base(aRemoteService, aOverrideInterfaceName)
        {
        }

        protected override string __GetInterfaceName()
        {
            return "FileTransferService";
        }

        public virtual IAsyncResult BeginUploadFile(string name, Binary @file, AsyncCallback __Callback, object __UserData)
        {
            IMessage __Msg = __GetMessage();
            __Msg.InitializeRequestMessage(__ClientChannel, "FileTransferLibrary", __GetActiveInterfaceName(), "UploadFile");
            __Msg.WriteAnsiString("name", name);
            __Msg.Write("file", @file, typeof(Binary), StreamingFormat.Default);
            __Msg.FinalizeMessage();
            // Returns at once; __Callback and __UserData are handed to the channel, which reports
            // completion through the returned IAsyncResult.
            return __ClientChannel.AsyncDispatch(__Msg, __Callback, __UserData);
        }

        public virtual bool EndUploadFile(IAsyncResult __AsyncResult)
        {
            // The cast needs an IAsyncResult that implements IClientAsyncResult, such as the one
            // AsyncDispatch returned; any other object throws InvalidCastException here.
            IMessage __Msg = ((IClientAsyncResult)__AsyncResult).Message;
            bool __Value = __Msg.ReadBoolean("Result");
            __Msg.Clear();
            return __Value;
        }

        /// <summary>
        /// Writes the same fields in the same order as the synchronous UploadBulkFilePart, so both
        /// proxies send matching requests.
        /// </summary>
        public virtual IAsyncResult BeginUploadBulkFilePart(string name, int partno, int partsize, Binary filepart, bool bIsLastPart, AsyncCallback __Callback, object __UserData)
        {
            IMessage __Msg = __GetMessage();
            __Msg.InitializeRequestMessage(__ClientChannel, "FileTransferLibrary", __GetActiveInterfaceName(), "UploadBulkFilePart");
            __Msg.WriteAnsiString("name", name);
            __Msg.WriteInt32("partno", partno);
            __Msg.WriteInt32("partsize", partsize);
            __Msg.Write("filepart", filepart, typeof(Binary), StreamingFormat.Default);
            __Msg.WriteBoolean("bIsLastPart", bIsLastPart);
            __Msg.FinalizeMessage();
            return __ClientChannel.AsyncDispatch(__Msg, __Callback, __UserData);
        }

        /// <summary>
        /// Reads a Boolean "Result", so the argument should be the value returned by
        /// BeginUploadBulkFilePart.
        /// </summary>
        public virtual bool EndUploadBulkFilePart(IAsyncResult __AsyncResult)
        {
            IMessage __Msg = ((IClientAsyncResult)__AsyncResult).Message;
            bool __Value = __Msg.ReadBoolean("Result");
            __Msg.Clear();
            return __Value;
        }

        public virtual IAsyncResult BeginErrorFilesCount(int orgid, AsyncCallback __Callback, object __UserData)
        {
            IMessage __Msg = __GetMessage();
            __Msg.InitializeRequestMessage(__ClientChannel, "FileTransferLibrary", __GetActiveInterfaceName(), "ErrorFilesCount");
            __Msg.WriteInt32("orgid", orgid);
            __Msg.FinalizeMessage();
            return __ClientChannel.AsyncDispatch(__Msg, __Callback, __UserData);
        }

        /// <summary>
        /// Copies the Int32 reply into a local before clearing the message, as the other End
        /// methods do.
        /// </summary>
        public virtual int EndErrorFilesCount(IAsyncResult __AsyncResult)
        {
            IMessage __Msg = ((IClientAsyncResult)__AsyncResult).Message;
            int __Value = __Msg.ReadInt32("Result");
            __Msg.Clear();
            return __Value;
        }
    }
}
