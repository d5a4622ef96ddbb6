/*
 * Holds the app's name, used for the config file name and the splash header text.
 */
namespace SharedConfiguration
{
    public static class Constants
    {
        public const string AppExeNameTm1 = "TM1";
    }
}
