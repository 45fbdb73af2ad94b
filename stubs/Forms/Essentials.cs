// Stand-in for the Xamarin.Essentials package, written for the PrisaNex app: only the members the app calls, plus Connectivity.SetNetworkAccess for the stand-in phone.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Xamarin.Essentials
{
    /// <summary>Key/value settings kept in preferences.json in the app's data folder (LocalApplicationData/PrisaNex).</summary>
    public static class Preferences
    {
        static readonly ValuesFile file = new ValuesFile("preferences.json");

        public static string Get(string key, string defaultValue) => file.Read(key, defaultValue);
        public static int Get(string key, int defaultValue) => file.Read(key, defaultValue);
        public static bool Get(string key, bool defaultValue) => file.Read(key, defaultValue);

        /// <summary>As on the phone, setting a string key to null removes it.</summary>
        public static void Set(string key, string value) => file.Write(key, value == null ? null : new JValue(value));
        public static void Set(string key, int value) => file.Write(key, new JValue(value));
        public static void Set(string key, bool value) => file.Write(key, new JValue(value));
    }

    /// <summary>
    /// The phone's keystore-backed storage. The stand-in encrypts nothing: it keeps the values apart from the
    /// preferences, in secure_storage.json in the app's data folder.
    /// </summary>
    public static class SecureStorage
    {
        static readonly ValuesFile file = new ValuesFile("secure_storage.json");

        /// <summary>The value, or null when none is stored.</summary>
        public static Task<string> GetAsync(string key) => Task.FromResult(file.Read<string>(key, null));

        public static Task SetAsync(string key, string value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            file.Write(key, new JValue(value));
            return Task.CompletedTask;
        }

        /// <summary>True when a value was stored under the key.</summary>
        public static bool Remove(string key) => file.Write(key, null);
    }

    /// <summary>A JSON object of values kept in a file of the app's data folder.</summary>
    class ValuesFile
    {
        readonly object gate = new object();
        readonly string fileName;
        JObject values; // loaded on first use
        string filePath;

        public ValuesFile(string fileName) => this.fileName = fileName;

        public T Read<T>(string key, T defaultValue)
        {
            lock (gate)
            {
                Load();
                if (!values.TryGetValue(key, out var token) || token.Type == JTokenType.Null)
                    return defaultValue;
                try
                {
                    return token.ToObject<T>();
                }
                catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException || e is JsonException)
                {
                    return defaultValue; // stored under another type that does not convert
                }
            }
        }

        /// <summary>Stores the value, or removes the key when it is null; true when the key was there before.</summary>
        public bool Write(string key, JToken value)
        {
            lock (gate)
            {
                Load();
                bool had = values.ContainsKey(key);
                if (value == null)
                    values.Remove(key);
                else
                    values[key] = value;
                var folder = Path.GetDirectoryName(filePath);
                if (!string.IsNullOrEmpty(folder))
                    Directory.CreateDirectory(folder);
                var temp = filePath + ".tmp";
                File.WriteAllText(temp, values.ToString(Formatting.Indented));
                File.Move(temp, filePath, overwrite: true);
                return had;
            }
        }

        void Load()
        {
            if (values != null)
                return;
            filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "PrisaNex", fileName);
            values = new JObject();
            if (!File.Exists(filePath))
                return;
            try
            {
                values = JObject.Parse(File.ReadAllText(filePath));
            }
            catch (JsonException)
            {
                // an unreadable file counts as empty; the next Set rewrites it
            }
        }
    }

    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        internal ConnectivityChangedEventArgs(NetworkAccess access) => NetworkAccess = access;

        public NetworkAccess NetworkAccess { get; }
    }

    public static class Connectivity
    {
        static readonly object gate = new object();
        /// <summary>
        /// Starts online and changes only through SetNetworkAccess, unlike Xamarin.Essentials,
        /// which reports the device's actual network state.
        /// </summary>
        static NetworkAccess current = NetworkAccess.Internet;

        public static NetworkAccess NetworkAccess
        {
            get { lock (gate) return current; }
        }

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        /// <summary>Stand-in phone hook: the phone goes offline or online; raises ConnectivityChanged when the access changes.</summary>
        public static void SetNetworkAccess(NetworkAccess access)
        {
            lock (gate)
            {
                if (current == access)
                    return;
                current = access;
            }
            ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(access));
        }
    }

    public enum AppTheme
    {
        Unspecified,
        Light,
        Dark
    }

    public static class AppInfo
    {
        /// <summary>
        /// Fixed values, where Xamarin.Essentials reads the installed app's version and build and
        /// the system's theme.
        /// </summary>
        public static string VersionString => "1.0";
        public static string BuildString => "1";
        public static AppTheme RequestedTheme => AppTheme.Light;

        /// <summary>
        /// Only writes a line to the console, where Xamarin.Essentials opens the app's page in the
        /// system settings.
        /// </summary>
        public static void ShowSettingsUI() => Console.WriteLine("[phone] opening the app's settings");
    }

    public readonly struct DeviceIdiom
    {
        readonly string name;

        internal DeviceIdiom(string name) => this.name = name;

        public override string ToString() => name ?? string.Empty;
    }

    public static class DeviceInfo
    {
        /// <summary>
        /// Fixed names for every run, where Xamarin.Essentials reports the actual device's model,
        /// name, maker, system version and idiom.
        /// </summary>
        public static string Model => "StandInPhone";
        public static string Name => "Stand-in phone";
        public static string Manufacturer => "StandIn";
        public static string VersionString => "1.0";
        public static DeviceIdiom Idiom => new DeviceIdiom("Phone");
    }

    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Disabled,
        Granted,
        Restricted
    }

    public static class Permissions
    {
        /// <summary>The stand-in phone grants every permission.</summary>
        public abstract class BasePermission
        {
            public Task<PermissionStatus> CheckStatusAsync() => Task.FromResult(PermissionStatus.Granted);
            public Task<PermissionStatus> RequestAsync() => Task.FromResult(PermissionStatus.Granted);
        }

        public class Camera : BasePermission { }
        public class LocationWhenInUse : BasePermission { }
        public class StorageRead : BasePermission { }
        public class StorageWrite : BasePermission { }
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
    }

    public static class PhoneDialer
    {
        public static void Open(string number)
        {
            if (string.IsNullOrWhiteSpace(number))
                throw new ArgumentNullException(nameof(number));
            // Only writes the number to the console, where Xamarin.Essentials opens the phone's
            // dialer with it.
            Console.WriteLine($"[phone] dialling {number}");
        }
    }

    public class SmsMessage
    {
        internal readonly string Body;
        internal readonly List<string> Recipients;

        public SmsMessage(string body, IEnumerable<string> recipients)
        {
            Body = body;
            Recipients = recipients == null ? new List<string>() : new List<string>(recipients);
        }
    }

    public static class Sms
    {
        public static Task ComposeAsync(SmsMessage message)
        {
            // Writes the message to the console instead of opening the messaging app, as
            // Xamarin.Essentials does.
            Console.WriteLine($"[phone] SMS to {string.Join(", ", message?.Recipients ?? new List<string>())}: {message?.Body}");
            return Task.CompletedTask;
        }
    }

    public class ShareTextRequest
    {
        public string Subject { get; set; }
        public string Text { get; set; }
    }

    public class ShareFile
    {
        internal readonly string FullPath;

        public ShareFile(string fullPath) => FullPath = fullPath ?? throw new ArgumentNullException(nameof(fullPath));
    }

    public class ShareFileRequest
    {
        public string Title { get; set; }
        public ShareFile File { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareTextRequest request)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));
            // Writes to the console instead of opening the system share sheet, as
            // Xamarin.Essentials does.
            Console.WriteLine($"[phone] sharing text \"{request.Subject}\": {request.Text}");
            return Task.CompletedTask;
        }

        public static Task RequestAsync(ShareFileRequest request)
        {
            if (request?.File == null)
                throw new ArgumentNullException(nameof(request));
            Console.WriteLine($"[phone] sharing file \"{request.Title}\": {request.File.FullPath}");
            return Task.CompletedTask;
        }
    }

    public enum BrowserLaunchMode
    {
        SystemPreferred,
        External
    }

    public enum BrowserTitleMode
    {
        Default,
        Show,
        Hide
    }

    public class BrowserLaunchOptions
    {
        public BrowserLaunchMode LaunchMode { get; set; }
        public BrowserTitleMode TitleMode { get; set; }
        public System.Drawing.Color PreferredToolbarColor { get; set; }
        public System.Drawing.Color PreferredControlColor { get; set; }
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri, BrowserLaunchOptions options)
        {
            // The options are ignored and the address is only written to the console, where
            // Xamarin.Essentials opens a browser.
            Console.WriteLine($"[phone] browser opens {uri}");
            return Task.CompletedTask;
        }
    }

    public static class Launcher
    {
        public static Task OpenAsync(Uri uri)
        {
            Console.WriteLine($"[phone] opening {uri}");
            return Task.CompletedTask;
        }
    }

    public class FileResult
    {
        public FileResult(string fullPath) { FullPath = fullPath; }
        public string FullPath { get; }
        public string FileName => Path.GetFileName(FullPath);
        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }

    /// <summary>The phone's camera and gallery: open while the app waits for a picture, until the phone hands one over or cancels.</summary>
    public static class MediaPicker
    {
        static TaskCompletionSource<FileResult> open;

        /// <summary>"camera" or "gallery" while the app waits for a picture, else null.</summary>
        public static string OpenFor { get; private set; }

        public static Task<FileResult> CapturePhotoAsync() => Open("camera");
        public static Task<FileResult> PickPhotoAsync() => Open("gallery");

        static Task<FileResult> Open(string source)
        {
            open = new TaskCompletionSource<FileResult>(TaskCreationOptions.RunContinuationsAsynchronously);
            OpenFor = source;
            return open.Task;
        }

        /// <summary>The phone hands over a picture file, or null when the user cancels.</summary>
        public static void HandOver(string path)
        {
            var waiting = open;
            open = null;
            OpenFor = null;
            waiting?.TrySetResult(path == null ? null : new FileResult(Path.GetFullPath(path)));
        }
    }

    public class Location
    {
        public Location(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public double Latitude { get; }
        public double Longitude { get; }
    }

    public enum GeolocationAccuracy { Default, Lowest, Low, Medium, High, Best }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout) { DesiredAccuracy = accuracy; Timeout = timeout; }
        public GeolocationAccuracy DesiredAccuracy { get; }
        public TimeSpan Timeout { get; }
    }

    /// <summary>The phone's GPS: the position that the phone is given, or none.</summary>
    public static class Geolocation
    {
        static Location current;

        /// <summary>The phone sets its position; null when it has no fix.</summary>
        public static void SetLocation(Location location) => current = location;

        /// <summary>
        /// Ignores the request's accuracy and timeout and answers at once with whatever SetLocation
        /// last stored, where Xamarin.Essentials asks the device for a position.
        /// </summary>
        public static Task<Location> GetLocationAsync(GeolocationRequest request) => Task.FromResult(current);
    }
}
