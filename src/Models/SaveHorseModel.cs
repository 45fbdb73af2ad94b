/*
 * Holds a pet record that LocalEnvironmentalHelper inserts, lists, searches and deletes in the
 * local SQLite table. Rows are keyed by a nullable Guid. Properties marked Ignore get no column,
 * so HorseImageList and AppName come back unset when a row is read from the table.
 */
using System;
using System.Collections.Generic;
using PrisaNex.ViewModels;

namespace PrisaNex.Model
{
    public class SaveHorseModel : BaseModel
    {
        /// <summary>
        /// Primary key: Search_Pet_FromLocalDB matches on this value and Delete_Pet_FromLocalDB
        /// deletes by it.
        /// </summary>
        [SQLite.PrimaryKeyAttribute]
        public Guid? PrimaryID { get; set; }
        public int HorseDetailID { get; set; }
        public int? HorseTypeID { get; set; }
        public string Breed { get; set; }
        public string Color { get; set; }
        public string Description { get; set; }
        public string EquineID { get; set; }
        public string UniqueID { get; set; }
        public int RotationAngle { get; set; }
        [SQLite.Ignore]
        public List<ImagePathList> HorseImageList { get; set; }
        public string FirstImageStr { get; set; }
        public string SecondImageStr { get; set; }
        public string ThirdImageStr { get; set; }
        public string ForthImageStr { get; set; }
        public string HorseType { get; set; }
        public byte? ToolStatus { get; set; }
        public string Name { get; set; }
        public byte RecordType { get; set; }
        [SQLite.Ignore]
        public AppNames? AppName { get; set; }
    }

}
