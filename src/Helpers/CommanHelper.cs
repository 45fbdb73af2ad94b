/*
 * Static helpers shared by the pages. They switch the language (culture first, then the event),
 * check and request permissions, pick or take a photo as bytes plus a reloadable ImageSource, read
 * a rough position, and write picture bytes to the pictures or temp folder. SavePictureInAlbum
 * chains the camera path into a file write. DownloadImage reuses the one static HttpClient.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Plugin.Multilingual;
using PrisaNex.AppResource;
using PrisaNex.Model;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace rentaLix.Helpers
{
    public static class CommanHelper
    {
        static readonly HttpClient client = new HttpClient();

        public static string EmergencyNo1 { get; set; }
        public static string EmergencyNo2 { get; set; }

        /// <summary>
        /// The AppResources culture and the multilingual plugin's culture change only for a
        /// non-empty CountryCode, and an unknown code throws CultureNotFoundException before the
        /// event fires. Otherwise the event fires either way, even for a null language.
        /// </summary>
        public static void LanguageChangeHelper(LanguageModel language)
        {
            if (!string.IsNullOrEmpty(language?.CountryCode))
            {
                AppResources.Culture = CrossMultilingual.Current.CurrentCultureInfo = new CultureInfo(language.CountryCode);
            }
            AppEventsHelper.OnLanguageChange(language);
        }

        /// <summary>
        /// Requests only when the permission is not yet granted, and returns the final status, so
        /// callers compare the result against Granted.
        /// </summary>
        public static async Task<PermissionStatus> CheckAndRequestPermissionAsync<T>(T permission) where T : Permissions.BasePermission
        {
            var status = await permission.CheckStatusAsync();
            if (status != PermissionStatus.Granted)
            {
                status = await permission.RequestAsync();
            }
            return status;
        }

        public static async Task<Tuple<byte[], ImageSource>> CameraService(bool fromGallery)
        {
            var photo = fromGallery ? await MediaPicker.PickPhotoAsync() : await MediaPicker.CapturePhotoAsync();
            if (photo == null)
            {
                // Null when the user cancels picking or capturing.
                return null;
            }
            // The photo is copied into a byte array, so after these streams close the ImageSource
            // factory can still open a fresh stream over the same bytes each time the image
            // reloads.
            using (var stream = await photo.OpenReadAsync())
            using (var memory = new MemoryStream())
            {
                await stream.CopyToAsync(memory);
                var data = memory.ToArray();
                return Tuple.Create(data, ImageSource.FromStream(() => new MemoryStream(data)));
            }
        }

        public static async Task<Tuple<decimal, decimal>> GetLocationService()
        {
            try
            {
                // Uses medium accuracy with a 10-second timeout. Failures such as a denied
                // permission are caught and give null, and so does a missing location.
                var location = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(10)));
                return location == null ? null : Tuple.Create((decimal)location.Latitude, (decimal)location.Longitude);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return null;
            }
        }

        public static async Task SavePictureInAlbum(string name)
        {
            var picture = await CameraService(false);
            if (picture != null)
            {
                var album = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), "PrisaNex");
                // Creates the album folder if it is absent; an existing file with the same name is
                // overwritten.
                Directory.CreateDirectory(album);
                File.WriteAllBytes(Path.Combine(album, name + ".jpg"), picture.Item1);
            }
        }

        /// <summary>
        /// Request errors are not caught here; they surface to the caller that awaits the task.
        /// </summary>
        public static Task<byte[]> DownloadImage(Uri uri) => client.GetByteArrayAsync(uri);

        public static string SaveTempPicture(string name, byte[] data)
        {
            var path = Path.Combine(Path.GetTempPath(), name + ".jpg");
            File.WriteAllBytes(path, data);
            return path;
        }
    }
}
