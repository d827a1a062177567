namespace FileTransfer
{
	public enum eAccessLevel { enRequest, enAllow, enBlock };
	public enum eAuthResult { eAuthAccepted, eAuthRejected, eAuthGuiIsOff};
	public enum eAuthType { enTransfer, enBrowse, enSyncBackup};
	public enum eFSCategory { enGallery, enInternalStorage, enDownloads, enOtherCat, enAlbums};
	/// <summary>
	/// DTWARN_SUCCESS is fixed at zero and the values after it count up, so their order matters.
	/// </summary>
	public enum DTWarning : int { DTWARN_SUCCESS = 0, DTWARN_PATH_SHORTENED, DTWARN_PATH_CHANGED, DTWARN_PATH_NOT_UNIQUE };
}
