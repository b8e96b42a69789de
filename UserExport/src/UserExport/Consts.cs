/*
 * Holds shared settings for the user export module: a timestamp format string, two three-entry
 * arrays of file extensions and MIME types, and the module folder path.
 */
namespace TalveBex.DNN.Modules.UserExport { 
	public class Consts 
    {
        /// <summary>
        /// Writes the time digits with no colons or spaces, separated from the date by an
        /// underscore.
        /// </summary>
        public const string DateFormat = "yyyy-MM-dd_HHmmss";

        public Consts()
        {

        }
        
		public static string[] FileExtensions = { "csv", "xml", "xls" };
        
		public static string[] MimeTypes = { "text/csv", "text/xml", "application/vnd.ms-excel " };
		
		public static string ModuleFolderPath = "DesktopModules/TalveBex_UserExport/";
	}
}
