/*
 * Static version numbers and flags used by the documentation's version line, plus the project file
 * extension and dialog filter.
 */
namespace MindTexPro
{
	public class MindTexInfo
	{
		public static bool isBeta = false;
		public static bool isSteamVersion = false;
		public static int majorVersion = 2;
		public static int minorVersion = 0;
		public static int patchNumber = 4;

		public static string projectFileExtension = ".mndtx2";

		/// <summary>
		/// Uses the description|pattern form of Windows Forms file dialog filters.
		/// </summary>
		public static string projectFileFilter = "MindTex 2 Project (.mndtx2)|*.mndtx2";

	}
}
