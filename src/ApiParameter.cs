/*
 * Holds fixed lowercase key strings such as method, secret, path and force, as static fields
 * shared by every caller.
 */
namespace Elmerio.BTSyncLib
{
	public static class ApiParameter
	{
		public static string METHOD = "method";
		public static string SECRET = "secret";
		public static string SELECTIVE_SYNC = "selective_sync";
		public static string DIR = "dir";
		public static string PATH = "path";
		public static string DOWNLOAD = "download";
		public static string FORCE = "force";
	}
}
