using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using MiniFrameS3.Components.Shared;
using Newtonsoft.Json.Linq;

namespace MiniFrameS3.Tests
{
    /// <summary>
    /// The account server stand-in (stubs/Servers) in its own process on a free loopback port,
    /// working on a temp copy of its data file, with the app's service URLs pointed at it. Start it
    /// after the TestApp (which clears the setting).
    /// </summary>
    public sealed class AccountServerProcess : IDisposable
    {
        private readonly Process process;

        private readonly string serverDir;

        public string Address { get; }

        /// <summary>A loopback address where nothing listens: the app's service calls fail at once, on this machine.</summary>
        public const string NoServer = "http://127.0.0.1:9";

        /// <summary>The agenda of the stand-in's sample GraphQL data (stubs/Servers/graphql).</summary>
        public const string AgendaV25 = "5c7e2f1a-3b4d-4e6f-8a9b-0c1d2e3f4a5b";

        public string DataFile { get; } = Path.Combine(Path.GetTempPath(), "miniframe-tests", Guid.NewGuid().ToString("N") + ".json");

        public AccountServerProcess()
        {
            // tests/MiniFrameS3.Tests/bin/<configuration>/<framework> -> stubs/Servers/bin/<configuration>/<framework>
            string output = Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory);
            this.serverDir = Path.GetFullPath(Path.Combine(output, "../../../../../stubs/Servers/bin", Path.GetFileName(Path.GetDirectoryName(output)), Path.GetFileName(output)));

            Directory.CreateDirectory(Path.GetDirectoryName(this.DataFile));
            File.Copy(Path.Combine(this.serverDir, "accounts.json"), this.DataFile);

            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            this.Address = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
            listener.Stop();

            ProcessStartInfo info = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            foreach (string arg in new[] { Path.Combine(this.serverDir, "Servers.dll"), "--urls", this.Address, "--data", this.DataFile })
                info.ArgumentList.Add(arg);
            info.Environment["Logging__LogLevel__Default"] = "Warning";

            this.process = Process.Start(info);
            this.process.BeginOutputReadLine();
            this.process.BeginErrorReadLine();

            using HttpClient client = new HttpClient();
            for (int i = 0; ; i++)
            {
                try
                {
                    client.GetStringAsync(this.Address + "/api/getbaseurl?loginname=").Wait();
                    break;
                }
                catch when (i < 100 && !this.process.HasExited)
                {
                    Thread.Sleep(100);
                }
            }

            BaseApplication.ServiceAddress = this.Address;
        }

        public void Dispose()
        {
            BaseApplication.ServiceAddress = NoServer;
            this.process.Kill(true);
            this.process.WaitForExit();
            this.process.Dispose();
            File.Delete(this.DataFile);
            if (Directory.Exists(this.GraphQLFolder))
                Directory.Delete(this.GraphQLFolder, true);
        }

        /// <summary>The GraphQL API stand-in's working folder (stubs/Servers/Program.cs: beside the data file).</summary>
        public string GraphQLFolder => Path.Combine(Path.GetDirectoryName(this.DataFile), Path.GetFileNameWithoutExtension(this.DataFile) + "-graphql");

        /// <summary>A root file of agenda V25 in the GraphQL API stand-in's working folder.</summary>
        public string RootFile(string Root) => Path.Combine(this.GraphQLFolder, AgendaV25, Root + ".json");

        /// <summary>A sample root of agenda V25 (graphql/&lt;agenda&gt;/&lt;root&gt;.json), changed by Change, as the root file of the working folder.</summary>
        public void ChangeRoot(string Root, Action<JArray> Change)
        {
            JArray items = JArray.Parse(File.ReadAllText(Path.Combine(this.serverDir, "graphql", AgendaV25, Root + ".json")));
            Change(items);
            Directory.CreateDirectory(Path.GetDirectoryName(this.RootFile(Root)));
            File.WriteAllText(this.RootFile(Root), items.ToString());
        }
    }
}
