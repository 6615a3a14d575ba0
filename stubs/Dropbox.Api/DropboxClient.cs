// Stand-in for Dropbox.Api's DropboxClient: the Dropbox service as DropboxController uses it. The account's
// files are kept in a local folder, named by the environment variable DROPBOX_STUB_ROOT (default:
// the user's application data folder + "DropboxStub"), read when a client is made. The access token
// is taken as given: there is no real sign-in.
using System;
using System.IO;
using Dropbox.Api.Files;

namespace Dropbox.Api
{
    public class DropboxClient : IDisposable
    {
        public DropboxClient(string accessToken)
        {
            string root = Environment.GetEnvironmentVariable("DROPBOX_STUB_ROOT");
            if (string.IsNullOrEmpty(root))
                root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DropboxStub");
            Directory.CreateDirectory(root);
            Files = new FilesRoutes(root);
        }

        public FilesRoutes Files { get; }

        public void Dispose()
        {
        }
    }
}
