/*
 * A file-type enum plus callback interfaces, each of which a listener implements to receive one
 * group of file transfer events. The groups are backup task management, remote browsing, storage
 * categories, backup task creation, backup execution progress, thumbnails, opening files in the
 * shell, and backup tasks created from another device. Most operations have a Started callback
 * that carries only identifying data. Results, lists and integer error codes arrive in the
 * matching Finished callback.
 */
using ElriNex;

namespace DotNetCommon.Utils.FileTransfer
{
	#region Enums

	public enum FileTransferFileType
	{
		BOOK,
		DOCUMENT,
		VIDEO,
		MUSIC,
		IMAGE,
		OTHER,
		UNKNOWN
	}


	#endregion

	#region Manage backup tasks

	//	Add/remove/current status/last status/its last backup time
	public interface IFileTransferBackupTaskManagingEvents
	{
		/// <summary>
		/// Removal passes only the base info, while addition passes the full TBackupTaskInfo.
		/// </summary>
		void OnBackupTaskRemoved(TBackupTaskBaseInfo info);
		void OnBackupTaskAdded(TBackupTaskInfo info);
		/// <summary>
		/// The current status is a live EBackupTaskStatus. The last status carries the change event
		/// plus an error code.
		/// </summary>
		void OnBackupTaskCurrentStatusUpdated(TBackupTaskBaseInfo info, EBackupTaskStatus status);
		void OnBackupTaskLastStatusUpdated(TBackupTaskBaseInfo info, EBackupTaskChangingEvent status, int err);
		void OnBackupTaskLastBackupTimeUpdated(TBackupTaskBaseInfo info, uint time);
		/// <summary>
		/// Reports the outcome of a removal with a single error code and no task info.
		/// </summary>
		void OnBackupTasksRemoveFinished(int err);
	}

	#endregion

	#region Browse

	//	Remote device content browsing
	public interface IFileTransferBrowseEvents
	{
		void OnRequestContentStarted(string devID);

		/// <summary>
		/// The content list and its error code arrive together in the Finished callback.
		/// </summary>
		void OnRequestContentFinished(string devID, TFSList list, int err);

		/// <summary>
		/// The SmbStarted/Finished...Me callbacks and the ...Smb callbacks differ in which side
		/// does the browsing; only their Started forms carry a device name.
		/// </summary>
		void OnSmbStartedBrowsingMe(string devId, string devName);
		void OnSmbFinishedBrowsingMe(string devId, int err);

		void OnStartedBrowsingSmb(string devId, string devName);
		void OnFinishedBrowsingSmb(string devId, int err);
		
		//	Remove files
		void OnRemoveFilesStarted(string devId);
		/// <summary>
		/// Reports each file between the start and end of a removal, with its own path and error
		/// code.
		/// </summary>
		void OnFileRemoved(string devId, int err, string path);
		void OnRemoveFilesFinished(string devId, int err);

		//	MkDir
		void OnMkDirStarted(string devId);
		void OnMkDirFinished(string devId, int err);

		//	Download
		void OnDownloadTaskStarted(int taskID, string devName);
		void OnDownloadTaskFinished(int taskID, int err);
	}

	#endregion

	#region Categories
	public interface IFileTransferCategoriesEvents
	{
		void OnCategoriesRequestStarted(string devId);
		/// <summary>
		/// Each category arrives in its own call between the start and end of a request.
		/// </summary>
		void OnCategoryFound(string devId, TFSCategory cat);
		void OnCategoriesRequestFinished(string devId, string devName, int err);
	}
	#endregion

	#region Create backup tasks
	public interface IFileTransferBackupTaskCreationEvents
	{
		void OnBackupCreationInitStarted(string devId);

		void OnBackupCreationInitFinished(string devId, string devName, int err);
		
		/// <summary>
		/// Delivers the category list for a backup together with an error code.
		/// </summary>
		void OnBackupCategoriesGot(string devId, TFTCategoriesList catList, int err);

		void OnBackupTaskCreationStarted(string devId, string devName);

		void OnBackupTaskCreationFinished(string devId, int err);

		void OnRequestFoldersStarted(string devId);
		void OnRequestFoldersFinished(string devId, TFSList list, int err);
	}
	#endregion

	#region Backup task manager events
	#region Execution backup tasks
	public interface IFileTransferBackupTaskExecutionEvents
	{
		void OnBackupTaskStarted(TBackupTaskBaseInfo info);
		void OnBackupTaskFinished(TBackupTaskBaseInfo info, int err);

		/// <summary>
		/// Sending and receiving progress are reported through separate callbacks, each with the
		/// task info.
		/// </summary>
		void OnSendingBackupProgress(TBackupTaskBaseInfo info, TTaskProgressInfo progress);
		void OnReceivingBackupProgress(TBackupTaskBaseInfo info, TTaskProgressInfo progress);
	}
	#endregion

	#endregion

	#region Thumbnail
	public interface IFileTransferThumbnailEvents
	{
		/// <summary>
		/// Returns a local thumbnail path for a remote file URI, along with an error code.
		/// </summary>
		void OnThumbnailGot(string devId, string forFileUri, string thumbnailPath, int err);
	}
	#endregion

	#region Open in shell
	public interface IFileTransferGeneralEvents
	{
		/// <summary>
		/// Passes the URI of a file to open in its associated application.
		/// </summary>
		void OnOpenInAssociatedApp(string fileUri);
	}
	#endregion

	#region Create backup on another device events
	public interface IFileTransferBackupTaskCreationHandlerEvents
	{
		/// <summary>
		/// Reports backup task creation started from another device, by device id and name.
		/// </summary>
		void OnSmbStartedBackupTaskCreation(string devId, string devName);

		void OnSmbFinishedBackupTaskCreation(string devId, int err);
	}
	#endregion
}
