// Stand-in for the platform part of MAUI Essentials, which has no code on plain net10.0: the
// preferences, the file system, the display and the network state of the device. Install plugs
// them into Essentials' own Preferences, FileSystem, DeviceDisplay and Connectivity classes.
using System.Collections.Concurrent;
using System.Globalization;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text.Json;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;

namespace MauiHost
{
    public static class DeviceServices
    {
        /// <summary>
        /// Plugs the stand-ins into MAUI Essentials. The app data live in AppDataDirectory; the app
        /// package files are read from PackageDirectory (by default the app's Resources/Raw,
        /// copied beside the program).
        /// </summary>
        public static void Install(string AppDataDirectory, string PackageDirectory = null)
        {
            Directory.CreateDirectory(AppDataDirectory);
            PackageDirectory ??= Path.Combine(AppContext.BaseDirectory, "Resources", "Raw");

            SetCurrent(typeof(Preferences), "SetDefault", new FilePreferences(Path.Combine(AppDataDirectory, "preferences.json")));
            SetCurrent(typeof(FileSystem), "SetCurrent", new LocalFileSystem(AppDataDirectory, PackageDirectory));
            SetCurrent(typeof(DeviceDisplay), "SetCurrent", new ScreenDisplay());
            SetCurrent(typeof(Connectivity), "SetCurrent", new MachineConnectivity());
        }

        private static void SetCurrent(Type Owner, string MethodName, object Implementation)
        {
            Owner.GetMethod(MethodName, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
                .Invoke(null, new[] { Implementation });
        }
    }

    /// <summary>Preferences kept in one JSON file, values stored as invariant text.</summary>
    public class FilePreferences : IPreferences
    {
        private readonly string fileName;
        private readonly object sync = new();

        public FilePreferences(string FileName)
        {
            this.fileName = FileName;
        }

        public bool ContainsKey(string key, string sharedName = null) => this.Load().ContainsKey(Key(key, sharedName));

        public void Remove(string key, string sharedName = null) => this.Change(values => values.Remove(Key(key, sharedName)));

        public void Clear(string sharedName = null) => this.Change(values =>
        {
            string prefix = Key(string.Empty, sharedName);
            foreach (string key in values.Keys.Where(k => k.StartsWith(prefix)).ToList())
                values.Remove(key);
        });

        public void Set<T>(string key, T value, string sharedName = null) => this.Change(values =>
        {
            if (value == null)
                values.Remove(Key(key, sharedName));
            else
                values[Key(key, sharedName)] = Convert.ToString(value is DateTime date ? date.ToBinary() : value, CultureInfo.InvariantCulture);
        });

        public T Get<T>(string key, T defaultValue, string sharedName = null)
        {
            if (!this.Load().TryGetValue(Key(key, sharedName), out string text))
                return defaultValue;

            if (typeof(T) == typeof(DateTime))
                return (T)(object)DateTime.FromBinary(long.Parse(text, CultureInfo.InvariantCulture));

            return (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
        }

        private static string Key(string key, string sharedName) => string.IsNullOrEmpty(sharedName) ? key : sharedName + "/" + key;

        private Dictionary<string, string> Load()
        {
            lock (this.sync)
            {
                if (!File.Exists(this.fileName))
                    return new Dictionary<string, string>();

                return JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(this.fileName));
            }
        }

        private void Change(Action<Dictionary<string, string>> Change)
        {
            lock (this.sync)
            {
                Dictionary<string, string> values = this.Load();
                Change(values);
                File.WriteAllText(this.fileName, JsonSerializer.Serialize(values));
            }
        }
    }

    /// <summary>The app's data folder, and its package files read from a folder.</summary>
    public class LocalFileSystem : IFileSystem
    {
        private readonly string packageDirectory;

        public LocalFileSystem(string AppDataDirectory, string PackageDirectory)
        {
            this.AppDataDirectory = AppDataDirectory;
            this.CacheDirectory = Path.Combine(AppDataDirectory, "cache");
            this.packageDirectory = PackageDirectory;
        }

        public string CacheDirectory { get; }

        public string AppDataDirectory { get; }

        public Task<Stream> OpenAppPackageFileAsync(string filename) =>
            Task.FromResult<Stream>(File.OpenRead(Path.Combine(this.packageDirectory, filename)));

        public Task<bool> AppPackageFileExistsAsync(string filename) =>
            Task.FromResult(File.Exists(Path.Combine(this.packageDirectory, filename)));
    }

    /// <summary>A display that keeps its KeepScreenOn value.</summary>
    public class ScreenDisplay : IDeviceDisplay
    {
        public bool KeepScreenOn { get; set; }

        /// <summary>
        /// Here MainDisplayInfo is always the default DisplayInfo and MainDisplayInfoChanged never
        /// fires. MAUI reports the real screen and raises that event when it changes.
        /// </summary>
        public DisplayInfo MainDisplayInfo { get; }

        public event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged { add { } remove { } }
    }

    /// <summary>The network state read from this machine's interfaces.</summary>
    public class MachineConnectivity : IConnectivity
    {
        private static IEnumerable<NetworkInterface> Active() => NetworkInterface.GetAllNetworkInterfaces()
            .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);

        public IEnumerable<ConnectionProfile> ConnectionProfiles => Active()
            .Select(n => n.NetworkInterfaceType switch
            {
                NetworkInterfaceType.Wireless80211 => ConnectionProfile.WiFi,
                NetworkInterfaceType.Ethernet => ConnectionProfile.Ethernet,
                NetworkInterfaceType.Wwanpp or NetworkInterfaceType.Wwanpp2 => ConnectionProfile.Cellular,
                _ => ConnectionProfile.Unknown
            })
            .Distinct()
            .ToList();

        /// <summary>
        /// Any non-loopback interface that is up counts as Internet access here, and
        /// ConnectivityChanged never fires. MAUI raises that event when the network changes.
        /// </summary>
        public NetworkAccess NetworkAccess => Active().Any() ? NetworkAccess.Internet : NetworkAccess.None;

        public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged { add { } remove { } }
    }
}
