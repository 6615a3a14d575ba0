/*
 * Holds user-scoped application settings through ApplicationSettingsBase: the stored Dropbox
 * access token and user id, and the firmware server's base address. Every caller shares the one
 * Default instance.
 */
namespace PROv3Libraries {
    
    
    // The Dropbox sign-in kept between runs (DropboxController.GetAccessToken), and the firmware
    // update server's base address (ProV3DeviceClass.GetLinkPath). Public, unlike a designer's
    // default, so that the tests can set the stored token.
    public sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Synchronized wraps the instance so that reads and writes from several threads are
        /// serialized.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        /// User scope gives each user an own value, and a change is kept across runs only once Save
        /// is called on the instance.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AccessToken {
            get {
                // The indexer returns object; the cast gives the stored string, or the declared
                // default when nothing has been saved.
                return ((string)(this["AccessToken"]));
            }
            set {
                this["AccessToken"] = value;
            }
        }
        
        /// <summary>
        /// Stored alongside AccessToken; both are user-scoped, so another user starts from the
        /// defaults.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Uid {
            get {
                return ((string)(this["Uid"]));
            }
            set {
                this["Uid"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://update.vendor.example/firmware/")]
        public string FirmwareAddress {
            get {
                return ((string)(this["FirmwareAddress"]));
            }
            set {
                this["FirmwareAddress"] = value;
            }
        }
    }
}
