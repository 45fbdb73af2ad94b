/*
 * A bindable picture tile. ImageSource, ImageNumber, Icon and the IsImage, IsEdit and IsRemove
 * flags notify bound views through SetProperty. ImageID, ImageData and ImagePath are plain
 * properties that raise nothing.
 */
using Prism.Mvvm;
using Xamarin.Forms;

namespace PrisaNex.ViewModels
{
    /// <summary>
    /// A picture tile shown on the pages (taken, replaced or removed in place).
    /// </summary>
    public class ImageModel : BindableBase
    {
        /// <summary>
        /// Changing these three does not refresh the view, so set ImageSource as well when new
        /// bytes arrive.
        /// </summary>
        public int ImageID { get; set; }
        public byte[] ImageData { get; set; }
        public string ImagePath { get; set; }

        /// <summary>
        /// SetProperty raises PropertyChanged only when the new value differs, so assigning the
        /// same ImageSource again does not redraw it.
        /// </summary>
        private ImageSource _ImageSource;
        public ImageSource ImageSource
        {
            get { return _ImageSource; }
            set { SetProperty(ref _ImageSource, value); }
        }

        private string _ImageNumber;
        public string ImageNumber
        {
            get { return _ImageNumber; }
            set { SetProperty(ref _ImageNumber, value); }
        }

        private string _Icon;
        public string Icon
        {
            get { return _Icon; }
            set { SetProperty(ref _Icon, value); }
        }

        private bool _IsImage;
        public bool IsImage
        {
            get { return _IsImage; }
            set { SetProperty(ref _IsImage, value); }
        }

        private bool _IsEdit;
        public bool IsEdit
        {
            get { return _IsEdit; }
            set { SetProperty(ref _IsEdit, value); }
        }

        private bool _IsRemove;
        public bool IsRemove
        {
            get { return _IsRemove; }
            set { SetProperty(ref _IsRemove, value); }
        }
    }
}
