using PrisaNex.Model;

namespace PrisaNex.ViewModels
{
    /// <summary>
    /// A horse or pet as read from the server; ReportType is "Lost" or "Stolen" while it is reported.
    /// </summary>
    public class HorseListModel : SaveHorseModel
    {
        private string _ReportType;
        public string ReportType
        {
            get
            {
                if (ToolStatus == 1)
                {
                    _ReportType = "Lost";
                }
                else if (ToolStatus == 2)
                {
                    _ReportType = "Stolen";
                }
                return _ReportType;
            }
            set
            {
                SetProperty(ref _ReportType, value);
            }
        }
    }
}
