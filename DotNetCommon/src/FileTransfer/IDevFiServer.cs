/*
 * Enums shared by the file transfer code: access levels, authorization results and kinds, storage
 * categories, and warning and error codes.
 */
namespace FileTransfer
{
	public enum eAccessLevel { enRequest, enAllow, enBlock };
	public enum eAuthResult { eAuthAccepted, eAuthRejected, eAuthGuiIsOff};
	/// <summary>
	/// eTransfer and eBrowse are aliases that hold the same values as enTransfer and enBrowse.
	/// </summary>
	public enum eAuthType { enTransfer, enBrowse, enSyncBackup, eTransfer = enTransfer, eBrowse = enBrowse};
	public enum eFSCategory { enGallery, enInternalStorage, enDownloads, enOtherCat, enAlbums};
	/// <summary>
	/// DTWARN_SUCCESS is 0 and the rest count up from it, so WR_FILE_EXISTS is 4; WR_SUCCESS shares
	/// the value 0.
	/// </summary>
	public enum DTWarning : int { DTWARN_SUCCESS = 0, DTWARN_PATH_SHORTENED, DTWARN_PATH_CHANGED, DTWARN_PATH_NOT_UNIQUE, WR_FILE_EXISTS, WR_FILE_IS_DIRECTORY, WR_LITTLE_PLACE, WR_OUT_OF_DISK_SPACE, WR_SUCCESS = DTWARN_SUCCESS };
	public enum DTError : int { ER_SUCCESS = 0, ER_USER_ABORTED };
}
