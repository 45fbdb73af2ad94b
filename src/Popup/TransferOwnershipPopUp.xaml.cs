/*
 * A popup page collects a name and an email, checks them as the user types, and passes the trimmed
 * values to a callback given by its creator. Each text change reruns a check that colours the
 * email entry, shows or hides an error label, and enables the confirm button only when the name is
 * non-blank and the email matches a pattern. Saving only invokes the callback, while the tap
 * gesture pops the popup.
 */
using System;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;
using Xamarin.Forms.Xaml;

namespace rentaLix.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TransferOwnershipPopUp : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Set once in the constructor and called with the name first, then the email.
        /// </summary>
        Action<string, string> _action;
        public TransferOwnershipPopUp(Action<string, string> action)
        {
            InitializeComponent();
            _action = action;

        }

        void Save_Clicked(System.Object sender, System.EventArgs e)
        {
            // A null Text reaches the callback as null, and nothing is validated at this point.
            _action.Invoke( (Name.Text)?.Trim(), (Email.Text)?.Trim());
        }

        void CheckNameValidation()
        {
            if (!string.IsNullOrEmpty(Name.Text?.Trim()))
            {
                if (!string.IsNullOrEmpty(Email.Text?.Trim()))
                {
                    if (!string.IsNullOrEmpty(Email.Text?.Trim()) && Regex.IsMatch(Email.Text, "^([\\w.+-]+)@([\\w\\-]+)((\\.([\\w\\-]){2,})+)$", RegexOptions.IgnoreCase))
                    {
                        // The regex already matched in this branch, so the inner test always picks
                        // white for the dark theme or black otherwise.
                        if (Xamarin.Forms.Application.Current.RequestedTheme.ToString() == "Dark")
                            Email.TextColor = Regex.IsMatch(Email.Text, "^([\\w.+-]+)@([\\w\\-]+)((\\.([\\w\\-]){2,})+)$", RegexOptions.IgnoreCase) ? Color.White : Color.Red;
                        else
                            Email.TextColor = Regex.IsMatch(Email.Text, "^([\\w.+-]+)@([\\w\\-]+)((\\.([\\w\\-]){2,})+)$", RegexOptions.IgnoreCase) ? Color.Black : Color.Red;
                        ErrorLabel.IsVisible = false;
                        Confirm.IsEnabled = true;
                    }
                    else
                    {
                        Email.TextColor = Color.Red;
                        ErrorLabel.IsVisible = true;
                        Confirm.IsEnabled = false;
                    }
                }
                else
                {
                    // With a name but a still-blank email, the label and button keep their earlier
                    // state, so no error shows before any email is typed.
                    return;
                }
            }
            else
            {
                // A blank name disables confirm whatever the email holds.
                ErrorLabel.IsVisible = true;
                Confirm.IsEnabled = false;
            }
        }

        /// <summary>
        /// Unlike the name check, a blank email here counts as invalid and turns the entry red.
        /// </summary>
        void CheckValidation()
        {
            if (!string.IsNullOrEmpty(Name.Text?.Trim()))
            {
                if (!string.IsNullOrEmpty(Email.Text?.Trim()) && Regex.IsMatch(Email.Text, "^([\\w.+-]+)@([\\w\\-]+)((\\.([\\w\\-]){2,})+)$", RegexOptions.IgnoreCase))
                {
                    if (Xamarin.Forms.Application.Current.RequestedTheme.ToString() == "Dark")
                        Email.TextColor = Regex.IsMatch(Email.Text, "^([\\w.+-]+)@([\\w\\-]+)((\\.([\\w\\-]){2,})+)$", RegexOptions.IgnoreCase) ? Color.White : Color.Red;
                    else
                        Email.TextColor = Regex.IsMatch(Email.Text, "^([\\w.+-]+)@([\\w\\-]+)((\\.([\\w\\-]){2,})+)$", RegexOptions.IgnoreCase) ? Color.Black : Color.Red;
                    ErrorLabel.IsVisible = false;
                    Confirm.IsEnabled = true;
                }
                else
                {
                    Email.TextColor = Color.Red;
                    ErrorLabel.IsVisible = true;
                    Confirm.IsEnabled = false;
                }
            }
            else
            {
                ErrorLabel.IsVisible = true;
                Confirm.IsEnabled = false;
            }
        }

        async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Pops the topmost popup with animation.
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
        }

        void Name_TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            CheckNameValidation();
        }

        void Email_TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            CheckValidation();
        }
    }
}
