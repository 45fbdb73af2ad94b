// Stand-in for the PrisaNex backend: the addresses outside the API (pictures, user guide, vehicle report export).
using System.Net;

namespace Server
{
    static class Pages
    {
        public static void Map(WebApplication app, Store store)
        {
            // {ImageUrl}dornetor/common/RenderImageFromGuid?id=<kind>_<key>&v=<anything>
            app.MapGet("/dornetor/common/RenderImageFromGuid", (string id) =>
            {
                var cut = id?.IndexOf('_') ?? -1;
                (string Kind, byte[] Data) picture = default;
                bool found;
                lock (store) found = cut > 0 && store.Pictures.TryGetValue(id.Substring(cut + 1), out picture) && picture.Kind == id.Substring(0, cut);
                return found ? Results.Bytes(picture.Data, ContentType(picture.Data)) : Results.NotFound();
            });

            // {ImageUrl}dornetor/Home/userguideapp?Roleid=44&LanguageID=..&IsInDarkMode=..&v=..
            app.MapGet("/dornetor/Home/userguideapp", (HttpRequest q) =>
            {
                bool welsh, dark = string.Equals(q.Query["IsInDarkMode"], "true", StringComparison.OrdinalIgnoreCase);
                lock (store) welsh = store.Seed.Languages.FirstOrDefault(l => l.Id.ToString() == q.Query["LanguageID"])?.Code == "cy";
                var (title, text) = welsh
                    ? ("Canllaw defnyddiwr PrisaNex", "Cofrestrwch eich eiddo gyda lluniau, rhowch wybod os ydynt ar goll neu wedi'u dwyn, ac anfonwch neges at y tîm cymorth.")
                    : ("PrisaNex user guide", "Register your possessions with pictures, report them lost or stolen, and send a message to support.");
                var colours = dark ? "background:#000;color:#fff" : "background:#fff;color:#000";
                return Results.Content($"<html><body style=\"{colours}\"><h1>{title}</h1><p>{WebUtility.HtmlEncode(text)}</p></body></html>", "text/html; charset=utf-8");
            });

            // {ImageUrl}dornetor/home/SuspeciousVehicleExport?mailid=<id>
            app.MapGet("/dornetor/home/SuspeciousVehicleExport", (int mailid) =>
            {
                string export;
                lock (store) export = MessagesApi.Export(store, mailid);
                return export == null ? Results.NotFound("There is no suspicious vehicle report with this number.") : Results.Text(export, "text/plain; charset=utf-8");
            });
        }

        static string ContentType(byte[] data) => data switch
        {
            [0xFF, 0xD8, ..] => "image/jpeg",
            [0x89, 0x50, 0x4E, 0x47, ..] => "image/png",
            [0x47, 0x49, 0x46, ..] => "image/gif",
            _ => "application/octet-stream",
        };
    }
}
