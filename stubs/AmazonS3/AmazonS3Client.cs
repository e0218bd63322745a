// Stand-in for the Amazon S3 client (AWSSDK.S3), written from its callers: it has only the members
// that JallavexFile.cs (003) calls. Nothing goes over the network. Each bucket is a folder under a
// root directory and each object a file in it, the key's '/'-separated segments being the relative
// path. The root is the JALLAVEX_S3_ROOT environment variable, read when a client is made, or
// <temp path>/jallavex-s3 when that is unset or empty.
//
// Behaviour kept from S3: a missing object is AmazonS3Exception "NoSuchKey"; deleting a missing
// object succeeds; a write replaces the whole object at once (readers that already opened the old
// one go on reading it); a GetObject body is exactly ContentLength bytes and not seekable. What the
// stand-in does not do: credentials are accepted and not checked; storage class and server-side
// encryption are accepted and the bytes are stored as they are (encryption at rest is invisible to
// S3 readers anyway); there is no bucket creation: a bucket folder appears with its first object.
// What a folder tree cannot hold is refused with AmazonS3Exception "InvalidArgument": a key with an
// empty, "." or ".." segment (so also a leading or trailing '/'), or a key that is both an object
// and the prefix of another object's key ("a" and "a/b").
using System;
using System.IO;
using Amazon.S3.Model;

namespace Amazon.S3
{
	public enum S3StorageClass
	{
		Standard,
	}

	public enum ServerSideEncryptionMethod
	{
		/// <summary>No encryption requested (the value of a request that does not set one).</summary>
		None,
		AES256,
	}

	public class AmazonS3Exception : Exception
	{
		public AmazonS3Exception(string message, string errorCode)
			: base(message)
		{
			ErrorCode = errorCode;
		}

		/// <summary>The S3 error code, for example "NoSuchKey".</summary>
		public string ErrorCode { get; }
	}

	public class AmazonS3Client : IDisposable
	{
		public const string RootVariable = "JALLAVEX_S3_ROOT";

		private readonly string root;
		private bool disposed;

		/// <summary>The SDK would take credentials from its configuration; here there are none to take.</summary>
		public AmazonS3Client()
		{
			root = Root;
		}

		/// <summary>The folder that holds the buckets, read from RootVariable on each use.</summary>
		public static string Root
		{
			get
			{
				var configured = Environment.GetEnvironmentVariable(RootVariable);
				return Path.GetFullPath(string.IsNullOrEmpty(configured)
					? Path.Combine(Path.GetTempPath(), "jallavex-s3")
					: configured);
			}
		}

		/// <summary>The keys are accepted and not checked.</summary>
		public AmazonS3Client(string awsAccessKeyId, string awsSecretAccessKey)
			: this()
		{
		}

		public GetObjectMetadataResponse GetObjectMetadata(GetObjectMetadataRequest request)
		{
			var path = ObjectPath(request.BucketName, request.Key);
			if (!File.Exists(path))
				throw NoSuchKey(request.BucketName, request.Key);
			return new GetObjectMetadataResponse();
		}

		/// <summary>
		/// Stores InputStream from its current position to its end (no stream: an empty object) and
		/// leaves the stream open. Folders are created as needed.
		/// </summary>
		public PutObjectResponse PutObject(PutObjectRequest request)
		{
			var path = ObjectPath(request.BucketName, request.Key);
			WriteObject(path, request.InputStream ?? Stream.Null, request.Key);
			return new PutObjectResponse();
		}

		/// <summary>As in S3, deleting a key that holds no object succeeds.</summary>
		public DeleteObjectResponse DeleteObject(DeleteObjectRequest request)
		{
			var path = ObjectPath(request.BucketName, request.Key);
			if (File.Exists(path))
				File.Delete(path);
			return new DeleteObjectResponse();
		}

		/// <summary>
		/// The response holds the object open; disposing the response closes it. Reading
		/// ResponseStream raises the response's WriteObjectProgressEvent (100 once, at the end).
		/// </summary>
		public GetObjectResponse GetObject(GetObjectRequest request)
		{
			var path = ObjectPath(request.BucketName, request.Key);
			var file = OpenObject(path, request.BucketName, request.Key);
			return new GetObjectResponse(file);
		}

		public CopyObjectResponse CopyObject(CopyObjectRequest request)
		{
			var source = ObjectPath(request.SourceBucket, request.SourceKey);
			var destination = ObjectPath(request.DestinationBucket, request.DestinationKey);
			using (var file = OpenObject(source, request.SourceBucket, request.SourceKey))
			{
				WriteObject(destination, file, request.DestinationKey);
			}
			return new CopyObjectResponse();
		}

		public void Dispose()
		{
			disposed = true;
		}

		private string ObjectPath(string bucket, string key)
		{
			if (disposed)
				throw new ObjectDisposedException(nameof(AmazonS3Client));
			if (string.IsNullOrEmpty(bucket))
				throw new ArgumentException("The bucket name is required.", nameof(bucket));
			if (string.IsNullOrEmpty(key))
				throw new ArgumentException("The key is required.", nameof(key));
			if (!IsPlainName(bucket))
				throw new AmazonS3Exception("The bucket name '" + bucket + "' is not valid.", "InvalidBucketName");

			var path = Path.Combine(root, bucket);
			foreach (var segment in key.Split('/'))
			{
				if (!IsPlainName(segment))
					throw new AmazonS3Exception("The key '" + key + "' cannot be stored: each '/'-separated segment must be a plain file name.", "InvalidArgument");
				path = Path.Combine(path, segment);
			}
			return path;
		}

		private static bool IsPlainName(string name)
		{
			return name.Length > 0 && name != "." && name != ".."
				&& name.IndexOf('/') < 0 && name.IndexOf(Path.DirectorySeparatorChar) < 0
				&& name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
		}

		private static AmazonS3Exception NoSuchKey(string bucket, string key)
		{
			return new AmazonS3Exception("The specified key does not exist: '" + key + "' in bucket '" + bucket + "'.", "NoSuchKey");
		}

		private static FileStream OpenObject(string path, string bucket, string key)
		{
			if (!File.Exists(path))
				throw NoSuchKey(bucket, key);
			try
			{
				return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
			}
			catch (FileNotFoundException)
			{
				throw NoSuchKey(bucket, key); // deleted since the check
			}
			catch (DirectoryNotFoundException)
			{
				throw NoSuchKey(bucket, key);
			}
		}

		/// <summary>
		/// Writes a temporary file beside the object and renames it over the object, so a reader
		/// never sees half an object.
		/// </summary>
		private static void WriteObject(string path, Stream content, string key)
		{
			var folder = Path.GetDirectoryName(path);
			try
			{
				Directory.CreateDirectory(folder);
			}
			catch (IOException)
			{
				throw new AmazonS3Exception("The key '" + key + "' cannot be stored: a prefix of it is an object.", "InvalidArgument");
			}
			if (Directory.Exists(path))
				throw new AmazonS3Exception("The key '" + key + "' cannot be stored: it is the prefix of other objects.", "InvalidArgument");

			var temporary = Path.Combine(folder, "." + Path.GetFileName(path) + "." + Guid.NewGuid().ToString("N") + ".part");
			try
			{
				using (var file = new FileStream(temporary, FileMode.CreateNew, FileAccess.Write))
				{
					content.CopyTo(file);
				}
				if (File.Exists(path))
				{
					File.Replace(temporary, path, null);
				}
				else
				{
					try
					{
						File.Move(temporary, path);
					}
					catch (IOException) when (File.Exists(path))
					{
						File.Replace(temporary, path, null); // another writer created it meanwhile
					}
				}
			}
			finally
			{
				if (File.Exists(temporary))
					File.Delete(temporary);
			}
		}
	}
}
