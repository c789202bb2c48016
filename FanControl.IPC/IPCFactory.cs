using System;
using Grpc.Core;

namespace FanControl.IPC
{
    /// <summary>A started RPC server; Stop or Dispose shuts it down.</summary>
    public interface IServerHost : IDisposable
    {
        void Stop();
    }

    /// <summary>
    /// Clients and server of the one endpoint on this machine's loopback, served by whichever process (service or
    /// desktop program) holds the engine mutex.
    /// </summary>
    public static class IPCFactory
    {
        public const string Host = "127.0.0.1";
        public const int Port = 50677;

        /// <summary>
        /// One shared channel; its reconnection back-off stays short, since the server comes and goes as the service
        /// and the desktop program hand the endpoint over.
        /// </summary>
        private static readonly Lazy<Channel> _channel = new Lazy<Channel>(() => new Channel(Host, Port, ChannelCredentials.Insecure, new[]
        {
            new ChannelOption("grpc.initial_reconnect_backoff_ms", 100),
            new ChannelOption("grpc.min_reconnect_backoff_ms", 100),
            new ChannelOption("grpc.max_reconnect_backoff_ms", 1000)
        }));

        public static FanControlRPC.FanControlRPCClient GetFanControlClient() => new FanControlRPC.FanControlRPCClient(_channel.Value);

        public static SensorsRPC.SensorsRPCClient GetSensorsClient() => new SensorsRPC.SensorsRPCClient(_channel.Value);

        public static IServerHost StartServer(FanControlRPC.FanControlRPCBase fanControl, SensorsRPC.SensorsRPCBase? sensors = null)
        {
            var server = new Server
            {
                Services = { FanControlRPC.BindService(fanControl) },
                Ports = { new ServerPort(Host, Port, ServerCredentials.Insecure) }
            };
            if (sensors != null)
                server.Services.Add(SensorsRPC.BindService(sensors));
            server.Start();
            return new ServerHost(server);
        }

        private sealed class ServerHost : IServerHost
        {
            private readonly Server _server;

            public ServerHost(Server server) => _server = server;

            public void Stop() => _server.ShutdownAsync().Wait();

            public void Dispose() => Stop();
        }
    }
}
