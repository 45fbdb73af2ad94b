using System;
using PrisaNex.Model;
using Xamarin.Essentials;

namespace rentaLix.ServiceConfiguration
{
    public static class Constants
    {
        /// <summary>
        /// True when the device can reach the internet.
        /// </summary>
        public static bool Internet => Connectivity.NetworkAccess == NetworkAccess.Internet;

        /// <summary>
        /// The server root with a trailing "/": the environment variable PRISANEX_SERVER, else the local server.
        /// </summary>
        public static string ImageUrl
        {
            get
            {
                string server = Environment.GetEnvironmentVariable("PRISANEX_SERVER")?.Trim();
                if (string.IsNullOrEmpty(server))
                {
                    server = "http://127.0.0.1:5080/";
                }
                return server.EndsWith("/") ? server : server + "/";
            }
        }

        public static AppNames AppName => AppNames.PrisaNex;

        public static bool ForTest => false;

        /// <summary>
        /// Record types of the possessions, as the server numbers them.
        /// </summary>
        public enum GenericToolType
        {
            Tack = 1,
            Horse = 2,
            Tool = 3,
            Pet = 4,
            Personal = 5
        }

        public enum ReportType
        {
            None = 0,
            Lost = 1,
            Stolen = 2,
            Sold = 3
        }
    }
}
