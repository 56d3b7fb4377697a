using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Xml.Linq;
using System.Xml.Serialization;
using Garlerel.API;
using Garlerel.User;
using Garlerel.Utility;
using Xunit;

namespace Garlerel.Tests
{
    /// <summary>
    /// The service calls that the program's jobs run through, against the stand-in service, with the
    /// signed-in user and the settings file as the program keeps them. Each test starts from the
    /// settings file of a first run and signs up users of its own.
    /// </summary>
    public class CallsTests : IClassFixture<PhotoService>
    {
        /// <summary>
        /// Holds a space, an ampersand and a slash, which the sign-in, decryption and
        /// password-change checks below need to get back unchanged.
        /// </summary>
        private const string Password = "pa ss&/word";

        /// <summary>
        /// xUnit creates a new instance for each test, so every test starts with an empty user
        /// list. App.AppDataPath is static, so the folder stays the same for the whole run.
        /// </summary>
        public CallsTests()
        {
            // What MainWindow writes on a first run: an empty UserCollection.
            Directory.CreateDirectory(App.AppDataPath);
            // CreateText truncates a file left by an earlier test.
            using (StreamWriter settings = File.CreateText(App.SettingsPath))
                new XmlSerializer(typeof(UserCollection)).Serialize(settings, new UserCollection());
        }

        [Fact]
        public void SignUpRefusesATakenUsernameOrEmail()
        {
            User.User user = SignUp("PC");

            // The same username with another email must be refused as UserExists, and a new
            // username with the same email as EmailUsed.
            Assert.Equal(AddUserResult.UserExists, Calls.AddUser(user.Username, "other" + user.Email, Password));
            Assert.Equal(AddUserResult.EmailUsed, Calls.AddUser(user.Username + "x", user.Email, Password));
        }

        [Fact]
        public void MachineIsRegisteredOnceAndSavedWithItsRootAlbumAtTheFolder()
        {
            User.User user = SignUp("PC");

            Assert.NotEmpty(user.MachineID);
            Assert.NotEmpty(user.RootAlbum);
            // A second registration of the same machine name for the same user is refused.
            Assert.Equal(AddMachineResult.MachineExists, Calls.AddMachine("PC"));
            XElement saved = UserEntry();
            Assert.Equal(user.MachineID, (string)saved.Element("MachineID"));
            // The stored password is encrypted with the passphrase "Garlerel", not kept in plain
            // text.
            Assert.Equal(Password, Crypto.DecryptString((string)saved.Element("Password"), "Garlerel"));
            // Right after sign-up the entry holds exactly one album, the root album, whose path is
            // the user's folder.
            XElement rootAlbum = saved.Element("Albums").Elements("Album").Single();
            Assert.Equal(user.RootAlbum, (string)rootAlbum.Attribute("id"));
            Assert.Equal(user.Folder, (string)rootAlbum.Attribute("path"));
        }

        [Fact]
        public void SignInTakesTheStoredUserAndItsOwnSettingsEntry()
        {
            // A second user in the file makes the lookup pick the Laptop user's own entry rather
            // than the first one.
            SignUp("Other");
            User.User user = SignUp("Laptop");

            // As App signs the stored user in on start.
            XElement stored = UserEntry();
            // The user starts with only a username and password. Folder was set only in SignUp
            // after the service calls and then saved, so GetUserInfo must read it back from this
            // user's settings entry.
            App.CurrentUser = NewUser((string)stored.Element("Username"), Crypto.DecryptString((string)stored.Element("Password"), "Garlerel"));
            Assert.Equal(LoginUserResult.Success, Calls.GetUserInfo());
            Assert.Equal(user.Username + "@example.com", App.CurrentUser.Email);
            Assert.Equal("Laptop", App.CurrentUser.Machine);
            Assert.Equal(user.Folder, App.CurrentUser.Folder);

            App.CurrentUser.Password = "wrong";
            Assert.Equal(LoginUserResult.NoMatch, Calls.GetUserInfo());

            // Resources belongs to the single shared Application.Current, so the real rootURL is
            // restored in finally, whatever the outcome, for later tests.
            object rootURL = Application.Current.Resources["rootURL"];
            // No server answers at this address, so the call must report ConnectionFailed rather
            // than throw.
            Application.Current.Resources["rootURL"] = "http://127.0.0.1:1/";
            try
            {
                Assert.Equal(LoginUserResult.ConnectionFailed, Calls.GetUserInfo());
            }
            finally
            {
                Application.Current.Resources["rootURL"] = rootURL;
            }
        }

        [Fact]
        public void AlbumsAndImagesKeepTheirIdsAndPathsInTheUsersEntry()
        {
            // Written with backslashes, as the program writes them on Windows, under the second
            // user of the settings file.
            SignUp("Other");
            User.User user = SignUp("PC");
            string trip = user.Folder + "\\Trip", image = trip + "\\a.jpg";
            Directory.CreateDirectory(trip);
            File.WriteAllBytes(image, new byte[10]);

            // Trip2's path begins with Trip's path but is not inside it, for example ...\Trip2 and
            // ...\Trip, so the rename below must leave Trip2 alone.
            Assert.Equal(AddAlbumResult.Success, Calls.AddAlbum("Trip", trip, user.RootAlbum));
            // Day is nested by passing Trip's album id as the parent.
            Assert.Equal(AddAlbumResult.Success, Calls.AddAlbum("Day", trip + "\\Day", AlbumId(trip)));
            Assert.Equal(AddAlbumResult.Success, Calls.AddAlbum("Trip2", trip + "2", user.RootAlbum));
            Assert.Equal(AddImageResult.Success, Calls.AddImage(AlbumId(trip), image));
            Assert.NotEmpty(AlbumId(trip + "\\Day"));
            Assert.NotEmpty(AlbumId(trip + "2"));
            Assert.NotEmpty((string)UserEntry().Descendants("Image").Single().Attribute("id"));

            // RenameAlbum takes the new name and the old path. It must rewrite Trip's path, the
            // paths of its Day child and of its image, but not Trip2's.
            Assert.Equal(RenameAlbumResult.Success, Calls.RenameAlbum("Travel", trip));
            string[] albums = AlbumPaths();
            string travel = albums.Single(path => path.EndsWith("\\Travel"));
            Assert.Contains(albums, path => path.EndsWith("\\Travel\\Day"));
            Assert.Contains(trip + "2", albums);
            Assert.EndsWith("\\Travel\\a.jpg", ImagePath());

            // RenameImage and DeleteImage take the image's current path, so ImagePath is read
            // again after each change.
            Assert.Equal(RenameImageResult.Success, Calls.RenameImage("b.jpg", ImagePath()));
            Assert.EndsWith("\\b.jpg", ImagePath());
            Assert.Equal(DeleteImageResult.Success, Calls.DeleteImage(ImagePath()));
            Assert.Empty(UserEntry().Descendants("Image"));

            // Deleting Travel must also drop its Day child, leaving only Trip2 and the root album.
            Assert.Equal(DeleteAlbumResult.Success, Calls.DeleteAlbum(travel));
            Assert.Equal(new[] { trip + "2", user.Folder }, AlbumPaths());

            // Paths the settings no longer hold.
            Assert.Equal(RenameAlbumResult.Failed, Calls.RenameAlbum("Trip", travel));
            Assert.Equal(DeleteAlbumResult.Failed, Calls.DeleteAlbum(travel));
            // The image's original path under Trip, which the album rename replaced.
            Assert.Equal(RenameImageResult.Failed, Calls.RenameImage("c.jpg", image));
            Assert.Equal(DeleteImageResult.Failed, Calls.DeleteImage(image));
        }

        [Fact]
        public void StorageStatsGiveTheQuotaAndTheUploadedSizeInGigabytes()
        {
            User.User user = SignUp("PC");
            string image = Path.Combine(user.Folder, "a.jpg");
            File.WriteAllBytes(image, new byte[1000]);
            Assert.Equal(AddImageResult.Success, Calls.AddImage(user.RootAlbum, image));

            // The test does not rely on the stats being set when GetStorageStats returns. It waits
            // up to 10 seconds for the StorageUsed change notification.
            ManualResetEventSlim storageRead = new ManualResetEventSlim();
            user.PropertyChanged += (sender, e) => { if (e.PropertyName == "StorageUsed") storageRead.Set(); };
            Calls.GetStorageStats();

            Assert.True(storageRead.Wait(TimeSpan.FromSeconds(10)));
            // The quota is 5 gigabytes.
            Assert.Equal(5, user.MaxStorage);
            // 1000 bytes divided by 2^30 (1073741824) gives about 9.31e-7 gigabytes, which is
            // compared within 1e-15.
            Assert.Equal(1000 / 1073741824d, user.StorageUsed, 1e-15);
        }

        [Fact]
        public void PasswordChangesWithTheOldOneAndARenamedMachineFreesItsName()
        {
            User.User user = SignUp("PC");

            Assert.Equal(ChangePasswordResult.OldPasswordIncorrect, Calls.ChangePassword(user.Username, "wrong", "new pass"));
            Assert.Equal(ChangePasswordResult.Success, Calls.ChangePassword(user.Username, Password, "new pass"));
            // The local user still holds the old password, and GetUserInfo signs in with whatever
            // it holds.
            user.Password = "new pass";
            Assert.Equal(LoginUserResult.Success, Calls.GetUserInfo());

            // RenameMachine identifies the machine by its id. Afterwards the name "PC" can be
            // registered again for the same user.
            Calls.RenameMachine(user.MachineID, "Renamed");
            Assert.Equal(AddMachineResult.Success, Calls.AddMachine("PC"));
        }

        /// <summary>
        /// A user with only these set. Its constructor is passed over: it asks Windows for the
        /// machine's name, which no other system answers.
        /// </summary>
        private static User.User NewUser(string username, string password)
        {
            // Field initializers of User are skipped too, so every member not set below stays null
            // or zero.
            User.User user = (User.User)RuntimeHelpers.GetUninitializedObject(typeof(User.User));
            user.Username = username;
            user.Password = password;
            return user;
        }

        /// <summary>
        /// Signs a new user up and in, registers machine for it and saves it into the settings file,
        /// with a sync folder of its own, as the program does after its wizard.
        /// </summary>
        private static User.User SignUp(string machine)
        {
            // "u" plus 12 hex digits of a new Guid gives a username that no earlier test has used
            // on the service.
            App.CurrentUser = NewUser("u" + Guid.NewGuid().ToString("N").Substring(0, 12), Password);
            App.CurrentUser.Email = App.CurrentUser.Username + "@example.com";
            App.CurrentUser.Machine = machine;
            // The user is added before the machine is registered. By the time SignUp returns,
            // MachineID and RootAlbum are set, as the machine test checks.
            Assert.Equal(AddUserResult.Success, Calls.AddUser(App.CurrentUser.Username, App.CurrentUser.Email, Password));
            Assert.Equal(AddMachineResult.Success, Calls.AddMachine(machine));
            App.CurrentUser.Folder = App.AppDataPath + App.CurrentUser.Username;
            // Writes the current user into the settings file, where UserEntry then finds it.
            User.User.Save(App.AppDataPath);
            return App.CurrentUser;
        }

        private static XElement UserEntry()
        {
            // Single throws if the username appears in no entry or in more than one, so each read
            // also checks that saving did not duplicate the entry.
            return XElement.Load(App.SettingsPath).Elements("User").Single(user => (string)user.Element("Username") == App.CurrentUser.Username);
        }

        private static string AlbumId(string path)
        {
            // Matches the path string exactly, backslashes included.
            return (string)UserEntry().Element("Albums").Elements("Album").Single(album => (string)album.Attribute("path") == path).Attribute("id");
        }

        private static string[] AlbumPaths()
        {
            // The paths come back in the order of the Album elements in the entry.
            return UserEntry().Element("Albums").Elements("Album").Select(album => (string)album.Attribute("path")).ToArray();
        }

        private static string ImagePath()
        {
            // Expects exactly one image in the whole entry.
            return (string)UserEntry().Descendants("Image").Single().Attribute("path");
        }
    }
}
