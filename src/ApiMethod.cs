/*
 * Holds the snake_case strings that name operations such as listing, adding and removing folders,
 * reading and setting preferences, and shutdown. They are static fields rather than constants, so
 * every caller shares one value, read at run time.
 */
namespace Elmerio.BTSyncLib
{
	public static class ApiMethod
	{
		public static string GET_FOLDERS = "get_folders";
		public static string ADD_FOLDER = "add_folder";
		public static string REMOVE_FOLDER = "remove_folder";
		public static string GET_FILES = "get_files";
		/// <summary>
		/// The preference fields use the shortened form "prefs" in their values, as in
		/// set_file_prefs.
		/// </summary>
		public static string SET_FILE_PREFERENCES = "set_file_prefs";
		public static string GET_SECRETS = "get_secrets";
		public static string GET_FOLDER_PREFERENCES = "get_folder_prefs";
		public static string SET_FOLDER_PREFERENCES = "set_folder_prefs";
		public static string GET_FOLDER_HOSTS = "get_folder_hosts";
		public static string GET_PREFERNCES = "get_prefs";
		public static string SET_PREFERENCES = "set_prefs";
		public static string GET_OS = "get_os";
		public static string GET_VERSION = "get_version";
		public static string GET_SPEED = "get_speed";
		public static string SHUTDOWN = "shutdown";
		public static string GET_FOLDER_PEERS = "get_folder_peers";
		public static string SET_FOLDER_HOSTS = "set_folder_hosts";
	}
}
