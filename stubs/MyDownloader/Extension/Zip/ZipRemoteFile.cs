// Stand-in for MyDownloader's remote-zip extension: reads the central directory of a zip on a server and downloads single entries by byte range.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Zip.Compression;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using MyDownloader.Core;
using MyDownloader.Extension.Protocols;

namespace MyDownloader.Extension.Zip
{
    public class ZipRemoteFile
    {
        private const int EndRecordLength = 22;
        private const int EndRecordSignature = 0x06054b50;
        private const int CentralRecordSignature = 0x02014b50;
        private const int LocalRecordSignature = 0x04034b50;

        private readonly ResourceLocation location;
        private HttpFtpProtocolProvider provider;

        public ZipRemoteFile(ResourceLocation location)
        {
            this.location = location;
        }

        // Null until Load.
        public ZipEntry[] Entries { get; private set; }

        // Reads the central directory; a server that cannot be reached throws WebException.
        public void Load()
        {
            provider = ProtocolProviderFactory.CreateProvider(location.URL) as HttpFtpProtocolProvider;
            if (provider == null)
                throw new NotSupportedException(string.Format("Remote zip files cannot be read from \"{0}\".", location.URL));
            long length = provider.GetLength(location);
            long tailStart = Math.Max(0, length - (EndRecordLength + ushort.MaxValue));
            byte[] tail = Read(tailStart, length - 1);
            int end = tail.Length - EndRecordLength;
            while (end >= 0 && BitConverter.ToInt32(tail, end) != EndRecordSignature)
                end--;
            if (end < 0)
                throw new ZipException("The remote file is not a zip archive.");
            int count = BitConverter.ToUInt16(tail, end + 10);
            long directorySize = BitConverter.ToUInt32(tail, end + 12);
            long directoryOffset = BitConverter.ToUInt32(tail, end + 16);
            byte[] directory = directoryOffset >= tailStart
                ? tail.Skip((int)(directoryOffset - tailStart)).Take((int)directorySize).ToArray()
                : Read(directoryOffset, directoryOffset + directorySize - 1);

            var entries = new List<ZipEntry>(count);
            for (int pos = 0; entries.Count < count; )
            {
                if (BitConverter.ToInt32(directory, pos) != CentralRecordSignature)
                    throw new ZipException("The central directory of the remote zip is damaged.");
                int nameLength = BitConverter.ToUInt16(directory, pos + 28);
                var entry = new ZipEntry(Encoding.UTF8.GetString(directory, pos + 46, nameLength))
                {
                    Flags = BitConverter.ToUInt16(directory, pos + 8),
                    CompressionMethod = (CompressionMethod)BitConverter.ToUInt16(directory, pos + 10),
                    DosTime = BitConverter.ToUInt32(directory, pos + 12),
                    Crc = BitConverter.ToUInt32(directory, pos + 16),
                    CompressedSize = BitConverter.ToUInt32(directory, pos + 20),
                    Size = BitConverter.ToUInt32(directory, pos + 24),
                    Offset = BitConverter.ToUInt32(directory, pos + 42)
                };
                entries.Add(entry);
                pos += 46 + nameLength + BitConverter.ToUInt16(directory, pos + 30) + BitConverter.ToUInt16(directory, pos + 32);
            }
            Entries = entries.ToArray();
        }

        // The uncompressed content of one entry.
        public Stream OpenEntry(string entryName)
        {
            ZipEntry entry = Entries == null ? null : Entries.FirstOrDefault(o => o.Name == entryName);
            if (entry == null)
                throw new FileNotFoundException(string.Format("The remote zip has no entry \"{0}\".", entryName), entryName);
            byte[] header = Read(entry.Offset, entry.Offset + 29);
            if (BitConverter.ToInt32(header, 0) != LocalRecordSignature)
                throw new ZipException(string.Format("The local header of \"{0}\" is damaged.", entryName));
            long dataStart = entry.Offset + 30 + BitConverter.ToUInt16(header, 26) + BitConverter.ToUInt16(header, 28);
            var data = new MemoryStream(entry.CompressedSize > 0 ? Read(dataStart, dataStart + entry.CompressedSize - 1) : new byte[0]);
            switch (entry.CompressionMethod)
            {
                case CompressionMethod.Stored:
                    return data;
                case CompressionMethod.Deflated:
                    return new InflaterInputStream(data, new Inflater(true));
                default:
                    throw new NotSupportedException(string.Format("Compression method {0} of \"{1}\" is not supported.", entry.CompressionMethod, entryName));
            }
        }

        private byte[] Read(long from, long to)
        {
            using (var stream = (MemoryStream)provider.CreateStream(location, from, to))
            {
                return stream.ToArray();
            }
        }
    }

    // Downloads one entry of a loaded ZipRemoteFile; both are set on the downloader.
    public class ZipProtocolProvider : IProtocolProvider
    {
        private const string EntryNameProperty = "ZipEntryName";
        private const string RemoteFileProperty = "ZipRemoteFile";

        public static void SetZipEntryNameProperty(Downloader downloader, string entryName)
        {
            downloader.ExtendedProperties[EntryNameProperty] = entryName;
        }

        public static void SetZipRemoteFileProperty(Downloader downloader, ZipRemoteFile zipRemoteFile)
        {
            downloader.ExtendedProperties[RemoteFileProperty] = zipRemoteFile;
        }

        public Stream CreateStream(Downloader downloader)
        {
            var file = (ZipRemoteFile)downloader.ExtendedProperties[RemoteFileProperty];
            return file.OpenEntry((string)downloader.ExtendedProperties[EntryNameProperty]);
        }
    }
}
