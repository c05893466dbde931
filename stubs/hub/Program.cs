/*
 * Serves the ProSocket hub over SignalR with logging providers removed, while a background task
 * reads standard input until it closes and broadcasts each well-formed command to all clients
 * through the hub context; any other line is ignored.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace ClassroomWinAppService.Stubs.Hub
{
    /// <summary>
    /// Stand-in for the school's SignalR hub at /prosocket. It prints a line for each connection
    /// and disconnection, and sends the commands read on standard input to all clients:
    /// "restartAppWas true|false" and "anons &lt;text&gt;".
    /// </summary>
    public class ProSocket : Microsoft.AspNetCore.SignalR.Hub
    {
        public override Task OnConnectedAsync()
        {
            var request = Context.GetHttpContext().Request;
            Console.WriteLine("connected " + Context.ConnectionId + " classroom=" + request.Query["classroom"] + " token=" + request.Query["token"] + " ClientModel=" + request.Headers["ClientModel"]);
            return base.OnConnectedAsync();
        }

        public override Task OnDisconnectedAsync(Exception exception)
        {
            Console.WriteLine("disconnected " + Context.ConnectionId);
            return base.OnDisconnectedAsync(exception);
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.ClearProviders();
            builder.Services.AddSignalR();
            var app = builder.Build();
            app.MapHub<ProSocket>("/prosocket");
            var clients = app.Services.GetRequiredService<IHubContext<ProSocket>>().Clients;
            Task.Run(async () =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    var command = line.Trim().Split(' ', 2);
                    if (command[0] == "restartAppWas" && command.Length == 2 && bool.TryParse(command[1], out bool restart))
                    {
                        await clients.All.SendAsync("restartAppWas", restart);
                    }
                    else if (command[0] == "anons")
                    {
                        await clients.All.SendAsync("anons", command.Length == 2 ? command[1] : "");
                    }
                }
            });
            app.Run();
        }
    }
}
