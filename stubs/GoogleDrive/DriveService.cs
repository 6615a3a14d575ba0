// Stand-in for the Google Drive service and Google's Drive client, as GDriveController uses it: folders
// and files with ids, names, MIME types and a parent folder. They are kept in a local folder named by
// the environment variable GDRIVE_STUB_ROOT (default: the user's application data folder +
// "GDriveStub"), read when a service is made: for each item "<id>.meta" holds its name, MIME type and
// parent id (one a line; no parent is the drive's root), and "<id>.data" a file's content. There is no
// sign-in. An id that does not exist gives FileNotFoundException.
using System;
using System.Collections.Generic;
using System.IO;

namespace GoogleDrive
{
    public class DriveFile
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string MimeType { get; set; }
        public string Parent { get; set; }
        public DateTime ModifiedTime { get; set; }
    }

    public class DriveService
    {
        readonly string root;

        public DriveService()
        {
            root = Environment.GetEnvironmentVariable("GDRIVE_STUB_ROOT");
            if (string.IsNullOrEmpty(root))
                root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GDriveStub");
            Directory.CreateDirectory(root);
        }

        string Meta(string id) { return Path.Combine(root, id + ".meta"); }
        string Data(string id) { return Path.Combine(root, id + ".data"); }

        DriveFile Read(string id)
        {
            string[] lines = File.ReadAllLines(Meta(id));
            return new DriveFile { Id = id, Name = lines[0], MimeType = lines[1], Parent = lines[2], ModifiedTime = File.GetLastWriteTime(Meta(id)) };
        }

        void Write(DriveFile item, Stream content)
        {
            if (content != null)
                using (var target = new FileStream(Data(item.Id), FileMode.Create, FileAccess.Write))
                    content.CopyTo(target);
            File.WriteAllLines(Meta(item.Id), new[] { item.Name, item.MimeType, item.Parent ?? "" });
        }

        // The items under a parent (null: anywhere) of a MIME type (null: any).
        public List<DriveFile> List(string parent, string mimeType)
        {
            var items = new List<DriveFile>();
            foreach (string meta in Directory.GetFiles(root, "*.meta"))
            {
                DriveFile item = Read(Path.GetFileNameWithoutExtension(meta));
                if ((parent == null || item.Parent == parent) && (mimeType == null || item.MimeType == mimeType))
                    items.Add(item);
            }
            return items;
        }

        // A new item with a new id; content is null for a folder.
        public DriveFile Create(string name, string mimeType, string parent, Stream content)
        {
            var item = new DriveFile { Id = Guid.NewGuid().ToString("N"), Name = name, MimeType = mimeType, Parent = parent };
            Write(item, content);
            return Read(item.Id);
        }

        public DriveFile Update(string id, string name, Stream content)
        {
            DriveFile item = Read(id);
            item.Name = name;
            Write(item, content);
            return Read(id);
        }

        public void Delete(string id)
        {
            Read(id);
            File.Delete(Data(id));
            File.Delete(Meta(id));
        }

        public void Download(string id, Stream destination)
        {
            using (var content = File.OpenRead(Data(id)))
                content.CopyTo(destination);
        }
    }
}
