// Replacement for the embedded FTP server component: hands the work on to the FubarDev.FtpServer package.
using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using FubarDev.FtpServer;
using FubarDev.FtpServer.AccountManagement;
using FubarDev.FtpServer.FileSystem.DotNet;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Assemblies.Ftp
{
    public static class FtpServerHelper
    {
        // Serves rootDir on the given port of this machine to the given users (login -> password).
        public static FtpServer InitializeFTPServer(int port, Dictionary<string, string> users, string rootDir, Action<int, string> log)
        {
            var services = new ServiceCollection();
            services.Configure<DotNetFileSystemOptions>(o => o.RootPath = rootDir);
            services.Configure<FtpServerOptions>(o => o.Port = port);
            services.AddSingleton(new UserList(users));
            services.AddSingleton(new FtpLog(log));
            services.AddSingleton(typeof(ILogger<>), typeof(FtpLogger<>));
            services.AddFtpServer(b =>
            {
                b.UseDotNetFileSystem();
                b.UseSingleRoot(o => { });
                b.Services.AddSingleton<IMembershipProvider, UserList>(p => p.GetRequiredService<UserList>());
            });
            var provider = services.BuildServiceProvider();
            var host = provider.GetRequiredService<IFtpServerHost>();
            host.StartAsync(CancellationToken.None).Wait();
            foreach (var user in users.Keys)
            {
                UserData.Get().SetUserStartingDirectory(user, rootDir);
            }
            return new FtpServer(provider, host, port);
        }
    }

    public class FtpServer
    {
        private readonly ServiceProvider provider;
        private readonly IFtpServerHost host;

        internal FtpServer(ServiceProvider provider, IFtpServerHost host, int port)
        {
            this.provider = provider;
            this.host = host;
            Port = port;
        }

        public int Port { get; private set; }

        public void Stop()
        {
            host.StopAsync(CancellationToken.None).Wait();
            provider.Dispose();
        }
    }

    public class UserData
    {
        private static readonly UserData instance = new UserData();
        private readonly Dictionary<string, string> directories = new Dictionary<string, string>();

        public static UserData Get()
        {
            return instance;
        }

        public string GetUserStartingDirectory(string user)
        {
            lock (directories)
            {
                string dir;
                return directories.TryGetValue(user, out dir) ? dir : null;
            }
        }

        internal void SetUserStartingDirectory(string user, string dir)
        {
            lock (directories)
            {
                directories[user] = dir;
            }
        }
    }

    internal class UserList : IMembershipProvider
    {
        private readonly Dictionary<string, string> users;

        public UserList(Dictionary<string, string> users)
        {
            this.users = new Dictionary<string, string>(users);
        }

        public Task<MemberValidationResult> ValidateUserAsync(string username, string password)
        {
            string expected;
            if (username != null && users.TryGetValue(username, out expected) && expected == password)
            {
                var identity = new ClaimsIdentity(new[] { new Claim(ClaimsIdentity.DefaultNameClaimType, username) }, "password");
                return Task.FromResult(new MemberValidationResult(MemberValidationStatus.AuthenticatedUser, new ClaimsPrincipal(identity)));
            }
            return Task.FromResult(new MemberValidationResult(MemberValidationStatus.InvalidLogin));
        }
    }

    internal class FtpLog
    {
        public FtpLog(Action<int, string> write)
        {
            Write = write;
        }

        public Action<int, string> Write { get; private set; }
    }

    // The server's messages from information level up go to the caller's log action (level, text).
    internal class FtpLogger<T> : ILogger<T>
    {
        private readonly FtpLog log;

        public FtpLogger(FtpLog log)
        {
            this.log = log;
        }

        public IDisposable BeginScope<TState>(TState state)
        {
            return null;
        }

        public bool IsEnabled(LogLevel logLevel)
        {
            return logLevel >= LogLevel.Information && log.Write != null;
        }

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            if (IsEnabled(logLevel))
            {
                log.Write((int)logLevel, formatter(state, exception));
            }
        }
    }
}
