/*
 * Wraps file content held in a stream and moves files between the local disk and an S3 bucket.
 * Each call picks the back end from the StorageType in the current AgentSessionContext storage
 * info: "LOCAL" or "AWS", and any other value throws InvalidOperationException. Instances carry
 * content for SaveAs, while the static members read, copy and locate files without an instance.
 * All S3 work goes through the nested S3StorageHandler, which builds a fresh AmazonS3Client for
 * each operation. Streamed S3 reads keep their client and response open in the shared static
 * ReadInstances map until the read completes or the returned stream is closed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Amazon.S3;
using Amazon.S3.Model;

namespace Jallavex.Synchronization.Service.Utilities.BrimeRia.UI.Client.Common
{
	public class JallavexFile
	{
		/// <summary>
		/// Starts as an empty MemoryStream; the string constructor fills it, and the Stream
		/// constructor replaces it with the caller's stream.
		/// </summary>
		private Stream kStream = new MemoryStream();
		private string token;
		/// <summary>
		/// SaveAs writes only when this is true, and both constructors set it.
		/// </summary>
		private bool useJallavexStream = false;

		public JallavexFile(string fileData, string token)
		{
			this.token = token;
			// The text is stored as UTF-8 bytes, and the stream is rewound afterwards so the first
			// read starts at byte 0.
			byte[] data = System.Text.Encoding.UTF8.GetBytes(fileData);
			kStream.Write(data, 0, data.Length);
			kStream.Seek(0, System.IO.SeekOrigin.Begin);
			useJallavexStream = true;
		}

		public JallavexFile(Stream fileData, string token)
		{
			this.token = token;
			// The caller's stream is kept as is, and it must support seeking because of the Seek
			// below.
			kStream = fileData;
			kStream.Seek(0, System.IO.SeekOrigin.Begin);
			useJallavexStream = true;
		}

		/// <summary>
		/// Appends "_1" after any extension until no file with that name exists: if "a.txt" and
		/// "a.txt_1" both exist, the result is "a.txt_1_1". A path that does not exist comes back
		/// unchanged.
		/// </summary>
		public static string getAvailablePath(string path)
		{
			while (File.Exists(path))
			{
				path += "_1";
			}
			return path;
		}

		public static StorageAccessInfo GetStorageAccessInfo(string token)
		{
			return AgentSessionContext.Current.GetStorageInfo();
		}

		#region Stream Actions

		/// <summary>
		/// With "LOCAL", filename is a disk path and an existing file is overwritten. With "AWS",
		/// it is the object key, and a write that S3 refuses throws IOException. Any other
		/// StorageType throws InvalidOperationException.
		/// </summary>
		public void SaveAs(string filename)
		{
			var storageInfo = AgentSessionContext.Current.GetStorageInfo();
			switch (storageInfo.StorageType)
			{
				case "LOCAL":
					if (useJallavexStream)
					{
						// The content is copied into a MemoryStream first to get the byte array
						// that File.WriteAllBytes needs.
						using (var ms = new MemoryStream())
						{
							// Rewinding makes the file hold the whole content even if kStream was
							// read before.
							kStream.Seek(0, SeekOrigin.Begin);
							kStream.CopyTo(ms);
							File.WriteAllBytes(filename, ms.ToArray());
						}
					}
					break;

				case "AWS":
					// The credentials and bucket come from the session's storage info on every
					// call.
					var storage = new S3StorageHandler(storageInfo.AWSAccessKey, storageInfo.AWSSecretKey, storageInfo.AWSAppBucket);
					if (useJallavexStream)
					{
						if (!storage.SaveFile(filename, kStream))
							throw new IOException();
					}
					break;

				default:
					throw new InvalidOperationException();
			}
		}

		/// <summary>
		/// Inside JallavexFile this struct hides System.IO.FileInfo, which is why that type is
		/// written out in full elsewhere.
		/// </summary>
		public struct FileInfo
		{
			private Guid id;
			private string folderPath;
			private string filePath;
			private string contentType;
			private string fileName;
			private string externalToken;
			public void MatchPathToId()
			{
				// Matches the last segment after a backslash or slash. Inside the brackets '|' is
				// a literal character, not an alternative. m.Value starts with the separator, and
				// m.Value[0] keeps it, so "docs\report" becomes "docs\" followed by Id. Only the
				// tail is swapped, not an earlier occurrence of the matched text.
				System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(FilePath, @"\\([\d|\w-]*)$|/([\d|\w-]*)$");
				// A path whose last segment holds other characters, such as "docs\report.pdf" with
				// its '.', does not match and stays unchanged. A path that ends in a separator,
				// such as "docs/", matches an empty segment and becomes "docs/" followed by Id.
				if (m.Success)
					FilePath = FilePath.Substring(0, m.Index) + m.Value[0] + Id.ToString();
			}
			public Guid Id { get => id; set => id = value; }
			public string FolderPath { get => folderPath; set => folderPath = value; }
			public string FilePath { get => filePath; set => filePath = value; }
			public string ContentType { get => contentType; set => contentType = value; }
			public string FileName { get => fileName; set => fileName = value; }
			public string ExternalToken { get => externalToken; set => externalToken = value; }
		}

		/// <summary>
		/// Returns an open stream that the caller must dispose. For "LOCAL" it is a read-only
		/// FileStream, which throws if the file is missing. For "AWS" it is the S3 object stream,
		/// which is null when S3 rejects the request.
		/// </summary>
		internal static Stream FileStream(string token, string filePath, string contentType, string fileName)
		{
			var storageInfo = AgentSessionContext.Current.GetStorageInfo();
			switch (storageInfo.StorageType)
			{
				case "LOCAL":
					return new FileStream(filePath, FileMode.Open, FileAccess.Read);
				case "AWS":
					var storage = new S3StorageHandler(storageInfo.AWSAccessKey, storageInfo.AWSSecretKey, storageInfo.AWSAppBucket);
					return storage.GetFileDataStream(filePath);

				default:
					throw new InvalidOperationException();
			}
		}

		/// <summary>
		/// Holds everything that must stay alive while an S3 response stream is being read;
		/// GetFileDataStream stores one of these per open read in ReadInstances.
		/// </summary>
		private struct AWSConnectionInstance
		{
			private AmazonS3Client client;
			private S3Request request;
			private S3Response response;
			private DateTime startTime;

			public AmazonS3Client Client { get => client; set => client = value; }
			public S3Request Request { get => request; set => request = value; }
			public S3Response Response { get => response; set => response = value; }
			public DateTime StartTime { get => startTime; set => startTime = value; }
		}

		/// <summary>
		/// The S3 response stream as the caller reads it; closing it releases the client and the
		/// response that GetFileDataStream keeps.
		/// </summary>
		private sealed class ReleasingStream : Stream
		{
			private readonly Stream inner;
			private readonly Action release;

			public ReleasingStream(Stream inner, Action release)
			{
				this.inner = inner;
				this.release = release;
			}

			public override bool CanRead => inner.CanRead;
			public override bool CanSeek => inner.CanSeek;
			public override bool CanWrite => inner.CanWrite;
			public override long Length => inner.Length;
			public override long Position { get => inner.Position; set => inner.Position = value; }
			public override int Read(byte[] buffer, int offset, int count) => inner.Read(buffer, offset, count);
			public override long Seek(long offset, SeekOrigin origin) => inner.Seek(offset, origin);
			public override void SetLength(long value) => inner.SetLength(value);
			public override void Write(byte[] buffer, int offset, int count) => inner.Write(buffer, offset, count);
			public override void Flush() => inner.Flush();

			/// <summary>
			/// release runs only on an explicit Dispose, not from a finalizer. A second run does
			/// nothing, because release checks ReadInstances first.
			/// </summary>
			protected override void Dispose(bool disposing)
			{
				if (disposing)
					release();
				base.Dispose(disposing);
			}
		}

		/// <summary>
		/// Static, so every JallavexFile and handler shares it. Keys are the RequestId of each
		/// GetObject response, and the release action in GetFileDataStream removes each entry.
		/// </summary>
		private static Dictionary<string, AWSConnectionInstance> ReadInstances = new Dictionary<string, AWSConnectionInstance> { };
		#endregion

		/// <summary>
		/// Holds the credentials and bucket for one back-end call. Every operation catches
		/// AmazonS3Exception and returns false or null instead of throwing it.
		/// </summary>
		private class S3StorageHandler
		{
			private string accessKey;
			private string secretKey;
			private string bucketName;

			public S3StorageHandler(string accessKey, string secretKey, string bucketName)
			{
				AccessKey = accessKey;
				SecretKey = secretKey;
				BucketName = bucketName;
			}

			public string AccessKey { get => accessKey; set => accessKey = value; }
			public string SecretKey { get => secretKey; set => secretKey = value; }
			public string BucketName { get => bucketName; set => bucketName = value; }

			/// <summary>
			/// Returns true when the key exists. When the metadata call fails with error code
			/// NoSuchKey, isFile is false and create is true, an empty object is written under the
			/// key and true is returned. Any other S3 error, including NoSuchKey with isFile true,
			/// gives false.
			/// </summary>
			public bool VerifyPath(string path, bool isFile, bool create)
			{
				var req = new GetObjectMetadataRequest();
				req.BucketName = BucketName;
				req.Key = path;
				try
				{
					using (var s3client = new AmazonS3Client(AccessKey, SecretKey))
					{
						try
						{
							// The response is disposed straight away, because only whether the
							// call throws matters.
							using (var res = s3client.GetObjectMetadata(req))
							{
							}
						}
						catch (AmazonS3Exception e)
						{
							if (!isFile && e.ErrorCode == "NoSuchKey" && create == true)
							{
								var putreq = new PutObjectRequest();
								putreq.BucketName = BucketName;
								putreq.Key = path;
								putreq.StorageClass = S3StorageClass.Standard;
								putreq.InputStream = new MemoryStream(new byte[0]);
								using (var res = s3client.PutObject(putreq))
								{
								}
								return true;
							}

							return false;
						}
					}
					return true;
				}
				catch (AmazonS3Exception e)
				{
					// Also catches an S3 error from the PutObject inside the inner catch and turns
					// it into false.
					return false;
				}
			}

			/// <summary>
			/// Stores the object with AES256 server-side encryption, using this handler's AccessKey
			/// and SecretKey, and returns true on success.
			/// </summary>
			public bool SaveFile(string path, Stream data)
			{
				try
				{
					using (var s3client = new AmazonS3Client(AccessKey, SecretKey))
					{
						try
						{
							var req = new PutObjectRequest();
							req.BucketName = BucketName;
							req.Key = path;
							req.StorageClass = S3StorageClass.Standard;
							req.InputStream = data;
							req.ServerSideEncryptionMethod = ServerSideEncryptionMethod.AES256;

							using (var res = s3client.PutObject(req))
							{
							}
						}
						catch (AmazonS3Exception e)
						{
							return false;
						}
					}
					return true;
				}
				catch (AmazonS3Exception e)
				{
					return false;
				}
			}

			/// <summary>
			/// This overload's client takes credentials from the SDK's default configuration, not
			/// from AccessKey/SecretKey. No server-side encryption is requested.
			/// </summary>
			public bool SaveFile(string path, byte[] data)
			{
				try
				{
					using (var s3client = new AmazonS3Client())
					{
						try
						{
							var req = new PutObjectRequest();
							req.BucketName = BucketName;
							req.Key = path;
							req.StorageClass = S3StorageClass.Standard;
							req.InputStream = new MemoryStream(data);

							using (var res = s3client.PutObject(req))
							{
							}
						}
						catch (AmazonS3Exception e)
						{
							return false;
						}
					}
					return true;
				}
				catch (AmazonS3Exception e)
				{
					return false;
				}
			}

			public bool DeleteFile(string path)
			{
				try
				{
					using (var s3client = new AmazonS3Client(AccessKey, SecretKey))
					{
						try
						{
							var req = new DeleteObjectRequest();
							req.BucketName = BucketName;
							req.Key = path;

							using (var res = s3client.DeleteObject(req))
							{
							}
							return true;
						}
						catch (AmazonS3Exception e)
						{
							return false;
						}
					}
				}
				catch (AmazonS3Exception e)
				{
					return false;
				}
			}

			public byte[] GetFileData(string path)
			{
				try
				{
					// Like the byte-array SaveFile, this client takes its credentials from the
					// SDK's default configuration rather than from AccessKey/SecretKey.
					using (var s3client = new AmazonS3Client())
					{
						try
						{
							var req = new GetObjectRequest();
							req.BucketName = BucketName;
							req.Key = path;

							using (GetObjectResponse response = s3client.GetObject(req))
							{
								// The buffer is sized from the reported ContentLength, and the
								// loop reads it in chunks of at most int.MaxValue bytes, the
								// largest count ReadBytes accepts. For 10 bytes, iterations is 0,
								// so one pass reads all 10. For exactly int.MaxValue bytes,
								// iterations is 1, so the first pass reads everything and the
								// second reads 0 bytes.
								byte[] data = new byte[response.ContentLength];

								long currentIndex = 0;
								long iterations = response.ContentLength / int.MaxValue;
								BinaryReader reader = new BinaryReader(response.ResponseStream);
								for (long i = 0; i <= iterations; i++)
								{
									int byteSize = response.ContentLength - currentIndex >= int.MaxValue
																? int.MaxValue
																: (int)(response.ContentLength - currentIndex);

									byte[] currentData = reader.ReadBytes(byteSize);
									currentData.CopyTo(data, currentIndex);

									currentIndex += byteSize;
								}

								return data;
							}
						}
						catch (AmazonS3Exception e)
						{
							return null;
						}
					}
				}
				catch (AmazonS3Exception e)
				{
					return null;
				}
			}

			/// <summary>
			/// Returns the live response stream for the caller to read. The client and response
			/// stay in ReadInstances and are disposed when WriteObjectProgressEvent reports 100
			/// percent or when the caller closes the stream, whichever comes first.
			/// </summary>
			public Stream GetFileDataStream(string path)
			{
				try
				{
					var client = new AmazonS3Client(AccessKey, SecretKey);
					try
					{
						var req = new GetObjectRequest();
						req.BucketName = BucketName;
						req.Key = path;

						GetObjectResponse response = client.GetObject(req);
						// Neither the client nor the response is in a using block, because both
						// must outlive this method while the caller reads the response stream.
						ReadInstances.Add(response.RequestId, new AWSConnectionInstance() { Client = client, Request = req, Response = response, StartTime = DateTime.Now });

						// Both the progress event and ReleasingStream.Dispose call this; the
						// ContainsKey check makes whichever call comes second do nothing.
						Action release = () =>
						{
							if (ReadInstances.ContainsKey(response.RequestId))
							{
								ReadInstances[response.RequestId].Response.Dispose();
								ReadInstances[response.RequestId].Client.Dispose();
								ReadInstances.Remove(response.RequestId);
							}
						};
						response.WriteObjectProgressEvent += (owner, e) =>
						{
							if (e.PercentDone == 100)
								release();
						};

						return new ReleasingStream(response.ResponseStream, release);
					}
					catch (AmazonS3Exception e)
					{
						// A failed GetObject stores nothing in ReadInstances, so the client is
						// disposed here.
						client.Dispose();
						return null;
					}
				}
				catch (AmazonS3Exception e)
				{
					return null;
				}
			}

			/// <summary>
			/// Copies within the handler's single bucket and returns true on success.
			/// </summary>
			public bool Copy(string source, string destination)
			{
				try
				{
					using (var s3client = new AmazonS3Client(AccessKey, SecretKey))
					{
						try
						{
							var copyObject = new CopyObjectRequest();
							copyObject.SourceBucket = BucketName;
							copyObject.SourceKey = source;
							copyObject.DestinationBucket = BucketName;
							copyObject.DestinationKey = destination;

							using (var res = s3client.CopyObject(copyObject))
							{
							}

							return true;
						}
						catch (AmazonS3Exception e)
						{
							return false;
						}
					}
				}
				catch (AmazonS3Exception e)
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Returns true or throws. For "LOCAL" it creates the destination folder if needed and
		/// overwrites any existing destination file. For "AWS" it throws IOException when the S3
		/// copy fails.
		/// </summary>
		public static bool Copy(string token, string source, string destination)
		{
			var storageInfo = AgentSessionContext.Current.GetStorageInfo();
			string dirPath = Path.GetDirectoryName(destination);

			switch (storageInfo.StorageType)
			{
				case "LOCAL":
					if (!Directory.Exists(dirPath))
						Directory.CreateDirectory(dirPath);
					System.IO.File.Copy(source, destination, true);
					break;

				case "AWS":
					var storage = new S3StorageHandler(storageInfo.AWSAccessKey, storageInfo.AWSSecretKey, storageInfo.AWSAppBucket);
					if (!storage.Copy(source, destination))
						throw new IOException();
					break;

				default:
					throw new InvalidOperationException();
			}

			return true;
		}

		/// <summary>
		/// Returns the local system temp path for "LOCAL", or the AWSTempFolder string from the
		/// storage info for "AWS".
		/// </summary>
		public static string GetTempFolder(string token)
		{
			var storageInfo = AgentSessionContext.Current.GetStorageInfo();
			switch (storageInfo.StorageType)
			{
				case "LOCAL":
					return System.IO.Path.GetTempPath();
				case "AWS":
					return storageInfo.AWSTempFolder;
				default:
					throw new InvalidOperationException();
			}
		}
	}
}
