// Stand-in for MyDownloader's HTTP/FTP protocol extension: reads whole resources or byte ranges through WebRequest.
using System;
using System.IO;
using System.Net;
using MyDownloader.Core;

namespace MyDownloader.Extension.Protocols
{
    public class HttpFtpProtocolExtension
    {
        // Registers the provider for the http, https and ftp schemes.
        public HttpFtpProtocolExtension()
        {
            foreach (string scheme in new[] { Uri.UriSchemeHttp, Uri.UriSchemeHttps, Uri.UriSchemeFtp })
            {
                ProtocolProviderFactory.RegisterProtocolHandler(scheme, typeof(HttpFtpProtocolProvider));
            }
        }
    }

    public class HttpFtpProtocolProvider : IProtocolProvider
    {
        public Stream CreateStream(Downloader downloader)
        {
            return CreateStream(downloader.ResourceLocation, 0, -1);
        }

        public long GetLength(ResourceLocation location)
        {
            WebRequest request = CreateRequest(location);
            request.Method = request is FtpWebRequest ? WebRequestMethods.Ftp.GetFileSize : "HEAD";
            using (WebResponse response = request.GetResponse())
            {
                return response.ContentLength;
            }
        }

        // The bytes from..to (to < 0: up to the end) of the resource, read into memory.
        public Stream CreateStream(ResourceLocation location, long from, long to)
        {
            WebRequest request = CreateRequest(location);
            var http = request as HttpWebRequest;
            var ftp = request as FtpWebRequest;
            if (http != null && (from > 0 || to >= 0))
            {
                if (to >= 0)
                    http.AddRange(from, to);
                else
                    http.AddRange(from);
            }
            if (ftp != null)
            {
                ftp.Method = WebRequestMethods.Ftp.DownloadFile;
                ftp.ContentOffset = from;
            }
            using (WebResponse response = request.GetResponse())
            using (Stream source = response.GetResponseStream())
            {
                // A server that ignores the range sends the whole resource.
                bool whole = http != null && ((HttpWebResponse)response).StatusCode != HttpStatusCode.PartialContent;
                long skip = whole ? from : 0;
                long count = to >= 0 ? to - from + 1 : long.MaxValue;
                // The range is held whole in memory before it is returned, whereas MyDownloader's
                // provider hands back the response stream, which is read as the data arrives.
                var result = new MemoryStream();
                var buffer = new byte[8192];
                int read;
                while (count > 0 && (read = source.Read(buffer, 0, buffer.Length)) > 0)
                {
                    int offset = (int)Math.Min(skip, read);
                    skip -= offset;
                    int take = (int)Math.Min(read - offset, count);
                    result.Write(buffer, offset, take);
                    count -= take;
                }
                result.Position = 0;
                return result;
            }
        }

        private static WebRequest CreateRequest(ResourceLocation location)
        {
            WebRequest request = WebRequest.Create(location.URL);
            if (location.Authenticate)
                request.Credentials = new NetworkCredential(location.Login, location.Password);
            return request;
        }
    }
}
