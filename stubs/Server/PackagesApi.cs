// Stand-in for the PrisaNex backend: packages, pictures counted against them, payments and access codes.
using System.Globalization;

namespace Server
{
    static class PackagesApi
    {
        public static void Map(Api api)
        {
            api.Session("ToolUserBoughtPackageApi", r => r.NotYours("userId") ?? Reply.Ok(Subscription(r.Store, r.User)));
            api.Session("UserTotalToolsLeft", r => r.NotYours("userId") ?? Reply.Ok(new
            {
                UserID = r.User.Id, TotalTool = r.Store.PicturesUsed(r.User), ToolsCanbeAdded = r.Store.PackageOf(r.User).Pictures,
                PackageName = r.Store.PackageOf(r.User).DisplayName, IsActive = r.Store.PackageActive(r.User),
            }));
            api.Public("TackUserPackage", r => Reply.Ok(r.Store.Seed.Packages.Where(p => p.Purchasable).Select(p => new
            {
                ToolAppPackageID = p.Id, PackageName = p.Name, DisplayPackageName = p.DisplayName, PackageNameID = p.Name, PackagePrice = p.Price,
                StrPackagePrice = p.Price, TotalAssets = p.Pictures, TotalAssetsAdded = p.Pictures.ToString(), Months = p.Months.ToString(), IsVisible = false,
            })));
            api.Session("PrePaymentApi", PrePayment);
            api.Session("PostPaymentApi", PostPayment);
            api.Session("UpdatePackageByAccessCode", AccessCodeUpgrade);
        }

        static object Subscription(Store s, User u)
        {
            var p = s.PackageOf(u);
            bool active = s.PackageActive(u);
            return new
            {
                UserID = u.Id, PackageID = p.Id, PackageName = p.Name, DisplayPackageName = p.DisplayName,
                strSubscriptionStart = Store.Day(u.PackageStart), strSubscriptionUpto = active ? Store.Day(u.PackageUpto) : "Expired",
                SubscriptionUpto = u.PackageUpto, PaymentForPackage = u.PaymentForPackage, ToolCanBeAdded = p.Pictures, TotalTool = s.PicturesUsed(u), IsActive = active,
            };
        }

        /// <summary>Records the user's intent to buy a package; only PostPaymentApi with a store receipt can complete it.</summary>
        static Reply PrePayment(Req r)
        {
            if (r.NotYours("CreatedBy") is Reply bad) return bad;
            var s = r.Store;
            var pkg = s.Seed.Packages.FirstOrDefault(p => p.Id == r.Int("PackageID") && p.Purchasable);
            if (pkg == null) return Reply.Fail("This package can't be bought.");
            if (r.Str("PaymentMethod") is not ("Google" or "Apple")) return Reply.Fail("Unknown payment method.");
            var intent = new PaymentIntent
            {
                Id = s.NewIntentId(), UserId = r.User.Id, PackageId = pkg.Id, Method = r.Str("PaymentMethod"),
                Amount = r.Str("Amount") ?? pkg.Price, Currency = r.Str("Currency"), At = DateTime.Now,
            };
            s.Intents.Add(intent);
            return Reply.Ok(new
            {
                PaymentID = intent.Id, CreatedBy = r.User.Id, UserName = r.User.UserName, PackageID = pkg.Id, PackageName = pkg.DisplayName,
                PaymentMethod = intent.Method, Amount = intent.Amount, Currency = intent.Currency, State = "Created",
            });
        }

        /// <summary>Upgrades the package for a purchase the store completed, and only for an intent PrePaymentApi recorded.</summary>
        static Reply PostPayment(Req r)
        {
            if (r.NotYours("CreatedBy") is Reply bad) return bad;
            var s = r.Store;
            var u = r.User;
            var intent = s.Intents.LastOrDefault(i => i.UserId == u.Id && i.PackageId == r.Int("PackageID") && !i.Used);
            if (intent == null) return Reply.Fail("No payment was started for this package.");
            if (!string.Equals(r.Str("State"), "Purchased", StringComparison.OrdinalIgnoreCase))
                return Reply.Fail($"The purchase is not complete (state: {r.Str("State") ?? "none"}).");
            var storeId = r.Str("Id");
            if (string.IsNullOrWhiteSpace(storeId) || string.IsNullOrWhiteSpace(r.Str("Intent"))) return Reply.Fail("The purchase has no store receipt.");
            if (s.Intents.Any(i => i.StoreId == storeId)) return Reply.Fail("This purchase has already been used.");
            var pkg = s.Seed.Package(intent.PackageId);
            intent.Used = true;
            intent.StoreId = storeId;
            s.SetPackage(u, pkg, pkg.Months, intent.Amount);
            s.Mail(u.Email, "PrisaNex payment received", $"Thank you. Your {pkg.DisplayName} package ({intent.Amount}) runs until {Store.Day(u.PackageUpto)}.");
            return Reply.Ok(new
            {
                PaymentID = intent.Id, CreatedBy = u.Id, UserName = u.UserName, PackageID = pkg.Id, PackageName = pkg.DisplayName,
                strSubscriptionUpto = Store.Day(u.PackageUpto), ToolCanBeAdded = pkg.Pictures, PaidAmount = Amount(intent.Amount),
                PaymentMethod = intent.Method, Currency = r.Str("Currency"), State = r.Str("State"), Id = storeId,
            });
        }

        /// <summary>"£4.99" -> "4.99".</summary>
        static string Amount(string price) =>
            new string((price ?? "").Where(c => char.IsDigit(c) || c == '.' || c == ',').ToArray()) is { Length: > 0 } n ? n : price;

        static Reply AccessCodeUpgrade(Req r)
        {
            if (r.NotYours("UsedBy") is Reply bad) return bad;
            if (AccessCodeProblem(r.Store, r.User, r.Str("AccessCode"), out var code) is string problem) return Reply.Fail(problem);
            Redeem(r.Store, r.User, code);
            return Reply.Ok(true);
        }

        /// <summary>Why an access code can't be used (null when it can); the user is null at sign-up.</summary>
        public static string AccessCodeProblem(Store s, User u, string text, out AccessCode code)
        {
            code = s.Seed.AccessCodes.FirstOrDefault(c => string.Equals(c.Code, text?.Trim(), StringComparison.OrdinalIgnoreCase));
            if (code == null) return "The access key is not valid.";
            var uses = s.AccessCodeUses.TryGetValue(code.Code, out var set) ? set : new HashSet<int>();
            if (u != null && uses.Contains(u.Id)) return "You have already used this access key.";
            if (uses.Count >= code.MaxUses) return "This access key has been used up.";
            return null;
        }

        public static void Redeem(Store s, User u, AccessCode code)
        {
            if (!s.AccessCodeUses.TryGetValue(code.Code, out var set)) s.AccessCodeUses[code.Code] = set = new HashSet<int>();
            set.Add(u.Id);
            var pkg = s.Seed.Package(code.PackageId);
            s.SetPackage(u, pkg, pkg.Months, "");
        }
    }
}
