/*
 * Serializable holder of the storage settings: which back end is in use and, for S3, the
 * credentials, bucket and folder keys.
 */
using System;

namespace Jallavex.Synchronization.Service.Utilities
{
	[Serializable]
	public class StorageAccessInfo
	{
		private string storageType;
		private string aWSAccessKey;
		private string aWSSecretKey;
		private string aWSAppBucket;
		private string aWSMainStorageFolderKey;
		private string aWSFilesStorageFolderKey;
		private string aWSTempFolder;
		private string thumbnailsFolder;

		/// <summary>
		/// JallavexFile acts on "LOCAL" and "AWS"; any other value makes its storage methods throw
		/// InvalidOperationException.
		/// </summary>
		public string StorageType { get => storageType; set => storageType = value; }
		/// <summary>
		/// Passed, together with AWSSecretKey and AWSAppBucket, to every S3StorageHandler that
		/// JallavexFile builds.
		/// </summary>
		public string AWSAccessKey { get => aWSAccessKey; set => aWSAccessKey = value; }
		public string AWSSecretKey { get => aWSSecretKey; set => aWSSecretKey = value; }
		public string AWSAppBucket { get => aWSAppBucket; set => aWSAppBucket = value; }
		public string AWSMainStorageFolderKey { get => aWSMainStorageFolderKey; set => aWSMainStorageFolderKey = value; }
		public string AWSFilesStorageFolderKey { get => aWSFilesStorageFolderKey; set => aWSFilesStorageFolderKey = value; }
		/// <summary>
		/// JallavexFile.GetTempFolder returns this value unchanged under "AWS".
		/// </summary>
		public string AWSTempFolder { get => aWSTempFolder; set => aWSTempFolder = value; }
		public string ThumbnailsFolder { get => thumbnailsFolder; set => thumbnailsFolder = value; }
	}
}
