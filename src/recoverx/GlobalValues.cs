/*
 * Process-wide static state shared by any caller: a tracker, version and model strings, counters
 * starting at zero, and two string dictionaries.
 */
using System.Collections.Generic;

namespace recoverx
{
    public static class GlobalValues
    {
        public static GoogleTrackerGA4 GA4tracker { get; set; }
        public static string APPVersion { get; set; }
        public static string modelname { get; set; } = string.Empty;
        public static int pic_count { get; set; } = 0;
        public static int doc_count { get; set; } = 0;
        public static int video_count { get; set; } = 0;
        public static int other_count { get; set; } = 0;
        public static int apple_count { get; set; } = 0;

        /// <summary>
        /// readonly fixes which dictionary user returns, though its entries stay editable;
        /// parameters is a public field that can be replaced outright.
        /// </summary>
        private static readonly Dictionary<string, string> _user = new Dictionary<string, string>();
        public static Dictionary<string, string> user => _user;
        public static Dictionary<string, string> parameters = new Dictionary<string, string>();
    }
}
