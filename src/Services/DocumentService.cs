/*
 * Stores document content as local files named by a generated id, and their metadata as records in
 * the data store. Subclasses provide the file operations, the hash function and the folder, while
 * this class handles saving, verifying, loading and deleting. A save copies the content to a new
 * file, records its size and a hex hash of the written bytes, and keeps the file only if the
 * record is saved. Verification compares the recorded size and hash with the file, and
 * LocalDocument wraps a record so callers can open the stored content.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MivoTro.Constants;
using MivoTro.EventArguments;
using MivoTro.Interfaces;
using MivoTro.Models;

namespace MivoTro.Services
{
	public abstract class DocumentService : IDocumentService
	{
		protected readonly IDataStore _dataStore;

		public abstract Task<bool> ViewDocument(string documentId);
		public abstract Stream OpenReadStream(string documentId);
		protected abstract Stream OpenWriteStream(string documentId);
		protected abstract void DeleteLocal(string documentId);
		protected abstract Int64 GetLocalSize(string documentId);
		protected abstract byte[] ComputeHash(Stream contentStream);
		protected abstract string LocalFolder { get; }

		public DocumentService(IDataStore dataStore)
		{
			_dataStore = dataStore;

			// File removal follows record deletion through this handler; DeleteDocument itself
			// only removes the record.
			_dataStore.DocumentInfoDeleting += (s, e) => DeleteLocal(e.PrimaryKey);
		}

		public Task<string> ComputeHashAsync(CancellationToken cancellationToken, string documentId)
		{
			return Task.Run(() =>
			{
				using (var s = OpenReadStream(documentId))
				{
					var hashBuffer = ComputeHash(s);

					// Two lowercase hex digits per byte, e.g. bytes 0x0A, 0xFF give "0aff".
					var sb = new StringBuilder();
					foreach (var hashByte in hashBuffer)
					{
						// Cancellation is checked per byte while formatting, not during
						// ComputeHash itself.
						cancellationToken.ThrowIfCancellationRequested();
						sb.Append(hashByte.ToString("x2"));
					}
					return sb.ToString();
				}
			}, cancellationToken);
		}

		public async Task<ILocalDocument> SaveAsync(CancellationToken cancellationToken, IDocument document, string owner, string sessionId = null)
		{
			// The new GUID is both the record id and the local file name.
			var documentId = Guid.NewGuid().ToString();
			var contentSize = 0L;

			try
			{
				using (var writeStream = OpenWriteStream(documentId))
				{
					using (var readStream = await document.OpenReadStreamAsync(cancellationToken))
					{
						await readStream.CopyToAsync(writeStream, GlobalConstant.STREAM_COPY_BUFFER_SIZE, cancellationToken);
						// Size is taken from the write stream after the copy, i.e. the bytes
						// written.
						contentSize = writeStream.Length;
					}
				}
			}
			catch
			{
				// Any failure while opening or copying removes the record for this id and rethrows
				// the original exception.
				DeleteDocument(documentId);
				throw;
			}

			var docInfo = new DocumentRecord
			{
				Id = documentId,
				SessionId = sessionId,
				Name = document.Name,
				Extension = document.Extension,
				ContentType = document.ContentType,
				ContentHash = await ComputeHashAsync(cancellationToken, documentId),
				ContentSize = contentSize,
				Owner = owner
			};

			if (_dataStore.SaveDocumentInfo(docInfo))
			{
				return new LocalDocument(this, docInfo);
			}

			// When the record cannot be saved, the caller gets null and no document.
			DeleteDocument(documentId);
			return null;
		}

		public async Task<ILocalDocument> VerifyContentAsync(CancellationToken cancellationToken, string documentId)
		{
			var docInfo = _dataStore.GetDocumentInfo(documentId);

			// Short-circuit order: the hash is computed only when a record exists and the local
			// size matches; any mismatch deletes the record and returns null.
			if (
				docInfo == null ||
				docInfo.ContentSize != GetLocalSize(documentId) ||
				docInfo.ContentHash != await ComputeHashAsync(cancellationToken, documentId)
				)
			{
				DeleteDocument(documentId);
				return null;
			}

			return new LocalDocument(this, docInfo);
		}

		/// <summary>
		/// Unlike VerifyContentAsync, only checks that a record exists; size and hash are not
		/// compared.
		/// </summary>
		public ILocalDocument Load(string documentId)
		{
			var docInfo = _dataStore.GetDocumentInfo(documentId);
			if (docInfo == null)
			{
				DeleteDocument(documentId);
				return null;
			}

			return new LocalDocument(this, docInfo);
		}

		public void DeleteDocument(string documentId)
		{
			_dataStore.DeleteDocumentInfo(documentId);
		}

		public static string GetMimeContentTypeFromExtension(string extension)
		{
			// The match ignores case and expects the leading dot, e.g. ".PNG" gives "image/png"; a
			// null extension throws here.
			switch (extension.ToLower())
			{
				case ".bmp":
					return "image/bmp";

				case ".doc":
					return "application/msword";

				case ".docx":
					return "application/vnd.openxmlformats-officedocument.wordprocessingml.document";

				case ".gif":
					return "image/gif";

				case ".jpe":
				case ".jpeg":
				case ".jpg":
					return "image/jpeg";

				case ".pdf":
					return "application/pdf";

				case ".png":
					return "image/png";

				case ".rar":
					return "application/x-rar-compressed";

				case ".txt":
					return "text/plain";

				case ".xlsx":
					return "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";

				case ".xls":
					return "application/vnd.ms-excel";

				case ".zip":
					return "application/zip";
			}

			// Any extension not listed, including an empty one, falls back to a generic binary
			// type.
			return "application/octet-stream";
		}

		public abstract class DocumentBase : IDocument
		{
			string _extension;
			string _contentType;

			public string Name { get; set; }

			public string Extension
			{
				get
				{
					// An explicit value wins even when it is an empty string, since only null
					// falls through.
					if (_extension != null)
					{
						return _extension;
					}

					if (!string.IsNullOrWhiteSpace(Name))
					{
						// Derived from Name when not set, e.g. "report.PDF" gives ".PDF", which
						// ContentType then maps to "application/pdf".
						var ext = Path.GetExtension(Name);
						if (!string.IsNullOrWhiteSpace(ext))
						{
							return ext;
						}
					}

					return string.Empty;
				}
				set
				{
					_extension = value;
				}
			}

			public string ContentType
			{
				get
				{
					// An explicit content type wins; otherwise it is derived from Extension on
					// each read.
					return _contentType ?? GetMimeContentTypeFromExtension(Extension);
				}
				set
				{
					_contentType = value;
				}
			}

			public abstract Task<System.IO.Stream> OpenReadStreamAsync(System.Threading.CancellationToken cancellationToken);
		}

		/// <summary>
		/// Wraps a DocumentRecord; setters change the record object in memory and nothing here
		/// saves it.
		/// </summary>
		protected class LocalDocument : ILocalDocument
		{
			DocumentService _service;
			DocumentRecord _docInfo;

			public string Id
			{
				get
				{
					return _docInfo.Id;
				}
				set
				{
					_docInfo.Id = value;
				}
			}

			public string SessionId
			{
				get
				{
					return _docInfo.SessionId;
				}
			}

			public string Owner => _docInfo.Owner;
			public string Folder => _service.LocalFolder;
			/// <summary>
			/// The file name is the document id, so Location is the service's folder joined with
			/// the id.
			/// </summary>
			public string FileName => Id;
			public string Location => Path.Combine(Folder, FileName);

			public string Name
			{
				get
				{
					return _docInfo.Name;
				}
				set
				{
					_docInfo.Name = value;
				}
			}

			public string Extension
			{
				get
				{
					return _docInfo.Extension;
				}
				set
				{
					_docInfo.Extension = value;
				}
			}

			public string ContentType
			{
				get
				{
					return _docInfo.ContentType;
				}
				set
				{
					_docInfo.ContentType = value;
				}
			}

			public string ContentHash
			{
				get
				{
					return _docInfo.ContentHash;
				}
			}

			public Int64 ContentSize
			{
				get
				{
					return _docInfo.ContentSize;
				}
			}

			public LocalDocument(DocumentService service, DocumentRecord docInfo)
			{
				_service = service;
				_docInfo = docInfo;
			}

			public Task<System.IO.Stream> OpenReadStreamAsync(CancellationToken cancellationToken)
			{
				// Opens the stream synchronously and wraps it in a completed task.
				return Task.FromResult(_service.OpenReadStream(Id));
			}
		}
	}
}
