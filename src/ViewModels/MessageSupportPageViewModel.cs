/*
 * Backs a support form: the user picks a subject, writes a description, optionally attaches a
 * picture and sends it to the server. SelectSubject fills Subject and the byte Value from a
 * two-item popup. CameraAndShotCommand keeps one picture's bytes. SendCommand checks subject and
 * description before building a SupportMessageModel from these fields. The IsSubject and IsDes
 * flags drive validation hints, and the two button colours show which picture source was used
 * last.
 */
using Prism.Commands;
using Prism.Navigation;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using rentaLix.GlobalPopUpAndLoading;
using rentaLix.Helpers;
using rentaLix.ServiceConfiguration;
using PrisaNex.AppResource;
using PrisaNex.Model;
using Xamarin.Essentials;
using Xamarin.Forms;


namespace rentaLix.ViewModels
{
    public class MessageSupportPageViewModel : ViewModelBase
    {
        /// <summary>
        /// Captured once when the view model is built, formatted as day, short month name and year,
        /// two spaces, then 24-hour time.
        /// </summary>
        private string date = DateTime.Now.ToString("dd-MMM-yyyy  HH:mm");
        /// <summary>
        /// Capitalises only the first character and leaves the rest untouched, e.g. "hello world"
        /// becomes "Hello world" and "a" becomes "A"; null and empty strings come back unchanged.
        /// </summary>
        public string ToTitleCase(string str)
        {
            if (str == null) return str;


            return str.Length > 1 ? char.ToUpper(str[0]) + str.Substring(1) : str.ToUpper();
        }
        public string Date { get => date; set => SetProperty(ref date, value); }

        /// <summary>
        /// Both picture buttons start in the same colour; CameraAndShotCommand turns the one that
        /// supplied the picture green.
        /// </summary>
        private Color _BtnAddColor = Color.FromHex("#a2320c");
        public Color BtnAddColor { get => _BtnAddColor; set => SetProperty(ref _BtnAddColor, value); }
        private Color _BtnUseColor = Color.FromHex("#a2320c");
        public Color BtnUseColor { get => _BtnUseColor; set => SetProperty(ref _BtnUseColor, value); }

        private string _SelectCube;

        public string SelectCube { get => _SelectCube; set => SetProperty(ref _SelectCube, value); }

        /// <summary>
        /// The localized placeholder doubles as the "nothing chosen" marker: SendCommand compares
        /// Subject with it to detect a missing subject.
        /// </summary>
        private string subject = AppResources.SelectSubject;
        readonly WebServiceManager webServiceManager;
        private readonly INavigationService _navigationService;

        public string Subject { get => subject; set => SetProperty(ref subject, value); }

        private bool _IsSubject;

        public bool IsSubject { get => _IsSubject; set => SetProperty(ref _IsSubject, value); }
        private bool _IsCube;

        public bool IsCube { get => _IsCube; set => SetProperty(ref _IsCube, value); }

        private bool _IsDes;

        public bool IsDes { get => _IsDes; set => SetProperty(ref _IsDes, value); }

        private string _Description;

        public string Description
        {
            // Reading the property also updates IsDes: a non-null value that is empty after
            // trimming sets it, any other non-null value clears it, and null leaves it as it was.
            // The text returned goes through ToTitleCase, so bindings and SendCommand see it with
            // a capital first letter.
            get
            {
                if(_Description != null)
                {
                    if (string.IsNullOrEmpty(_Description?.Trim()))
                    {
                        IsDes = true;
                    }
                    else
                    {
                        IsDes = false;
                    }
                }
                return ToTitleCase(_Description);
            }
            set => SetProperty(ref _Description, value);
        }

        public MessageSupportPageViewModel(INavigationService navigationService) : base(navigationService)
        {
            webServiceManager = new WebServiceManager();
            _navigationService = navigationService;
        }

        public DelegateCommand<string> SendCommand
        {
            // The parameter picks the action: "send" submits, "cancel" goes back, and any other
            // value does nothing.
            get => new DelegateCommand<string>(async (string x) =>
            {
                switch (x)
                {
                    case "send":

                        // Validation stops at the first failure and only raises the matching flag,
                        // leaving the other as it was.
                        if (Subject == AppResources.SelectSubject)
                        {
                            IsSubject = true;
                            return;
                        }


                        if (string.IsNullOrEmpty(Description?.Trim()))
                        {
                            IsDes = true;
                            return;
                        }

                        // Subject carries the numeric Value rather than the display text,
                        // BugPicture stays null unless a picture was taken, CubeOrTagID comes from
                        // deviceId, and CreatedBy falls back to 0 when no UserID is stored.
                        SupportMessageModel obj = new SupportMessageModel
                        {
                            DeviceType = Device.RuntimePlatform,
                            BugPicture = picture,
                            Description = Description,
                            Subject = Value,
                            CreatedBy = Preferences.Get("UserID", 0),
                            SendDate = DateTime.Now,
                            CubeOrTagID = deviceId,
                            AppID = AppNames.PrisaNex,
                        };

                        IsBusy = true;
                        LoadingText = AppResources.Pleasewait;
                        var result = await webServiceManager.SupportMessage(obj);
                        IsBusy = false;
                        // On success the thank-you alert is shown and the page is closed; on
                        // failure the server's ErrorMessage is shown and the form keeps its
                        // contents.
                        if (result.ErrorCode == 0)
                        {
                            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new GlobalPopUpAndLoading.AlertPop_Up(AppResources.Success, AppResources.ThankYouSupport, null, null), true);
                            await _navigationService.GoBackAsync();
                        }
                        else
                        {
                            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new GlobalPopUpAndLoading.AlertPop_Up(AppResources.Alert, result.ErrorMessage, null, null), true);
                        }

                        break;

                    case "cancel":
                        await _navigationService.GoBackAsync();
                        break;
                }


            });
        }

        /// <summary>
        /// Subject code set by SelectSubject; it is 0 until a subject is picked.
        /// </summary>
        public byte Value { get; set; }
        public int deviceId { get; set; }
        public DelegateCommand<string> SelectSubject
        {
            get
            {
                return new DelegateCommand<string>(async z =>
                {

                    if (z == "subject")
                    {
                        // Fixed choices whose Value strings are parsed into the byte Value, so
                        // "Issue" sends 4 and "feed-back" sends 3.
                        List<ItemModel> subjectList = new List<ItemModel>
                        {
                            new ItemModel { Text = "Issue", Value = "4"},
                            new ItemModel { Text = "feed-back", Value = "3" }

                        };
                        await PopupNavigation.Instance.PushAsync(new MessageListPopup(subjectList, x =>
                        {
                            var obj = x as ItemModel;
                            // Picking a subject also clears the subject validation flag.
                            Subject = obj.Text;
                            Value = byte.Parse(obj.Value);
                            IsSubject = false;
                        }, AppResources.Subject), true);
                    }

                });

            }
        }
        /// <summary>
        /// Bytes of the most recent picture; a later capture from either source replaces it.
        /// </summary>
        byte[] picture;
        public DelegateCommand<string> CameraAndShotCommand
        {
            get
            {
                return new DelegateCommand<string>(async x =>
                {
                    try
                    {
                        switch (x)
                        {
                            case "camera":
                                // The two buttons differ only in the flag passed to CameraService;
                                // a null result leaves the previous picture and colours in place.
                                var result = await CommanHelper.CameraService(false);
                                if (result is null)
                                    return;
                                picture = result.Item1;
                                // The chosen source turns green and the other button gets a fixed
                                // colour, #b85404 here but the starting #a2320c in the "shot"
                                // branch.
                                BtnAddColor = Color.Green;
                                BtnUseColor = Color.FromHex("#b85404");
                                break;

                            case "shot":
                                var shotResult = await CommanHelper.CameraService(true);
                                if (shotResult != null)
                                {
                                    picture = shotResult.Item1;
                                    BtnUseColor = Color.Green;
                                    BtnAddColor = Color.FromHex("#a2320c");
                                }
                                break;

                        }
                    }
                    catch (Exception e)
                    {
                        // Failures are only written to the console; the user sees no alert.
                        Console.WriteLine(e.Message);
                    }
                }
                );
            }
        }


    }
}
