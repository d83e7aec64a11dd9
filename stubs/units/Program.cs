// Stand-ins of the units and services outside the tree (README, "Stand-ins"): one console program,
// each unit a small class of it on its own loopback address, running until Ctrl+C.
namespace Units
{
    internal static class Program
    {
        private static async Task Main(string[] args)
        {
            using var stop = new CancellationTokenSource();
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop.Cancel();
            };

            var running = new List<Task>();
            // One line a unit.
            running.Add(Sv2EncoderSsdp.RunAsync(args, stop.Token));
            running.Add(DecoderUnit.RunAsync(args, stop.Token));
            running.Add(GarvevikUnit.RunAsync(args, stop.Token));
            running.Add(ZenreraUnit.RunAsync(args, stop.Token));
            running.Add(UpdaterService.RunAsync(args, stop.Token));

            Console.WriteLine("Units running; press Ctrl+C to stop");
            await Task.WhenAll(running);
        }
    }
}
