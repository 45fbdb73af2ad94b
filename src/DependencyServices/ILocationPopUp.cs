using System.Threading.Tasks;

namespace rentaLix.DependencyServices
{
    /// <summary>
    /// Location pop up interface.
    /// </summary>
    public interface ILocationPopUp
    {
        byte[] ImageResizer(byte[] imageData, float width, float height);

        /// <summary>
        /// Returns a Task so callers can await the pop-up before going on.
        /// </summary>
        Task LocationPopup();

        void OpenAppSettings();
    }
}
