// Stand-in for the MyDownloader download manager: downloads one resource in one segment on a worker thread and raises Ending.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace MyDownloader.Core
{
    public class ResourceLocation
    {
        public string URL { get; set; }
        public bool Authenticate { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
        // Assembly-qualified name of the provider type; empty: the one registered for the URL scheme.
        public string ProtocolProviderType { get; set; }
    }

    // Gives the content of a resource that a downloader fetches.
    public interface IProtocolProvider
    {
        Stream CreateStream(Downloader downloader);
    }

    public static class ProtocolProviderFactory
    {
        private static readonly Dictionary<string, Type> providers = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

        public static void RegisterProtocolHandler(string scheme, Type providerType)
        {
            lock (providers)
            {
                providers[scheme] = providerType;
            }
        }

        public static IProtocolProvider CreateProvider(string url)
        {
            Type type;
            lock (providers)
            {
                if (!providers.TryGetValue(new Uri(url).Scheme, out type))
                    throw new NotSupportedException(string.Format("No protocol provider is registered for \"{0}\".", url));
            }
            return (IProtocolProvider)Activator.CreateInstance(type);
        }

        public static IProtocolProvider CreateProvider(ResourceLocation location)
        {
            if (string.IsNullOrEmpty(location.ProtocolProviderType))
                return CreateProvider(location.URL);
            return (IProtocolProvider)Activator.CreateInstance(Type.GetType(location.ProtocolProviderType, true));
        }
    }

    public class Downloader
    {
        // Ending is raised this long after the download finished at the earliest, so that the
        // caller of Start is already waiting for it.
        private const int EndingDelayMilliseconds = 100;

        private readonly ManualResetEvent started = new ManualResetEvent(false);

        public Downloader(ResourceLocation location, string localFile)
        {
            ResourceLocation = location;
            LocalFile = localFile;
            ExtendedProperties = new Dictionary<string, object>();
        }

        public event EventHandler Ending;

        public ResourceLocation ResourceLocation { get; private set; }
        public string LocalFile { get; private set; }
        public Dictionary<string, object> ExtendedProperties { get; private set; }
        public bool IsEnded { get; private set; }

        // Returns at once; the download runs on a worker thread, which raises Ending when it is
        // over, whether it succeeded or not.
        public void Start()
        {
            var worker = new Thread(Download) { IsBackground = true };
            worker.Start();
            started.Set();
        }

        private void Download()
        {
            try
            {
                using (Stream source = ProtocolProviderFactory.CreateProvider(ResourceLocation).CreateStream(this))
                using (var target = new FileStream(LocalFile, FileMode.Create, FileAccess.Write))
                {
                    source.CopyTo(target);
                }
            }
            catch (Exception)
            {
                // A failed download leaves no complete file; the caller finds it missing or unreadable.
            }
            started.WaitOne();
            Thread.Sleep(EndingDelayMilliseconds);
            IsEnded = true;
            var ending = Ending;
            if (ending != null)
                ending(this, EventArgs.Empty);
        }
    }

    public class DownloadManager
    {
        private static readonly DownloadManager instance = new DownloadManager();
        private readonly List<Downloader> downloads = new List<Downloader>();

        public static DownloadManager Instance
        {
            get { return instance; }
        }

        // One segment is always used; mirrors are not tried.
        public Downloader Add(ResourceLocation location, ResourceLocation[] mirrors, string localFile, int segments, bool autoStart)
        {
            var downloader = new Downloader(location, localFile);
            lock (downloads)
            {
                downloads.Add(downloader);
            }
            if (autoStart)
                downloader.Start();
            return downloader;
        }

        public void ClearEnded()
        {
            lock (downloads)
            {
                downloads.RemoveAll(o => o.IsEnded);
            }
        }
    }
}
