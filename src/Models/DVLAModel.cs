namespace PrisaNex.Model
{
    /// <summary>
    /// DVLA record of a vehicle; the *Color fields are hex colours of the MOT, TAX and SORN states.
    /// </summary>
    public class DVLAModel
    {
        public string Make { get; set; }
        public string Model { get; set; }
        public string Color { get; set; }
        public string MOT { get; set; }
        public string TAX { get; set; }
        public string SORN { get; set; }
        public string MOTColor { get; set; }
        public string TAXColor { get; set; }
        public string SORNColor { get; set; }
        public bool ShowCallButton { get; set; }
    }
}
