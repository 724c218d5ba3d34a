// Stand-in for the messaging library's binary message: the library, interface and method names
// and the named values, turned into bytes for a channel and read back by name from a reply.
using System;
using System.Collections.Generic;
using System.IO;
using RemObjects.SDK.Types;

namespace RemObjects.SDK
{
    public class BinMessage : IMessage
    {
        private readonly Dictionary<string, object> fValues = new Dictionary<string, object>();
        private string fError;
        private byte[] fData;

        public string LibraryName { get; private set; }
        public string InterfaceName { get; private set; }
        public string MessageName { get; private set; }

        public void InitializeRequestMessage(IClientChannel aChannel, string aLibraryName, string aInterfaceName, string aMessageName)
        {
            Clear();
            LibraryName = aLibraryName;
            InterfaceName = aInterfaceName;
            MessageName = aMessageName;
        }

        public void WriteAnsiString(string aName, string aValue)
        {
            fValues[aName] = aValue;
        }

        public void WriteInt32(string aName, int aValue)
        {
            fValues[aName] = aValue;
        }

        public void WriteBoolean(string aName, bool aValue)
        {
            fValues[aName] = aValue;
        }

        public void Write(string aName, object aValue, Type aType, StreamingFormat aFormat)
        {
            // The type and format are ignored in this stub, and FinalizeMessage picks a tag from
            // the value's runtime type, whereas the library's BinMessage streams the value by the
            // declared type.
            fValues[aName] = aValue;
        }

        public string ReadAnsiString(string aName)
        {
            return (string)fValues[aName];
        }

        public int ReadInt32(string aName)
        {
            return (int)fValues[aName];
        }

        public bool ReadBoolean(string aName)
        {
            return (bool)fValues[aName];
        }

        public object Read(string aName, Type aType)
        {
            return fValues[aName];
        }

        public void Clear()
        {
            fValues.Clear();
            fError = null;
            fData = null;
            LibraryName = InterfaceName = MessageName = null;
        }

        /// <summary>
        /// Turns the names and values written so far into the bytes a channel sends.
        /// </summary>
        public void FinalizeMessage()
        {
            MemoryStream data = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(data);
            // An error reply carries its text where the library name stands.
            writer.Write(fError != null);
            writer.Write(fError ?? LibraryName ?? "");
            writer.Write(InterfaceName ?? "");
            writer.Write(MessageName ?? "");
            writer.Write(fValues.Count);
            foreach (KeyValuePair<string, object> pair in fValues)
            {
                writer.Write(pair.Key);
                if (pair.Value is string)
                {
                    writer.Write((byte)1);
                    writer.Write((string)pair.Value);
                }
                else if (pair.Value is int)
                {
                    writer.Write((byte)2);
                    writer.Write((int)pair.Value);
                }
                else if (pair.Value is bool)
                {
                    writer.Write((byte)3);
                    writer.Write((bool)pair.Value);
                }
                else if (pair.Value is MemoryStream)
                {
                    byte[] bytes = ((MemoryStream)pair.Value).ToArray();
                    writer.Write((byte)4);
                    writer.Write(bytes.Length);
                    writer.Write(bytes);
                }
                else
                {
                    writer.Write((byte)0);
                }
            }
            fData = data.ToArray();
        }

        /// <summary>
        /// Replaces the values with an error that the receiving side throws with this text.
        /// </summary>
        internal void WriteException(Exception aException)
        {
            Clear();
            fError = aException.Message;
        }

        internal void WriteTo(Stream aStream)
        {
            BinaryWriter writer = new BinaryWriter(aStream);
            writer.Write(fData.Length);
            writer.Write(fData);
            writer.Flush();
        }

        /// <summary>
        /// Reads one message from the stream into this one; throws with the sender's text when it
        /// carries an error.
        /// </summary>
        internal void ReadFrom(Stream aStream)
        {
            BinaryReader frame = new BinaryReader(aStream);
            int length = frame.ReadInt32();
            BinaryReader reader = new BinaryReader(new MemoryStream(frame.ReadBytes(length)));
            Clear();
            if (reader.ReadBoolean())
            {
                throw new Exception(reader.ReadString());
            }
            LibraryName = reader.ReadString();
            InterfaceName = reader.ReadString();
            MessageName = reader.ReadString();
            for (int count = reader.ReadInt32(); count > 0; count--)
            {
                string name = reader.ReadString();
                switch (reader.ReadByte())
                {
                    case 1: fValues[name] = reader.ReadString(); break;
                    case 2: fValues[name] = reader.ReadInt32(); break;
                    case 3: fValues[name] = reader.ReadBoolean(); break;
                    case 4: fValues[name] = new Binary(reader.ReadBytes(reader.ReadInt32())); break;
                    default: fValues[name] = null; break;
                }
            }
        }
    }
}
