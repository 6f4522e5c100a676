// STAND-IN SERVER. The game's real account and leaderboard server is not available; this small
// program answers the calls of src/EvvaBex/Leaderboard (EvvabexAccountApi, EvvabexLeaderboard) so
// that accounts, roguelike character saves, ranked matches and score submission can be used on this
// machine. Everything is kept in memory and lost when it stops. It listens on 127.0.0.1 only.
//
//   dotnet run --project stubs/Server [-- PORT]        (default port 5080; the game's default too)
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

// Reads an optional port from the first argument, falling back to 5080 when it is absent or not a
// number, then accepts requests and hands each one to StandInServer.Handle on its own task. Handle
// reads the JSON body and the bearer token, then runs Route under one lock, so accounts, sessions,
// characters, matches and scores are changed by one request at a time. The result is written as
// JSON, or as plain text when Route returns a string. Ctrl+C cancels the process kill and stops
// the listener instead, and the loop ends once listening stops or waiting for a request throws.
int port = args.Length > 0 && int.TryParse(args[0], out int p) ? p : 5080;
var server = new StandInServer();
var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{port}/");
listener.Start();
Console.WriteLine($"Stand-in game server listening on http://127.0.0.1:{port}/ (in memory; Ctrl+C stops)");
Console.CancelKeyPress += (_, e) => { e.Cancel = true; listener.Stop(); };

while (listener.IsListening)
{
    HttpListenerContext context;
    try { context = await listener.GetContextAsync(); }
    catch (Exception) { break; }
    _ = Task.Run(() => server.Handle(context));
}

sealed class Account
{
    public long Id;
    public string Username = "";
    public string Email = "";
    public byte[] Salt = Array.Empty<byte>();
    public byte[] PasswordHash = Array.Empty<byte>();
    public string Token;                 // the one live session; a new login replaces it
    public long RoguelikePoints;
    public int Division, Tier = 5, Rp, Wins, Losses;
    public int OpenMatchId;              // ranked match started and not yet reported
}

sealed class Character
{
    public long Id;
    public long AccountId;
    public bool Ranked, Fallen, Victory;
    public int Planet = -1, Difficulty, Contracts, HeroClass, Wave, Lives, Gold, Level;
    public long Points;
    public string SummaryJson = "", SaveJson = "";
    public DateTime UpdatedAt;
}

sealed class Match
{
    public int Id;
    public long AccountId;
    public bool Boost;
    public int Level;
    public bool Reported, Forfeited;
    public int ForfeitRp;
}

sealed class Score
{
    public string Name = "", PlayerId = "";
    public int Stage, Points;
}

sealed class HttpError : Exception
{
    public readonly int Status;
    public HttpError(int status, string message) : base(message) { Status = status; }
}

sealed class StandInServer
{
    const int MaxCharacters = 6;
    const int RpPerTier = 100;

    static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web)
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };

    readonly object gate = new();
    readonly List<Account> accounts = new();
    readonly Dictionary<string, Account> sessions = new();
    readonly HashSet<string> replacedTokens = new();
    readonly List<Character> characters = new();
    readonly Dictionary<int, Match> matches = new();
    readonly Dictionary<string, Score> scores = new();
    long nextAccountId = 1, nextCharacterId = 1;
    int nextMatchId = 1;

    public async Task Handle(HttpListenerContext context)
    {
        HttpListenerRequest request = context.Request;
        int status = 200;
        string contentType = "application/json";
        string body;
        try
        {
            JsonElement input = default;
            if (request.HasEntityBody)
            {
                using var reader = new StreamReader(request.InputStream, Encoding.UTF8);
                string text = await reader.ReadToEndAsync();
                if (text.Length > 0) input = JsonDocument.Parse(text).RootElement;
            }
            string path = request.Url.AbsolutePath.Trim('/');
            string token = request.Headers["Authorization"] is string auth && auth.StartsWith("Bearer ") ? auth.Substring(7) : null;
            object result;
            lock (gate)
                result = Route(request.HttpMethod, path, token, input);
            if (result is string plain) { body = plain; contentType = "text/plain; charset=utf-8"; }
            else body = JsonSerializer.Serialize(result, Json);
        }
        catch (HttpError e)
        {
            status = e.Status;
            body = JsonSerializer.Serialize(new { error = e.Message }, Json);
        }
        catch (JsonException)
        {
            status = 400;
            body = JsonSerializer.Serialize(new { error = "Malformed request" }, Json);
        }
        Console.WriteLine($"{request.HttpMethod} {request.Url.AbsolutePath} -> {status}");
        byte[] bytes = Encoding.UTF8.GetBytes(body);
        context.Response.StatusCode = status;
        context.Response.ContentType = contentType;
        context.Response.ContentLength64 = bytes.Length;
        await context.Response.OutputStream.WriteAsync(bytes);
        context.Response.Close();
    }

    object Route(string method, string path, string token, JsonElement input)
    {
        string[] parts = path.Split('/');
        switch (method, path)
        {
            case ("POST", "account/register"): return Register(input);
            case ("POST", "account/login"): return Login(input);
            case ("POST", "account/password-reset"): return PasswordReset(input);
            case ("GET", "account/session"): return AccountBody(Session(token), false);
            case ("POST", "account/logout"): return Logout(Session(token));
            case ("GET", "roguelike/characters"): return ListCharacters(Session(token));
            case ("POST", "roguelike/characters"): return SaveCharacter(Session(token), input);
            case ("POST", "ranked/start"): return StartMatch(Session(token), input);
            case ("POST", "ranked/result"): return ReportMatch(Session(token), input);
            case ("POST", "scores"): return SubmitScore(token, input);
        }
        if (parts.Length == 3 && parts[0] == "roguelike" && parts[1] == "characters" && long.TryParse(parts[2], out long id))
        {
            if (method == "GET") return LoadCharacter(Session(token), id);
            if (method == "DELETE") return DeleteCharacter(Session(token), id);
        }
        throw new HttpError(404, "Unknown call " + method + " /" + path);
    }

    // ---- accounts ----

    object Register(JsonElement input)
    {
        string username = Str(input, "username").Trim();
        string email = Str(input, "email").Trim().ToLowerInvariant();
        string password = Str(input, "password");
        if (username.Length < 3 || username.Length > 20) throw new HttpError(400, "Username must be 3 to 20 characters");
        if (!email.Contains('@')) throw new HttpError(400, "Email address is not valid");
        if (password.Length < 6) throw new HttpError(400, "Password must be at least 6 characters");
        if (accounts.Any(a => a.Username.Equals(username, StringComparison.OrdinalIgnoreCase))) throw new HttpError(409, "Username is already taken");
        if (accounts.Any(a => a.Email == email)) throw new HttpError(409, "Email is already registered");
        var account = new Account { Id = nextAccountId++, Username = username, Email = email, Salt = RandomNumberGenerator.GetBytes(16) };
        account.PasswordHash = Hash(password, account.Salt);
        accounts.Add(account);
        Console.WriteLine($"  registered {username} <{email}>");
        return AccountBody(NewSession(account), true);
    }

    object Login(JsonElement input)
    {
        string name = Str(input, "username").Trim();
        string password = Str(input, "password");
        Account account = accounts.FirstOrDefault(a => a.Username.Equals(name, StringComparison.OrdinalIgnoreCase) || a.Email == name.ToLowerInvariant());
        if (account == null || !CryptographicOperations.FixedTimeEquals(Hash(password, account.Salt), account.PasswordHash))
            throw new HttpError(403, "Wrong username or password");
        return AccountBody(NewSession(account), true);
    }

    object PasswordReset(JsonElement input)
    {
        string email = Str(input, "email").Trim().ToLowerInvariant();
        // No mail can be sent from here: the reset is only written to this console. The answer is
        // the same whether or not the address is known.
        if (accounts.Any(a => a.Email == email))
            Console.WriteLine($"  password reset requested for <{email}> (no mail is sent by the stand-in)");
        return new { };
    }

    object Logout(Account account)
    {
        sessions.Remove(account.Token);
        account.Token = null;
        return new { };
    }

    Account NewSession(Account account)
    {
        if (account.Token != null)
        {
            sessions.Remove(account.Token);
            replacedTokens.Add(account.Token);
        }
        account.Token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
        sessions[account.Token] = account;
        return account;
    }

    Account Session(string token)
    {
        if (token != null && sessions.TryGetValue(token, out Account account)) return account;
        if (token != null && replacedTokens.Contains(token)) throw new HttpError(401, "Another login detected");
        throw new HttpError(401, "Session is not valid");
    }

    static object AccountBody(Account a, bool withToken) => new
    {
        username = a.Username,
        email = a.Email,
        token = withToken ? a.Token : null,
        roguelikePoints = a.RoguelikePoints,
        ranked = RankBody(a, 0, false, false, false)
    };

    static object RankBody(Account a, int rpChange, bool promoted, bool demoted, bool forfeited) => new
    {
        hasData = true,
        division = a.Division,
        tier = a.Tier,
        rp = a.Rp,
        wins = a.Wins,
        losses = a.Losses,
        rpChange,
        promoted,
        demoted,
        forfeited
    };

    static byte[] Hash(string password, byte[] salt) => Rfc2898DeriveBytes.Pbkdf2(password, salt, 50_000, HashAlgorithmName.SHA256, 32);

    // ---- roguelike characters ----

    object ListCharacters(Account account) => new
    {
        characters = characters.Where(c => c.AccountId == account.Id).Select(CharacterBody).ToList(),
        maxCharacters = MaxCharacters,
        roguelikePoints = account.RoguelikePoints
    };

    static object CharacterBody(Character c) => new
    {
        id = c.Id,
        ranked = c.Ranked,
        status = c.Fallen ? "fallen" : c.Victory ? "victory" : "active",
        updatedAt = c.UpdatedAt.ToString("yyyy-MM-dd HH:mm:ss"),
        planet = c.Planet,
        difficulty = c.Difficulty,
        contracts = c.Contracts,
        heroClass = c.HeroClass,
        wave = c.Wave,
        lives = c.Lives,
        gold = c.Gold,
        level = c.Level,
        victory = c.Victory,
        points = c.Points,
        summaryJson = c.SummaryJson
    };

    Character Find(Account account, long id) =>
        characters.FirstOrDefault(c => c.Id == id && c.AccountId == account.Id) ?? throw new HttpError(404, "No such character");

    object LoadCharacter(Account account, long id)
    {
        Character c = Find(account, id);
        return new { characterId = c.Id, hasSave = c.SaveJson.Length > 0, saveJson = c.SaveJson, characterPoints = c.Points, roguelikePoints = account.RoguelikePoints };
    }

    object DeleteCharacter(Account account, long id)
    {
        characters.Remove(Find(account, id));
        return new { characterId = id, roguelikePoints = account.RoguelikePoints };
    }

    object SaveCharacter(Account account, JsonElement input)
    {
        long id = Long(input, "characterId");
        Character c;
        if (id > 0) c = Find(account, id);
        else
        {
            if (characters.Count(x => x.AccountId == account.Id) >= MaxCharacters)
                throw new HttpError(400, $"Character limit reached ({MaxCharacters})");
            c = new Character { Id = nextCharacterId++, AccountId = account.Id, Ranked = Bool(input, "ranked") };
            characters.Add(c);
        }
        if (c.Ranked && c.Fallen) throw new HttpError(409, "This ranked character has fallen");
        c.Planet = Int(input, "planet");
        c.Difficulty = Int(input, "difficulty");
        c.Contracts = Int(input, "contracts");
        c.HeroClass = Int(input, "heroClass");
        c.Wave = Int(input, "wave");
        c.Lives = Int(input, "lives");
        c.Gold = Int(input, "gold");
        c.Level = Int(input, "level");
        c.Fallen = Bool(input, "fallen");
        c.Victory = Bool(input, "victory");
        c.SummaryJson = Str(input, "summaryJson");
        c.SaveJson = Str(input, "saveJson");
        c.UpdatedAt = DateTime.UtcNow;
        if (c.Ranked)
        {
            // A ranked character's points: waves reached, weighted by difficulty and contracts,
            // doubled for a victory. The account keeps the sum of its characters' best.
            long points = (long)c.Wave * (c.Difficulty + 1) * (c.Contracts + 1) * (c.Victory ? 2 : 1);
            if (points > c.Points)
            {
                account.RoguelikePoints += points - c.Points;
                c.Points = points;
            }
        }
        return new { characterId = c.Id, characterPoints = c.Points, roguelikePoints = account.RoguelikePoints };
    }

    // ---- ranked matches ----

    object StartMatch(Account account, JsonElement input)
    {
        // A match left open (quit or lost connection) is forfeited when the next one starts.
        if (account.OpenMatchId != 0 && matches.TryGetValue(account.OpenMatchId, out Match open))
        {
            open.Forfeited = true;
            open.ForfeitRp = ApplyResult(account, open, false, out _, out _);
        }
        var match = new Match { Id = nextMatchId++, AccountId = account.Id, Boost = Bool(input, "boost"), Level = Int(input, "level") };
        matches[match.Id] = match;
        account.OpenMatchId = match.Id;
        return new { matchId = match.Id };
    }

    object ReportMatch(Account account, JsonElement input)
    {
        int id = Int(input, "matchId");
        if (!matches.TryGetValue(id, out Match match) || match.AccountId != account.Id) throw new HttpError(404, "No such ranked match");
        if (match.Forfeited && !match.Reported)
        {
            match.Reported = true;
            return new { ranked = RankBody(account, match.ForfeitRp, false, false, true) };
        }
        if (match.Reported) throw new HttpError(409, "This match's result was already reported");
        match.Reported = true;
        account.OpenMatchId = 0;
        int change = ApplyResult(account, match, Bool(input, "won"), out bool promoted, out bool demoted);
        return new { ranked = RankBody(account, change, promoted, demoted, false) };
    }

    // Win +20 RP (+5 per level), loss -15; a boosted match counts double. 100 RP climbs one step:
    // tiers 5 to 1 within divisions 0 to 4, then division 5, which has no tiers.
    static int ApplyResult(Account a, Match m, bool won, out bool promoted, out bool demoted)
    {
        int change = won ? 20 + 5 * Math.Max(0, m.Level) : -15;
        if (m.Boost) change *= 2;
        if (won) a.Wins++; else a.Losses++;
        int before = a.Division == 5 ? 25 : a.Division * 5 + (5 - a.Tier);
        int step = before;
        a.Rp += change;
        while (step < 25 && a.Rp >= RpPerTier) { a.Rp -= RpPerTier; step++; }
        while (step > 0 && a.Rp < 0) { a.Rp += RpPerTier; step--; }
        if (a.Rp < 0) a.Rp = 0;
        a.Division = step == 25 ? 5 : step / 5;
        a.Tier = step == 25 ? 1 : 5 - step % 5;
        promoted = step > before;
        demoted = step < before;
        return change;
    }

    // ---- scores ----

    object SubmitScore(string token, JsonElement input)
    {
        string name = Str(input, "name").Trim();
        int points = Int(input, "score");
        if (name.Length == 0 || points <= 0) throw new HttpError(400, "Error: a score needs a name and points");
        string playerId = Str(input, "playerId");
        // A signed-in player's scores are kept under the account; anyone else under the id sent.
        if (token != null && sessions.TryGetValue(token, out Account account)) playerId = "account:" + account.Id;
        if (!scores.TryGetValue(playerId, out Score best) || points > best.Points)
            scores[playerId] = new Score { Name = name, PlayerId = playerId, Stage = Int(input, "stage"), Points = points };
        int rank = scores.Values.Count(s => s.Points > scores[playerId].Points) + 1;
        return $"Score {points} received; best {scores[playerId].Points}, rank {rank} of {scores.Count}";
    }

    // ---- request fields ----

    static bool Has(JsonElement e, string name, out JsonElement v)
    {
        v = default;
        return e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out v) && v.ValueKind != JsonValueKind.Null;
    }
    static string Str(JsonElement e, string name) => Has(e, name, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : "";
    static int Int(JsonElement e, string name) => Has(e, name, out var v) && v.TryGetInt32(out int i) ? i : 0;
    static long Long(JsonElement e, string name) => Has(e, name, out var v) && v.TryGetInt64(out long l) ? l : 0;
    static bool Bool(JsonElement e, string name) => Has(e, name, out var v) && v.ValueKind == JsonValueKind.True;
}
