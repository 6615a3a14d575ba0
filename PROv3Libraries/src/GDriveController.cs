using GoogleDrive;
using System.Collections.Generic;
using System.IO;

namespace PROv3Libraries
{
    //obsługa plików konfiguracji na Google Drive: pliki xml w wybranym folderze, adresowane przez id
    public static class GDriveController
    {
        const string FolderType = "application/vnd.google-apps.folder";
        const string XmlType = "text/xml";

        //nowy plik name w folderze folderId, z zawartością pliku lokalnego path
        public static void UploadToGDrive(string name, string folderId, string path)
        {
            using (var content = File.OpenRead(path))
                new DriveService().Create(name, XmlType, folderId, content);
        }

        //nadpisanie istniejącego pliku fileId zawartością pliku lokalnego path
        public static void UpdateToGDrive(string name, string fileId, string path)
        {
            using (var content = File.OpenRead(path))
                new DriveService().Update(fileId, name, content);
        }

        public static void DeleteFromGDrive(string fileId)
        {
            new DriveService().Delete(fileId);
        }

        //pobranie pliku fileId do lokalnego pliku localPath (nadpisywany)
        public static void DownloadFromGDrive(string fileId, string localPath)
        {
            using (var target = new FileStream(localPath, FileMode.Create, FileAccess.Write))
                new DriveService().Download(fileId, target);
        }

        //id pliku o nazwie name w folderze folderId; null, gdy takiego pliku nie ma
        public static string FindFileInFolder(string name, string folderId)
        {
            foreach (var item in new DriveService().List(folderId, null))
                if (item.Name == name && item.MimeType != FolderType)
                    return item.Id;
            return null;
        }

        public static List<CloudItem> ListFilesFromFolder(string folderId)
        {
            return ToCloudItems(new DriveService().List(folderId, null));
        }

        public static List<CloudItem> ListFoldersFromDrive()
        {
            return ToCloudItems(new DriveService().List(null, FolderType));
        }

        //nowy folder name w katalogu głównym dysku
        public static void CreateFolderInGDrive(string name)
        {
            new DriveService().Create(name, FolderType, null, null);
        }

        static List<CloudItem> ToCloudItems(List<DriveFile> items)
        {
            var cloudItems = new List<CloudItem>();
            foreach (var item in items)
                cloudItems.Add(new CloudItem { id = item.Id, name = item.Name, date = item.ModifiedTime, type = item.MimeType });
            return cloudItems;
        }
    }
}
