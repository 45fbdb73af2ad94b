/*
 * Holds a tack record that LocalEnvironmentalHelper stores in the local SQLite table under a
 * nullable Guid key. It also has bindable labels that turn a numeric status into text. ReportType
 * reads ToolStatus, and ReportTypeNew reads ReportType, so the two labels are chained.
 */
using System;
using System.Collections.Generic;
using PrisaNex.ViewModels;

namespace PrisaNex.Model
{
    public class SaveTackModel : BaseModel
    {
        [SQLite.PrimaryKeyAttribute]
        public Guid? PrimaryID { get; set; }
        public string Maker { get; set; }
        public string Model { get; set; }
        public int TackTypeID { get; set; }
        public string Description { get; set; }
        public string UniqueID { get; set; }
        public int TackID { get; set; }
        public int RotationAngle { get; set; }
        public string IDNumber { get; set; }
        [SQLite.Ignore]
        public List<ImagePathList> ImageList { get; set; }
        public string TackType { get; set; }
        public byte? ToolStatus { get; set; }
        private string _ReportType;
        public string ReportType
        {
            get
            {
                // ToolStatus 1 gives "Lost" and 2 gives "Stolen". Any other value, null included,
                // returns whatever text was stored last, for example a value set through the
                // setter.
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
        private string _ReportTypeNew;
        public string ReportTypeNew
        {
            get
            {
                // Compares with the digit strings "1" and "2". ReportType's getter turns the text
                // into "Lost" or "Stolen" whenever ToolStatus is 1 or 2, so this only matches when
                // ToolStatus is neither and a digit string was set directly.
                if (ReportType == "1")
                {
                    _ReportTypeNew = "Lost";
                }
                else if (ReportType == "2")
                {
                    _ReportTypeNew = "Stolen";
                }
                return _ReportTypeNew;
            }
            set
            {
                SetProperty(ref _ReportTypeNew, value);
            }
        }
        /// <summary>
        /// Has no column, so it is not restored when a row is loaded from the local table.
        /// </summary>
        [SQLite.Ignore]
        public AppNames AppName { get; set; }
        public string ImagePath { get; set; }
        public int? RecordType { get; set; }
        public string FirstImageStr { get; set; }
        public string SecondImageStr { get; set; }

    }
}
