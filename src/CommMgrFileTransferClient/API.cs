using System;
using System.IO;
using RemObjects.SDK;
using RemObjects.SDK.Server;
using RemObjects.SDK.Types;
using System.Windows.Forms;
using BelviNor.Properties;

namespace CommMgrFileTransferClient
{
    /// <summary>
    /// Static entry points for the host program; every call goes through one hidden form that owns
    /// the channel and service proxy.
    /// </summary>
    public static class API
    {
        /// <summary>
        /// The chunk size in megabytes, also the number shown in the too-large message.
        /// </summary>
        private const uint ChunkSizeInMegabytes = 4u;
        /// <summary>
        /// 1024 * 1024 * 4 = 4,194,304 bytes per part and the upper limit for a single-call upload.
        /// </summary>
        private const uint ChunkSize = 1024u * 1024u * ChunkSizeInMegabytes;

        private static HiddenMainFrm _hiddenFrm;

		/// <summary>
		/// Runs on first use of API, so the hidden form is created on whichever thread touches API
		/// first.
		/// </summary>
		static API() 
        {
            // Subscribed before the form is built, so it can resolve the assemblies that the
            // form's own construction needs.
            System.AppDomain.CurrentDomain.AssemblyResolve +=new ResolveEventHandler(CurrentDomain_AssemblyResolve);
            _hiddenFrm = new HiddenMainFrm();
            // Showing the form with zero opacity creates its handle without it flashing on screen,
            // after which it is hidden.
            _hiddenFrm.Opacity = 0;
            _hiddenFrm.Show();
            _hiddenFrm.Visible = false;
		}

        /// <summary>
        /// Set up the Url and Port for the connection to the CM File Transfer service
        /// </summary>
        /// <param name="url">The Url</param>
        /// <param name="port">The Port</param>
        /// <remarks>This usually does not need to be set. Use this only when specifically instructed by QuateNia Technical Support</remarks>
        public static void SetNetworkSettings(string url, uint port)
        {
            // An empty url and a zero port each leave the current setting unchanged; the host name
            // comparison ignores case.
            if (!string.IsNullOrEmpty(url) && string.Compare(_hiddenFrm.ClientChannel.Hostname, url, true) != 0)
            {
                _hiddenFrm.ClientChannel.Hostname = url;
            }

            if (port > 0 && _hiddenFrm.ClientChannel.Port != port)
            {
                _hiddenFrm.ClientChannel.Port = (int)port;
            }
        }

        /// <summary>
        /// Upload File
        /// </summary>
        /// <param name="FileNameNPath">Path and Name of the file for upload</param>
        /// <returns>true: success; false: failure</returns>
        public static bool UploadFile(string FileNameNPath)
        {
            bool bRet = false;

            if (!string.IsNullOrEmpty(FileNameNPath) && File.Exists(FileNameNPath))
            {
                using (FileStream fs = new FileStream(FileNameNPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // Only the file name is sent; the directory part of the path is dropped.
                    bRet = UploadFile(Path.GetFileName(FileNameNPath), fs);
                }
            }

            return bRet;
        }

        /// <summary>
        /// Upload File
        /// </summary>
        /// <param name="FileNameWithExtension">File name with extension (but excludes path)</param>
        /// <param name="FileContents">the binary stream of the file for upload</param>
        /// <returns>true: success; false: failure</returns>
        public static bool UploadFile(string FileNameWithExtension, FileStream FileContents)
        {
            bool bRet = false;

            if (!string.IsNullOrEmpty(FileNameWithExtension) && FileContents != null)
            {
                Binary bytes = new Binary();

                // This using disposes the caller's stream, so the caller cannot use it after this
                // returns.
                using (FileStream fs = FileContents)
                {
                    // Exactly 4,194,304 bytes is still accepted; one byte more throws instead of
                    // returning false.
                    if (fs.Length > ChunkSize)
                    {
                        throw new Exception(string.Format("File is too large; this api only suppors files of {0}MB or less", ChunkSizeInMegabytes));
                    }

                    RemObjects.SDK.Helpers.StreamHelpers.CopyFromStreamToStream(fs, bytes);
                    
                    bRet = _hiddenFrm.fFileTransfer.UploadFile(FileNameWithExtension, bytes);
                }
            }

            return bRet;
        }

        /// <summary>
        /// Upload Large File
        /// </summary>
        /// <param name="FileNameNPath">Path and Name of the file for upload</param>
        /// <returns>true: success; false: failure</returns>
        public static bool UploadBulkFile(string FileNameNPath)
        {
            bool bRet = false;

            if (!string.IsNullOrEmpty(FileNameNPath) && File.Exists(FileNameNPath))
            {
                using (FileStream fs = new FileStream(FileNameNPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    bRet = UploadBulkFile(Path.GetFileName(FileNameNPath), fs);
                }
            }

            return bRet;
        }

        /// <summary>
        /// Upload Large File
        /// </summary>
        /// <param name="FileNameWithExtension">File name with extension (but excludes path)</param>
        /// <param name="FileContents">the binary stream of the file for upload</param>
        /// <returns>true: success; false: failure</returns>
        public static bool UploadBulkFile(string FileNameWithExtension, FileStream FileContents)
        {
            bool bRet = false;

            if (!string.IsNullOrEmpty(FileNameWithExtension) && FileContents != null)
            {
                using (FileStream fs = FileContents)
                {
                    uint chunkCount = ChunkCount(fs.Length);

                    // A single part, or an empty file with zero parts, goes as part 0 with size 0
                    // and marked last.
                    if (chunkCount <= 1)
                    {
                        Binary bytes = new Binary();
                        RemObjects.SDK.Helpers.StreamHelpers.CopyFromStreamToStream(FileContents, bytes);
                        bRet = _hiddenFrm.fFileTransfer.UploadBulkFilePart(FileNameWithExtension, 0, 0, bytes, true);
                    }
                    else
                    {
                        bool bUploadStatusSuccess = true;
                        // Stops at the first part the server rejects, and that false becomes the
                        // result.
                        for (int index = 1; index <= chunkCount && bUploadStatusSuccess; index++)
                        {
                            // Example: a 10 MB file gives 3 parts starting at 0, 4,194,304 and
                            // 8,388,608; the last is 2,097,152 bytes long.
                            long nStart = ChunkSize * (index - 1);
                            long nEnd = fs.Length - nStart;
                            int nChunk = nEnd > ChunkSize ? (int)ChunkSize : (int)nEnd;

                            byte[] chunk = new byte[nChunk];
                            fs.Position = nStart;
                            fs.Read(chunk, 0, nChunk);
                            Binary bytes = new Binary(chunk);

                            // The bIsLastPart flag is true only for the final index.
                            bUploadStatusSuccess = _hiddenFrm.fFileTransfer.UploadBulkFilePart(FileNameWithExtension, index , (int)ChunkSize, bytes, index == chunkCount);
                        }

                        bRet = bUploadStatusSuccess;
                    }
                }
            }

            return bRet;
        }

        /// <summary>
        /// Get # of Error Files For An Organization
        /// </summary>
        /// <param name="orgid">organization ID</param>
        /// <returns>number of error files, if any</returns>
        public static uint GetErrorFilesCountForOrg(uint orgid)
        {
            uint nRet = 0;

            // Zero is treated as no organisation and returns 0 without calling the service.
            if (orgid > 0)
            {
                nRet = (uint)_hiddenFrm.fFileTransfer.ErrorFilesCount((int)orgid);
            }

            return nRet;
        }
        
        #region Helpers

        /// <summary>
        /// Rounds up: 4,194,304 bytes gives 1 part and 4,194,305 bytes gives 2; zero gives 0.
        /// </summary>
        private static uint ChunkCount(long nFileSize)
        {
            if (nFileSize > 0)
            {
                long nRet = nFileSize / ChunkSize;
                
                if (nFileSize % ChunkSize != 0)
                {
                    ++nRet;
                }

                return (uint)nRet;
            }

            return 0;
        }

		/// <summary>
		/// Filled by every load, so a single-name lookup returns the copy loaded before it.
		/// </summary>
		private static System.Collections.Generic.Dictionary<string, System.Reflection.Assembly> s_LoadedSafeAssemblies = new System.Collections.Generic.Dictionary<string, System.Reflection.Assembly>();

		private static System.Reflection.Assembly LoadEmbeddedAssemblies(string LoadSpecificAssemblyName)
		{
            // Resources are read from the entry assembly, so the host program's executable must
            // embed these libraries.
            System.Reflection.Assembly entryAssembly = System.Reflection.Assembly.GetEntryAssembly();
            string[] embeddedAssemblyNames = new string[] { "RemObjects.InternetPack.dll", "RemObjects.SDK.dll", "RemObjects.SDK.ZLib.dll" };

            // A null or empty name loads and caches all three; otherwise only the matching name is
            // loaded or returned.
            bool bLoadAll = string.IsNullOrEmpty(LoadSpecificAssemblyName);
			foreach (string name in embeddedAssemblyNames) 
            {
                if (bLoadAll) 
                {
                    LoadSpecificAssemblyName = name;
                }
                
                if (string.Compare(name, LoadSpecificAssemblyName, true) == 0)
                {
                    // Resource names carry this prefix followed by the file name, such as
                    // BelviNor.Components.RemObjects.SDK.dll.
                    string full_resource_name = "BelviNor.Components." + name;
                    System.IO.Stream stream = entryAssembly.GetManifestResourceStream(full_resource_name);
                    
                    if (stream != null)
                    {
                        using (stream) // assure stream closes itself
                        {
                            byte[] binaryassemblymem = new byte[stream.Length];
                            stream.Read(binaryassemblymem, 0, binaryassemblymem.Length);

                            if (bLoadAll)
                            {
                                s_LoadedSafeAssemblies[name] = System.Reflection.Assembly.Load(binaryassemblymem);
                            }
                            else if (s_LoadedSafeAssemblies.ContainsKey(name)) 
                            {
                                return s_LoadedSafeAssemblies[name];
                            }
                            else
                            {
                                return s_LoadedSafeAssemblies[name] = System.Reflection.Assembly.Load(binaryassemblymem);
                            }
                        }
                    }
                }
            }

            // Also reached when the name is not in the list or its resource is missing, so the
            // runtime goes on with its normal failure.
            return null;
        }
		
		private static System.Reflection.Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args) 
        {
            // ResolveEventArgs <.. Name> = QuateNia.InteropClasses.CommMgrFileTransferClient, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null
            System.Reflection.AssemblyName name_wo_version = new System.Reflection.AssemblyName(args.Name);
			// Version, culture and key are dropped, so any requested version resolves to the
			// embedded copy.
			return LoadEmbeddedAssemblies(name_wo_version.Name + ".dll");
		}

        #endregion //Helpers
    }
}
