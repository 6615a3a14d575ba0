using Dropbox.Api;
using Dropbox.Api.Files;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace PROv3Libraries
{
    public class CloudItem
    {
        public string id { get; set; }
        public string name { get; set; }
        public System.DateTime date { get; set; }
        public string type { get; set; }

        public override string ToString()
        {
            return name;
        }
    }
    public class DropboxController
    {
        public DropboxClient dbxClient; //tutaj będzie funkcjonować klient Dropbox
        public List<CloudItem> files; //tutaj zostaną zapisane wszystkie pliki znalezione w lokalizacji w chmurze
        readonly System.Uri RedirectUri = new System.Uri("http://localhost:52475/authorize");
        readonly System.Uri JSRedirectUri = new System.Uri("http://localhost:52475/token");
        private string ApiKey = "YOUR_DROPBOX_APP_KEY"; //klucz API klienta Dropbox
        const string LoopbackHost = "http://localhost:52475/"; //pętla zwrotna localhost

        //metoda odpowiada za autoryzację klienta przez aplikacje Dropbox oraz (jeżeli pierwszy raz)
        //uzyskanie tokenu dostępu. Token jest zapamiętywany i będzie używany przy kolejnym połączeniu.
        public async Task Authorize()
        {
            string accessToken = await GetAccessToken();
            if (accessToken != null)
                dbxClient = new DropboxClient(accessToken);
        }

        private async Task HandleOAuth2Redirect(HttpListener http)
        {
            var context = await http.GetContextAsync();
            // Requests to other paths on the loopback port are skipped without a reply until the
            // authorize path arrives.
            while (context.Request.Url.AbsolutePath != RedirectUri.AbsolutePath)
            {
                context = await http.GetContextAsync();
            }
            context.Response.ContentType = "text/html";
            // Respond with a page which runs JS and sends URL fragment as query string
            // to TokenRedirectUrl.
            using (var file = File.OpenRead("index.html"))
            { file.CopyTo(context.Response.OutputStream); }
            context.Response.OutputStream.Close();
        }

        private async Task<OAuth2Response> HandleJSRedirect(HttpListener http)
        {
            var context = await http.GetContextAsync();
            // Only the token path carries the url_with_fragment query value; other requests are
            // ignored.
            while (context.Request.Url.AbsolutePath != JSRedirectUri.AbsolutePath)
            {
                context = await http.GetContextAsync();
            }
            var redirectUri = new System.Uri(context.Request.QueryString["url_with_fragment"]);
            return DropboxOAuth2Helper.ParseTokenFragment(redirectUri);
        }

        private async Task<string> GetAccessToken()
        {
            // A stored non-empty token is returned as is, with no check that it still works.
            var accessToken = Settings.Default.AccessToken;

            if (string.IsNullOrEmpty(accessToken))
            {
                try
                {
                    // The state value is random per sign-in and is compared with the one echoed
                    // back, so a redirect not started by this request is rejected with a null
                    // token.
                    string state = System.Guid.NewGuid().ToString("N");
                    System.Uri authorizeUri = DropboxOAuth2Helper.GetAuthorizeUri(OAuthResponseType.Token, ApiKey, RedirectUri, state);

                    var http = new HttpListener();
                    http.Prefixes.Add(LoopbackHost);
                    http.Start();

                    // The listener must already be started before the browser opens, otherwise the
                    // redirect to the loopback address could arrive with nothing listening.
                    System.Diagnostics.Process.Start(authorizeUri.ToString());
                    // Handle OAuth redirect and send URL fragment to local server using JS.
                    await HandleOAuth2Redirect(http);
                    // Handle redirect from JS and process OAuth response.
                    OAuth2Response result = await HandleJSRedirect(http);

                    // On a state mismatch the listener is left running and nothing is saved.
                    if (result.State != state)
                    {
                        // The state in the response doesn't match the state in the request.
                        return null;
                    }

                    // The token is persisted only after the state check, so the next run skips the
                    // browser step while the stored value is non-empty.
                    Settings.Default.AccessToken = result.AccessToken;
                    Settings.Default.Uid = result.Uid;
                    Settings.Default.Save();
                    accessToken = result.AccessToken;
                    http.Stop();
                    http.Close();
                }
                catch (System.Exception e)
                {
                    System.Console.WriteLine("Error: {0}", e.Message);
                    return null;
                }
            }
            return accessToken;
        }

        //metoda wyławia wszystki pliki typu xml z pierwszej lokalizacji w chmurze. Nazwy plików są przypisywane do listy files.
        //dodatkowo zapisywana jest data modyfikacji oraz dokument id.
        public async Task ListRootFolder()
        {
            // The shared client stays open when listing ends, so later calls through
            // dbxClient can still use it.
            var dbx = dbxClient;
            {
                //lista wszystkich dokumentów w lokalizacji
                ListFolderResult list = await dbx.Files.ListFolderAsync(string.Empty); 

                // The list is replaced, not appended to, on each call.
                files = new List<CloudItem>();

                //Przeszukiwanie listy dokumentów - szukanie plików typu xml
                foreach (var item in list.Entries.Where(i => i.IsFile))
                {
                    // The suffix match is case sensitive and uses the current culture, so a name
                    // ending in ".XML" is skipped.
                    if (item.Name.EndsWith(".xml"))
                    {
                        CloudItem cloudItem = new CloudItem();
                        cloudItem.name = item.Name;
                        var file = item.AsFile;
                        cloudItem.id = file.Id;
                        cloudItem.date = file.ClientModified;
                        files.Add(cloudItem);
                    }
                }
            }
        }
        //funkcja wykonująca połączenie do klienta Dropbox 
        public void GetDropboxClient()
        {
            //token dostępu
            dbxClient = new DropboxClient("YOUR_DROPBOX_ACCESS_TOKEN");
        }
        //funkcja pobierająca plik z dropbox do lokalnego katalogu
        public async Task Download(DropboxClient dbx, string folder, string file, string filePath)
        {
            // Paths are joined with a slash, so folder should have no trailing slash; the root
            // folder is passed as an empty string.
            using (var response = await dbx.Files.DownloadAsync(folder + "/" + file))
            {
                var stream = await response.GetContentAsStreamAsync();

                // FileMode.Create truncates an existing local file before the copy.
                using (var fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                {
                    stream.CopyTo(fileStream);
                }
            }
        }
        //funkcja wysyłająca plik z lokalnego katalogu do dropbox
        public async Task Upload(DropboxClient dbx, string folder, string file, string filePath)
        {
            using (var fileStream = new FileStream(filePath, FileMode.Open))
            {
                // Overwrite mode replaces a cloud file with the same name instead of failing or
                // renaming.
                await dbx.Files.UploadAsync(folder + "/" + file, WriteMode.Overwrite.Instance, false, null, false, null, false, fileStream);
            }
        }
        //funkcja usuwająca wskazany plik z dropbox
        public async Task<bool> Delete(DropboxClient dbx, string folder, string file)
        {
            DeleteResult metadata = await dbx.Files.DeleteAsync(folder + "/" + file);
            if (metadata.IsDeleted)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public void Kill()
        {
        }
    }

}
