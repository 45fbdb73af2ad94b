/*
 * Code-behind for a registration form that marks required fields, tidies typed names and checks a
 * typed date of birth. It takes its view model from the binding context each time the page
 * appears, and the focus handlers then write cleaned values and DOB error state back to it. A raw
 * eight-digit birthdate is kept in a field so it can be restored when the entry is focused again.
 */
using System;
using System.Globalization;
using rentaLix.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace rentaLix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("Views\\RegistrationPage.xaml")]
    public partial class RegistrationPage : ContentPage
    {
        private RegistrationPageViewModel viewModel;
        /// <summary>
        /// Holds the raw text last typed into the birthdate entry.
        /// </summary>
        string typedBirthdate = "";
        public RegistrationPage()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception)
            {

            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The focus handlers below use this reference, so they depend on the binding context
            // being a RegistrationPageViewModel by the time they fire.
            viewModel = BindingContext as RegistrationPageViewModel;
            // The " *" suffix marks each of these fields as required.
            F_NAME.Placeholder = PrisaNex.AppResource.AppResources.FirstName + " " + "*";
            LAST_NAME.Placeholder = PrisaNex.AppResource.AppResources.LastName+ " " + "*";
            birthdate.Placeholder = PrisaNex.AppResource.AppResources.DOB1+ " " + "*";
            EMAIL.Placeholder = PrisaNex.AppResource.AppResources.Email + " " + "*";
            POST_CODE.Placeholder = PrisaNex.AppResource.AppResources.PostCode + " " + "*";
            MOBILE.Placeholder = PrisaNex.AppResource.AppResources.Mobile + " " + "*";
            LABEL_COUNTRY.Text = PrisaNex.AppResource.AppResources.coun + " " + "*";
        }

        /// <summary>
        /// Returns true only for a parseable date strictly before today; today's date, a future
        /// date or text that does not parse all give false.
        /// </summary>
        private bool ValidateDatePast(string date)
        {
            DateTime dateTime;
            
            try
            {
                
                // Convert.ToDateTime parses with the current culture.
                dateTime = Convert.ToDateTime(date);
                if (dateTime.Date < DateTime.Now.Date)
                {
                    return true;
                }
                else
                {
                    return false;
                }
             }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
                return false;
             }

            
           
        }
        /// <summary>
        /// Returns true when the text parses as a date with the current culture, and false
        /// otherwise.
        /// </summary>
        private bool ValidateDate(string date)
        {
            DateTime dateTime;
            try
            {
                dateTime = Convert.ToDateTime(date);
                return true;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
                return false;
            }
            
        }

        /// <summary>
        /// Removes every space as it is typed. The change made here raises the event again, but
        /// that pass finds no spaces and leaves the text unchanged.
        /// </summary>
        private void EntryWithoutUnderLine_TextChanged(object sender, TextChangedEventArgs e)
        {

            (sender as Entry).Text = (sender as Entry).Text.Replace(" ", "");
        }

        private void EntryWithoutUnderLine_Unfocused(object sender, FocusEventArgs e)
        {
            viewModel.FName = FirstLetterToUpper(viewModel.FName);
        }

       
        private void EntryWithoutUnderLine_Unfocused_1(object sender, FocusEventArgs e)
        {
            viewModel.LName = FirstLetterToUpper(viewModel.LName);
        }

        private void EntryWithoutUnderLine_Unfocused_2(object sender, FocusEventArgs e)
        {
            viewModel.Address = FirstLetterToUpper(viewModel.Address);
        }

        /// <summary>
        /// Lowercases and then title-cases longer strings, so "mARY ann" becomes "Mary Ann". A
        /// single character is uppercased, and an empty string comes back empty.
        /// </summary>
        public string FirstLetterToUpper(string str)
        {
            if (str == null)
                return null;

            if (str.Length > 1)
                return CultureInfo.CurrentCulture.TextInfo.ToTitleCase(str.ToLower());

            return str.ToUpper();
        }

        private void birthdate_Unfocused(object sender, FocusEventArgs e)
        {
            try
            {
                // The text is saved even when it turns out to be invalid, so the focus handler can
                // put it back.
                string entryText = birthdate.Text;
                typedBirthdate = entryText;
                if (!string.IsNullOrEmpty(entryText?.Trim()))
                {
                    // An 11-character entry returns at once and leaves DOB and its message as they
                    // were.
                    if (entryText.Length==11)
                    {
                        return;
                    }
                    else if (entryText.Contains("-"))
                    {
                        // A dash means the user typed separators; only eight plain digits are
                        // accepted.
                        viewModel.IsDOB = true;
                        viewModel.DOBMessage = "Format - ddmmyyyy ";
                        return;
                    }
                    else if (entryText.Length == 8)
                    {
                        // For example "25121990" splits into day "25", month "12" and year "1990".
                        // Text that is not digits makes Convert.ToInt32 throw, and the catch below
                        // shows the format message.
                        string day = entryText.Substring(0, 2);
                        string month = entryText.Substring(2, 2);
                        string year = entryText.Substring(4, 4);
                        
                        // Only months above 12 are rejected here, so "00" goes on to ValidateDate.
                        if (Convert.ToInt32(month) > 12)
                        {
                            viewModel.IsDOB = true;
                            viewModel.DOBMessage = "Format - ddmmyyyy ";
                            return;
                        }

                        viewModel.IsDOB = false;
                        // Raised from the 8 set on focus so that a value longer than eight
                        // characters fits in the entry.
                        birthdate.MaxLength = 13;

                        // The month number is cast to the Month enum, and its name goes between
                        // dashes, e.g. "25-" + (Month)12 + "-1990".
                        string entryDate = day + "-" + (Month)Convert.ToInt32(month) + "-" + year;

                        if (ValidateDate(entryDate))
                        {
                            viewModel.DOB = entryDate;
                            viewModel.IsDOB = false;
                        }
                        else
                        {
                            viewModel.IsDOB = true;
                            viewModel.DOBMessage = "Format - ddmmyyyy ";
                            return;
                        }

                        // Only runs after the parse succeeds. A date that is today or later still
                        // sets DOB, but the past-date message is shown.
                        if (ValidateDatePast(entryDate))
                        {
                            viewModel.DOB = entryDate;
                            viewModel.IsDOB = false;
                        }
                        else
                        {
                            viewModel.IsDOB = true;
                            viewModel.DOBMessage = PrisaNex.AppResource.AppResources.PastDate;
                        }

                    }
                    else
                    {
                        viewModel.IsDOB = true;
                        viewModel.DOBMessage = "Format - ddmmyyyy ";
                    }
                }
                else
                {
                    viewModel.IsDOB = true;
                    viewModel.DOBMessage = PrisaNex.AppResource.AppResources.PleaseselectyourDOB;
                }
            }
            catch(Exception ex)
            {
                System.Console.WriteLine(ex.Message);
                viewModel.IsDOB = true;
                viewModel.DOBMessage = "Format - ddmmyyyy ";
            }
            
        }

        /// <summary>
        /// Restores the raw digits and limits input to eight characters for the ddmmyyyy format.
        /// </summary>
        private void birthdate_Focused(object sender, FocusEventArgs e)
        {
            birthdate.Text = typedBirthdate;
            birthdate.MaxLength = 8;
        }
    }
}
