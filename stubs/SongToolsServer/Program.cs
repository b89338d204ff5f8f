// Stand-in for the song tools service, the account and set-list service that Song Manager calls
// (../../../shared/server-protocol.md). It keeps everything in memory and listens on 127.0.0.1
// only. Accounts are made on the real service's web site; this one takes them on its command line:
//   SongToolsServer [--port 5080] --account NAME MAIL PASSWORD [--account NAME MAIL PASSWORD ...]
using System.Text;
using System.Text.Json;

var store = new Store();
int port = 5080;
for (int i = 0; i < args.Length; i++)
{
    if (args[i] == "--port")
    {
        port = int.Parse(args[++i]);
    }
    else if (args[i] == "--account")
    {
        store.Accounts.Add(new Account((store.Accounts.Count + 1).ToString(), args[i + 1], args[i + 2], args[i + 3]));
        i += 3;
    }
}

var app = WebApplication.Create();
app.MapPost("/{group}/{action}", async (HttpRequest request, string group, string action) =>
{
    JsonElement body;
    try
    {
        string text = await new StreamReader(request.Body).ReadToEndAsync();
        body = JsonDocument.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(text))).RootElement;
    }
    catch (Exception e) when (e is FormatException || e is JsonException)
    {
        return Results.Json(new { error = "The request is not Base64 of JSON." });
    }
    lock (store)
    {
        return Results.Json(store.Answer("/" + group + "/" + action, body));
    }
});
app.Run("http://127.0.0.1:" + port);

record Account(string Id, string Name, string Mail, string Pass);

class SetList
{
    public string Id, Owner, Name, SharedMail = "", Songs = "";
}

class Store
{
    public readonly List<Account> Accounts = new();
    readonly Dictionary<string, string> sessions = new(); // session id -> user id
    readonly List<SetList> lists = new();
    int lastListId;

    static object Error(string message) => new { error = message };

    static string Field(JsonElement body, string name) =>
        body.ValueKind == JsonValueKind.Object && body.TryGetProperty(name, out JsonElement value) && value.ValueKind != JsonValueKind.Null
            ? (value.ValueKind == JsonValueKind.String ? value.GetString() : value.GetRawText())
            : "";

    bool Live(string userId, string session) => sessions.TryGetValue(session, out string owner) && owner == userId;

    public object Answer(string path, JsonElement body)
    {
        if (Field(body, "api_name") == "" || Field(body, "api_key") == "")
        {
            return Error("The request does not name the calling program.");
        }
        string userId = Field(body, "user_id");
        string session = Field(body, "user_uniq");
        switch (path)
        {
            case "/user/connect":
                string name = Field(body, "user_name");
                string mail = Field(body, "user_mail");
                Account account = Accounts.FirstOrDefault(a => (name != "" && a.Name == name) || (mail != "" && a.Mail.Equals(mail, StringComparison.OrdinalIgnoreCase)));
                if (account == null || account.Pass != Field(body, "user_pass"))
                {
                    return Error("Wrong name, mail or password.");
                }
                string sessionId = Guid.NewGuid().ToString("N");
                sessions[sessionId] = account.Id;
                return new { user_id = account.Id, user_name = account.Name, user_mail = account.Mail, sessionid = sessionId };
            case "/user/connected":
                return new { connected = Live(userId, session) };
            case "/user/disconnect":
                if (!Live(userId, session))
                {
                    return Error("This session is not connected.");
                }
                sessions.Remove(session);
                return new { connected = false };
        }

        if (!path.StartsWith("/list/"))
        {
            return Error("Unknown request.");
        }
        if (!Live(userId, session))
        {
            return Error("This session is not connected.");
        }
        if (path == "/list/get")
        {
            string userMail = Accounts.First(a => a.Id == userId).Mail;
            return new
            {
                lists = lists
                    .Where(l => l.Owner == userId || l.SharedMail.Split(',').Contains(userMail, StringComparer.OrdinalIgnoreCase))
                    .Select(l => new { list_id = l.Id, list_name = l.Name, list_sharedmail = l.SharedMail, list_songs = l.Songs })
                    .ToList()
            };
        }
        if (path == "/list/create")
        {
            string listName = Field(body, "list_name");
            if (listName == "")
            {
                return Error("A list needs a name.");
            }
            var created = new SetList { Id = (++lastListId).ToString(), Owner = userId, Name = listName };
            lists.Add(created);
            return new { list_id = created.Id };
        }

        SetList list = lists.FirstOrDefault(l => l.Id == Field(body, "list_id"));
        if (list == null)
        {
            return Error("There is no such list.");
        }
        if (list.Owner != userId)
        {
            return Error("Only the owner may change this list.");
        }
        switch (path)
        {
            case "/list/updateshare":
                list.SharedMail = Field(body, "list_sharedmail");
                return new { update = 1 };
            case "/list/updatesongs":
                list.Songs = Field(body, "list_songs");
                return new { update = 1 };
            default:
                return Error("Unknown request.");
        }
    }
}
