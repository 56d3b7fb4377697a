using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Net;
using System.Windows;
using System.IO;
using System.Globalization;

namespace Garlerel.API
{
    /// <summary>
    /// Wraps each service call as an HTTP GET whose URL comes from application resources, and maps
    /// the XML reply's root element name to a result enum instead of throwing.
    /// </summary>
    public static class Calls
    {
        /// <summary>
        /// Asserts if a user exists within GarleRel
        /// </summary>
        public static LoginUserResult GetUserInfo()
        {
            // The call templates are looked up at run time, so each key used here must exist in
            // the application resources or FindResource throws before any request is made.
            var rootURL = Application.Current.FindResource("rootURL").ToString();
            var getUserCall = Application.Current.FindResource("getUser").ToString();
            var fullURL = rootURL + string.Format(getUserCall);

            try
            {
                var response = ExecuteCall(fullURL, true);
                var rootEl = response.Root;
                var callResult = rootEl.Name.LocalName;

                if (callResult.Equals("user"))
                {
                    // Add the attributes.
                    App.CurrentUser.Username = rootEl.Element("username").Value;
                    App.CurrentUser.Email = rootEl.Element("email").Value;

                    try
                    {
                        // These two values are stored in the settings file.
                        var settingsXMLFile = XElement.Load(App.SettingsPath);
                        // Machine and Folder are looked up by the username the server just
                        // returned, so a settings entry saved under a different spelling of the
                        // name is not found.
                        var xElementUser = CurrentUserElement(settingsXMLFile);
                        // With no matching settings entry, sign-in still succeeds and Machine and
                        // Folder keep their previous values.
                        if (xElementUser != null)
                        {
                            App.CurrentUser.Machine = xElementUser.Element("Machine").Value;
                            App.CurrentUser.Folder = xElementUser.Element("Folder").Value;
                        }
                    }
                    catch (Exception) { }

                    return LoginUserResult.Success;
                }
            }
            catch (WebException e)
            {
                // An error reply from the service, such as a refused login, is NoMatch; no reply
                // at all is a connection failure.
                return e.Status == WebExceptionStatus.ProtocolError ? LoginUserResult.NoMatch : LoginUserResult.ConnectionFailed;
            }
            catch (Exception e)
            {
                return LoginUserResult.ConnectionFailed;
            }
            // A reply whose root is anything other than "user" counts as a connection failure, not
            // as a failed match.
            return LoginUserResult.ConnectionFailed;
        }

        
        /// <summary>
        /// Get storage stats based off max size, usage percentage.
        /// </summary>
        public static void GetStorageStats()
        {
            var rootURL = Application.Current.FindResource("rootURL").ToString();
            var getDataStats = Application.Current.FindResource("getDataStats").ToString();
            var fullURL = rootURL + string.Format(getDataStats);

            try
            {
                // The client is disposed as soon as DownloadDataAsync returns, before the download
                // finishes, and the figures arrive later through the completion handler.
                using (WebClient client = new WebClient())
                {
                    client.Credentials = new NetworkCredential(App.CurrentUser.Username, App.CurrentUser.Password);

                    client.DownloadDataCompleted += client_DownloadDataCompleted;
                    client.DownloadDataAsync(new Uri(fullURL));
                }
            }
            catch (WebException) { }
        }

        /// <summary>
        /// Runs when the asynchronous download completes; when the request failed, the stored
        /// storage figures keep their earlier values.
        /// </summary>
        private static void client_DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                var data = Encoding.UTF8.GetString(e.Result);
                var xDoc = XDocument.Parse(data);

                if(xDoc.Root.Name == "success")
                {
                    // Dividing by 1073741824 (1024^3) turns bytes into GB, so a max_size of
                    // 5368709120 becomes 5.
                    App.CurrentUser.MaxStorage = double.Parse(xDoc.Root.Element("max_size").Value, CultureInfo.InvariantCulture) / 1073741824; // convert bytes to GB.
                    // usage is treated as a fraction of the maximum: a max of 5 GB and a usage of
                    // 0.2 give 1 GB used.
                    App.CurrentUser.StorageUsed = App.CurrentUser.MaxStorage * double.Parse(xDoc.Root.Element("usage").Value, CultureInfo.InvariantCulture);
                }
            }
        }

        /// <summary>
        /// Attempts to add a user by checking if a user exists within GarleRel already
        /// </summary>
        /// <param name="username">Username associated with account being registered.</param>
        /// <param name="email">Email associated with account being registered.</param>
        /// <param name="password">Password associated with account being registered.</param>
        /// <returns>Success if user could be added, otherwise why the user could not be added.</returns>
        public static AddUserResult AddUser(string username, string email, string password)
        {
            var rootURL = Application.Current.FindResource("rootURL").ToString();
            var addUser = Application.Current.FindResource("addUser").ToString();
            // Each argument is percent-encoded on its own so that characters such as & or / in a
            // password cannot split the query string.
            var fullURL = rootURL + string.Format(addUser, EscapeArgument(username), EscapeArgument(email), EscapeArgument(password));

            try
            {
                var response = ExecuteCall(fullURL);
                var rootEl = response.Root;
                var callResult = rootEl.Name.LocalName;

                if (callResult.Equals("success"))
                {
                    return AddUserResult.Success;
                }
                else if (callResult.Equals("error") && rootEl.Value.Equals("email address has already been used"))
                {
                    return AddUserResult.EmailUsed;
                }
            }
            catch (Exception e)
            {
                return AddUserResult.ConnectionFailed;
            }
            // A reply that is neither success nor the known email error is taken to mean the
            // username is already taken.
            return AddUserResult.UserExists;
        }

        /// <summary>
        /// Changes the password associated with a user in GarleRel.
        /// </summary>
        /// <returns>Success if password could be changed, otherwise why it could not be changed.</returns>
        public static ChangePasswordResult ChangePassword(string username, string oldPassword, string newPassword)
        {
            var rootURL = Application.Current.FindResource("rootURL").ToString();
            var changePassword = Application.Current.FindResource("changePassword").ToString();
            var fullURL = rootURL + string.Format(changePassword, EscapeArgument(username), EscapeArgument(oldPassword), EscapeArgument(newPassword));

            try
            {
                var response = ExecuteCall(fullURL, true);
                var rootEl = response.Root;
                var callResult = rootEl.Name.LocalName;

                if (callResult.Equals("success"))
                {
                    return ChangePasswordResult.Success;
                }
                else if (callResult.Equals("error") && rootEl.Value.Equals("old password is incorrect"))
                {
                    return ChangePasswordResult.OldPasswordIncorrect;
                }
            }
            catch (Exception e)
            {
                return ChangePasswordResult.ConnectionFailed;
            }
            return ChangePasswordResult.NoSuchUserExists;
        }

        /// <summary>
        /// Attempts to add a machine to a user account.
        /// </summary>
        /// <param name="machineName">The name of the machine to be added.</param>
        /// <returns>If able to add or not.</returns>
        public static AddMachineResult AddMachine(string machineName)
        {
            var rootURL = Application.Current.FindResource("rootURL").ToString();
            var addMachine = Application.Current.FindResource("addMachine").ToString();
            var fullURL = rootURL + string.Format(addMachine, EscapeArgument(machineName));

            try
            {
                var response = ExecuteCall(fullURL, true);
                var rootEl = response.Root;
                var callResult = rootEl.Name.LocalName;

                if (callResult.Equals("success"))
                {
                    // The new machine's id is kept before the second call, so a failed root-album
                    // request still leaves MachineID set.
                    App.CurrentUser.MachineID = rootEl.Value;

                    var addRootAlbum = Application.Current.FindResource("addRootAlbum").ToString();
                    // Registering a machine also creates a root album named after the machine.
                    fullURL = rootURL + string.Format(addRootAlbum, EscapeArgument(App.CurrentUser.MachineID), EscapeArgument(machineName));

                    var rootAlbResults = ExecuteCall(fullURL, true);
                    var rootAlbEl = rootAlbResults.Root;
                    if(rootAlbEl.Name == "success")
                    {
                        App.CurrentUser.RootAlbum = rootAlbEl.Value;
                    }
                    // Returns Success even when the root album could not be created; RootAlbum
                    // then keeps its previous value.
                    return AddMachineResult.Success;
                }
                else if(callResult.Equals("error"))
                {
                    return AddMachineResult.MachineExists;
                }
                return AddMachineResult.ConnectionFailed;
            }
            catch (Exception e)
            {
                return AddMachineResult.ConnectionFailed;
            }
        }

        /// <summary>
        /// Attempts to rename a machine to a user account.
        /// </summary>
        /// <param name="userId">The id of the user.</param>
        /// <param name="newMachineName">The name the machine will be renamed to.</param>
        public static void RenameMachine(string userId, string newMachineName)
        {
            var rootURL = Application.Current.FindResource("rootURL").ToString();
            var renameMachine = Application.Current.FindResource("renameMachine").ToString();
            var fullURL = rootURL + string.Format(renameMachine, EscapeArgument(userId), EscapeArgument(newMachineName));

            try
            {
                // The reply is not checked, and every failure is swallowed, so callers get no
                // signal of the outcome.
                ExecuteCall(fullURL, true);
            }
            catch (Exception e) { }
        }

        /// <summary>
        /// Attempts to add an album to GarleRel.
        /// </summary>
        public static AddAlbumResult AddAlbum(string albumName, string albumPath, string parent_id)
        {
            var rootURL = Application.Current.FindResource("rootURL").ToString();
            var addAlbum = Application.Current.FindResource("addAlbum").ToString();
            // The album is created under the current MachineID, which AddMachine or sign-in must
            // already have set.
            var fullURL = rootURL + string.Format(addAlbum, EscapeArgument(App.CurrentUser.MachineID), EscapeArgument(parent_id), EscapeArgument(albumName));

            try
            {
                var response = ExecuteCall(fullURL, true);
                if (response.Root.Name == "success")
                {
                    var resultID = response.Root.Value;

                    // Save the result id to the settings file.
                    var doc = XElement.Load(App.AppDataPath + "Settings.xml");
                    var albumNode = new XElement("Album");
                    albumNode.SetAttributeValue("id", resultID);
                    albumNode.SetAttributeValue("path", albumPath);

                    var xElementUser = CurrentUserElement(doc);
                    // Albums are inserted at the front, so the newest entry comes first; a user
                    // with no settings entry or no Albums element throws, and that is reported as
                    // ConnectionFailed even after the server accepted the album.
                    xElementUser.Element("Albums").AddFirst(albumNode);
                    doc.Save(App.AppDataPath + "Settings.xml");

                    return AddAlbumResult.Success;
                }
                return AddAlbumResult.Failed;
            }
            catch (Exception e)
            {
                return AddAlbumResult.ConnectionFailed;
            }
        }

        /// <summary>
        /// Adds an image to an existing album.
        /// </summary>
        /// <param name="albumID">The ID of the album.</param>
        /// <param name="imagePath">Fully qualified path to the image file.</param>
        public static AddImageResult AddImage(string albumID, string imagePath)
        {
            var rootURL = Application.Current.FindResource("rootURL").ToString();
            var addImage = Application.Current.FindResource("addImage").ToString();
            // The album id is inserted into the URL without percent-encoding, unlike the other
            // calls.
            var fullURL = rootURL + string.Format(addImage, albumID);

            try
            {
                using(WebClient client = new WebClient())
                {
                    client.Credentials = new NetworkCredential(App.CurrentUser.Username, App.CurrentUser.Password);

                    var responseArray = client.UploadFile(new Uri(fullURL), imagePath);
                    var data = Encoding.UTF8.GetString(responseArray);
                    var xDoc = XDocument.Parse(data);

                    if (xDoc.Root.Name == "success")
                    {
                        // Save the result id to the settings file.
                        var doc = XElement.Load(App.AppDataPath + "Settings.xml");
                        var imgNode = new XElement("Image");
                        imgNode.SetAttributeValue("id", xDoc.Root.Element("image").Element("id").Value);
                        imgNode.SetAttributeValue("path", imagePath);

                        var xElementAlbum = CurrentUserElement(doc).Element("Albums").Elements("Album").Where(el => (string)el.Attribute("id") == albumID).FirstOrDefault();
                        // If the album is not in the settings file this throws after the upload
                        // succeeded, and the result is ConnectionFailed.
                        xElementAlbum.AddFirst(imgNode);
                        doc.Save(App.AppDataPath + "Settings.xml");

                        return AddImageResult.Success;
                    }
                    return AddImageResult.Failed;
                }
            }
            catch (Exception e)
            {
                return AddImageResult.ConnectionFailed;
            }
        }

        /// <summary>
        /// Renames an album accordingly.
        /// </summary>
        public static RenameAlbumResult RenameAlbum(string newName, string albumPath)
        {
            // We need to figure out what the album id we need to pass. It has been 
            // committed to file when we created it. Which means we need to find it, and 
            // use it to complete the call.
            var doc = XElement.Load(App.AppDataPath + "Settings.xml"); // this file is there guar.
            // Runs outside the try block, so a missing settings file throws to the caller; an
            // unknown path fails.
            var xElementAlbum = CurrentUserElement(doc).Element("Albums").Elements("Album").Where(el => (string)el.Attribute("path") == albumPath).FirstOrDefault();
            if (xElementAlbum == null)
                return RenameAlbumResult.Failed;


            var rootURL = Application.Current.FindResource("rootURL").ToString();
            var renameAlbum = Application.Current.FindResource("renameAlbum").ToString();
            var fullURL = rootURL + string.Format(renameAlbum, EscapeArgument(xElementAlbum.Attribute("id").Value), EscapeArgument(newName));

            try
            {
                var response = ExecuteCall(fullURL, true);
                if (response.Root.Name == "success")
                {
                    // Since we are renaming an album, however all children are now invalid, we need to 
                    // update the paths all anecstors of the selected album.
                    var childrenXElements = CurrentUserElement(doc).Element("Albums").Elements("Album").Where(el => IsAtOrBelow(el.Attribute("path").Value, albumPath)).ToList();

                    // We pass in the new album name but the path will be renamed when we do a replace.
                    var filePathBase = new DirectoryInfo(albumPath).Parent.FullName + "\\" + newName;
                    
                    // The old prefix is cut off and replaced by the new base: renaming C:\P\A to B
                    // turns C:\P\A\x.jpg into C:\P\B\x.jpg.
                    foreach (var xAlbum in childrenXElements)
                    {
                        // rename child images.
                        foreach (var xImage in xAlbum.Elements())
                        {
                            // Every child element is treated as an image and must carry a path
                            // attribute.
                            var fileName = xImage.Attribute("path").Value.Substring(albumPath.Length);
                            xImage.SetAttributeValue("path", filePathBase + fileName);
                        }

                        // rename child folder.
                        var folderName = xAlbum.Attribute("path").Value.Substring(albumPath.Length);
                        xAlbum.SetAttributeValue("path", filePathBase + folderName);
                    }
                    
                    doc.Save(App.AppDataPath + "Settings.xml");

                    return RenameAlbumResult.Success;
                }
                return RenameAlbumResult.Failed;
            }
            catch (Exception e)
            {
                return RenameAlbumResult.ConnectionFailed;
            }
        }

        /// <summary>
        /// Renames an image accordingly.
        /// </summary>
        public static RenameImageResult RenameImage(string newName, string imagePath)
        {
            // We need to figure out what the image id we need to pass. It has been 
            // committed to file when we created it. Which means we need to find it, and 
            // use it to complete the call.
            var doc = XElement.Load(App.AppDataPath + "Settings.xml"); // this file is there guar.
            // Runs outside the try block; an image that is not in the settings file fails.
            var xElementImage = doc.Elements("User").Elements("Albums").Elements("Album").Elements("Image").Where(el => (string)el.Attribute("path") == imagePath).FirstOrDefault();
            if (xElementImage == null)
                return RenameImageResult.Failed;


            var rootURL = Application.Current.FindResource("rootURL").ToString();
            var renameImage = Application.Current.FindResource("renameImage").ToString();
            var fullURL = rootURL + string.Format(renameImage, EscapeArgument(xElementImage.Attribute("id").Value), EscapeArgument(newName));

            try
            {
                var response = ExecuteCall(fullURL, true);
                if (response.Root.Name == "success")
                {
                    // Only the file name changes; the image stays in the same parent folder.
                    xElementImage.SetAttributeValue("path", (new DirectoryInfo(imagePath).Parent.FullName + "\\" + newName));
                    doc.Save(App.AppDataPath + "Settings.xml");

                    return RenameImageResult.Success;
                }
                return RenameImageResult.Failed;
            }
            catch (Exception e)
            {
                return RenameImageResult.ConnectionFailed;
            }
        }

        /// <summary>
        /// Deletes an album and all of the albums beneath it.
        /// </summary>
        public static DeleteAlbumResult DeleteAlbum(string albumPath)
        {
            // The album id was committed to file when the album was created.
            var doc = XElement.Load(App.AppDataPath + "Settings.xml");
            // The lookup and URL are built before the try block; an unknown album path fails.
            var xElementAlbum = CurrentUserElement(doc).Element("Albums").Elements("Album").Where(el => (string)el.Attribute("path") == albumPath).FirstOrDefault();
            if (xElementAlbum == null)
                return DeleteAlbumResult.Failed;

            var rootURL = Application.Current.FindResource("rootURL").ToString();
            var deleteAlbum = Application.Current.FindResource("deleteAlbum").ToString();
            // The id is passed without EscapeArgument.
            var fullURL = rootURL + string.Format(deleteAlbum, xElementAlbum.Attribute("id").Value);

            try
            {
                var response = ExecuteCall(fullURL, true);
                if (response.Root.Name == "success")
                {
                    // Remove the album along with every album stored beneath its path.
                    var childrenXElements = CurrentUserElement(doc).Element("Albums").Elements("Album").Where(el => IsAtOrBelow(el.Attribute("path").Value, albumPath)).ToList();

                    foreach (var xAlbum in childrenXElements)
                    {
                        xAlbum.Remove();
                    }

                    doc.Save(App.AppDataPath + "Settings.xml");

                    return DeleteAlbumResult.Success;
                }
                return DeleteAlbumResult.Failed;
            }
            catch (Exception e)
            {
                return DeleteAlbumResult.ConnectionFailed;
            }
        }

        /// <summary>
        /// Deletes an image accordingly.
        /// </summary>
        public static DeleteImageResult DeleteImage(string imagePath)
        {
            // The image id was committed to file when the image was uploaded.
            var doc = XElement.Load(App.AppDataPath + "Settings.xml");
            // Same as RenameImage: an unknown path fails before any request is sent.
            var xElementImage = doc.Elements("User").Elements("Albums").Elements("Album").Elements("Image").Where(el => (string)el.Attribute("path") == imagePath).FirstOrDefault();
            if (xElementImage == null)
                return DeleteImageResult.Failed;

            var rootURL = Application.Current.FindResource("rootURL").ToString();
            var deleteImage = Application.Current.FindResource("deleteImage").ToString();
            var fullURL = rootURL + string.Format(deleteImage, xElementImage.Attribute("id").Value);

            try
            {
                var response = ExecuteCall(fullURL, true);
                if (response.Root.Name == "success")
                {
                    xElementImage.Remove();
                    doc.Save(App.AppDataPath + "Settings.xml");

                    return DeleteImageResult.Success;
                }
                return DeleteImageResult.Failed;
            }
            catch (Exception e)
            {
                return DeleteImageResult.ConnectionFailed;
            }
        }

        /// <summary>
        /// The signed-in user's entry in the settings file.
        /// </summary>
        internal static XElement CurrentUserElement(XElement settings)
        {
            return settings.Elements("User").Where(user => (string)user.Element("Username") == App.CurrentUser.Username).FirstOrDefault();
        }

        /// <summary>
        /// Whether path is the album's own path or lies beneath it; "...\Trip2" is not beneath "...\Trip".
        /// </summary>
        private static bool IsAtOrBelow(string path, string albumPath)
        {
            return path == albumPath || path.StartsWith(albumPath + "\\");
        }

        /// <summary>
        /// Percent-encodes a value before it is placed into an API call URL.
        /// </summary>
        private static string EscapeArgument(string value)
        {
            // Null is passed through, and string.Format turns it into an empty argument.
            return value == null ? null : Uri.EscapeDataString(value);
        }

        /// <summary>
        /// Executes an API call according to the arguments presented.
        /// </summary>
        /// <param name="fullURL">API Call Url.</param>
        /// <param name="authenticate">If true, will append user info to request to autenticate request.</param>
        /// <returns>Results of the API call.</returns>
        private static XDocument ExecuteCall(string fullURL, bool authenticate = false)
        {
            using (WebClient client = new WebClient())
            {
                // Some api calls require authentication (AddMachine, AddMachine, etc.).
                if (authenticate)
                {
                    client.Credentials = new NetworkCredential(App.CurrentUser.Username, App.CurrentUser.Password);
                }

                var dataArray = client.DownloadData(new Uri(fullURL));
                // The service replies in XML, which is UTF-8 unless it says otherwise.
                var data = Encoding.UTF8.GetString(dataArray);

                var xDoc = XDocument.Parse(data);

                return xDoc;
            }
        }
    }
}
