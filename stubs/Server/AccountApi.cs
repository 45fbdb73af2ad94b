// Stand-in for the PrisaNex backend: sign-up, sign-in, two-step codes, passwords, profile, merging accounts, lists.
using System.Globalization;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace Server
{
    static class AccountApi
    {
        const int RoleId = 44;

        public static void Map(Api api)
        {
            api.Public("UserAuthentication", UserAuthentication);
            api.Public("UserLoginAsync", UserLogin);
            api.Public("CheckUserTokenAsync", CheckUserToken);
            api.Public("CheckLatestAppVersionAsync", CheckLatestAppVersion);
            api.Session("SavaAppToken", SaveAppToken);
            api.Public("GetSameUserWathcItList", SameUserList);
            api.Public("MergeSameUserWathcIt", MergeSameUser);
            api.Public("GetAppLanguageList", LanguageList);
            api.Session("LogOutApi", LogOut);
            api.Public("SignupApi", SignUp);
            api.Public("GetCountry", r => Reply.Ok(r.Store.Seed.Countries.Select(c => new { Text = c.Name, Value = c.Id.ToString(), Type = 0 })));
            api.Public("CountryCode", CountryCode);
            api.Public("GetOrganizationList", OrganizationList);
            api.Session("GetUserDetails", r => r.NotYours("userId") ?? Reply.Ok(Profile(r.Store, r.User)));
            api.Session("UpdateUserProfile", UpdateProfile);
            api.Session("CheckUserProfile", CheckProfile);
            api.Session("DeleteAccount", DeleteAccount);
            api.Session("ChangePassword", ChangePassword);
            api.Public("ResetExpiredPassword", ResetExpiredPassword);
            api.Public("ResetForgotPassword", ResetForgotPassword);
            api.Public("ForgotpasswordGenerateToken", ForgotPasswordCode);
            api.Public("ForgotPasswordVerifyToken", VerifyCode);
            api.Session("Check2StepVerification", CheckTwoStep);
            api.Session("Enable2StepVerificationCode", EnableTwoStep);
            api.Session("DisableTwoStepVerification", r => r.NotYours("userId") ?? Done(() => r.User.TwoStep = 0));
        }

        static Reply Done(Action a) { a(); return Reply.Ok(true); }

        // ---- sign-in

        static Reply BadSignIn(Store s, string name)
        {
            var merged = s.Users.FirstOrDefault(u => u.MergedInto != null && string.Equals(u.UserName, name?.Trim(), StringComparison.OrdinalIgnoreCase));
            return Reply.Fail(merged != null
                ? $"This account was merged into user ID {s.UserById(merged.Id)?.UserName}. Please sign in with that user ID."
                : "The user ID or password is not correct.");
        }

        static Reply UserAuthentication(Req r)
        {
            var s = r.Store;
            var u = s.UserByName(r.Str("Username"));
            if (u == null || u.Password != r.Str("Password")) return BadSignIn(s, r.Str("Username"));
            bool sent = u.TwoStep != 0;
            if (sent)
            {
                var code = new Code { Value = SixDigits(), Expires = DateTime.Now.AddMinutes(10) };
                s.SignInCodes[u.Id] = code;
                if (u.TwoStep is 1 or 3) s.Text(s.MobileOf(u), $"Your PrisaNex sign-in code is {code.Value}");
                if (u.TwoStep is 2 or 3) s.Mail(u.Email, "PrisaNex sign-in code", $"Your sign-in code is {code.Value}. It is valid for 10 minutes.");
            }
            return Reply.Ok(new
            {
                RoleID = RoleId, email = Mask(u.Email), IsVerificationCodeSent = sent, IsTwoStepVerificationEnabled = sent,
                CodeSentOn = (byte)u.TwoStep, MobileNo = Mask(s.MobileOf(u)),
            });
        }

        static Reply UserLogin(Req r)
        {
            var s = r.Store;
            var u = s.UserByName(r.Str("Username"));
            if (u == null || u.Password != r.Str("Password")) return BadSignIn(s, r.Str("Username"));
            // A code sent by UserAuthentication must be checked first (by ForgotPasswordVerifyToken or a VerificationCode field here).
            if (s.SignInCodes.TryGetValue(u.Id, out var code) && !code.Verified && code.Expires > DateTime.Now)
            {
                if (r.Str("VerificationCode")?.Trim() != code.Value) return Reply.Fail("Please enter the six-digit code that was sent to you.");
            }
            s.SignInCodes.Remove(u.Id);
            if (s.PasswordExpired(u)) return Reply.Fail("Your password has expired. Please choose a new password.", 6);
            return Reply.Ok(new
            {
                access_token = s.NewSession(u), token_type = "bearer", User_Idx = u.Id, UserName = u.UserName, FullName = u.FullName, Roleid = RoleId,
                EmergencyNo1 = s.Phone(u.CountryId, u.EmergencyNo1), EmergencyNo2 = s.Phone(u.CountryId, u.EmergencyNo2),
                IsPasswordChanged = u.PasswordChanged, HasMultipleAccount = s.SamePerson(u).Count > 1, ShiftToPrisaNex = u.ShiftToPrisaNex,
            });
        }

        static Reply CheckUserToken(Req r)
        {
            var createdBy = r.Int("CreatedBy");
            bool valid = r.User != null && (createdBy == 0 || r.Store.UserById(createdBy) == r.User);
            var device = valid ? r.Store.Devices.LastOrDefault(d => d.Session == r.Token) : null;
            string token = !valid ? "" : !string.IsNullOrEmpty(device?.DeviceTokenText) ? device.DeviceTokenText
                : !string.IsNullOrEmpty(r.Str("DeviceToken")) ? r.Str("DeviceToken") : "session-active";
            return Reply.Ok(new
            {
                CreatedBy = createdBy, AppId = r.IntN("AppId") ?? r.Store.Seed.App.AppId, DeviceToken = token,
                Manufacturer = r.Str("Manufacturer"), PhoneModel = r.Str("PhoneModel"), SerialNo = r.Str("SerialNo"),
            });
        }

        static Reply CheckLatestAppVersion(Req r)
        {
            var app = r.Store.Seed.App;
            var current = Ver(r.Str("CurrentVersion"));
            return Reply.Ok(new
            {
                CreatedBy = r.Int("CreatedBy"), AppName = r.Int("AppName", app.AppId), Platform = r.Str("Platform"), CurrentVersion = r.Str("CurrentVersion"),
                LatestVersion = app.LatestVersion, UpdateAvailable = current < Ver(app.LatestVersion), UpdateRequired = current < Ver(app.MinimumVersion),
            });
        }

        static Version Ver(string text)
        {
            text = text?.Trim() ?? "";
            if (!text.Contains('.')) text += ".0";
            return Version.TryParse(text, out var v) ? v : new Version(0, 0);
        }

        static Reply SaveAppToken(Req r)
        {
            if (r.NotYours("UserID") is Reply bad) return bad;
            var s = r.Store;
            s.Devices.RemoveAll(d => d.Session == r.Token);
            var device = new DeviceToken
            {
                Id = s.NewDeviceId(), UserId = r.User.Id, Session = r.Token, DeviceTokenText = r.Str("DeviceToken"),
                SerialNo = r.Str("SerialNo"), PhoneModel = r.Str("PhoneModel"),
            };
            s.Devices.Add(device);
            return Reply.Ok(device.Id);
        }

        static Reply LogOut(Req r)
        {
            r.Store.Sessions.Remove(r.Token);
            r.Store.Devices.RemoveAll(d => d.Session == r.Token);
            return Reply.Ok(true);
        }

        // ---- accounts of the same person, and the old app's data

        static Reply SameUserList(Req r)
        {
            var s = r.Store;
            var u = s.UserByName(r.Str("username"));
            if (u == null) return Reply.Fail("There is no account with this user ID.");
            return Reply.Ok(s.SamePerson(u).Select(x => new
            {
                CreatedBy = x.Id, UserName = x.UserName,
                CombinedText = $"{x.UserName} - {x.FullName}, joined {Store.Day(x.Joined)}, {s.Possessions.Count(p => p.OwnerId == x.Id)} record(s)",
            }));
        }

        /// <summary>Moves the data of all the person's accounts into the chosen one, and the old app's data into PrisaNex.</summary>
        static Reply MergeSameUser(Req r)
        {
            var s = r.Store;
            if (r.User != null && r.NotYours("CreatedBy") is Reply bad) return bad;
            var me = r.User ?? s.UserById(r.Int("CreatedBy"));
            if (me == null) return Reply.Fail("Please sign in again.");
            var chosen = s.UserByName(r.Str("UserName"));
            if (chosen == null) return Reply.Fail("There is no account with this user ID.");
            var family = s.SamePerson(me);
            if (!family.Contains(chosen)) return Reply.Fail("That account does not belong to you.");
            foreach (var other in family.Where(x => x != chosen))
            {
                foreach (var p in s.Possessions.Where(p => p.OwnerId == other.Id)) p.OwnerId = chosen.Id;
                foreach (var m in s.Messages)
                {
                    if (m.FromId == other.Id) m.FromId = chosen.Id;
                    if (m.ToId == other.Id) m.ToId = chosen.Id;
                }
                if (s.PackageActive(other) && (!s.PackageActive(chosen) || other.PackageId > chosen.PackageId))
                    (chosen.PackageId, chosen.PackageStart, chosen.PackageUpto, chosen.PaymentForPackage) = (other.PackageId, other.PackageStart, other.PackageUpto, other.PaymentForPackage);
                other.MergedInto = chosen.Id;
            }
            foreach (var p in s.Possessions.Where(p => p.OwnerId == chosen.Id)) p.OldApp = false;
            chosen.ShiftToPrisaNex = true;
            return Reply.Ok(true);
        }

        static Reply LanguageList(Req r)
        {
            if (r.Int("appId") != r.Store.Seed.App.AppId) return Reply.Fail("Unknown app.");
            return Reply.Ok(r.Store.Seed.Languages.Select(l => new { Text = l.Name, Value = l.Code, SelectedValue = l.Id.ToString(), chked = false }));
        }

        static Reply CountryCode(Req r)
        {
            var c = r.Store.Seed.Country(r.IntN("countryId"));
            if (c == null) return Reply.Fail("Please select a country.");
            return Reply.Ok(new[] { new { Text = c.DialCode, Value = c.DialCode, SelectedValue = c.Id.ToString(), chked = false } });
        }

        static Reply OrganizationList(Req r)
        {
            var id = r.IntN("countryId");
            if (id != null && r.Store.Seed.Country(id) == null) return Reply.Fail("Unknown country.");
            return Reply.Ok(r.Store.Seed.Organisations.Where(o => id == null || o.CountryId == id)
                .Select(o => new { Text = o.Name, Value = o.Code, SelectedValue = o.CountryId.ToString(), chked = false }));
        }

        // ---- sign-up and profile

        static Reply SignUp(Req r)
        {
            var s = r.Store;
            var problem = Required(r, ("FName", "Please enter your first name."), ("LName", "Please enter your last name."),
                ("Email", "Please enter your e-mail address."), ("MobileNumber", "Please enter your mobile number."), ("PostCode", "Please enter your post code."))
                ?? EmailProblem(r.Str("Email")) ?? PhoneProblem(r.Str("MobileNumber"), "mobile number");
            if (problem != null) return Reply.Fail(problem);
            if (!ParseDob(r.Str("strDOB") ?? r.Str("DOB"), out var dob)) return Reply.Fail("Please enter your date of birth (ddmmyyyy).");
            var country = s.Seed.Country(r.IntN("CountryId"));
            if (country == null) return Reply.Fail("Please select a country.");
            Organisation org = null;
            if (!string.IsNullOrWhiteSpace(r.Str("OrganisationCode")) && (org = Org(s, r.Str("OrganisationCode"), country.Id)) == null)
                return Reply.Fail("Please enter a valid organisation code.");
            AccessCode access = null;
            if (!string.IsNullOrWhiteSpace(r.Str("AccessCode")) && PackagesApi.AccessCodeProblem(s, null, r.Str("AccessCode"), out access) is string bad)
                return Reply.Fail(bad);

            string name;
            do name = dob.ToString("ddMMyy", CultureInfo.InvariantCulture) + RandomText("abcdefghijkmnpqrstuvwxyz", 4);
            while (s.Users.Any(u => string.Equals(u.UserName, name, StringComparison.OrdinalIgnoreCase)));
            var password = NewPassword();
            var user = s.NewUser(name, password, r.Str("FName").Trim(), r.Str("LName").Trim(), dob, r.Str("Email").Trim(), Digits(r.Str("MobileNumber")), country.Id);
            user.Address = r.Str("Address")?.Trim();
            user.PostCode = r.Str("PostCode").Trim().ToUpperInvariant();
            user.Organisation = org?.Name;
            user.OrganisationCode = org?.Code;
            user.PasswordChanged = false;
            if (access != null) PackagesApi.Redeem(s, user, access);
            s.Mail(user.Email, "Your PrisaNex account",
                $"Welcome {user.FName}. Your user ID is {user.UserName} and your password is {password} - please change it after you sign in.");
            return Reply.Ok(new { Username = user.UserName, Platform = r.Str("Platform"), AppName = s.Seed.App.AppId });
        }

        static object Profile(Store s, User u) => new
        {
            CreatedBy = u.Id, UserID = u.Id, UserName = u.UserName, FName = u.FName, LName = u.LName, Email = u.Email, MobileNumber = u.Mobile,
            EmergencyNo1 = u.EmergencyNo1, EmergencyNo2 = u.EmergencyNo2, PostCode = u.PostCode, Address = u.Address,
            CountryId = u.CountryId, CountryName = s.Seed.Country(u.CountryId)?.Name, CountryCodePreFix = s.Seed.Country(u.CountryId)?.DialCode,
            WatchOrganizer = u.Organisation, Organisation = u.Organisation, OrganisationCode = u.OrganisationCode, AppName = s.Seed.App.AppId,
        };

        static Reply UpdateProfile(Req r)
        {
            if (r.NotYours("CreatedBy", "UserID") is Reply bad) return bad;
            var s = r.Store;
            var problem = Required(r, ("FName", "Please enter your first name."), ("LName", "Please enter your last name."),
                ("Email", "Please enter your e-mail address."), ("MobileNumber", "Please enter your mobile number."), ("PostCode", "Please enter your post code."))
                ?? EmailProblem(r.Str("Email")) ?? PhoneProblem(r.Str("MobileNumber"), "mobile number")
                ?? OptionalPhone(r.Str("EmergencyNo1"), "first emergency number") ?? OptionalPhone(r.Str("EmergencyNo2"), "second emergency number");
            if (problem != null) return Reply.Fail(problem);
            var country = s.Seed.Country(r.IntN("CountryId"));
            if (country == null) return Reply.Fail("Please select a country.");
            Organisation org = null;
            if (!string.IsNullOrWhiteSpace(r.Str("OrganisationCode")))
            {
                if ((org = Org(s, r.Str("OrganisationCode"), country.Id)) == null) return Reply.Fail("Please enter a valid organisation code.");
            }
            else if (!string.IsNullOrWhiteSpace(r.Str("WatchOrganizer")))
            {
                org = s.Seed.Organisations.FirstOrDefault(o => o.CountryId == country.Id && string.Equals(o.Name, r.Str("WatchOrganizer").Trim(), StringComparison.OrdinalIgnoreCase));
                if (org == null) return Reply.Fail("Please select a watch organisation of your country.");
            }
            var u = r.User;
            (u.FName, u.LName, u.Email, u.Mobile, u.PostCode, u.Address) =
                (r.Str("FName").Trim(), r.Str("LName").Trim(), r.Str("Email").Trim(), Digits(r.Str("MobileNumber")), r.Str("PostCode").Trim().ToUpperInvariant(), r.Str("Address")?.Trim());
            (u.EmergencyNo1, u.EmergencyNo2, u.CountryId) = (Digits(r.Str("EmergencyNo1")), Digits(r.Str("EmergencyNo2")), country.Id);
            (u.Organisation, u.OrganisationCode) = (org?.Name, org?.Code);
            return Reply.Ok(Profile(s, u));
        }

        static Reply CheckProfile(Req r)
        {
            var u = r.User;
            var missing = new List<string>();
            if (string.IsNullOrWhiteSpace(u.Mobile)) missing.Add("mobile number");
            if (string.IsNullOrWhiteSpace(u.EmergencyNo1)) missing.Add("first emergency number");
            if (string.IsNullOrWhiteSpace(u.EmergencyNo2)) missing.Add("second emergency number");
            return missing.Count == 0 ? Reply.Ok(true)
                : Reply.Fail($"Your profile is not complete: please add your {string.Join(" and ", missing)}.", 1);
        }

        static Reply DeleteAccount(Req r)
        {
            if (r.NotYours("userId") is Reply bad) return bad;
            var s = r.Store;
            var u = r.User;
            var ids = s.Users.Where(x => x == u || s.UserById(x.Id) == u).Select(x => x.Id).ToHashSet();
            foreach (var p in s.Possessions.Where(p => ids.Contains(p.OwnerId))) foreach (var pic in p.Pictures) s.Pictures.Remove(pic.Key);
            s.Possessions.RemoveAll(p => ids.Contains(p.OwnerId));
            foreach (var m in s.Messages)
            {
                if (ids.Contains(m.FromId)) m.DeletedBySender = true;
                if (ids.Contains(m.ToId)) m.DeletedByRecipient = true;
            }
            foreach (var token in s.Sessions.Where(kv => ids.Contains(kv.Value)).Select(kv => kv.Key).ToList()) s.Sessions.Remove(token);
            s.Devices.RemoveAll(d => ids.Contains(d.UserId));
            s.Users.RemoveAll(x => ids.Contains(x.Id));
            s.Mail(u.Email, "Your PrisaNex account is deleted", $"The account {u.UserName} and all its data have been deleted.");
            return Reply.Ok(true);
        }

        // ---- passwords and codes

        static readonly Regex Strong1 = new(@"^(?=.*[a-z])(?=.*[A-Z])(?=.*[0-9])(?=.{8,})"), Strong2 = new(@"^(?=.*[a-z])(?=.*[0-9])(?=.*[!@#$%^&*])(?=.{8,})");

        static string PasswordProblem(string password, string current)
        {
            if (string.IsNullOrWhiteSpace(password)) return "Please enter a new password.";
            if (!Strong1.IsMatch(password) && !Strong2.IsMatch(password))
                return "The password is too weak: use at least 8 characters with lower-case and upper-case letters and a digit, or lower-case letters, a digit and one of !@#$%^&*.";
            if (password == current) return "The new password must differ from the current one.";
            return null;
        }

        static void SetPassword(User u, string password) { u.Password = password; u.PasswordSetAt = DateTime.Now; u.PasswordChanged = true; }

        static Reply ChangePassword(Req r)
        {
            if (r.NotYours("CreatedBy", "User_Idx") is Reply bad) return bad;
            var u = r.User;
            if (r.Has("UserName") && !NamesSessionUser(r, r.Str("UserName"))) return Reply.Fail("This request is for another user's account.");
            if (u.Password != r.Str("CurrentPassword")) return Reply.Fail("The current password is not correct.");
            if (PasswordProblem(r.Str("NewPassword"), u.Password) is string problem) return Reply.Fail(problem);
            SetPassword(u, r.Str("NewPassword"));
            r.Store.Mail(u.Email, "Your PrisaNex password was changed", $"The password of {u.UserName} was changed on {Store.Day(DateTime.Now)}.");
            return Reply.Ok(true);
        }

        static Reply ResetExpiredPassword(Req r)
        {
            var u = r.Store.UserByName(r.Str("UserName"));
            if (u == null || u.Password != r.Str("CurrentPassword")) return Reply.Fail("The user ID or current password is not correct.");
            if (PasswordProblem(r.Str("NewPassword"), u.Password) is string problem) return Reply.Fail(problem);
            SetPassword(u, r.Str("NewPassword"));
            return Reply.Ok(true);
        }

        static Reply ForgotPasswordCode(Req r)
        {
            var s = r.Store;
            var u = s.UserByName(r.Str("UserName"));
            if (u == null) return Reply.Fail("There is no account with this user ID.");
            var code = new Code { Value = SixDigits(), Expires = DateTime.Now.AddMinutes(30) };
            s.ResetCodes[u.Id] = code;
            s.Mail(u.Email, "PrisaNex password reset", $"Your verification code is {code.Value}. It is valid for 30 minutes.");
            return Reply.Ok(true);
        }

        /// <summary>Checks a forgotten-password code, or the sign-in code that UserAuthentication sent (two-step sign-in).</summary>
        static Reply VerifyCode(Req r)
        {
            var s = r.Store;
            var u = s.UserByName(r.Str("UserName"));
            var given = r.Str("VerificationCode")?.Trim();
            foreach (var codes in new[] { s.ResetCodes, s.SignInCodes })
                if (u != null && codes.TryGetValue(u.Id, out var c) && c.Value == given && c.Expires > DateTime.Now)
                {
                    c.Verified = true;
                    return Reply.Ok(true);
                }
            return Reply.Fail("The user ID or verification code is not correct, or the code has expired.");
        }

        static Reply ResetForgotPassword(Req r)
        {
            var s = r.Store;
            var u = s.UserByName(r.Str("UserName"));
            if (u == null || !s.ResetCodes.TryGetValue(u.Id, out var c) || c.Value != r.Str("VerificationCode")?.Trim() || c.Expires < DateTime.Now)
                return Reply.Fail("The verification code is not correct or has expired. Please ask for a new one.");
            if (PasswordProblem(r.Str("NewPassword"), u.Password) is string problem) return Reply.Fail(problem);
            SetPassword(u, r.Str("NewPassword"));
            s.ResetCodes.Remove(u.Id);
            foreach (var token in s.Sessions.Where(kv => s.UserById(kv.Value) == u).Select(kv => kv.Key).ToList()) s.Sessions.Remove(token);
            return Reply.Ok(true);
        }

        // ---- two-step verification

        static Reply CheckTwoStep(Req r)
        {
            if (!NamesSessionUser(r, r.Str("username"))) return Reply.Fail("This request is for another user's account.");
            return r.User.TwoStep == 0 ? Reply.Ok(true)
                : Reply.Fail("Two step verification is enabled (" + (r.User.TwoStep switch { 1 => "mobile", 2 => "e-mail", _ => "mobile and e-mail" }) + ").");
        }

        static Reply EnableTwoStep(Req r)
        {
            if (r.NotYours("userId") is Reply bad) return bad;
            var s = r.Store;
            var u = r.User;
            int how = r.Int("code");
            if (how is < 1 or > 3) return Reply.Fail("Please choose how you would like to receive the code.");
            if (how != 2 && s.MobileOf(u) == null) return Reply.Fail("Please add your mobile number to your profile first.");
            u.TwoStep = how;
            if (how != 2) s.Text(s.MobileOf(u), "PrisaNex: two step verification is on. Sign-in codes will come to this number.");
            if (how != 1) s.Mail(u.Email, "Two step verification is on", "Sign-in codes for PrisaNex will come to this address.");
            return Reply.Ok(true);
        }

        // ---- helpers

        /// <summary>Whether this user ID is the session's user (or an account merged into it).</summary>
        static bool NamesSessionUser(Req r, string name) =>
            r.Store.Users.FirstOrDefault(x => string.Equals(x.UserName, name?.Trim(), StringComparison.OrdinalIgnoreCase)) is User named && r.Store.UserById(named.Id) == r.User;

        static string Required(Req r, params (string Field, string Message)[] fields) =>
            fields.Where(f => string.IsNullOrWhiteSpace(r.Str(f.Field))).Select(f => f.Message).FirstOrDefault();

        static string EmailProblem(string email) =>
            Regex.IsMatch(email?.Trim() ?? "", @"^[^@\s]+@[^@\s]+\.[^@\s]+$") ? null : "Please enter a valid e-mail address.";

        static string PhoneProblem(string number, string what) =>
            Digits(number) is { Length: >= 7 and <= 15 } ? null : $"Please enter a valid {what}.";

        static string OptionalPhone(string number, string what) => string.IsNullOrWhiteSpace(number) ? null : PhoneProblem(number, what);

        /// <summary>The digits of a phone number (a leading + kept).</summary>
        static string Digits(string number)
        {
            if (string.IsNullOrWhiteSpace(number)) return null;
            var digits = new string(number.Where(char.IsDigit).ToArray());
            return number.TrimStart().StartsWith('+') ? "+" + digits : digits;
        }

        static Organisation Org(Store s, string code, int countryId) =>
            s.Seed.Organisations.FirstOrDefault(o => o.CountryId == countryId && string.Equals(o.Code, code.Trim(), StringComparison.OrdinalIgnoreCase));

        static bool ParseDob(string text, out DateTime dob)
        {
            text = text?.Trim();
            var formats = new[] { "dd-MMM-yyyy", "dd-MMMM-yyyy", "d-MMM-yyyy", "d-MMMM-yyyy", "ddMMyyyy", "yyyy-MM-dd", "dd/MM/yyyy", "dd-MM-yyyy" };
            bool ok = DateTime.TryParseExact(text, formats, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out dob)
                || DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out dob);
            return ok && dob < DateTime.Now.Date && dob.Year > 1900;
        }

        static string SixDigits() => RandomNumberGenerator.GetInt32(100000, 1000000).ToString(CultureInfo.InvariantCulture);

        static string RandomText(string alphabet, int length) =>
            new string(Enumerable.Range(0, length).Select(_ => alphabet[RandomNumberGenerator.GetInt32(alphabet.Length)]).ToArray());

        /// <summary>A password that meets the app's rule: lower-case, upper-case and digits, 10 characters.</summary>
        static string NewPassword()
        {
            var chars = (RandomText("abcdefghijkmnpqrstuvwxyz", 4) + RandomText("ABCDEFGHJKLMNPQRSTUVWXYZ", 3) + RandomText("23456789", 3)).ToArray();
            RandomNumberGenerator.Shuffle(chars.AsSpan());
            return new string(chars);
        }

        static string Mask(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            int at = text.IndexOf('@');
            return at > 1 ? text[0] + new string('*', at - 1) + text.Substring(at)
                : text.Length > 4 ? new string('*', text.Length - 4) + text.Substring(text.Length - 4) : text;
        }
    }
}
