/*
 * Holds string constants that each stand for one character, so code can show icons as text; the
 * glyph that appears depends on the font applied to that text.
 */
namespace rentaLix.Helpers
{
    /// <summary>
    /// Icon.
    /// </summary>
    public static class Icon
    {
        public const string Eye = "\uF208";
        public const string EyeOff = "\uF209";
        public const string Devices = "\uFFD0";
        public const string Home = "\uF2DC";
        public const string Logout = "\uF343";
        public const string HelpCircle = "\uF2D7";
        public const string Cube = "\uF175";
        public const string SwitchOff = "\uF522";
        public const string SwitchOn = "\uF521";
        /// <summary>
        /// Two escapes here form a surrogate pair that encodes one code point above U+FFFF, so
        /// Length is 2 even though it shows as one glyph.
        /// </summary>
        public const string Message = "\uDB80\uDD9B";
        public const string Referal = "\uDB80\uDDD8";
        public const string SettingAccount = "\uDB80\uDF9B";

        public const string Navigation = "\uF390";
        public const string Settings = "\uF493";
        public const string Dodgy = "\uF2FC";

        public const string ChevronDown = "\uF140";
        public const string ChevronUp = "\uF143";
        public const string BookInformationVariant = "\uDB80\uDC9A";

        /// <summary>
        /// Given as a literal character instead of an escape, so the file's text encoding must keep
        /// it intact.
        /// </summary>
        public const string AlphaGCircleOutline = "ﯛ";

        public const string BellAlert = "ﴵ";
        public const string CubeOutline = "\uF1A7";
        public const string MessageImageOutline = "\uDB80\uDD97";
        public const string XboxControllerMenu = "﹒";

        public const string Menu = "\uF35C";
        public const string Bluetooth = "\uF0AF";
        public const string Cancel = "\uF15A";
        public const string Language = "\uF8B0";
        public const string DarkMode = "\uF301";
        public const string Horse = "\uF857";
        public const string Tack = "練";
        public const string Account = "\uDB80\uDC1D";
        public const string FeedBack = "\uF369";

        public const string Lock = "\uF33E";
        public const string Support = "\uDB80\uDE43";
        public const string CallIcon = "\uF3F6";
        public const string Radio = "\uF43E";

        public const string Possessions = "\uF1BA";

    }
}
