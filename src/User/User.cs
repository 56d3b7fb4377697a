/*
 * Holds one account's settings, checks them for a bound form and writes them to a Settings.xml
 * file. Property setters store the value and raise PropertyChanged so bindings refresh, and the
 * Folder setter also creates and locks the folder on disk. The string indexer returns a message
 * for an invalid Username, Email or Machine, or null when the value passes. The static Save reads
 * the file, then updates or adds the User element whose Username matches App.CurrentUser, and
 * writes the whole document back, so App.CurrentUser must be set before Save is called.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.IO;
using System.Security.Principal;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Garlerel.User
{
    public class User : IDataErrorInfo, INotifyPropertyChanged
    {
        #region private fields
        private double _MaxStorage;
        private double _StorageUsed;
        private string _email;
        private string _folder;
        private string _machine;
        private string _password;
        private string _username;
        #endregion

        #region public properties
        /// <summary>
        /// Empty strings keep IsValid false and skip the Folder setter's disk work until real
        /// values arrive. Password is not set here, so its field stays null.
        /// </summary>
        public User() 
        {
            Username = string.Empty;
            BoundPassword = string.Empty;
            BoundConfirmPassword = string.Empty;
            Email = string.Empty;
            Folder = string.Empty;
            // WindowsIdentity names take the form PREFIX\account, so splitting on the backslash
            // and taking index 0 keeps the prefix, e.g. "PC01\someone" gives "PC01".
            Machine = WindowsIdentity.GetCurrent().Name.Split('\\')[0];
            DropTargetAction = "Move";
            ShowNotifications = true;
            StorageUsed = 0d;
            MaxStorage = 0d;
        }
        public string Username
        {
            get { return _username; }
            set
            {
                _username = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("Username"));
            }
        }
        /// <summary>
        /// The field holds only the encrypted form: the setter encrypts before storing, and the
        /// getter decrypts on every read with the same key string.
        /// </summary>
        public string Password
        {
            get { return Utility.Crypto.DecryptString(_password, "Garlerel"); }
            set
            {
                _password = Utility.Crypto.EncryptString(value, "Garlerel");
                this.OnPropertyChanged(new PropertyChangedEventArgs("Password"));
            }
        }
        /// <summary>
        /// Exposes the stored ciphertext so Save can write it without decrypting it.
        /// </summary>
        private string EncryptedPassword
        {
            get { return _password; }
        }
        /// <summary>
        /// Both bound password properties are left out of XML serialization and are not linked to
        /// Password by this class.
        /// </summary>
        [XmlIgnore]
        public string BoundPassword { get; set; }
        [XmlIgnore]
        public string BoundConfirmPassword { get; set; }
        public string Email
        {
            get { return _email; }
            set
            {
                _email = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("Email"));
            }
        }
        public string Folder
        {
            get { return _folder; }
            set 
            { 
                _folder = value;

                // If _folder is now set then create it if it doesn't already exist, and lock it.
                if (!string.IsNullOrEmpty(_folder))
                {
                    if (!System.IO.Directory.Exists(_folder))
                        System.IO.Directory.CreateDirectory(_folder);
                    // Runs on every non-empty assignment, including a repeat of the same path, so
                    // the folder is locked again each time.
                    App.LockFolder(_folder);
                }

                this.OnPropertyChanged(new PropertyChangedEventArgs("Folder"));
            }
        }
        public string Machine
        {
            get { return _machine; }
            set
            {
                _machine = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("Machine"));
            }
        }
        public string MachineID { get; set; }
        public string RootAlbum { get; set; }

        /// <summary>
        /// Password is not checked here. Only the four text properties are tested, and each must be
        /// neither null nor empty.
        /// </summary>
        public bool IsValid
        {
            get
            {
                if ((this.Username == null || this.Username == string.Empty) ||
                    (this.Email == null || this.Email == string.Empty) ||
                    (this.Machine == null || this.Machine == string.Empty) ||
                    (this.Folder == null || this.Folder == string.Empty))
                    return false;
                else
                    return true;
            }
        }
        public string DropTargetAction { get; set; }
        public bool ShowNotifications { get; set; }
        public double MaxStorage
        {
            get { return _MaxStorage; }
            set 
            { 
                _MaxStorage = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("MaxStorage"));
            }
        }
        public double StorageUsed
        {
            get { return _StorageUsed; }
            set 
            { 
                _StorageUsed = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("StorageUsed"));
            }
        }
        #endregion

        #region IDataErrorInfo Members
        public string Error
        {
            get { return null; }
        }

        /// <summary>
        /// Each rule returns its first failing message. An empty Username or Email skips its checks
        /// so a blank field shows no error, and any other property name returns null.
        /// </summary>
        public string this[string propertyName]
        {
            get
            {
                if (propertyName == "Username" && this.Username != "")
                {
                    // Valid username: 4-32 character length. Letters and numbers. A single dash. Not at the start and not at the end.
                    if (this.Username.Length < 4 || this.Username.Length > 32)
                        return "Between 4 to 32 characters please.";

                    // The two [a-zA-Z0-9]+ runs need at least two characters, with an optional
                    // single dash between them: "ab-cd" passes, while "-abcd", "abcd-" and
                    // "ab--cd" fail.
                    Regex frx = new Regex("^[a-zA-Z0-9]+(-?)[a-zA-Z0-9]+$");
                    if (!frx.IsMatch(Username))
                        return "Letters and numbers only please. One dash (-) is allowed but it may not be the first or last character.";
                }

                if (propertyName == "Email" && this.Email != "")
                {
                    Regex frx = new Regex(@"^(?(\"")(\"".+?\""@)|(([0-9a-zA-Z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-zA-Z])@))(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-zA-Z][-\w]*[0-9a-zA-Z]\.)+[a-zA-Z]{2,6}))$");
                    if (!frx.IsMatch(Email))
                        return "This email address format looks invalid.";
                }

                if (propertyName == "Machine")
                {
                    // Only an exact empty string is reported, so a null Machine returns no message
                    // here.
                    if (Machine == string.Empty)
                        return "Please name this computer.";
                }

                return null;
            }
        }
        #endregion IDataErrorInfo Members

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, e);
        }
        #endregion

        /// <summary>
        /// path is joined to the file name by plain concatenation, so it must already end with a
        /// directory separator, e.g. "C:\Data\" gives "C:\Data\Settings.xml".
        /// </summary>
        public static void Save(string path)
        {
            XElement xml;
            // A missing or unreadable file starts a new Users root, so whatever the file held is
            // replaced when the document is saved.
            try
            {
                xml = XElement.Load(path + "Settings.xml");
            }
            catch (Exception)
            {
                xml = new XElement("Users");
            }

            // Users are matched by Username only. If several elements match, FirstOrDefault picks
            // the first one in document order.
            XElement currentUser = (from user in xml.Elements("User") where (string)user.Element("Username") == App.CurrentUser.Username select user).FirstOrDefault();

            // An existing entry gets its fields overwritten by SetElementValue, which adds any
            // element that is absent. Its Albums element is left as it is.
            if (currentUser != null)
            {
                currentUser.SetElementValue("Email", App.CurrentUser.Email);
                currentUser.SetElementValue("Password", App.CurrentUser.EncryptedPassword);
                currentUser.SetElementValue("Machine", App.CurrentUser.Machine);
                currentUser.SetElementValue("MachineID", App.CurrentUser.MachineID);
                currentUser.SetElementValue("Folder", App.CurrentUser.Folder);
                currentUser.SetElementValue("DropTargetAction", App.CurrentUser.DropTargetAction);
                currentUser.SetElementValue("ShowNotifications", App.CurrentUser.ShowNotifications);
                currentUser.SetElementValue("RootAlbum", App.CurrentUser.RootAlbum);
            }
            else
            {
                // A new user starts with one Album whose id attribute is RootAlbum and whose path
                // attribute is Folder.
                XElement root_album = new XElement("Album");
                root_album.SetAttributeValue("id", App.CurrentUser.RootAlbum);
                root_album.SetAttributeValue("path", App.CurrentUser.Folder);
                xml.Add(new XElement("User",  
                    new XElement("Username", App.CurrentUser.Username),
                    new XElement("Email", App.CurrentUser.Email),
                    new XElement("Password", App.CurrentUser.EncryptedPassword),
                    new XElement("Machine", App.CurrentUser.Machine),
                    new XElement("MachineID", App.CurrentUser.MachineID),
                    new XElement("Folder", App.CurrentUser.Folder),
                    new XElement("DropTargetAction", App.CurrentUser.DropTargetAction),
                    new XElement("ShowNotifications", App.CurrentUser.ShowNotifications),
                    new XElement("RootAlbum", App.CurrentUser.RootAlbum),
                    new XElement("Albums", new XElement(root_album))));
            }

            // Look for Garlerel app data folder and create it if it doesn't exist.
            if (!System.IO.Directory.Exists(path))
            {
                // The directory must exist before xml.Save, which throws when the target folder is
                // missing.
                System.IO.DirectoryInfo di = System.IO.Directory.CreateDirectory(path);
                System.IO.File.SetAttributes(di.FullName, System.IO.FileAttributes.Normal);
            }

            // If the settings file doesn't exist then create it.
            if (!System.IO.File.Exists(path + "Settings.xml"))
            {
                System.IO.StreamWriter sw = System.IO.File.CreateText(path + "Settings.xml");
                sw.Close();
            }

            // Overwrites the file with the complete document, including every other User element
            // that was loaded.
            xml.Save(path + "Settings.xml");
        }
    }
}
