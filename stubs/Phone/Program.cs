// The stand-in phone: starts the stand-in server (unless PRISANEX_SERVER names one) and the app as a phone does,
// shows each screen as text once the app's work has finished, and reads the user's touches and the device's events.
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using rentaLix;
using rentaLix.DependencyServices;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using ZXing.Net.Mobile.Forms;

namespace Phone
{
    public static class Program
    {
        public static void Main()
        {
            var session = new Session();
            Console.WriteLine(Session.Help);
            Console.Write(session.Start());
            bool echo = Console.IsInputRedirected;
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0) continue;
                if (echo) Console.WriteLine("> " + line);
                if (line == "quit") break;
                Console.Write(session.Do(line));
            }
            session.Stop();
        }
    }

    // One phone with the app on it: what Main reads from the user, a test can send too.
    public class Session
    {
        public const string Help = @"Commands (N is the number shown before a thing on the screen, or its text or name):
  tap N             touch a button, link, check box, radio button, toolbar item, list item, map or the menu
  type N TEXT       type TEXT into the entry N (what was there is replaced, and no more than it takes);
                    N may be ""its placeholder""
  scroll N          scroll the list N to its end
  refresh N         pull the list N down to refresh it
  back              the phone's back key
  picture FILE      the camera or gallery hands over the picture FILE
  cancel            close the camera or gallery without a picture
  scan CODE         show CODE to the open scanner
  gps LAT LON       the phone's position (gps off: no fix)
  offline / online  the phone's network
  close / reopen    close the app, open it again
  screen / help / quit";

        readonly MainLoop loop = new MainLoop();
        readonly Screen screen = new Screen();
        Server.StandInServer server;
        App app;

        public App App => app;

        public Session()
        {
            SynchronizationContext.SetSynchronizationContext(loop);
            Device.MainThread = loop;
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
            StartServerUnlessSet();
            DependencyService.Register<IPhoneCall, PhoneCall>();
            DependencyService.Register<ILocationPopUp, PhoneLocation>();
            // A real phone reports where it is, but this one starts with a fixed fix; 'gps LAT
            // LON' replaces it, and 'gps' without exactly two numbers clears it, as a phone with
            // no fix would.
            Geolocation.SetLocation(new Location(51.5007, -0.1246));
        }

        // Opens the app as a phone does, and returns the first screen.
        public string Start()
        {
            Run(Open);
            return screen.Render(app);
        }

        // Carries out one command, waits until the app's work has finished, and returns the screen.
        public string Do(string line)
        {
            Run(() => Execute(line.Trim()));
            return screen.Render(app);
        }

        // The server's stop runs off the phone's main thread, which is not running its queue any more.
        public void Stop() => System.Threading.Tasks.Task.Run(() => server?.Stop()).Wait();

        void Run(Action action)
        {
            loop.Post(_ => action(), null);
            loop.RunUntilIdle();
        }

        void Open()
        {
            PopupNavigation.Instance.PopAllAsync(false);
            app = new App();
            app.SendStart();
        }

        void StartServerUnlessSet()
        {
            if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("PRISANEX_SERVER"))) return;
            var port = int.TryParse(Environment.GetEnvironmentVariable("PRISANEX_SERVER_PORT"), out var p) ? p : 5080;
            server = Server.StandInServer.Start(port);
            Environment.SetEnvironmentVariable("PRISANEX_SERVER", server.BaseUrl);
        }

        void Execute(string line)
        {
            var words = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            var rest = words.Length > 1 ? words[1].Trim() : "";
            switch (words[0])
            {
                case "tap": Tap(screen.Find(rest)); break;
                case "type":
                    // The entry by number or name, or by its placeholder in quotes: type "New password" Saddle2026
                    var parts = rest.StartsWith("\"") && rest.IndexOf('"', 1) > 0
                        ? new[] { rest.Substring(1, rest.IndexOf('"', 1) - 1), rest.Substring(rest.IndexOf('"', 1) + 1).TrimStart() }
                        : rest.Split(' ', 2);
                    if (screen.Find(parts[0]) is InputView input)
                    {
                        input.Focus();
                        var text = parts.Length > 1 ? parts[1] : "";
                        input.Text = text.Substring(0, Math.Min(text.Length, input.MaxLength)); // a keyboard stops at MaxLength
                        input.Unfocus();
                    }
                    else Console.WriteLine("(that is not an entry)");
                    break;
                case "scroll": (screen.Find(rest) as ItemsView)?.SendScrolled(); break;
                case "refresh":
                    for (var e = screen.Find(rest) as Element; e != null; e = e.Parent)
                        if (e is RefreshView refresh) { refresh.SendRefresh(); break; }
                    break;
                case "back": Back(); break;
                case "picture": MediaPicker.HandOver(rest); break;
                case "cancel": MediaPicker.HandOver(null); break;
                case "scan":
                    var scanner = app.LogicalChildren.OfType<Page>().Select(p => p is NavigationPage nav ? nav.CurrentPage : p).OfType<ZXingScannerPage>().LastOrDefault();
                    if (scanner != null) scanner.Show(rest);
                    else Console.WriteLine("(no scanner is open)");
                    break;
                case "gps":
                    var position = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    Geolocation.SetLocation(position.Length == 2
                        ? new Location(double.Parse(position[0], CultureInfo.InvariantCulture), double.Parse(position[1], CultureInfo.InvariantCulture))
                        : null);
                    break;
                case "offline": Connectivity.SetNetworkAccess(NetworkAccess.None); break;
                case "online": Connectivity.SetNetworkAccess(NetworkAccess.Internet); break;
                case "close":
                    app.SendSleep();
                    app.MainPage = null;
                    Console.WriteLine("(the app is closed: 'reopen' opens it)");
                    break;
                case "reopen": Open(); break;
                case "screen": break;
                case "help": Console.WriteLine(Help); break;
                default: Console.WriteLine("(unknown command: 'help' lists them)"); break;
            }
        }

        void Tap(object target)
        {
            switch (target)
            {
                case null: Console.WriteLine("(no such number on the screen)"); return;
                case Button button: button.SendClicked(); return;
                case MenuItem item: item.SendClicked(); return;
                case CheckBox check: check.IsChecked = !check.IsChecked; return;
                case RadioButton radio: radio.IsChecked = true; return;
                case MasterDetailPage menu: menu.IsPresented = !menu.IsPresented; return;
                case InputView input: input.Focus(); return;
                // A real touch hands the map the point that was touched, but here a tap always
                // clicks the centre of the visible region, and a map that has no visible region
                // yet gets the default position.
                case Xamarin.Forms.GoogleMaps.Map map: map.SendMapClicked(map.VisibleRegion?.Center ?? default); return;
            }
            var view = (View)target;
            switch (view.Parent)
            {
                case ListView list:
                    if (list.SelectedItem != null) list.SelectedItem = null;   // a real list raises no change for a value it already has
                    list.SelectedItem = view.BindingContext;
                    break;
                case CollectionView collection when collection.SelectionMode != SelectionMode.None:
                    if (collection.SelectedItem != null) collection.SelectedItem = null;
                    collection.SelectedItem = view.BindingContext;
                    break;
            }
            foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList()) tap.SendTapped(view);
        }

        void Back()
        {
            var popups = PopupNavigation.Instance.PopupStack;
            if (popups.Count > 0)
            {
                if (!popups.Last().SendBackButtonPressed()) PopupNavigation.Instance.PopAsync();
                return;
            }
            var modal = app.LogicalChildren.OfType<Page>().LastOrDefault(p => p != app.MainPage);
            if (modal != null)
            {
                if (!modal.SendBackButtonPressed()) app.MainPage.Navigation.PopModalAsync();
                return;
            }
            // On Android, a back press that the page does not handle leaves the app; here the app
            // stays on the same screen and only a message is written.
            if (app.MainPage?.SendBackButtonPressed() != true) Console.WriteLine("(back leaves the app: 'close' closes it)");
        }
    }
}
