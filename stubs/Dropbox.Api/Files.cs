// Stand-in for Dropbox.Api.Files: the file calls of the Dropbox service (list, download, upload,
// delete) and their results, done on the local folder that stands for the account (DropboxClient).
// Paths are Dropbox paths: "" is the root, "/name" a file in it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Dropbox.Api.Files
{
    public class FilesRoutes
    {
        readonly string root;

        internal FilesRoutes(string root)
        {
            this.root = root;
        }

        string LocalPath(string path)
        {
            return Path.Combine(root, path.TrimStart('/'));
        }

        public Task<ListFolderResult> ListFolderAsync(string path)
        {
            var result = new ListFolderResult();
            foreach (var dir in Directory.GetDirectories(LocalPath(path)))
                result.Entries.Add(new Metadata { Name = Path.GetFileName(dir) });
            foreach (var file in Directory.GetFiles(LocalPath(path)))
                result.Entries.Add(Describe(file));
            return Task.FromResult(result);
        }

        FileMetadata Describe(string file)
        {
            return new FileMetadata
            {
                Name = Path.GetFileName(file),
                Id = "id:" + file.Substring(root.Length).TrimStart(Path.DirectorySeparatorChar).Replace(Path.DirectorySeparatorChar, '/'),
                ClientModified = File.GetLastWriteTimeUtc(file)
            };
        }

        public Task<DownloadResponse> DownloadAsync(string path)
        {
            return Task.FromResult(new DownloadResponse(File.OpenRead(LocalPath(path))));
        }

        // Only WriteMode.Overwrite exists here: the file is written whether it exists or not, so
        // autorename, mute, property groups and strict conflict change nothing.
        public async Task<FileMetadata> UploadAsync(string path, WriteMode mode, bool autorename, DateTime? clientModified, bool mute, object propertyGroups, bool strictConflict, Stream body)
        {
            string file = LocalPath(path);
            using (var target = new FileStream(file, FileMode.Create, FileAccess.Write))
                await body.CopyToAsync(target);
            if (clientModified.HasValue)
                File.SetLastWriteTimeUtc(file, clientModified.Value);
            return Describe(file);
        }

        public Task<DeleteResult> DeleteAsync(string path)
        {
            string file = LocalPath(path);
            bool deleted = false;
            if (File.Exists(file))
            {
                File.Delete(file);
                deleted = true;
            }
            else if (Directory.Exists(file))
            {
                Directory.Delete(file, true);
                deleted = true;
            }
            return Task.FromResult(new DeleteResult { IsDeleted = deleted });
        }
    }

    public class ListFolderResult
    {
        public IList<Metadata> Entries { get; } = new List<Metadata>();
    }

    // An entry of a listing: a folder, or a file (FileMetadata).
    public class Metadata
    {
        public string Name { get; set; }
        public bool IsFile { get { return this is FileMetadata; } }
        public FileMetadata AsFile { get { return (FileMetadata)this; } }
    }

    public class FileMetadata : Metadata
    {
        public string Id { get; set; }
        public DateTime ClientModified { get; set; }
    }

    public class WriteMode
    {
        public sealed class Overwrite : WriteMode
        {
            public static readonly Overwrite Instance = new Overwrite();
        }
    }

    public class DeleteResult
    {
        public bool IsDeleted { get; set; }
    }

    // A download: the file's content, released on Dispose.
    public class DownloadResponse : IDisposable
    {
        readonly Stream content;

        internal DownloadResponse(Stream content)
        {
            this.content = content;
        }

        public Task<Stream> GetContentAsStreamAsync()
        {
            return Task.FromResult(content);
        }

        public void Dispose()
        {
            content.Dispose();
        }
    }
}
