using System;
using System.IO;
using System.Threading.Tasks;
using FanControl.Domain;
using FanControl.IPC;
using FanControl.Service;
using FanControl.Tests.Domain;
using Xunit;

namespace FanControl.Tests.App
{
    /// <summary>
    /// The desktop program's own RPC server (FanControlRPCService) on the shared endpoint, asked through IPCFactory's
    /// client the way a second start of the program and the service ask it. No window and no UI thread: Mono's
    /// WindowsBase has no DispatcherOperation&lt;T&gt;, so no IApplicationContext can be built here, and only the answers
    /// that don't go to the UI thread (or end the program) are asked.
    /// </summary>
    [Collection("Service")]
    public class AppRpcServerTests : IDisposable
    {
        private static readonly string Cache = Path.Combine(Path.GetDirectoryName(typeof(ApplicationState).Assembly.Location), "Configurations", "CACHE");

        private readonly string _folder = Path.Combine(Path.GetTempPath(), "fancontrol-apprpc-" + Guid.NewGuid());
        private readonly ApplicationState _state;
        private readonly IServerHost _server;

        private static DateTime Deadline => DateTime.UtcNow.AddSeconds(5);

        public AppRpcServerTests()
        {
            File.Delete(Cache);
            Directory.CreateDirectory(_folder);
            File.WriteAllText(Path.Combine(_folder, "quiet.json"), "{ 'FanControl': {} }");
            File.WriteAllText(Path.Combine(_folder, "loud.json"), "{ 'FanControl': {} }");
            _state = new ApplicationState("userConfig.json", FanControlServiceExtension.GetSerializerSettings(), new NullLogger(), "1");
            _state.ChangeConfigFolder(_folder);
            _server = IPCFactory.StartServer(new FanControlRPCService(null, _state, null, () => throw new InvalidOperationException("no view model here")));
        }

        public void Dispose()
        {
            _server.Dispose();
            File.Delete(Cache);
            Directory.Delete(_folder, true);
        }

        [Fact]
        public async Task ProcessInfo_IsTheTray_SoASecondStartForwardsItsRequests()
        {
            var reply = await IPCFactory.GetFanControlClient().GetProcessInfoAsync(new ProcessInfoRequest(), deadline: Deadline);

            Assert.Equal(ProcessType.Tray, reply.Process);
            Assert.Equal(Environment.UserName, reply.User);
        }

        [Fact]
        public async Task LoadConfig_WithoutAPath_IsAnError()
        {
            var reply = await IPCFactory.GetFanControlClient().LoadConfigAsync(new LoadConfigRequest { Path = " " }, deadline: Deadline);

            Assert.Equal(CommandStatus.Error, reply.Status);
            Assert.Equal("userConfig.json", _state.CurrentConfigFileName);
        }

        [Fact]
        public async Task ListAvailableConfigs_NamesTheFolderItsFilesAndTheCurrentOne()
        {
            _state.LoadFromPath(Path.Combine(_folder, "quiet.json"));

            var reply = await IPCFactory.GetFanControlClient().ListAvailableConfigsAsync(new ListAvailableConfigsRequest(), deadline: Deadline);

            Assert.Equal("quiet.json", reply.CurrentConfig);
            Assert.Equal(_folder, reply.ConfigFolder);
            Assert.Contains("quiet.json", reply.Configs);
            Assert.Contains("loud.json", reply.Configs);
        }

        [Fact]
        public async Task TakeoverAskedByAnotherTray_IsRefused()
        {
            var reply = await IPCFactory.GetFanControlClient().RequestTakeoverAsync(new TakeoverRequest { Requester = ProcessType.Tray, User = "tray" }, deadline: Deadline);

            Assert.Equal(CommandStatus.Error, reply.Status);
        }
    }
}
