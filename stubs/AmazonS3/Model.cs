// Stand-in for the Amazon S3 client (AWSSDK.S3), written from its callers: the request and response
// types that JallavexFile.cs (003) uses, with only the members it uses. See AmazonS3Client.cs.
using System;
using System.IO;

namespace Amazon.S3.Model
{
	public abstract class S3Request
	{
	}

	public abstract class S3Response : IDisposable
	{
		/// <summary>Unique for each response.</summary>
		public string RequestId { get; } = Guid.NewGuid().ToString("N").ToUpperInvariant();

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
		}
	}

	public class GetObjectMetadataRequest : S3Request
	{
		public string BucketName { get; set; }
		public string Key { get; set; }
	}

	public class PutObjectRequest : S3Request
	{
		public string BucketName { get; set; }
		public string Key { get; set; }
		public S3StorageClass StorageClass { get; set; }
		public Stream InputStream { get; set; }
		public ServerSideEncryptionMethod ServerSideEncryptionMethod { get; set; }
	}

	public class DeleteObjectRequest : S3Request
	{
		public string BucketName { get; set; }
		public string Key { get; set; }
	}

	public class GetObjectRequest : S3Request
	{
		public string BucketName { get; set; }
		public string Key { get; set; }
	}

	public class CopyObjectRequest : S3Request
	{
		public string SourceBucket { get; set; }
		public string SourceKey { get; set; }
		public string DestinationBucket { get; set; }
		public string DestinationKey { get; set; }
	}

	public class GetObjectMetadataResponse : S3Response
	{
	}

	public class PutObjectResponse : S3Response
	{
	}

	public class DeleteObjectResponse : S3Response
	{
	}

	public class CopyObjectResponse : S3Response
	{
	}

	public class WriteObjectProgressArgs : EventArgs
	{
		public WriteObjectProgressArgs(int percentDone)
		{
			PercentDone = percentDone;
		}

		/// <summary>0 to 100; 100 is reported once, when the whole object has been read.</summary>
		public int PercentDone { get; }
	}

	public class GetObjectResponse : S3Response
	{
		internal GetObjectResponse(FileStream file)
		{
			ContentLength = file.Length;
			ResponseStream = new BodyStream(file, this);
		}

		public long ContentLength { get; }

		/// <summary>The object's bytes, read once from start to end; closed with the response.</summary>
		public Stream ResponseStream { get; }

		/// <summary>Raised while ResponseStream is read, with the share of ContentLength read so far.</summary>
		public event EventHandler<WriteObjectProgressArgs> WriteObjectProgressEvent;

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				ResponseStream.Dispose();
		}

		/// <summary>
		/// The body: ContentLength bytes of the object, forward only, reporting progress to the
		/// response. Once every byte was handed out it reads as ended even after it was closed,
		/// because a progress handler may dispose the response from inside the last Read.
		/// </summary>
		private sealed class BodyStream : Stream
		{
			private readonly GetObjectResponse response;
			private FileStream file;
			private long read;
			private bool finished;

			public BodyStream(FileStream file, GetObjectResponse response)
			{
				this.file = file;
				this.response = response;
			}

			public override bool CanRead => file != null || finished;
			public override bool CanSeek => false;
			public override bool CanWrite => false;
			public override long Length => response.ContentLength;

			public override long Position
			{
				get => read;
				set => throw new NotSupportedException();
			}

			public override int Read(byte[] buffer, int offset, int count)
			{
				if (buffer == null)
					throw new ArgumentNullException(nameof(buffer));
				if (offset < 0 || count < 0 || count > buffer.Length - offset)
					throw new ArgumentOutOfRangeException(nameof(count));
				if (finished)
					return 0;
				if (file == null)
					throw new ObjectDisposedException(nameof(ResponseStream));

				var wanted = (int)Math.Min(count, response.ContentLength - read);
				var got = wanted == 0 ? 0 : file.Read(buffer, offset, wanted);
				if (got == 0 && wanted > 0)
					throw new IOException("The object ended after " + read + " of " + response.ContentLength + " bytes.");
				read += got;

				if (read == response.ContentLength)
				{
					finished = true;
					Report(100);
				}
				else if (got > 0)
				{
					Report((int)(read * 100 / response.ContentLength));
				}
				return got;
			}

			private void Report(int percent)
			{
				response.WriteObjectProgressEvent?.Invoke(response, new WriteObjectProgressArgs(percent));
			}

			protected override void Dispose(bool disposing)
			{
				if (disposing && file != null)
				{
					file.Dispose();
					file = null;
				}
				base.Dispose(disposing);
			}

			public override void Flush()
			{
			}

			public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
			public override void SetLength(long value) => throw new NotSupportedException();
			public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
		}
	}
}
