/*
 * Fixed strings grouped by static class: one class of event names, one of parameter keys, and one
 * class of allowed values for each key. Because the fields are static readonly rather than const,
 * their values are read at run time and cannot serve as switch case labels or attribute arguments.
 */
namespace recoverx
{
    public static class EventName
    {
        /// <summary>
        /// EventName.setting is "Setting" while EventParameter.setting below is "SettingView", so
        /// the two are not interchangeable.
        /// </summary>
        public static readonly string setting = "Setting";
        public static readonly string function = "Function";
        public static readonly string type = "Type";
        public static readonly string device = "Device";
        public static readonly string result = "Result";

    }

    public static class EventParameter
    {
        public static readonly string setting = "SettingView";
        public static readonly string action = "Action";
        public static readonly string recoveryresult = "RecoveryResult";
        public static readonly string formatresult = "FormatResult";
        public static readonly string modelname = "ModelName";
        public static readonly string recoverfiletype = "RecoverFileType";
        public static readonly string formattype = "FormatType";
        public static readonly string exceptionreason = "ExceptionReason";
        public static readonly string recoveryfiletypecount = "RecoveryFileTypeCount";
    }

    public static class Setting
    {
        public static readonly string about = "About";
        public static readonly string help = "Help";

    }

    public static class Actions
    {
        public static readonly string recovery = "Recovery";
        public static readonly string format = "Format";

    }

    /// <summary>
    /// Holds the same three strings as FormatResult, so a value alone does not show which kind of
    /// outcome it came from.
    /// </summary>
    public static class RecoveryResult
    {
        public static readonly string success = "Success";
        public static readonly string fail = "Fail";
        public static readonly string cancel = "Cancel";
    }

    public static class FormatResult
    {
        public static readonly string success = "Success";
        public static readonly string fail = "Fail";
        public static readonly string cancel = "Cancel";
    }

    /// <summary>
    /// Each member pairs with a count key in RecoveryFiletypeCount, for example pic with piccount.
    /// </summary>
    public static class RecoverFileType
    {
        public static readonly string pic = "Pic";
        public static readonly string video = "Video";
        public static readonly string doc = "Doc";
        public static readonly string other = "Other";
        public static readonly string apple = "Apple";
    }

    public static class FormatType
    {
        public static readonly string quick = "Quick";
        public static readonly string full = "Full";
        /// <summary>
        /// sd, cf and cfexpress name card kinds rather than a quick or full mode, yet they share
        /// this class.
        /// </summary>
        public static readonly string sd = "SD";
        public static readonly string cf = "CF";
        /// <summary>
        /// The value contains a space, unlike the other values here.
        /// </summary>
        public static readonly string cfexpress= "CF Express";
    }

    public static class RecoveryFiletypeCount
    {
        public static readonly string piccount = "PicCount";
        public static readonly string doccount = "DocCount";
        public static readonly string videocount = "VideoCount";
        public static readonly string othercount = "OtherCount";
        public static readonly string applecount = "AppleCount";
    }
}
