// Stand-in for the PrisaNex backend: messages, support, emergency alert (what3words stand-in), plate reader and vehicle reports.
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Server
{
    static class MessagesApi
    {
        public static void Map(Api api)
        {
            api.Session("MessageCount", r => r.NotYours("userId")
                ?? Reply.Ok(r.Store.Messages.Count(m => m.ToId == r.User.Id && !m.DeletedByRecipient && !m.IsRead).ToString(CultureInfo.InvariantCulture)));
            api.Session("GetMessages", GetMessages);
            api.Session("ReadMessage", ReadMessage);
            api.Session("DeleteMessage", DeleteMessage);
            api.Session("SupportMessage", SupportMessage);
            api.Session("EmergencyAlert", EmergencyAlert);
            api.Session("GetNumberPlate", NumberPlate);
            api.Session("SaveDodgyVichal", SuspiciousVehicle);
            api.Session("GetDVLADetails", Dvla);   // the app's NumberPlatePopup asks it with {"plate"}
        }

        // ---- messages: inbox (messageId 0) and sent box (messageId 1), newest first

        static bool Sees(Message m, User u) => m.ToId == u.Id && !m.DeletedByRecipient || m.FromId == u.Id && !m.DeletedBySender;

        static object Out(Req r, Message m) => new
        {
            MailID = m.MailID, TypeID = m.TypeID, Title = m.Title, Body = m.Body,
            strSendDate = m.SendDate.ToString("dd-MMM-yyyy HH:mm", CultureInfo.InvariantCulture), IsRead = m.IsRead,
            From = r.Store.PartyName(m.FromId), DisplaySendBy = r.Store.PartyName(m.FromId), DisplaySendTo = r.Store.PartyName(m.ToId),
            ContactNo = m.ContactNo, Latitude = m.Lat, Longitude = m.Lon,
            ImagePath = m.PictureKeys.Where(r.Store.Pictures.ContainsKey).Select(k => Store.PictureUrl(r.Root, k, r.Store.Pictures[k].Kind)).ToList(),
        };

        static Reply GetMessages(Req r)
        {
            if (r.NotYours("userId") is Reply bad) return bad;
            var u = r.User;
            if (r.Int("mailId") is int mailId and not 0)
            {
                var one = r.Store.Messages.FirstOrDefault(m => m.MailID == mailId && Sees(m, u));
                return one == null ? Reply.Fail("There is no such message.") : Reply.Ok(new[] { Out(r, one) });
            }
            int box = r.Int("messageId");
            if (box is not (0 or 1)) return Reply.Fail("Unknown message box.");
            int size = Math.Clamp(r.Int("pageSize", 20), 1, 100), page = Math.Max(0, r.Int("pageIndex"));
            var list = r.Store.Messages.Where(m => box == 0 ? m.ToId == u.Id && !m.DeletedByRecipient : m.FromId == u.Id && !m.DeletedBySender);
            return Reply.Ok(list.OrderByDescending(m => m.MailID).Skip(page * size).Take(size).Select(m => Out(r, m)).ToList());
        }

        static Reply ReadMessage(Req r)
        {
            var m = r.Store.Messages.FirstOrDefault(x => x.MailID == r.Int("messageId") && x.ToId == r.User.Id && !x.DeletedByRecipient);
            if (m == null) return Reply.Fail("There is no such message in your inbox.");
            m.IsRead = true;
            return Reply.Ok(true);
        }

        static Reply DeleteMessage(Req r)
        {
            var u = r.User;
            var m = r.Store.Messages.FirstOrDefault(x => x.MailID == r.Int("messageId") && Sees(x, u));
            if (m == null) return Reply.Fail("There is no such message.");
            if (m.ToId == u.Id) m.DeletedByRecipient = true;
            if (m.FromId == u.Id) m.DeletedBySender = true;
            return Reply.Ok(true);
        }

        static Reply SupportMessage(Req r)
        {
            if (r.NotYours("CreatedBy") is Reply bad) return bad;
            var s = r.Store;
            var subject = r.Int("Subject") switch { 3 => "Feedback", 4 => "Issue", _ => null };
            if (subject == null) return Reply.Fail("Please select a subject.");
            var text = r.Str("Description")?.Trim();
            if (string.IsNullOrEmpty(text)) return Reply.Fail("Please enter a description.");
            if (text.Length > 300) return Reply.Fail("The description is longer than 300 characters.");
            var m = s.Post(r.User.Id, Store.Support, 2, subject, text);
            if (r.Bytes("BugPicture") is { Length: > 0 } picture) m.PictureKeys.Add(s.NewPicture(picture, "messageimage").Key);
            s.Mail(s.Seed.App.SupportEmail, $"{subject} from {r.User.UserName}", $"{text} (device: {r.Str("DeviceType") ?? "unknown"})");
            return Reply.Ok(true);
        }

        // ---- emergency alert: place, what3words stand-in address and position text

        static Reply EmergencyAlert(Req r)
        {
            decimal? lat = r.Dec("latitude"), lon = r.Dec("longitude");
            if (lat is null or < -90 or > 90 || lon is null or < -180 or > 180) return Reply.Fail("Your location could not be read. Please turn on location.");
            r.Store.Alerts.Add((r.User.Id, lat.Value, lon.Value, DateTime.Now));
            return Reply.Ok(new { GPSLocation = $"{Dms(lat.Value)} {Dms(lon.Value)}", W3Word = ThreeWords(lat.Value, lon.Value), Location = Place(r.Store, lat.Value, lon.Value) });
        }

        /// <summary>51.5033 -> "51.30.12" (degrees.minutes.seconds, without the sign).</summary>
        static string Dms(decimal value)
        {
            var seconds = (int)Math.Round(Math.Abs(value) * 3600);
            return $"{seconds / 3600}.{seconds / 60 % 60:00}.{seconds % 60:00}";
        }

        static readonly string[] Words =
        {
            "apple", "badge", "cabin", "daisy", "eagle", "fable", "grape", "hazel", "igloo", "jolly", "kettle", "lemon", "maple", "noble", "otter", "pearl",
            "quill", "raven", "saddle", "tulip", "umber", "velvet", "willow", "yonder", "zebra", "amber", "brook", "cider", "dune", "ember", "fern", "glade",
            "harbour", "ivory", "juniper", "kestrel", "lantern", "meadow", "nettle", "orchard", "pony", "quarry", "ridge", "stable", "thistle", "upland", "valley", "wren",
        };

        /// <summary>The what3words stand-in: three words for each square of about 3 m.</summary>
        static string ThreeWords(decimal lat, decimal lon)
        {
            // Real what3words squares are about 3 m by 3 m everywhere, but these are 0.00003
            // degrees on each side, so they grow narrower from east to west the further they lie
            // from the equator.
            long row = (long)Math.Floor((lat + 90) / 0.00003m), col = (long)Math.Floor((lon + 180) / 0.00003m);
            ulong h = unchecked((ulong)(row * 12_000_017 + col) * 0x9E3779B97F4A7C15UL);
            ulong n = (ulong)Words.Length;
            // Real what3words gives each square its own three words, but here each word comes from
            // separate bits of one hash, so a word can repeat within an address and different
            // squares can share an address.
            return $"{Words[(int)(h % n)]}.{Words[(int)((h >> 21) % n)]}.{Words[(int)((h >> 42) % n)]}";
        }

        static string Place(Store s, decimal lat, decimal lon)
        {
            double Km(Place p)
            {
                double rad = Math.PI / 180, dLat = (double)(p.Lat - lat) * rad, dLon = (double)(p.Lon - lon) * rad;
                double a = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos((double)lat * rad) * Math.Cos((double)p.Lat * rad) * Math.Pow(Math.Sin(dLon / 2), 2);
                return 6371 * 2 * Math.Asin(Math.Sqrt(a));
            }
            var near = s.Seed.Places.OrderBy(Km).FirstOrDefault();
            return near != null && Km(near) <= 40
                ? string.Create(CultureInfo.InvariantCulture, $"Near {near.Name} ({Km(near):0.0} km)")
                : string.Create(CultureInfo.InvariantCulture, $"Open country at {lat:0.0000}, {lon:0.0000}");
        }

        // ---- plate reader stand-in and suspicious-vehicle reports

        static readonly Regex[] Plates =
        {
            new(@"(?<![A-Z0-9])([A-Z]{2}[0-9]{2}) ?([A-Z]{3})(?![A-Z0-9])"),   // AB12 CDE
            new(@"(?<![A-Z0-9])([A-Z][0-9]{1,3}) ([A-Z]{3})(?![A-Z0-9])"),      // A123 BCD (older plates need the space,
            new(@"(?<![A-Z0-9])([A-Z]{3}) ([0-9]{1,3}[A-Z])(?![A-Z0-9])"),      // ABC 123D  or picture bytes match by chance)
        };

        /// <summary>Reads a plate written as text in the picture's bytes, e.g. "AB12 CDE".</summary>
        static Reply NumberPlate(Req r)
        {
            if (r.NotYours("CreatedBy") is Reply bad) return bad;
            var upload = r.Str("upload")?.Trim() ?? "";
            byte[] bytes = null;
            // A real plate reader looks at the image, but this one searches text: when the upload
            // has no whitespace and decodes as base64, it reads the bytes as Latin-1; otherwise it
            // searches the upload itself. For example, "AB12CDE" (7 characters, not valid base64)
            // is searched as it stands and matches the first pattern, giving "AB12 CDE".
            if (!upload.Any(char.IsWhiteSpace))
                try { bytes = Convert.FromBase64String(upload); } catch (FormatException) { }
            var text = bytes != null ? Encoding.Latin1.GetString(bytes) : upload;
            foreach (var plate in Plates)
                if (plate.Match(text) is { Success: true } m) return Reply.Ok($"{m.Groups[1].Value} {m.Groups[2].Value}");
            return Reply.Fail("Unable to identify registration number");
        }

        static string PlateKey(string plate) => new string((plate ?? "").Where(char.IsLetterOrDigit).ToArray()).ToUpperInvariant();

        /// <summary>Files the report as a "Suspicious vehicle" message to the user, with the vehicle's record when the table knows the plate.</summary>
        static Reply SuspiciousVehicle(Req r)
        {
            if (r.NotYours("CreatedBy", "UserID") is Reply bad) return bad;
            var s = r.Store;
            var key = PlateKey(r.Str("RegistrationNumber"));
            if (key.Length is < 2 or > 8) return Reply.Fail("Please enter the registration number.");
            decimal? lat = r.Dec("Latitude"), lon = r.Dec("Longitude");
            if (lat == null || lon == null) return Reply.Fail("Your location is needed to report a vehicle.");
            var known = s.Seed.Vehicles.FirstOrDefault(v => PlateKey(v.Plate) == key);
            bool checkedByApp = r.Bool("IsDVLAChecked");
            var (make, model, colour, mot, tax, sorn) = checkedByApp
                ? (r.Str("Make"), r.Str("Model"), r.Str("Color"), r.Str("MOT"), r.Str("TAX"), r.Str("SORN"))
                : (known?.Make, known?.Model, known?.Colour, known?.MOT, known?.TAX, known?.SORN);
            var plate = r.Str("RegistrationNumber").Trim().ToUpperInvariant();
            var vehicle = make == null ? "No vehicle record found." : $"{make} {model}, {colour} (MOT {mot ?? "-"}, TAX {tax ?? "-"}, SORN {sorn ?? "-"}).";
            var place = Place(s, lat.Value, lon.Value);
            var notes = r.Str("Notes")?.Trim();
            var m = s.Post(Store.Support, r.User.Id, 3, "Suspicious vehicle",
                $"Registration {plate}. {vehicle} Notes: {(string.IsNullOrEmpty(notes) ? "none" : notes)}. Reported {place}.");
            (m.Lat, m.Lon) = (lat, lon);
            if (r.Bytes("Vehicleimage") is { Length: > 0 } picture) m.PictureKeys.Add(s.NewPicture(picture, "vehicleimage").Key);
            m.Export = string.Join("\n", "PrisaNex suspicious vehicle report", $"Report: {m.MailID}",
                $"Date: {m.SendDate.ToString("dd-MMM-yyyy HH:mm", CultureInfo.InvariantCulture)}", $"Registration: {plate}",
                $"Plate read from the photo: {(r.Bool("IsManualIdentify") ? "no, typed by the user" : "yes")}",
                $"Make: {make ?? "-"}", $"Model: {model ?? "-"}", $"Colour: {colour ?? "-"}", $"MOT: {mot ?? "-"}", $"TAX: {tax ?? "-"}", $"SORN: {sorn ?? "-"}",
                string.Create(CultureInfo.InvariantCulture, $"Position: {lat}, {lon} ({place})"), $"Notes: {notes ?? ""}",
                $"Reported by: {r.User.FullName} ({r.User.UserName})") + "\n";
            return Reply.Ok(true);
        }

        /// <summary>The DVLA check stand-in: the vehicle of the seed table, or an empty record (the app shows "No DVLA record found").</summary>
        static Reply Dvla(Req r)
        {
            var key = PlateKey(r.Str("plate"));
            if (key.Length is < 2 or > 8) return Reply.Fail("Please enter the registration number.");
            var v = r.Store.Seed.Vehicles.FirstOrDefault(x => PlateKey(x.Plate) == key);
            if (v == null) return Reply.Ok(new { ShowCallButton = false });
            static string Colour(string status) => status?.ToLowerInvariant() switch
            {
                "valid" or "taxed" or "no" => "#2E7D32", "expired" or "untaxed" => "#C62828", "yes" => "#F9A825", _ => "#9E9E9E",
            };
            bool illegal = v.MOT == "Expired" || v.TAX == "Untaxed" && v.SORN != "Yes";
            return Reply.Ok(new
            {
                Make = v.Make, Model = v.Model, Color = v.Colour, MOT = v.MOT, TAX = v.TAX, SORN = v.SORN,
                MOTColor = Colour(v.MOT), TAXColor = Colour(v.TAX), SORNColor = Colour(v.SORN), ShowCallButton = illegal,
            });
        }

        public static string Export(Store s, int mailId) => s.Messages.FirstOrDefault(m => m.MailID == mailId)?.Export;
    }
}
