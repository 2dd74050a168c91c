/*
 * Holds process-wide settings and flags as mutable public static fields, all assigned in the
 * static constructor, which the runtime runs before the class is first used. The four card fields
 * are distinct codes, the string fields start empty, the booleans start false, and the three icon
 * strings hold vector path markup for success, close and warning icons. Any code can read or
 * change these fields, so flags such as isFormating and isRecovering act as shared state.
 */
namespace recoverx.Common
{
    using FirstFloor.ModernUI.Presentation;
    using System.Runtime.CompilerServices;

    public static class global_var
    {
        public static int SD_CARD;
        public static int CF_CARD;
        public static int CFE_CARD;
        public static int StoreJet;
        public static string destination_path;
        public static string webVersion;
        public static bool aboutIsShow;
        public static bool isFormating;
        public static bool isRecovering;
        public static bool SWUpgradeReminderIsShow;
        public static string SuccessData;
        public static string CloseIconData;
        public static string WrnIconData;

        /// <summary>
        /// Each icon is built by concatenating an outer ring path with an inner glyph path into a
        /// single path data string.
        /// </summary>
        static global_var()
        {
            SuccessData = "  M60,115a40,40,0,1,1,40-40A40,40,0,0,1,60,115Zm0-72.5A32.5,32.5,0,1,0,92.5,75,32.54,32.54,0,0,0,60,42.5Z "
                + "M55.61 94.24 38.63 77.26 43.93 71.95 55.61 83.63 78.32 60.91 83.63 66.22 55.61 94.24z";
            CloseIconData = "M60,35a40,40,0,1,0,40,40A40,40,0,0,0,60,35Zm0,72.5A32.5,32.5,0,1,1,92.5,75,32.54,32.54,0,0,1,60,107.5Z "
                + "M74.85 54.49 60 69.34 45.15 54.49 39.49 60.15 54.34 75 39.49 89.85 45.15 95.51 60 80.66 74.85 95.51 80.51 89.85 65.66 75 80.51 60.15 74.85 54.49z";
            WrnIconData = "M95.49,113.45h-71a6.9,6.9,0,0,1-6.06-3.56,7.17,7.17,0,0,1,0-7.13L53.94,40.11a6.93,6.93,0,0,1,12.12,0l35.49,62.65a7.17,7.17,0,0,1,0,7.13A6.9,6.9,0,0,1,95.49,113.45Zm-70.33-7.52H94.83L60,44.45Z "
                + "M56.31 65.25 h7.38v23.27h-7.38z M56.31 92.5 h7.38v7.38h-7.38z";
            // The codes run 0 to 3 in the order SD, CF, CFE, StoreJet.
            SD_CARD = 0;
            CF_CARD = 1;
            CFE_CARD = 2;
            StoreJet = 3;
            // These start as empty strings rather than null, so string operations on them work
            // before anything assigns a value.
            destination_path = "";
            webVersion = "";
            aboutIsShow = false;
            isFormating = false;
            isRecovering = false;
            SWUpgradeReminderIsShow = false;
        }
    }
}
