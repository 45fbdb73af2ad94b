// Stand-in for the PrisaNex backend: possessions and their pictures, lost/stolen reports, transfers, dodgy gear, contact owner.
using Newtonsoft.Json.Linq;

namespace Server
{
    static class PossessionsApi
    {
        const string NotFound = "There is no such record in your possessions.";

        public static void Map(Api api)
        {
            api.Public("PetTypeList", r => TypeList(r, r.Int("type")));
            api.Public("HorseTypeList", r => TypeList(r, 2));
            api.Session("GetPossessionsList", List);
            api.Session("SaveTack", r => Save(r, false));
            api.Session("SaveHorseDetails", r => Save(r, true));
            api.Session("MyPossessionTackData", r => Details(r, Mine(r), false, true));
            api.Session("MyPossessionHorseData", r => Details(r, Mine(r), true, true));
            api.Session("DeletePossessionData", Delete);
            api.Session("TackReportApi", ReportLostOrStolen);
            api.Session("SaveToolFoundReport", Found);
            api.Session("EmailForTransferOwnershipApi", Transfer);
            api.Session("GetDodgyList", DodgyList);
            api.Session("GetTackDetails", r => Details(r, Reported(r.Store, r.Int("lostId")), false, false));
            api.Session("GetHorseDetails", r => Details(r, Reported(r.Store, r.Int("lostId")), true, false));
            api.Session("ContactOwnerApi", ContactOwner);
        }

        static Reply TypeList(Req r, int recordType) =>
            r.Store.Seed.Types.TryGetValue(recordType, out var list)
                ? Reply.Ok(list.Select(t => new { Text = t.Name, Value = t.Id.ToString(), Type = recordType }))
                : Reply.Fail("Unknown type list.");

        // ---- reading

        static IEnumerable<Possession> Visible(Store s, User u) => s.Possessions.Where(p => p.OwnerId == u.Id && !p.OldApp);
        // A record of the user's own, named by its id and (when the app sends it) its record type.
        static Possession Mine(Req r) => Visible(r.Store, r.User).FirstOrDefault(p => p.Id == r.Int("id") && (!r.Has("type") || p.RecordType == r.Int("type")));
        static Possession Reported(Store s, int lostId) => s.Possessions.FirstOrDefault(p => p.Report?.LostId == lostId && !p.OldApp);

        static string Status(Possession p) => p.Report?.Status switch { 1 => "Lost", 2 => "Stolen", _ => null };
        public static string TypeName(Store s, Possession p) => p.RecordType == 5 ? "Personal" : s.Seed.Type(p.RecordType, p.TypeId)?.Name;
        static string FirstPicture(Req r, Possession p) => p.Pictures.Count > 0 ? Store.PictureUrl(r.Root, p.Pictures[0].Key) : "";
        static object Pictures(Req r, Possession p) => p.Pictures.Select(x => new { ImageID = x.ImageID, ImagePath = Store.PictureUrl(r.Root, x.Key) }).ToList();

        static Reply List(Req r)
        {
            if (r.NotYours("CreatedBy", "UserID") is Reply bad) return bad;
            int size = Math.Clamp(r.Int("PageSize", 20), 1, 100), page = Math.Max(0, r.Int("PageIndex"));
            return Reply.Ok(Visible(r.Store, r.User).OrderByDescending(p => p.Id).Skip(page * size).Take(size).Select(p => new
            {
                TackID = p.Id, RecordType = p.RecordType, ImagePath = FirstPicture(r, p),
                ReportType = p.Report?.Status.ToString() ?? "", ReportTypeNew = Status(p) ?? "",
                Description = p.Description, Name = p.Name ?? p.Maker, TypeName = TypeName(r.Store, p), CreatedBy = p.OwnerId,
            }));
        }

        /// <summary>SaveTackModel (tool, tack, personal) or HorseListModel/SaveHorseModel (horse, pet) of one record.</summary>
        static Reply Details(Req r, Possession p, bool horseFamily, bool own)
        {
            if (p == null) return Reply.Fail(own ? NotFound : "This item is no longer reported lost or stolen.");
            if (p.IsHorseFamily != horseFamily) return Reply.Fail(horseFamily ? "This record is not a horse or a pet." : "This record is a horse or a pet.");
            var status = (byte?)p.Report?.Status;
            if (horseFamily)
                return Reply.Ok(new
                {
                    HorseDetailID = p.Id, RecordType = p.RecordType, HorseTypeID = p.TypeId, HorseType = TypeName(r.Store, p), Name = p.Name, Breed = p.Breed,
                    Color = p.Color, Description = p.Description, EquineID = p.EquineID, UniqueID = p.UniqueID, HorseImageList = Pictures(r, p),
                    ToolStatus = status, ReportType = Status(p), CreatedBy = own ? p.OwnerId : 0, RotationAngle = 0,
                });
            return Reply.Ok(new
            {
                TackID = p.Id, RecordType = p.RecordType, TackTypeID = p.TypeId, TackType = TypeName(r.Store, p), Maker = p.Maker, Model = p.Model,
                Description = p.Description, UniqueID = p.UniqueID, IDNumber = p.IDNumber, ImageList = Pictures(r, p), ImagePath = FirstPicture(r, p),
                ToolStatus = status, ReportType = Status(p), ReportTypeNew = Status(p), CreatedBy = own ? p.OwnerId : 0, RotationAngle = 0,
            });
        }

        // ---- saving, with the pictures counted against the package

        static Reply Save(Req r, bool horseFamily)
        {
            if (r.NotYours("CreatedBy") is Reply bad) return bad;
            var s = r.Store;
            var u = r.User;
            int id = r.Int(horseFamily ? "HorseDetailID" : "TackID");
            var p = id == 0 ? new Possession { OwnerId = u.Id, RecordType = r.Int("RecordType"), Created = DateTime.Now } : Visible(s, u).FirstOrDefault(x => x.Id == id);
            if (p == null) return Reply.Fail(NotFound);
            if (horseFamily ? p.RecordType is not (2 or 4) : p.RecordType is not (1 or 3 or 5)) return Reply.Fail("Unknown record type.");
            if (string.IsNullOrWhiteSpace(r.Str("Description"))) return Reply.Fail("Please fill the description.");
            if (string.IsNullOrWhiteSpace(r.Str("UniqueID"))) return Reply.Fail("Please fill the unique identification.");

            int typeId = r.Int(horseFamily ? "HorseTypeID" : "TackTypeID");
            switch (p.RecordType)
            {
                case 1 or 2 or 4 when s.Seed.Type(p.RecordType, typeId) == null:
                    return Reply.Fail(p.RecordType switch { 1 => "Please select a tack type.", 2 => "Please select a horse type.", _ => "Please select a pet type." });
                case 3: typeId = s.Seed.Type(3, typeId)?.Id ?? s.Seed.Types[3][0].Id; break;
                case 5:
                    typeId = 0;
                    if (string.IsNullOrWhiteSpace(r.Str("Maker"))) return Reply.Fail("Please fill Name.");
                    break;
            }

            // Pictures: new content (ImageData) replaces the picture of the same ImageID or is added; an ImageID without data keeps
            // that picture; a picture not named is removed. A new record's pictures are all new, whatever their ImageID.
            // An entry with neither ImageID nor data (an edit saved offline) keeps the record's picture in its place.
            var old = id == 0 ? new Dictionary<int, Picture>() : p.Pictures.ToDictionary(x => x.ImageID);
            var plan = new List<(int ImageID, byte[] Data, Picture Keep)>();
            int place = 0;
            foreach (var o in r.Objects(horseFamily ? "HorseImageList" : "ImageList"))
            {
                var data = Req.Binary(Req.Field(o, "ImageData"));
                int imageId = Req.Num(Req.Field(o, "ImageID")) ?? 0;
                var was = imageId == 0 && data is not { Length: > 0 } ? p.Pictures.ElementAtOrDefault(place) : old.GetValueOrDefault(imageId);
                place++;
                if (was != null && plan.Any(x => x.Keep == was || x.ImageID == was.ImageID)) was = null;
                if (data is { Length: > 0 }) plan.Add((was?.ImageID ?? 0, data, null));
                else if (was != null) plan.Add((was.ImageID, null, was));
            }
            int max = p.RecordType == 2 ? 4 : 2;
            if (plan.Count == 0) return Reply.Fail("Please add the primary picture.");
            if (plan.Count > max) return Reply.Fail($"A {(p.RecordType == 2 ? "horse" : "record of this kind")} has at most {max} pictures.");
            int added = plan.Count - (id == 0 ? 0 : p.Pictures.Count);
            if (added > 0 && !s.PackageActive(u)) return Reply.Fail("Your subscription has expired. Please renew it to add more pictures.");
            if (added > 0 && s.PicturesUsed(u) + added > s.PackageOf(u).Pictures)
                return Reply.Fail("You can not add more images, Please update your subscription to add more images.");

            var pictures = plan.Select(x =>
            {
                if (x.Keep != null) return x.Keep;
                var pic = s.NewPicture(x.Data);
                if (x.ImageID != 0) pic.ImageID = x.ImageID;
                return pic;
            }).ToList();
            foreach (var gone in p.Pictures.Except(pictures)) s.Pictures.Remove(gone.Key);
            p.Pictures = pictures;
            p.TypeId = typeId;
            p.Description = r.Str("Description").Trim();
            p.UniqueID = r.Str("UniqueID").Trim();
            if (horseFamily)
                (p.Name, p.Breed, p.Color, p.EquineID) = (r.Str("Name")?.Trim(), r.Str("Breed")?.Trim(), r.Str("Color")?.Trim(), r.Str("EquineID")?.Trim());
            else
                (p.Maker, p.Model, p.IDNumber) = (r.Str("Maker")?.Trim(), r.Str("Model")?.Trim(), r.Str("IDNumber")?.Trim());
            if (id == 0)
            {
                p.Id = s.NewPossessionId();
                s.Possessions.Add(p);
            }
            return Reply.Ok(true);
        }

        static Reply Delete(Req r)
        {
            var p = Mine(r);
            if (p == null) return Reply.Fail(NotFound);
            if (p.Report != null) return Reply.Fail("You can't delete a record that is reported lost or stolen. Mark it found first.");
            foreach (var pic in p.Pictures) r.Store.Pictures.Remove(pic.Key);
            r.Store.Possessions.Remove(p);
            return Reply.Ok(true);
        }

        // ---- lost, stolen, found, sold

        static Reply ReportLostOrStolen(Req r)
        {
            if (r.NotYours("CreatedBy") is Reply bad) return bad;
            var t = Req.Text(r["ReportType"])?.Trim().ToLowerInvariant();
            int status = t switch { "1" or "lost" => 1, "2" or "stolen" => 2, _ => 0 };
            if (status == 0) return Reply.Fail("Please select Lost or Stolen.");
            var items = r.Ints("DeviceIDs").Distinct().Select(id => Visible(r.Store, r.User).FirstOrDefault(p => p.Id == id)).ToList();
            if (items.Count == 0) return Reply.Fail("Please choose the record to report.");
            if (items.Contains(null)) return Reply.Fail(NotFound);
            if (items.FirstOrDefault(p => p.Report != null) is Possession already) return Reply.Fail($"\"{already.Description}\" is already reported {Status(already).ToLowerInvariant()}.");
            decimal? lat = r.Dec("Latitude"), lon = r.Dec("Longitude");
            if (lat == null || lon == null) return Reply.Fail("Your location is needed to report an item.");
            foreach (var p in items) p.Report = new LostReport { LostId = r.Store.NewLostId(), Status = status, At = DateTime.Now, Lat = lat, Lon = lon };
            return Reply.Ok(true);
        }

        static Reply Found(Req r)
        {
            var p = Mine(r);
            if (p == null) return Reply.Fail(NotFound);
            if (p.Report == null) return Reply.Fail("This record is not reported lost or stolen.");
            p.Report = null;
            return Reply.Ok(true);
        }

        static Reply Transfer(Req r)
        {
            if (r.NotYours("CreatedBy", "UserID") is Reply bad) return bad;
            var s = r.Store;
            var u = r.User;
            var p = Visible(s, u).FirstOrDefault(x => x.Id == r.Int("Deviceasset_idx"));
            if (p == null) return Reply.Fail(NotFound);
            var email = r.Str("Email")?.Trim();
            if (string.IsNullOrWhiteSpace(r.Str("Fname")) || string.IsNullOrEmpty(email)) return Reply.Fail("Please enter correct Name and Email.");
            if (p.Report != null) return Reply.Fail("A record that is reported lost or stolen can't be transferred.");
            var to = s.Users.Where(x => x.MergedInto == null && string.Equals(x.Email, email, StringComparison.OrdinalIgnoreCase)).OrderBy(x => x.Id).FirstOrDefault();
            if (to == null) return Reply.Fail($"There is no PrisaNex account with the e-mail address {email}. Ask the new owner to sign up first.");
            if (to == u) return Reply.Fail("This record is already yours.");
            if (s.PicturesUsed(to) + p.Pictures.Count > s.PackageOf(to).Pictures || !s.PackageActive(to))
                return Reply.Fail("The new owner's package has no room for the pictures of this record.");
            p.OwnerId = to.Id;
            var what = $"{TypeName(s, p)} \"{p.Description}\"";
            s.Post(Store.Support, to.Id, 4, "Ownership transferred to you", $"{u.FullName} has transferred the {what} to your account.");
            s.Mail(to.Email, "A PrisaNex record has been transferred to you", $"Dear {r.Str("Fname").Trim()}, {u.FullName} has transferred the {what} to your account {to.UserName}.");
            return Reply.Ok(true);
        }

        // ---- dodgy gear: what other users reported lost or stolen

        static Reply DodgyList(Req r)
        {
            if (r.NotYours("userId") is Reply bad) return bad;
            var filter = r.Str("filter")?.Trim().ToLowerInvariant();
            int status = filter switch { null or "" or "all" or "0" => 0, "lost" or "1" => 1, "stolen" or "2" => 2, _ => -1 };
            int type = r.Int("searchType");
            if (status < 0) return Reply.Fail("Unknown filter: use Lost, Stolen or nothing.");
            if (type is < 0 or > 5) return Reply.Fail("Unknown record type.");
            var text = r.Str("searchText")?.Trim();
            int size = Math.Clamp(r.Int("pageSize", 20), 1, 100), page = Math.Max(0, r.Int("pageIndex"));
            var items = r.Store.Possessions.Where(p => p.Report != null && !p.OldApp && p.OwnerId != r.User.Id)
                .Where(p => (status == 0 || p.Report.Status == status) && (type == 0 || p.RecordType == type))
                .Where(p => string.IsNullOrEmpty(text) || new[] { p.Description, p.Maker, p.Model, p.IDNumber, p.UniqueID, p.Name, p.Breed, p.Color, p.EquineID, TypeName(r.Store, p) }
                    .Any(f => f?.Contains(text, StringComparison.OrdinalIgnoreCase) == true))
                .OrderByDescending(p => p.Report.At).ThenByDescending(p => p.Report.LostId);
            return Reply.Ok(items.Skip(page * size).Take(size).Select(p => new
            {
                LostId = p.Report.LostId, Type = p.RecordType, Device_AssetsId = p.Id, ImagePath = FirstPicture(r, p), LostDate = p.Report.At,
                ReportType = Status(p), Description = p.Description, TypeName = TypeName(r.Store, p),
            }));
        }

        static Reply ContactOwner(Req r)
        {
            if (r.NotYours("CreatedBy", "ContactBy") is Reply bad) return bad;
            var s = r.Store;
            var p = Reported(s, r.Int("LostID")) ?? s.Possessions.FirstOrDefault(x => x.Id == r.Int("DeviceAssetsId") && x.Report != null && !x.OldApp);
            if (p == null) return Reply.Fail("This item is no longer reported lost or stolen.");
            if (p.OwnerId == r.User.Id) return Reply.Fail("This is your own record.");
            var name = r.Str("Name")?.Trim();
            var mobile = new string((r.Str("MobileNumber") ?? "").Where(c => char.IsDigit(c) || c == '+').ToArray());
            var note = r.Str("Note")?.Trim();
            if (string.IsNullOrEmpty(name)) return Reply.Fail("Please enter your name.");
            if (mobile.Length is < 7 or > 13) return Reply.Fail("Please enter a valid mobile number.");
            if (string.IsNullOrEmpty(note)) return Reply.Fail("Please enter a note for the owner.");
            var owner = s.UserById(p.OwnerId);
            var what = $"{Status(p).ToLowerInvariant()} {TypeName(s, p)?.ToLowerInvariant()}";
            var m = s.Post(r.User.Id, owner.Id, 1, $"News about your {what}", $"{name} has news about your {what} \"{p.Description}\": {note} Call them on {mobile}.");
            (m.ContactNo, m.Lat, m.Lon) = (mobile, r.Dec("Latitude"), r.Dec("Longitude"));
            if (p.Pictures.Count > 0) m.PictureKeys.Add(p.Pictures[0].Key);
            s.Mail(owner.Email, $"News about your {what}", $"{name} ({mobile}) has news about \"{p.Description}\": {note}");
            return Reply.Ok(true);
        }
    }
}
