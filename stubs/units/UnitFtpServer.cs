// Stand-in part (README, "Stand-ins"): the anonymous FTP server of a unit stand-in (the updater
// service's, Garvevik's) on the unit's address, port 21, over a folder, with the served
// FubarDev.FtpServer; any anonymous password is taken.
using System.Net;
using FubarDev.FtpServer;
using FubarDev.FtpServer.AccountManagement.Anonymous;
using FubarDev.FtpServer.FileSystem.DotNet;
using Microsoft.Extensions.DependencyInjection;

namespace Units
{
    public sealed class UnitFtpServer : IAsyncDisposable
    {
        private readonly ServiceProvider services;

        private UnitFtpServer(ServiceProvider services)
        {
            this.services = services;
        }

        public static async Task<UnitFtpServer> StartAsync(IPAddress address, string folder)
        {
            var collection = new ServiceCollection();
            collection.Configure<DotNetFileSystemOptions>(options => options.RootPath = folder);
            collection.Configure<FtpServerOptions>(options => { options.ServerAddress = address.ToString(); options.Port = 21; });
            collection.AddFtpServer(builder => builder.UseDotNetFileSystem().EnableAnonymousAuthentication());
            collection.AddSingleton<IAnonymousPasswordValidator, NoValidation>();
            var server = new UnitFtpServer(collection.BuildServiceProvider());
            await server.services.GetRequiredService<IFtpServerHost>().StartAsync(CancellationToken.None);
            return server;
        }

        public async ValueTask DisposeAsync()
        {
            await services.GetRequiredService<IFtpServerHost>().StopAsync(CancellationToken.None);
            await services.DisposeAsync();
        }
    }
}
