/*
 * Stand-in for the photo service that src/API/Calls.cs talks to, which can't be had here. It keeps
 * users, their machines, albums and images in memory while it runs, and answers each call template
 * of src/App.xaml at http://127.0.0.1:5080/, where rootURL points, with the XML that Calls reads.
 * Every call but addUser needs the user's Basic credentials, and asks for them with a challenge.
 */
using System.Text;
using System.Xml.Linq;

// Every call but addUser answers through SignedIn, which checks the Basic credentials and runs its
// reply inside the lock on users, so every change to the lists is made under that one lock.
// Machines, albums and images all draw their ids from the single nextId counter, so no two of them
// share an id. An album belongs to a user through its machine, and an image through its album. A
// refused call still answers with XML, whose root is "error" and holds the reason.
const long MaxSize = 5L * 1024 * 1024 * 1024; // each user's quota in bytes

var users = new Dictionary<string, Account>();
var machines = new List<Machine>();
var albums = new List<Album>();
var images = new List<Image>();
var nextId = 1;

var app = WebApplication.CreateBuilder(args).Build();

// Calls percent-encodes each argument, and the server decodes all but "%2F": that is done here.
var api = app.MapGroup("").AddEndpointFilter((context, next) =>
{
    for (var i = 0; i < context.Arguments.Count; i++)
        if (context.Arguments[i] is string value)
            context.Arguments[i] = value.Replace("%2F", "/");
    return next(context);
});

api.MapGet("/user", (HttpContext context) => SignedIn(context, user =>
    new XElement("user", new XElement("username", user.Name), new XElement("email", user.Email))));

api.MapGet("/user/stats", (HttpContext context) => SignedIn(context, user =>
    new XElement("success", new XElement("max_size", MaxSize),
        new XElement("usage", images.Where(image => OwnerOf(AlbumOf(image.AlbumId)) == user).Sum(image => (long)image.Bytes.Length) / (double)MaxSize))));

api.MapGet("/users/add/{username}/{email}/{password}", (string username, string email, string password) =>
{
    lock (users)
    {
        if (users.ContainsKey(username))
            return Reply(Error("username is already taken"));
        if (users.Values.Any(user => user.Email == email))
            return Reply(Error("email address has already been used"));
        users[username] = new Account { Name = username, Email = email, Password = password };
        return Reply(new XElement("success"));
    }
});

api.MapGet("/users/{username}/password/{oldPassword}/{newPassword}", (HttpContext context, string username, string oldPassword, string newPassword) =>
    SignedIn(context, user =>
    {
        if (!users.TryGetValue(username, out var account) || account != user)
            return Error("no such user exists");
        if (account.Password != oldPassword)
            return Error("old password is incorrect");
        account.Password = newPassword;
        return new XElement("success");
    }));

api.MapGet("/machines/add/{name}", (HttpContext context, string name) => SignedIn(context, user =>
{
    if (machines.Any(machine => machine.User == user && machine.Name == name))
        return Error("machine name is already in use");
    var added = new Machine { Id = nextId++, User = user, Name = name };
    machines.Add(added);
    return new XElement("success", added.Id);
}));

api.MapGet("/machines/{id}/rename/{name}", (HttpContext context, string id, string name) => SignedIn(context, user =>
{
    var machine = machines.FirstOrDefault(m => m.User == user && m.Id.ToString() == id);
    if (machine == null)
        return Error("unknown machine");
    if (machines.Any(m => m.User == user && m.Name == name))
        return Error("machine name is already in use");
    machine.Name = name;
    return new XElement("success");
}));

api.MapGet("/albums/root/{machineId}/{name}", (HttpContext context, string machineId, string name) =>
    SignedIn(context, user => AddAlbum(user, machineId, null, name)));

api.MapGet("/albums/add/{machineId}/{parentId}/{name}", (HttpContext context, string machineId, string parentId, string name) =>
    SignedIn(context, user => AddAlbum(user, machineId, parentId, name)));

api.MapGet("/albums/{id}/rename/{name}", (HttpContext context, string id, string name) => SignedIn(context, user =>
{
    var album = UsersAlbum(user, id);
    if (album == null)
        return Error("unknown album");
    album.Name = name;
    return new XElement("success");
}));

api.MapGet("/albums/{id}/delete", (HttpContext context, string id) => SignedIn(context, user =>
{
    var album = UsersAlbum(user, id);
    if (album == null)
        return Error("unknown album");
    // The album goes with every album beneath it and all of their images.
    var doomed = new HashSet<int> { album.Id };
    while (albums.Any(a => a.ParentId is int parent && doomed.Contains(parent) && doomed.Add(a.Id))) { }
    albums.RemoveAll(a => doomed.Contains(a.Id));
    images.RemoveAll(image => doomed.Contains(image.AlbumId));
    return new XElement("success");
}));

// WebClient.UploadFile posts the file as multipart/form-data.
api.MapPost("/images/add/{albumId}", async (HttpContext context, string albumId) =>
{
    var file = context.Request.HasFormContentType ? (await context.Request.ReadFormAsync()).Files.FirstOrDefault() : null;
    using var bytes = new MemoryStream();
    if (file != null)
        await file.CopyToAsync(bytes);
    return SignedIn(context, user =>
    {
        var album = UsersAlbum(user, albumId);
        if (album == null || file == null)
            return Error(file == null ? "no image sent" : "unknown album");
        var added = new Image { Id = nextId++, AlbumId = album.Id, Name = file.FileName, Bytes = bytes.ToArray() };
        images.Add(added);
        return new XElement("success", new XElement("image", new XElement("id", added.Id)));
    });
});

api.MapGet("/images/{id}/rename/{name}", (HttpContext context, string id, string name) => SignedIn(context, user =>
{
    var image = images.FirstOrDefault(i => i.Id.ToString() == id && OwnerOf(AlbumOf(i.AlbumId)) == user);
    if (image == null)
        return Error("unknown image");
    image.Name = name;
    return new XElement("success");
}));

api.MapGet("/images/{id}/delete", (HttpContext context, string id) => SignedIn(context, user =>
    images.RemoveAll(i => i.Id.ToString() == id && OwnerOf(AlbumOf(i.AlbumId)) == user) > 0
        ? new XElement("success") : Error("unknown image")));

app.Run("http://127.0.0.1:5080");

// Answers with reply for the user whose Basic credentials the request carries; without them, or
// with wrong ones, challenges for them, as WebClient needs before it sends any.
IResult SignedIn(HttpContext context, Func<Account, XElement> reply)
{
    var header = context.Request.Headers.Authorization.ToString();
    if (header.StartsWith("Basic "))
    {
        var pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6))).Split(':', 2);
        lock (users)
        {
            if (pair.Length == 2 && users.TryGetValue(pair[0], out var user) && user.Password == pair[1])
                return Reply(reply(user));
        }
    }
    context.Response.Headers.WWWAuthenticate = "Basic realm=\"photos\"";
    return Results.StatusCode(StatusCodes.Status401Unauthorized);
}

XElement AddAlbum(Account user, string machineId, string? parentId, string name)
{
    var machine = machines.FirstOrDefault(m => m.User == user && m.Id.ToString() == machineId);
    if (machine == null)
        return Error("unknown machine");
    var parent = parentId == null ? null : UsersAlbum(user, parentId);
    if (parentId != null && parent?.MachineId != machine.Id)
        return Error("unknown parent album");
    var added = new Album { Id = nextId++, MachineId = machine.Id, ParentId = parent?.Id, Name = name };
    albums.Add(added);
    return new XElement("success", added.Id);
}

Album? AlbumOf(int id) => albums.FirstOrDefault(album => album.Id == id);

Album? UsersAlbum(Account user, string? id) => albums.FirstOrDefault(album => album.Id.ToString() == id && OwnerOf(album) == user);

Account? OwnerOf(Album? album) => machines.FirstOrDefault(machine => machine.Id == album?.MachineId)?.User;

static XElement Error(string text) => new XElement("error", text);

static IResult Reply(XElement root) => Results.Content(root.ToString(), "text/xml");

class Account
{
    public string Name = "", Email = "", Password = "";
}

class Machine
{
    public int Id;
    public Account User = null!;
    public string Name = "";
}

class Album
{
    public int Id, MachineId;
    public int? ParentId;
    public string Name = "";
}

class Image
{
    public int Id, AlbumId;
    public string Name = "";
    public byte[] Bytes = [];
}
