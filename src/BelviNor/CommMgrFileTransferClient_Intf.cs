/*
 * Declares the contract for three remote file-transfer operations, in a blocking form and in a
 * Begin/End asynchronous form. The proxies in the companion file implement both forms.
 */
using System;
using RemObjects.SDK;
using RemObjects.SDK.Types;

namespace BelviNor
{
    public interface IFileTransferService : IROService
    {
        bool UploadFile(string name, Binary @file);
        bool UploadBulkFilePart(string name, int partno, int partsize, Binary filepart, bool bIsLastPart);
        int ErrorFilesCount(int orgid);
    }

    public interface IFileTransferService_Async : IROService_Async, IROService
    {
        /// <summary>
        /// Each Begin call returns an IAsyncResult, and the caller hands it to the matching End
        /// call to get the typed reply.
        /// </summary>
        IAsyncResult BeginUploadFile(string name, Binary @file, AsyncCallback __Callback, object __UserData);
        bool EndUploadFile(IAsyncResult __AsyncResult);
        IAsyncResult BeginUploadBulkFilePart(string name, int partno, int partsize, Binary filepart, bool bIsLastPart, AsyncCallback __Callback, object __UserData);
        bool EndUploadBulkFilePart(IAsyncResult __AsyncResult);
        IAsyncResult BeginErrorFilesCount(int orgid, AsyncCallback __Callback, object __UserData);
        int EndErrorFilesCount(IAsyncResult __AsyncResult);
    }
}
