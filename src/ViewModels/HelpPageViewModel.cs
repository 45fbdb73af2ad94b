/*
 * Provides an empty bindable view model for the help page.
 */
using Prism.Mvvm;

namespace rentaLix.ViewModels
{
    public class HelpPageViewModel: BindableBase
    {
    }
}
