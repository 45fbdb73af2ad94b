/*
 * Wraps each server action in a typed method that serializes its input and hands it to a
 * WebService. WebService adds the stored bearer token, sends the request, and turns failed
 * requests or unreadable answers into a result with ErrorCode -1. Models are posted through Json.
 * Scalar inputs are wrapped in anonymous objects, so their parameter names become the JSON keys
 * or, through Query, the query keys. The last argument of each call picks the tackapi/ base or the
 * api/ base. Callers read ErrorCode and Data from the result rather than catching exceptions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PrisaNex.Model;
using PrisaNex.ViewModels;

namespace rentaLix.ServiceConfiguration
{
    /// <summary>
    /// The app's calls to its server. Each action is named after its method; a model travels as the JSON body,
    /// scalar arguments travel under their parameter names (JSON body for POST, query string for GET).
    /// </summary>
    public class WebServiceManager
    {
        /// <summary>
        /// WebService keeps one static HttpClient, so creating a manager for each call, as
        /// NumberPlatePopup does, opens no new client.
        /// </summary>
        private readonly IWebService webService;

        public WebServiceManager()
        {
            webService = new WebService();
        }

        #region Account and sign-in

        /// <summary>
        /// The action name comes from nameof, so renaming this method or any other here changes the
        /// URL it calls.
        /// </summary>
        public Task<WebServiceResult<TwoStepAuthModel>> UserAuthentication(AccountModelReq model)
        {
            return webService.PostAsync<TwoStepAuthModel>(nameof(UserAuthentication), Json(model), false);
        }

        public Task<WebServiceResult<clsAccessToken>> UserLoginAsync(AccountModelReq model)
        {
            return webService.PostAsync<clsAccessToken>(nameof(UserLoginAsync), Json(model), false);
        }

        public Task<WebServiceResult<DeviceDetailsModel>> CheckUserTokenAsync(DeviceDetailsModel model)
        {
            return webService.PostAsync<DeviceDetailsModel>(nameof(CheckUserTokenAsync), Json(model), false);
        }

        public Task<WebServiceResult<AppDetails>> CheckLatestAppVersionAsync(AppDetails model)
        {
            return webService.PostAsync<AppDetails>(nameof(CheckLatestAppVersionAsync), Json(model), false);
        }

        /// <summary>
        /// Data is an int. On a failed call, WebService builds the result without Data, so Data
        /// stays 0.
        /// </summary>
        public Task<WebServiceResult<int>> SavaAppToken(LogOutModel model)
        {
            return webService.PostAsync<int>(nameof(SavaAppToken), Json(model), false);
        }

        public Task<WebServiceResult<ObservableCollection<SameUsersForPrisaNex>>> GetSameUserWathcItList(string username)
        {
            // The username is escaped into the query, so spaces or '@' arrive intact. A null
            // username drops the key, and the bare action URL is requested.
            return webService.GetAsync<ObservableCollection<SameUsersForPrisaNex>>(nameof(GetSameUserWathcItList), Query(new { username }), false);
        }

        public Task<WebServiceResult<bool>> MergeSameUserWathcIt(SameUsersForPrisaNex model)
        {
            return webService.PostAsync<bool>(nameof(MergeSameUserWathcIt), Json(model), false);
        }

        public Task<WebServiceResult<List<CSelectItem>>> GetAppLanguageList(int appId)
        {
            // The int is always present, so appId 7 gives ?appId=7.
            return webService.GetAsync<List<CSelectItem>>(nameof(GetAppLanguageList), Query(new { appId }), false);
        }

        public Task<WebServiceResult<bool>> LogOutApi()
        {
            // No user id travels in the body; the only identity sent is the bearer token that
            // WebService adds when one is stored.
            return webService.PostAsync<bool>(nameof(LogOutApi), "{}", false);
        }

        public Task<WebServiceResult<AccountModelReq>> SignupApi(SingupModel model)
        {
            return webService.PostAsync<AccountModelReq>(nameof(SignupApi), Json(model), false);
        }

        public Task<WebServiceResult<ObservableCollection<ItemModel>>> GetCountry()
        {
            // An empty query string, so GetAsync appends no '?' to the action URL.
            return webService.GetAsync<ObservableCollection<ItemModel>>(nameof(GetCountry), "", false);
        }

        public Task<WebServiceResult<List<CSelectItem>>> CountryCode(int? countryId)
        {
            // countryId is nullable. Query skips nulls, so a null sends no countryId key at all
            // rather than an empty one.
            return webService.GetAsync<List<CSelectItem>>(nameof(CountryCode), Query(new { countryId }), false);
        }

        public Task<WebServiceResult<List<CSelectItem>>> GetOrganizationList(int? countryId)
        {
            // Same null rule as CountryCode.
            return webService.GetAsync<List<CSelectItem>>(nameof(GetOrganizationList), Query(new { countryId }), false);
        }

        public Task<WebServiceResult<UserDetailsModel>> GetUserDetails(int userId)
        {
            return webService.GetAsync<UserDetailsModel>(nameof(GetUserDetails), Query(new { userId }), false);
        }

        public Task<WebServiceResult<UserDetailsModel>> UpdateUserProfile(UserDetailsModel model)
        {
            return webService.PostAsync<UserDetailsModel>(nameof(UpdateUserProfile), Json(model), false);
        }

        public Task<WebServiceResult<bool>> CheckUserProfile()
        {
            // Data is false both for a negative answer and for a failed call, so only ErrorCode
            // tells the two apart.
            return webService.GetAsync<bool>(nameof(CheckUserProfile), "", false);
        }

        public Task<WebServiceResult<bool>> DeleteAccount(int userId)
        {
            // The body is {"userId":n}. The key follows the parameter name, so renaming the
            // parameter changes what the server receives.
            return webService.PostAsync<bool>(nameof(DeleteAccount), Json(new { userId }), false);
        }

        public Task<WebServiceResult<bool>> ChangePassword(ChangePasswordModel model)
        {
            return webService.PostAsync<bool>(nameof(ChangePassword), Json(model), false);
        }

        public Task<WebServiceResult<bool>> ResetExpiredPassword(PasswordResetModel model)
        {
            // The reset and token calls below differ only in action name. Each posts the whole
            // PasswordResetModel, so fields an action does not use still travel, as null when
            // unset.
            return webService.PostAsync<bool>(nameof(ResetExpiredPassword), Json(model), false);
        }

        public Task<WebServiceResult<bool>> ResetForgotPassword(PasswordResetModel model)
        {
            return webService.PostAsync<bool>(nameof(ResetForgotPassword), Json(model), false);
        }

        public Task<WebServiceResult<bool>> ForgotpasswordGenerateToken(PasswordResetModel model)
        {
            return webService.PostAsync<bool>(nameof(ForgotpasswordGenerateToken), Json(model), false);
        }

        public Task<WebServiceResult<bool>> ForgotPasswordVerifyToken(PasswordResetModel model)
        {
            return webService.PostAsync<bool>(nameof(ForgotPasswordVerifyToken), Json(model), false);
        }

        public Task<WebServiceResult<bool>> Check2StepVerification(string username)
        {
            return webService.GetAsync<bool>(nameof(Check2StepVerification), Query(new { username }), false);
        }

        public Task<WebServiceResult<bool>> Enable2StepVerificationCode(int userId, int code)
        {
            // Both ints go in one JSON body, shaped as {"userId":..,"code":..}.
            return webService.PostAsync<bool>(nameof(Enable2StepVerificationCode), Json(new { userId, code }), false);
        }

        public Task<WebServiceResult<bool>> DisableTwoStepVerification(int userId)
        {
            return webService.PostAsync<bool>(nameof(DisableTwoStepVerification), Json(new { userId }), false);
        }

        #endregion

        #region Packages

        public Task<WebServiceResult<UserPackageModel>> ToolUserBoughtPackageApi(int userId)
        {
            return webService.GetAsync<UserPackageModel>(nameof(ToolUserBoughtPackageApi), Query(new { userId }), false);
        }

        public Task<WebServiceResult<TotalToolModal>> UserTotalToolsLeft(int userId)
        {
            return webService.GetAsync<TotalToolModal>(nameof(UserTotalToolsLeft), Query(new { userId }), false);
        }

        public Task<WebServiceResult<ObservableCollection<SubscriptionModel>>> TackUserPackage()
        {
            // The only package call on the tackapi/ base; it sends no arguments.
            return webService.GetAsync<ObservableCollection<SubscriptionModel>>(nameof(TackUserPackage), "", true);
        }

        public Task<WebServiceResult<PaymentModel>> PrePaymentApi(PaymentModel model)
        {
            // Posted before the store purchase; the server's PaymentModel answer is read back from
            // Data.
            return webService.PostAsync<PaymentModel>(nameof(PrePaymentApi), Json(model), false);
        }

        public Task<WebServiceResult<PaymentModel>> PostPaymentApi(PaymentModel model)
        {
            // Posted after the store purchase, with the same model shape as PrePaymentApi.
            return webService.PostAsync<PaymentModel>(nameof(PostPaymentApi), Json(model), false);
        }

        public Task<WebServiceResult<bool>> UpdatePackageByAccessCode(UserAccessCodeModel model)
        {
            return webService.PostAsync<bool>(nameof(UpdatePackageByAccessCode), Json(model), false);
        }

        #endregion

        #region Possessions

        public Task<WebServiceResult<List<MyPossessionsListModel>>> GetPossessionsList(FilterData model)
        {
            // Reads a page of possessions by POST, sending FilterData as the JSON body, on the
            // tackapi/ base.
            return webService.PostAsync<List<MyPossessionsListModel>>(nameof(GetPossessionsList), Json(model), true);
        }

        public Task<WebServiceResult<ObservableCollection<ItemModel>>> PetTypeList(int type)
        {
            return webService.GetAsync<ObservableCollection<ItemModel>>(nameof(PetTypeList), Query(new { type }), true);
        }

        public Task<WebServiceResult<ObservableCollection<ItemModel>>> HorseTypeList()
        {
            return webService.GetAsync<ObservableCollection<ItemModel>>(nameof(HorseTypeList), "", true);
        }

        public Task<WebServiceResult<bool>> SaveTack(SaveTackModel model)
        {
            return webService.PostAsync<bool>(nameof(SaveTack), Json(model), true);
        }

        public Task<WebServiceResult<bool>> SaveHorseDetails(SaveHorseModel model)
        {
            return webService.PostAsync<bool>(nameof(SaveHorseDetails), Json(model), true);
        }

        public Task<WebServiceResult<SaveTackModel>> MyPossessionTackData(int id, byte type)
        {
            // type is a byte, and Query writes it as plain digits, so id 12 and type 3 give
            // ?id=12&type=3.
            return webService.GetAsync<SaveTackModel>(nameof(MyPossessionTackData), Query(new { id, type }), true);
        }

        public Task<WebServiceResult<HorseListModel>> MyPossessionHorseData(int id, byte type)
        {
            // Returns a HorseListModel, whose ReportType getter derives "Lost" or "Stolen" from
            // ToolStatus.
            return webService.GetAsync<HorseListModel>(nameof(MyPossessionHorseData), Query(new { id, type }), true);
        }

        public Task<WebServiceResult<bool>> DeletePossessionData(int id, byte type)
        {
            // The same id and type pair as the reads above, but posted as JSON, where the byte
            // serializes as a plain number.
            return webService.PostAsync<bool>(nameof(DeletePossessionData), Json(new { id, type }), true);
        }

        public Task<WebServiceResult<bool>> TackReportApi(ReportModel model)
        {
            // The ReportModel enums serialize as numbers because no string enum converter is set,
            // so Stolen goes as 2 and Horse as 2.
            return webService.PostAsync<bool>(nameof(TackReportApi), Json(model), true);
        }

        public Task<WebServiceResult<bool>> SaveToolFoundReport(int id, int type)
        {
            return webService.PostAsync<bool>(nameof(SaveToolFoundReport), Json(new { id, type }), true);
        }

        public Task<WebServiceResult<bool>> EmailForTransferOwnershipApi(TransferOwnershipModel model)
        {
            return webService.PostAsync<bool>(nameof(EmailForTransferOwnershipApi), Json(model), true);
        }

        #endregion

        #region Dodgy gear and vehicles

        public Task<WebServiceResult<List<DodgyGearModel>>> GetDodgyList(int userId, int pageIndex, int pageSize, string filter, string searchText, int searchType)
        {
            // Nulls are dropped from the query. For example, userId 5, pageIndex 1, pageSize 20,
            // filter null, searchText "red saddle" and searchType 0 send userId=5, pageIndex=1,
            // pageSize=20, searchText=red%20saddle and searchType=0, with no filter key.
            return webService.GetAsync<List<DodgyGearModel>>(nameof(GetDodgyList), Query(new { userId, pageIndex, pageSize, filter, searchText, searchType }), true);
        }

        public Task<WebServiceResult<SaveTackModel>> GetTackDetails(int lostId, int typeId)
        {
            return webService.GetAsync<SaveTackModel>(nameof(GetTackDetails), Query(new { lostId, typeId }), true);
        }

        public Task<WebServiceResult<SaveHorseModel>> GetHorseDetails(int lostId, int typeId)
        {
            return webService.GetAsync<SaveHorseModel>(nameof(GetHorseDetails), Query(new { lostId, typeId }), true);
        }

        public Task<WebServiceResult<bool>> ContactOwnerApi(ContactOwnerModel model)
        {
            // The nullable Latitude and Longitude of ContactOwnerModel go as JSON null when unset.
            return webService.PostAsync<bool>(nameof(ContactOwnerApi), Json(model), true);
        }

        public Task<WebServiceResult<string>> GetNumberPlate(VehiclModel model)
        {
            // Unlike the lost-gear calls above, the vehicle calls use the api/ base.
            return webService.PostAsync<string>(nameof(GetNumberPlate), Json(model), false);
        }

        public Task<WebServiceResult<bool>> SaveDodgyVichal(DodgyVehicleModel model)
        {
            return webService.PostAsync<bool>(nameof(SaveDodgyVichal), Json(model), false);
        }

        public Task<WebServiceResult<DVLAModel>> GetDVLADetails(string plate)
        {
            // Posts {"plate":...}. NumberPlatePopup trims the plate before calling and treats
            // ErrorCode 0 with non-null Data as a match.
            return webService.PostAsync<DVLAModel>(nameof(GetDVLADetails), Json(new { plate }), false);
        }

        #endregion

        #region Messages and emergency

        public Task<WebServiceResult<string>> MessageCount(int userId)
        {
            return webService.GetAsync<string>(nameof(MessageCount), Query(new { userId }), false);
        }

        public Task<WebServiceResult<List<MessageListModel>>> GetMessages(int userId, int pageIndex, int pageSize, int messageId, int mailId)
        {
            return webService.GetAsync<List<MessageListModel>>(nameof(GetMessages), Query(new { userId, pageIndex, pageSize, messageId, mailId }), false);
        }

        public Task<WebServiceResult<bool>> ReadMessage(string messageId)
        {
            // messageId is a string here, so the body holds a JSON string such as
            // {"messageId":"42"}, whereas DeleteMessage sends a number.
            return webService.PostAsync<bool>(nameof(ReadMessage), Json(new { messageId }), false);
        }

        public Task<WebServiceResult<bool>> DeleteMessage(int messageId)
        {
            return webService.PostAsync<bool>(nameof(DeleteMessage), Json(new { messageId }), false);
        }

        public Task<WebServiceResult<bool>> SupportMessage(SupportMessageModel model)
        {
            return webService.PostAsync<bool>(nameof(SupportMessage), Json(model), false);
        }

        public Task<WebServiceResult<UserLocationDetails>> EmergencyAlert(decimal latitude, decimal longitude)
        {
            // Newtonsoft writes decimals in invariant form, so 51.5 is sent as 51.5 whatever the
            // device culture.
            return webService.PostAsync<UserLocationDetails>(nameof(EmergencyAlert), Json(new { latitude, longitude }), false);
        }

        #endregion

        /// <summary>
        /// A null model serializes to the text null. PostAsync sends that as is, because it turns
        /// only a null or empty string into {}.
        /// </summary>
        private static string Json(object data)
        {
            return JsonConvert.SerializeObject(data);
        }

        /// <summary>
        /// Query string of the (anonymous) object's properties, e.g. "userId=5&amp;type=4"; null values are left out.
        /// </summary>
        private static string Query(object data)
        {
            var pairs = new List<string>();
            // Reads every public property of the anonymous object by reflection.
            foreach (var property in data.GetType().GetProperties())
            {
                object value = property.GetValue(data);
                // Skipping nulls is what lets optional arguments such as countryId or searchText
                // vanish from the URL.
                if (value != null)
                {
                    // Invariant culture keeps the '.' in decimals, and escaping keeps reserved
                    // characters in values from splitting pairs, so "a&b" becomes a%26b.
                    pairs.Add(property.Name + "=" + Uri.EscapeDataString(Convert.ToString(value, CultureInfo.InvariantCulture)));
                }
            }
            // With no pairs this returns an empty string, and GetAsync then requests the action
            // URL without a '?'.
            return string.Join("&", pairs);
        }
    }
}
