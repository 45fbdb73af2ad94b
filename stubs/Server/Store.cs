// Stand-in for the PrisaNex backend: the in-memory data, the seed data file and the mail/text outbox.
using System.Globalization;
using System.Reflection;
using System.Security.Cryptography;
using Newtonsoft.Json;

namespace Server
{
    public sealed class User
    {
        public int Id;
        public string UserName, Password, FName, LName, Email, Mobile, Address, PostCode, Organisation, OrganisationCode, EmergencyNo1, EmergencyNo2;
        public int CountryId;
        public DateTime Dob, Joined, PasswordSetAt;
        public bool PasswordChanged = true, ShiftToPrisaNex = true;
        /// <summary>0 off, 1 mobile, 2 e-mail, 3 both.</summary>
        public int TwoStep;
        public int PackageId;
        public DateTime PackageStart, PackageUpto;
        public string PaymentForPackage = "";
        /// <summary>Set when this account was merged into another one; it can no longer sign in.</summary>
        public int? MergedInto;
        public string FullName => $"{FName} {LName}".Trim();
    }

    public sealed class Picture { public int ImageID; public string Key; public byte[] Data; }

    public sealed class Possession
    {
        public int Id, OwnerId, RecordType, TypeId;
        public string Maker, Model, Description, UniqueID, IDNumber, Name, Breed, Color, EquineID;
        public List<Picture> Pictures = new();
        /// <summary>Kept from the old app until the owner shifts the account's data into PrisaNex.</summary>
        public bool OldApp;
        public DateTime Created;
        public LostReport Report;
        public bool IsHorseFamily => RecordType is 2 or 4;
    }

    /// <summary>A lost or stolen report while it is open; found closes it.</summary>
    public sealed class LostReport { public int LostId, Status; public DateTime At; public decimal? Lat, Lon; }

    public sealed class Message
    {
        public int MailID, FromId, ToId, TypeID;
        public string Title, Body, ContactNo, Export;
        public DateTime SendDate;
        public bool IsRead, DeletedBySender, DeletedByRecipient;
        public decimal? Lat, Lon;
        public List<string> PictureKeys = new();
    }

    public sealed class PaymentIntent { public int Id, UserId, PackageId; public string Method, Amount, Currency, StoreId; public DateTime At; public bool Used; }
    public sealed class Code { public string Value; public DateTime Expires; public bool Verified; }
    public sealed class DeviceToken { public int Id, UserId; public string Session, DeviceTokenText, SerialNo, PhoneModel; }

    /// <summary>All the server's data while it runs. Handlers run under lock(store).</summary>
    public sealed class Store
    {
        public const int Support = 0;   // message party id of PrisaNex support / the system
        public readonly Seed Seed;
        public readonly Outbox Outbox = new();
        public readonly List<User> Users = new();
        public readonly List<Possession> Possessions = new();
        public readonly List<Message> Messages = new();
        public readonly List<PaymentIntent> Intents = new();
        public readonly List<DeviceToken> Devices = new();
        public readonly Dictionary<string, int> Sessions = new();
        public readonly Dictionary<int, Code> SignInCodes = new(), ResetCodes = new();
        public readonly Dictionary<string, HashSet<int>> AccessCodeUses = new(StringComparer.OrdinalIgnoreCase);
        public readonly Dictionary<string, (string Kind, byte[] Data)> Pictures = new();
        public readonly List<(int UserId, decimal Lat, decimal Lon, DateTime At)> Alerts = new();
        int nextUser = 1001, nextPossession = 1, nextPicture = 1, nextLost = 1, nextMail = 1, nextIntent = 1, nextDevice = 1;

        public Store(Seed seed)
        {
            Seed = seed;
            var now = DateTime.Now;
            var sample = Convert.FromBase64String(seed.SamplePicture);
            foreach (var s in seed.Users)
            {
                var u = NewUser(s.UserName, s.Password, s.FName, s.LName, s.Dob, s.Email, s.Mobile, s.CountryId);
                u.Address = s.Address; u.PostCode = s.PostCode; u.EmergencyNo1 = s.EmergencyNo1; u.EmergencyNo2 = s.EmergencyNo2;
                u.ShiftToPrisaNex = s.ShiftToPrisaNex; u.TwoStep = s.TwoStep;
                u.Joined = now.AddDays(-s.JoinedDaysAgo);
                u.PasswordSetAt = now.AddDays(-s.PasswordAgeDays);
                u.PackageStart = u.Joined;
                u.PackageUpto = now.Date.AddDays(s.PackageDaysLeft);
                foreach (var p in s.Possessions)
                {
                    var item = new Possession
                    {
                        Id = nextPossession++, OwnerId = u.Id, RecordType = p.RecordType, TypeId = p.TypeId, Maker = p.Maker, Model = p.Model,
                        Description = p.Description, UniqueID = p.UniqueID, IDNumber = p.IDNumber, Name = p.Name, Breed = p.Breed, Color = p.Color,
                        EquineID = p.EquineID, OldApp = p.OldApp, Created = u.Joined,
                    };
                    for (int i = 0; i < (p.Pictures > 0 ? p.Pictures : p.RecordType == 2 ? 4 : 2); i++) item.Pictures.Add(NewPicture(sample));
                    if (p.Report != null)
                        item.Report = new LostReport { LostId = nextLost++, Status = p.Report == "Stolen" ? 2 : 1, At = now.AddDays(-p.ReportedDaysAgo) };
                    Possessions.Add(item);
                }
            }
        }

        // ---- users and sessions

        public User NewUser(string userName, string password, string fName, string lName, DateTime dob, string email, string mobile, int countryId)
        {
            var pkg = Seed.Package(Seed.App.SeedPackageId);
            var now = DateTime.Now;
            var u = new User
            {
                Id = nextUser++, UserName = userName, Password = password, FName = fName, LName = lName, Dob = dob, Email = email, Mobile = mobile,
                CountryId = countryId, Joined = now, PasswordSetAt = now, PackageId = pkg.Id, PackageStart = now.Date, PackageUpto = now.Date.AddMonths(pkg.Months),
            };
            Users.Add(u);
            return u;
        }

        /// <summary>A user by id, following merges; null when unknown or deleted.</summary>
        public User UserById(int id)
        {
            var u = Users.FirstOrDefault(x => x.Id == id);
            while (u?.MergedInto != null) u = Users.FirstOrDefault(x => x.Id == u.MergedInto);
            return u;
        }

        /// <summary>An account that can sign in, by user ID (case-insensitive).</summary>
        public User UserByName(string name) =>
            Users.FirstOrDefault(u => u.MergedInto == null && string.Equals(u.UserName, name?.Trim(), StringComparison.OrdinalIgnoreCase));

        public User UserOfToken(string token) => token != null && Sessions.TryGetValue(token, out var id) ? UserById(id) : null;

        public string NewSession(User u)
        {
            var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
            Sessions[token] = u.Id;
            return token;
        }

        /// <summary>The accounts of the same person (same e-mail address), this one included.</summary>
        public List<User> SamePerson(User u) =>
            Users.Where(x => x.MergedInto == null && string.Equals(x.Email, u.Email, StringComparison.OrdinalIgnoreCase)).OrderBy(x => x.Id).ToList();

        public bool PasswordExpired(User u) => u.PasswordSetAt < DateTime.Now.AddDays(-Seed.App.PasswordMaxAgeDays);

        public string MobileOf(User u) => string.IsNullOrWhiteSpace(u.Mobile) ? null : Phone(u.CountryId, u.Mobile);

        public string Phone(int countryId, string number)
        {
            number = number?.Trim();
            if (string.IsNullOrEmpty(number) || number.StartsWith('+')) return number;
            return (Seed.Country(countryId)?.DialCode ?? "") + number.TrimStart('0');
        }

        // ---- packages

        public Package PackageOf(User u) => Seed.Package(u.PackageId);
        public bool PackageActive(User u) => u.PackageUpto >= DateTime.Now.Date;
        /// <summary>Pictures the user's possessions hold, counted against the package.</summary>
        public int PicturesUsed(User u) => Possessions.Where(p => p.OwnerId == u.Id && !p.OldApp).Sum(p => p.Pictures.Count);

        public void SetPackage(User u, Package pkg, int months, string paid)
        {
            u.PackageId = pkg.Id;
            u.PackageStart = DateTime.Now.Date;
            u.PackageUpto = DateTime.Now.Date.AddMonths(months);
            u.PaymentForPackage = paid ?? "";
        }

        // ---- pictures, served at {root}dornetor/common/RenderImageFromGuid?id=<kind>_<key>

        public Picture NewPicture(byte[] data, string kind = "deviceassetsthumbnail")
        {
            var key = Guid.NewGuid().ToString("N");
            Pictures[key] = (kind, data);
            return new Picture { ImageID = nextPicture++, Key = key, Data = data };
        }

        public static string PictureUrl(string root, string key, string kind = "deviceassetsthumbnail") =>
            $"{root}dornetor/common/RenderImageFromGuid?id={kind}_{key}&v={key.Substring(0, 8)}";

        public int NewLostId() => nextLost++;
        public int NewPossessionId() => nextPossession++;
        public int NewIntentId() => nextIntent++;
        public int NewDeviceId() => nextDevice++;

        // ---- messages, mail and texts

        public Message Post(int fromId, int toId, int typeId, string title, string body)
        {
            var m = new Message { MailID = nextMail++, FromId = fromId, ToId = toId, TypeID = typeId, Title = title, Body = body, SendDate = DateTime.Now };
            Messages.Add(m);
            return m;
        }

        public string PartyName(int id) => id == Support ? "PrisaNex Support" : UserById(id)?.FullName ?? "Former user";

        public void Mail(string to, string subject, string body) => Outbox.Send("mail", to, subject, body);
        public void Text(string to, string body) => Outbox.Send("text", to, "", body);

        public static string Day(DateTime d) => d.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture);
    }

    public sealed record OutboxMessage(string Kind, string To, string Subject, string Body, DateTime At);

    /// <summary>The mail and text stand-in: keeps every message and prints it on the console.</summary>
    public sealed class Outbox
    {
        readonly List<OutboxMessage> sent = new();

        public IReadOnlyList<OutboxMessage> Messages { get { lock (sent) return sent.ToList(); } }

        /// <summary>The last message sent to this e-mail address or phone number, or null.</summary>
        public OutboxMessage LastTo(string recipient)
        {
            lock (sent) return sent.LastOrDefault(m => string.Equals(m.To, recipient, StringComparison.OrdinalIgnoreCase));
        }

        public void Send(string kind, string to, string subject, string body)
        {
            lock (sent) sent.Add(new OutboxMessage(kind, to, subject, body, DateTime.Now));
            Console.WriteLine(kind == "text" ? $"[text to {to}] {body}" : $"[mail to {to}] {subject}: {body}");
        }
    }

    // ---- seed.json

    public sealed class Seed
    {
        public AppSettings App { get; set; }
        public List<Language> Languages { get; set; } = new();
        public List<Country> Countries { get; set; } = new();
        public List<Organisation> Organisations { get; set; } = new();
        /// <summary>Possession types by record type: 1 tack, 2 horse, 3 tool, 4 pet.</summary>
        public Dictionary<int, List<NamedItem>> Types { get; set; } = new();
        public List<Package> Packages { get; set; } = new();
        public List<AccessCode> AccessCodes { get; set; } = new();
        public List<Vehicle> Vehicles { get; set; } = new();
        public List<Place> Places { get; set; } = new();
        public string SamplePicture { get; set; }
        public List<SeedUser> Users { get; set; } = new();

        public Country Country(int? id) => Countries.FirstOrDefault(c => c.Id == id);
        public Package Package(int id) => Packages.FirstOrDefault(p => p.Id == id) ?? Packages[0];
        public NamedItem Type(int recordType, int id) => Types.TryGetValue(recordType, out var list) ? list.FirstOrDefault(t => t.Id == id) : null;

        public static Seed Load(string path)
        {
            path ??= Path.Combine(AppContext.BaseDirectory, "seed.json");
            string json;
            if (File.Exists(path)) json = File.ReadAllText(path);
            else
            {
                using var s = Assembly.GetExecutingAssembly().GetManifestResourceStream("Server.seed.json");
                using var r = new StreamReader(s);
                json = r.ReadToEnd();
            }
            return JsonConvert.DeserializeObject<Seed>(json);
        }
    }

    public sealed class AppSettings { public int AppId { get; set; } public string LatestVersion { get; set; } public string MinimumVersion { get; set; } public int PasswordMaxAgeDays { get; set; } public int SeedPackageId { get; set; } public string SupportEmail { get; set; } }
    public sealed class Language { public int Id { get; set; } public string Name { get; set; } public string Code { get; set; } }
    public sealed class Country { public int Id { get; set; } public string Name { get; set; } public string DialCode { get; set; } }
    public sealed class Organisation { public string Code { get; set; } public string Name { get; set; } public int CountryId { get; set; } }
    public sealed class NamedItem { public int Id { get; set; } public string Name { get; set; } }
    public sealed class Package { public int Id { get; set; } public string Name { get; set; } public string DisplayName { get; set; } public string Price { get; set; } public int Pictures { get; set; } public int Months { get; set; } public bool Purchasable { get; set; } }
    public sealed class AccessCode { public string Code { get; set; } public int PackageId { get; set; } public int MaxUses { get; set; } }
    public sealed class Vehicle { public string Plate { get; set; } public string Make { get; set; } public string Model { get; set; } public string Colour { get; set; } public string MOT { get; set; } public string TAX { get; set; } public string SORN { get; set; } }
    public sealed class Place { public string Name { get; set; } public decimal Lat { get; set; } public decimal Lon { get; set; } }

    public sealed class SeedUser
    {
        public string UserName { get; set; } public string Password { get; set; } public string FName { get; set; } public string LName { get; set; }
        public DateTime Dob { get; set; } public string Email { get; set; } public string Mobile { get; set; } public int CountryId { get; set; }
        public string Address { get; set; } public string PostCode { get; set; } public string EmergencyNo1 { get; set; } public string EmergencyNo2 { get; set; }
        public bool ShiftToPrisaNex { get; set; } = true; public int TwoStep { get; set; }
        public int JoinedDaysAgo { get; set; } public int PasswordAgeDays { get; set; } public int PackageDaysLeft { get; set; } = 365;
        public List<SeedPossession> Possessions { get; set; } = new();
    }

    public sealed class SeedPossession
    {
        public int RecordType { get; set; } public int TypeId { get; set; }
        public string Maker { get; set; } public string Model { get; set; } public string Description { get; set; } public string UniqueID { get; set; }
        public string IDNumber { get; set; } public string Name { get; set; } public string Breed { get; set; } public string Color { get; set; } public string EquineID { get; set; }
        public bool OldApp { get; set; } public string Report { get; set; } public int ReportedDaysAgo { get; set; }
        /// <summary>How many pictures it has, when not the full set (the old app kept one).</summary>
        public int Pictures { get; set; }
    }
}
