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
                // A stop right after the start may cancel the loop before it runs; it ends either way.
                await Task.WhenAny(service.ExecuteTask, Task.Delay(5000));
                Assert.True(service.ExecuteTask.IsCompleted);
            }
        }
    }
}
