/*
 * A XAML markup extension that looks up Text as a resource key in the current AppResources
 * culture. A null key gives an empty string.
 */
using System;
using PrisaNex.AppResource;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace rentaLix.Helpers
{
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return Text == null ? string.Empty : AppResources.ResourceManager.GetString(Text, AppResources.Culture);
        }
    }
}
