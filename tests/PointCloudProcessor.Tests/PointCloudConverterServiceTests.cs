using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Xunit;

namespace PointCloudProcessor.Tests
{
    public class PointCloudConverterServiceTests
    {
        [Fact]
        public async Task StoppingTheHostEndsTheServiceWaitingForWork()
        {
            // Registered as App registers them.
            using (var host = Host.CreateDefaultBuilder()
                .ConfigureServices(services =>
                {
                    services.AddHostedService<PointCloudConverterService>();
                    services.AddSingleton<TaskQueue>();
                    services.AddSingleton<GlobalConfig>();
                })
                .Build())
            {
                await host.StartAsync();
                var service = host.Services.GetServices<IHostedService>().OfType<PointCloudConverterService>().Single();

                await host.StopAsync();
                // Throws a TimeoutException while the processing loop still waits for work.
                await service.ExecuteTask.WaitAsync(TimeSpan.FromSeconds(5));
            }
        }
    }
}
