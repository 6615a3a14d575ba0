using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PROv3Libraries;
using Xunit;

// Cloud saves and loads as WindowGDrive and MainWindow call DropboxController and GDriveController;
// each test points both stand-ins (DROPBOX_STUB_ROOT, GDRIVE_STUB_ROOT) at its own temp folder.
public class CloudTests : IDisposable
{
    /// <summary>
    /// The GUID in "N" form (32 hex digits) keeps each test's folder apart from earlier runs;
    /// Dispose removes it with everything under it.
    /// </summary>
    readonly string dir = Path.Combine(Path.GetTempPath(), "cloud-" + Guid.NewGuid().ToString("N"));
    readonly string temp;

    public CloudTests()
    {
        Directory.CreateDirectory(dir);
        // The single local file that every upload reads and every download writes.
        temp = Path.Combine(dir, "temp.xml");
        Environment.SetEnvironmentVariable("DROPBOX_STUB_ROOT", Path.Combine(dir, "dropbox"));
        Environment.SetEnvironmentVariable("GDRIVE_STUB_ROOT", Path.Combine(dir, "gdrive"));
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("DROPBOX_STUB_ROOT", null);
        Environment.SetEnvironmentVariable("GDRIVE_STUB_ROOT", null);
        // DropboxList stores a token in Settings.Default, which lives beyond this instance, so it
        // is cleared here to keep it out of the next test.
        Settings.Default.AccessToken = "";
        Directory.Delete(dir, true);
    }

    /// <summary>
    /// Gives a minimal ArrayOfPanelEntry document with one named entry; Config("a") and Config("b")
    /// differ only in the name, so a load shows which save it returned.
    /// </summary>
    static string Config(string name) { return "<ArrayOfPanelEntry><PanelEntry><Name>" + name + "</Name></PanelEntry></ArrayOfPanelEntry>"; }

    // MainWindow's Save…ToCloud: the configuration goes to temp.xml, which is uploaded under fileName.
    Task DropboxSave(string fileName, string content)
    {
        File.WriteAllText(temp, content);
        var drop = new DropboxController();
        drop.GetDropboxClient();
        // The empty folder argument is the root, the folder DropboxList reads.
        return drop.Upload(drop.dbxClient, "", fileName, temp);
    }

    // WindowGDrive's listing: sign-in with the stored token, then the root folder.
    async Task<string[]> DropboxList()
    {
        Settings.Default.AccessToken = "stored-token";
        var drop = new DropboxController();
        await drop.Authorize();
        await drop.ListRootFolder();
        // Sorted, so the assertions do not depend on the order of the listing.
        return drop.files.Select(f => f.name).OrderBy(n => n).ToArray();
    }

    [Fact]
    public async Task Dropbox_SaveTwoFiles_ListShowsOnlyXml()
    {
        await DropboxSave("panels.xml", Config("a"));
        await DropboxSave("monitors.xml", Config("b"));
        // Saved as well, so that the expected list, which leaves it out, shows that only .xml
        // names are listed.
        await DropboxSave("notes.txt", "text");

        Assert.Equal(new[] { "monitors.xml", "panels.xml" }, await DropboxList());
    }

    [Fact]
    public async Task Dropbox_Load_GivesLastSavedContent()
    {
        await DropboxSave("panels.xml", Config("a"));
        await DropboxSave("panels.xml", Config("b"));
        // Removed so the file read afterwards can only be the downloaded one, not the copy written
        // locally by the last save.
        File.Delete(temp);

        var drop = new DropboxController();
        drop.GetDropboxClient();
        await drop.Download(drop.dbxClient, "", "panels.xml", temp);

        Assert.Equal(Config("b"), File.ReadAllText(temp));
    }

    [Fact]
    public async Task Dropbox_Delete_RemovesOneFile()
    {
        await DropboxSave("panels.xml", Config("a"));
        await DropboxSave("monitors.xml", Config("b"));

        var drop = new DropboxController();
        drop.GetDropboxClient();
        // Delete reports true for a file that exists.
        Assert.True(await drop.Delete(drop.dbxClient, "", "panels.xml"));

        Assert.Equal(new[] { "monitors.xml" }, await DropboxList());
    }

    [Fact]
    public async Task Dropbox_MissingFile_DeleteFalse_DownloadThrows()
    {
        var drop = new DropboxController();
        drop.GetDropboxClient();

        Assert.False(await drop.Delete(drop.dbxClient, "", "none.xml"));
        // A missing file gives false from Delete but an exception, not a status, from Download.
        await Assert.ThrowsAsync<FileNotFoundException>(() => drop.Download(drop.dbxClient, "", "none.xml", temp));
    }

    // WindowGDrive: a folder made with the filter text, then picked from the folder list.
    static string GDriveFolder()
    {
        GDriveController.CreateFolderInGDrive("PRO3");
        // Single throws when no folder or more than one folder is named PRO3, so this also checks
        // that the create made exactly one.
        return GDriveController.ListFoldersFromDrive().Single(f => f.name == "PRO3").id;
    }

    void GDriveSave(string fileName, string folderId, string content)
    {
        File.WriteAllText(temp, content);
        GDriveController.UploadToGDrive(fileName, folderId, temp);
    }

    [Fact]
    public void GDrive_SaveTwoFiles_ListShowsThemInFolder()
    {
        string folderId = GDriveFolder();
        GDriveSave("panels.xml", folderId, Config("a"));
        GDriveSave("monitors.xml", folderId, Config("b"));

        var files = GDriveController.ListFilesFromFolder(folderId).OrderBy(f => f.name).ToList();
        Assert.Equal(new[] { "monitors.xml", "panels.xml" }, files.Select(f => f.name));
        Assert.All(files, f => Assert.Equal("text/xml", f.type));
        // Only PRO3 is listed, so the uploaded files do not appear as folders.
        Assert.Equal(new[] { "PRO3" }, GDriveController.ListFoldersFromDrive().Select(f => f.name));
    }

    [Fact]
    public void GDrive_ReplaceThenLoad_GivesLastSavedContent()
    {
        string folderId = GDriveFolder();
        GDriveSave("panels.xml", folderId, Config("a"));

        // WindowGDrive's replace of a typed name: its id is looked up, then the file updated.
        string fileId = GDriveController.FindFileInFolder("panels.xml", folderId);
        File.WriteAllText(temp, Config("b"));
        // The update goes to the existing id, so the download below reads the same item.
        GDriveController.UpdateToGDrive("panels.xml", fileId, temp);
        File.Delete(temp);

        GDriveController.DownloadFromGDrive(fileId, temp);

        Assert.Equal(Config("b"), File.ReadAllText(temp));
        // Only one file remains, which shows that the replace did not add a second file.
        Assert.Single(GDriveController.ListFilesFromFolder(folderId));
    }

    [Fact]
    public void GDrive_Delete_RemovesOneFile()
    {
        string folderId = GDriveFolder();
        GDriveSave("panels.xml", folderId, Config("a"));
        GDriveSave("monitors.xml", folderId, Config("b"));

        GDriveController.DeleteFromGDrive(GDriveController.FindFileInFolder("panels.xml", folderId));

        Assert.Equal(new[] { "monitors.xml" }, GDriveController.ListFilesFromFolder(folderId).Select(f => f.name));
    }

    [Fact]
    public void GDrive_MissingFile_FindGivesNull_DownloadThrows()
    {
        string folderId = GDriveFolder();

        // A name that is not in the folder gives null instead of throwing.
        Assert.Null(GDriveController.FindFileInFolder("none.xml", folderId));
        Assert.Throws<FileNotFoundException>(() => GDriveController.DownloadFromGDrive("none", temp));
    }
}
