/*
 * Declares the context item names as const strings whose values equal their identifiers. Being
 * const, each value is copied into every assembly that reads it when that assembly is built, so
 * changing one here takes effect elsewhere only after those assemblies are rebuilt. The sign-in
 * and grid code in RuntimeHandler writes keys such as SCT_LOGINOU, SCT_REQID and ICT_COMPONENTNAME
 * as literals, and a rename here would not change them.
 */
namespace Norvano.VW.RT.Web.Core
{
    /// <summary>
    /// Names of the screen (ICT_) and session (SCT_) context items. Other files use the same keys
    /// as literals, so each value is its own name.
    /// </summary>
    public static class Constants
    {
        public const string ICT_2FATASKENABLED = "ICT_2FATASKENABLED";
        public const string ICT_2FATASKVERIFIED = "ICT_2FATASKVERIFIED";
        public const string ICT_ACTIVITYDESCRIPTION = "ICT_ACTIVITYDESCRIPTION";
        public const string ICT_ACTIVITYNAME = "ICT_ACTIVITYNAME";
        public const string ICT_COMPONENTDESCRIPTION = "ICT_COMPONENTDESCRIPTION";
        public const string ICT_COMPONENTNAME = "ICT_COMPONENTNAME";
        public const string ICT_EDKSCREEN = "ICT_EDKSCREEN";
        public const string ICT_EVENTDETAILS = "ICT_EVENTDETAILS";
        public const string ICT_ILBOCODE = "ICT_ILBOCODE";
        public const string ICT_ISEXPOSURE = "ICT_ISEXPOSURE";
        public const string ICT_LAUNCHINGOU = "ICT_LAUNCHINGOU";
        public const string ICT_LAUNCHINGROLE = "ICT_LAUNCHINGROLE";
        public const string ICT_PARENTACTIVITY = "ICT_PARENTACTIVITY";
        public const string ICT_PARENTCOMPONENT = "ICT_PARENTCOMPONENT";
        public const string ICT_PARENTCONTROL = "ICT_PARENTCONTROL";
        public const string ICT_PARENTILBO = "ICT_PARENTILBO";
        public const string ICT_PARENTOU = "ICT_PARENTOU";
        public const string ICT_PARENTVIEW = "ICT_PARENTVIEW";
        public const string ICT_POSTHELPTASK = "ICT_POSTHELPTASK";
        public const string ICT_POSTLINKTASK = "ICT_POSTLINKTASK";
        /// <summary>
        /// Differs from ICT_EDKSCREEN only in the case of one letter, so under an ordinal
        /// comparison the two are separate keys.
        /// </summary>
        public const string ICT_iEDKSCREEN = "ICT_iEDKSCREEN";
        /// <summary>
        /// RuntimeHandler.SignIn stores the sign-in service's second-factor data under this name.
        /// </summary>
        public const string SCT_2FACOLLECTION = "SCT_2FACOLLECTION";
        public const string SCT_EXP_DATA = "SCT_EXP_DATA";
        public const string SCT_FORCEDACTIVITY_ACTIVITY = "SCT_FORCEDACTIVITY_ACTIVITY";
        public const string SCT_FORCEDACTIVITY_COMPONENT = "SCT_FORCEDACTIVITY_COMPONENT";
        public const string SCT_FORCEDACTIVITY_EXTENDED = "SCT_FORCEDACTIVITY_EXTENDED";
        public const string SCT_FORCEDACTIVITY_ILBO = "SCT_FORCEDACTIVITY_ILBO";
        public const string SCT_FORCEDACTIVITY_RESULT = "SCT_FORCEDACTIVITY_RESULT";
        public const string SCT_IMPLICIT_LOGIN = "SCT_IMPLICIT_LOGIN";
        public const string SCT_LASTTASK_TYPE = "SCT_LASTTASK_TYPE";
        public const string SCT_LOGINOU = "SCT_LOGINOU";
        public const string SCT_LOGINROLE = "SCT_LOGINROLE";
        /// <summary>
        /// SignIn sets this key to a new lower-case GUID on each successful sign-in.
        /// </summary>
        public const string SCT_REQID = "SCT_REQID";
        /// <summary>
        /// SignIn stores the text TRUE here, not a bool.
        /// </summary>
        public const string SCT_SECURITYON = "SCT_SECURITYON";
        public const string SCT_SESSIONTOKEN = "SCT_SESSIONTOKEN";
        public const string SCT_SETPAGE_STATUS = "SCT_SETPAGE_STATUS";
    }
}
