// Stands in for the Pelviria backend: the SOAP service at /services/pelviria.php (GetSession,
// Download{Reference,Core,Inventory}Data, ProcessInventoryData) and the REST APIs under
// /services/rest (SecureKey), /rest (Basic securekey:mobiletoken) and /api/auth (single sign-on).
// A small working replacement for runs and tests of the app: its state is one SQLite file, made
// from seed.sql when new, and every call reads and changes that state.
//
// Start: dotnet run --project stubs/server -- --urls http://127.0.0.1:5080 [--state FILE] [--seed FILE]

using System.Globalization;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Xml.Linq;
using Microsoft.Data.Sqlite;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);

string statePath = builder.Configuration["state"];
if (string.IsNullOrEmpty(statePath))
    statePath = Path.Combine(Path.GetTempPath(), "pelviria-state-" + Guid.NewGuid().ToString("N") + ".sqlite");
string seedPath = builder.Configuration["seed"];
if (string.IsNullOrEmpty(seedPath))
    seedPath = Path.Combine(AppContext.BaseDirectory, "seed.sql");

var store = new Store(statePath, seedPath);
Console.WriteLine("State file: " + Path.GetFullPath(statePath));

var app = builder.Build();

// Trailing slashes are optional on every path.
app.Use(async (ctx, next) =>
{
    string p = ctx.Request.Path.Value;
    if (p != null && p.Length > 1 && p.EndsWith("/"))
        ctx.Request.Path = p.TrimEnd('/');
    await next();
});

new Server(store).Map(app);
app.Run();


/// <summary>One row of a query, with case-insensitive column names.</summary>
class Row : Dictionary<string, object>
{
    public Row() : base(StringComparer.OrdinalIgnoreCase) { }

    public int I(string c) => TryGetValue(c, out var v) && v != null && v != DBNull.Value ? Convert.ToInt32(v, CultureInfo.InvariantCulture) : 0;
    public double D(string c) => TryGetValue(c, out var v) && v != null && v != DBNull.Value ? Convert.ToDouble(v, CultureInfo.InvariantCulture) : 0;
    public string S(string c) => TryGetValue(c, out var v) && v != null && v != DBNull.Value ? Convert.ToString(v, CultureInfo.InvariantCulture) : "";
}

/// <summary>The state file: one connection, used under Lock, with small query helpers.</summary>
class Store
{
    public readonly object Lock = new object();
    public readonly SqliteConnection Conn;
    public SqliteTransaction Tx;

    public Store(string path, string seedPath)
    {
        Conn = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, Pooling = false }.ToString());
        Conn.Open();
        X("pragma journal_mode=delete");
        if (Convert.ToInt64(Scalar("select count(*) from sqlite_master")) == 0)
        {
            if (!File.Exists(seedPath))
                throw new FileNotFoundException("Seed file not found", seedPath);
            using var cmd = Conn.CreateCommand();
            cmd.CommandText = File.ReadAllText(seedPath);
            cmd.ExecuteNonQuery();
        }
    }

    SqliteCommand Cmd(string sql, object[] args)
    {
        var cmd = Conn.CreateCommand();
        cmd.CommandText = sql;
        cmd.Transaction = Tx;
        for (int i = 0; i < args.Length; i++)
            cmd.Parameters.AddWithValue("@p" + i, args[i] ?? DBNull.Value);
        return cmd;
    }

    public List<Row> Q(string sql, params object[] args)
    {
        using var cmd = Cmd(sql, args);
        using var r = cmd.ExecuteReader();
        var list = new List<Row>();
        while (r.Read())
        {
            var row = new Row();
            for (int i = 0; i < r.FieldCount; i++)
                row[r.GetName(i)] = r.IsDBNull(i) ? null : r.GetValue(i);
            list.Add(row);
        }
        return list;
    }

    public Row One(string sql, params object[] args) => Q(sql, args).FirstOrDefault();

    public int X(string sql, params object[] args)
    {
        using var cmd = Cmd(sql, args);
        return cmd.ExecuteNonQuery();
    }

    public object Scalar(string sql, params object[] args)
    {
        using var cmd = Cmd(sql, args);
        var v = cmd.ExecuteScalar();
        return v == DBNull.Value ? null : v;
    }

    public double Num(string sql, params object[] args)
    {
        var v = Scalar(sql, args);
        return v == null ? 0 : Convert.ToDouble(v, CultureInfo.InvariantCulture);
    }

    public int Insert(string sql, params object[] args)
    {
        X(sql, args);
        return Convert.ToInt32(Scalar("select last_insert_rowid()"));
    }
}

class Server
{
    const string SoapNs = "http://www.eldelia.com/pelviria/services/";
    const string NoExpiry = "0001-01-01 00:00:00";

    readonly Store db;
    readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
    readonly List<string> fileOrder = new List<string>();
    int fileCounter;

    public Server(Store store) { db = store; }

    // ------------------------------------------------------------------ routes

    public void Map(WebApplication app)
    {
        app.MapPost("/services/pelviria.php", Soap);
        app.MapGet("/downloads/{name}", (string name) =>
        {
            lock (files)
                return files.TryGetValue(name, out var b) ? Results.File(b, "application/gzip", name) : Results.NotFound();
        });

        // Public API.
        app.MapGet("/api/auth/sso/status", (HttpContext c) => Public(c, () => SsoStatus(c)));
        app.MapGet("/api/auth/sso/mobile", (HttpContext c) => Public(c, () => SsoMobile(c)));
        app.MapGet("/services/rest/users/dbs", UserDbs);

        // Old API: /services/rest with SecureKey.
        const string o = "/services/rest";
        app.MapGet(o + "/customerorders", (HttpContext c) => Old(c, (u, b) => OrderList(c, u, false)));
        app.MapGet(o + "/customerorders/count", (HttpContext c) => Old(c, (u, b) => OrderCount(c, u, false)));
        app.MapGet(o + "/customerorders/{id:int}/claim", (HttpContext c, int id) => Old(c, (u, b) => Claim("customerorder", "customerorderid", "pickclaimerid", id, u, "GET")));
        app.MapPut(o + "/customerorders/{id:int}/claim", (HttpContext c, int id) => Old(c, (u, b) => Claim("customerorder", "customerorderid", "pickclaimerid", id, u, "PUT")));
        app.MapDelete(o + "/customerorders/{id:int}/claim", (HttpContext c, int id) => Old(c, (u, b) => Claim("customerorder", "customerorderid", "pickclaimerid", id, u, "DELETE")));
        app.MapGet(o + "/customerorders/{id:int}/items/pick", (HttpContext c, int id) => Old(c, (u, b) => AllocationsResult(false, id)));
        app.MapPut(o + "/customerorders/{id:int}/items/pick", (HttpContext c, int id) => Old(c, (u, b) => Pick(false, id, u, b)));
        app.MapGet(o + "/transferorders", (HttpContext c) => Old(c, (u, b) => OrderList(c, u, true)));
        app.MapGet(o + "/transferorders/count", (HttpContext c) => Old(c, (u, b) => OrderCount(c, u, true)));
        app.MapGet(o + "/transferorders/{id:int}/claim", (HttpContext c, int id) => Old(c, (u, b) => Claim("transferorder", "transferorderid", "pickclaimerid", id, u, "GET")));
        app.MapPut(o + "/transferorders/{id:int}/claim", (HttpContext c, int id) => Old(c, (u, b) => Claim("transferorder", "transferorderid", "pickclaimerid", id, u, "PUT")));
        app.MapDelete(o + "/transferorders/{id:int}/claim", (HttpContext c, int id) => Old(c, (u, b) => Claim("transferorder", "transferorderid", "pickclaimerid", id, u, "DELETE")));
        app.MapGet(o + "/transferorders/{id:int}/items/pick", (HttpContext c, int id) => Old(c, (u, b) => AllocationsResult(true, id)));
        app.MapPut(o + "/transferorders/{id:int}/items/pick", (HttpContext c, int id) => Old(c, (u, b) => Pick(true, id, u, b)));
        app.MapGet(o + "/serials", (HttpContext c) => Old(c, (u, b) => SerialsForOrder(c)));
        app.MapGet(o + "/cyclecounts", (HttpContext c) => Old(c, (u, b) => CycleCountList(c, u)));
        app.MapGet(o + "/cyclecounts/count", (HttpContext c) => Old(c, (u, b) => CycleCountCount(u)));
        app.MapPost(o + "/cyclecounts", (HttpContext c) => Old(c, (u, b) => CycleCountCreate(u, b)));
        app.MapPut(o + "/cyclecounts/{id:int}/claim", (HttpContext c, int id) => Old(c, (u, b) => Claim("cyclecount", "cyclecountid", "claimerid", id, u, "PUT")));
        app.MapDelete(o + "/cyclecounts/{id:int}/claim", (HttpContext c, int id) => Old(c, (u, b) => Claim("cyclecount", "cyclecountid", "claimerid", id, u, "DELETE")));
        app.MapGet(o + "/cyclecounts/{id:int}/locations", (HttpContext c, int id) => Old(c, (u, b) => CycleCountLocations(id)));
        app.MapPut(o + "/cyclecounts/{cc:int}/locations/{ccl:int}", (HttpContext c, int cc, int ccl) => Old(c, (u, b) => CycleCountProcessLocation(cc, ccl, u, b)));
        app.MapDelete(o + "/cyclecounts/{cc:int}/locations/{ccl:int}", (HttpContext c, int cc, int ccl) => Old(c, (u, b) => CycleCountRemoveLocation(cc, ccl, u)));
        app.MapPut(o + "/cyclecounts/{cc:int}/notifyemail", (HttpContext c, int cc) => Old(c, (u, b) => CycleCountNotifyEmail(cc, b)));
        app.MapGet(o + "/items", (HttpContext c) => Old(c, (u, b) => Items(c, u)));
        app.MapGet(o + "/inventory/{id:int}/locations", (HttpContext c, int id) => Old(c, (u, b) => ItemLocations(id, u)));
        app.MapGet(o + "/inventory/{id:int}/locations/split", (HttpContext c, int id) => Old(c, (u, b) => ItemLocationsSplit(id, u)));
        app.MapPut(o + "/users/{userId:int}/changewarehouse/{whid:int}", (HttpContext c, int userId, int whid) => Old(c, (u, b) => ChangeWarehouse(u, userId, whid)));
        app.MapPost(o + "/receiving/process", (HttpContext c) => Old(c, (u, b) => ReceivingProcess(u, b)));

        // New API: /rest with Basic securekey:mobiletoken.
        app.MapGet("/rest/cycle-counts", (HttpContext c) => New(c, (u, b) => NewCycleCounts(u)));
        app.MapPost("/rest/cycle-counts/adjustments", (HttpContext c) => New(c, (u, b) => StockAdjust(u, b)));
        app.MapGet("/rest/transfer-orders", (HttpContext c) => New(c, (u, b) => TransferOrdersOpen(c)));
        app.MapPost("/rest/transfer-orders", (HttpContext c) => New(c, (u, b) => TransferOrderCreate(u, b)));
        app.MapPut("/rest/transfer-orders/{id:int}", (HttpContext c, int id) => New(c, (u, b) => TransferOrderEdit(id, u, b)));
        app.MapPut("/rest/transfer-orders/{id:int}/receive", (HttpContext c, int id) => New(c, (u, b) => TransferOrderReceive(id, u, b)));
        app.MapPut("/rest/transfer-orders/{id:int}/cancel", (HttpContext c, int id) => New(c, (u, b) => TransferOrderCancel(id, u, b)));

        app.MapFallback((HttpContext c) => Error(404, "not_found", "The requested resource doesn't exist").ExecuteAsync(c));
    }

    // ------------------------------------------------------------------ request plumbing

    static async Task<string> ReadBody(HttpContext c)
    {
        using var reader = new StreamReader(c.Request.Body, Encoding.UTF8);
        return await reader.ReadToEndAsync();
    }

    static readonly JsonSerializerOptions JsonOut = new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    static IResult Json(object o, int status = 200) =>
        Results.Content(JsonSerializer.Serialize(o, JsonOut), "application/json", Encoding.UTF8, status);

    static IResult Error(int status, string code, string message, string parameter = null) =>
        Json(new Dictionary<string, object> { ["code"] = code, ["message"] = message, ["parameter"] = parameter, ["status"] = status }, status);

    static IResult Unauthorized() => Error(401, "unauthorized", "Invalid API key and/or secret");

    Task Old(HttpContext c, Func<Row, JsonElement?, IResult> f) => Authed(c, false, f);
    Task New(HttpContext c, Func<Row, JsonElement?, IResult> f) => Authed(c, true, f);

    // The wrappers write their result themselves, so every route is a plain RequestDelegate.
    async Task Authed(HttpContext c, bool newApi, Func<Row, JsonElement?, IResult> f) => await (await Handle(c, newApi, f)).ExecuteAsync(c);

    async Task<IResult> Handle(HttpContext c, bool newApi, Func<Row, JsonElement?, IResult> f)
    {
        string text = await ReadBody(c);
        JsonElement? body = null;
        if (!string.IsNullOrWhiteSpace(text))
        {
            try { body = JsonDocument.Parse(text).RootElement; }
            catch (JsonException) { return Error(400, "invalid_object", "The request body is not valid JSON"); }
        }
        lock (db.Lock)
        {
            Row user = newApi ? NewApiUser(c) : OldApiUser(c);
            if (user == null)
                return Unauthorized();
            return InTransaction(() => f(user, body));
        }
    }

    async Task Public(HttpContext c, Func<IResult> f)
    {
        await ReadBody(c);
        IResult r;
        lock (db.Lock)
            r = InTransaction(f);
        await r.ExecuteAsync(c);
    }

    IResult InTransaction(Func<IResult> f)
    {
        db.Tx = db.Conn.BeginTransaction();
        try
        {
            var r = f();
            db.Tx.Commit();
            return r;
        }
        catch (Exception ex)
        {
            db.Tx.Rollback();
            Console.Error.WriteLine(ex);
            return Error(500, "server", ex.Message);
        }
        finally
        {
            db.Tx.Dispose();
            db.Tx = null;
        }
    }

    Row OldApiUser(HttpContext c)
    {
        string key = c.Request.Headers["SecureKey"].ToString();
        return string.IsNullOrEmpty(key) ? null : db.One("select * from users where securekey = @p0", key);
    }

    Row NewApiUser(HttpContext c)
    {
        string auth = c.Request.Headers.Authorization.ToString();
        if (!auth.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            return null;
        string pair;
        try { pair = Encoding.UTF8.GetString(Convert.FromBase64String(auth.Substring(6).Trim())); }
        catch (FormatException) { return null; }
        int colon = pair.IndexOf(':');
        if (colon <= 0)
            return null;
        return db.One("select * from users where securekey = @p0 and mobiletoken = @p1", pair.Substring(0, colon), pair.Substring(colon + 1));
    }

    static bool QBool(HttpContext c, string name) =>
        string.Equals(c.Request.Query[name].ToString(), "true", StringComparison.OrdinalIgnoreCase);

    static int QInt(HttpContext c, string name, int def = 0) =>
        int.TryParse(c.Request.Query[name].ToString(), out int v) ? v : def;

    // JSON input, read with case-insensitive names.
    static JsonElement? P(JsonElement? e, string name)
    {
        if (e == null || e.Value.ValueKind != JsonValueKind.Object)
            return null;
        foreach (var p in e.Value.EnumerateObject())
            if (string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))
                return p.Value;
        return null;
    }

    static double N(JsonElement? e)
    {
        if (e == null) return 0;
        switch (e.Value.ValueKind)
        {
            case JsonValueKind.Number: return e.Value.GetDouble();
            case JsonValueKind.String: return double.TryParse(e.Value.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : 0;
            case JsonValueKind.True: return 1;
            default: return 0;
        }
    }

    static int NI(JsonElement? e) => (int)Math.Round(N(e));

    static string S(JsonElement? e)
    {
        if (e == null || e.Value.ValueKind == JsonValueKind.Null || e.Value.ValueKind == JsonValueKind.Undefined) return null;
        return e.Value.ValueKind == JsonValueKind.String ? e.Value.GetString() : e.Value.GetRawText();
    }

    static IEnumerable<JsonElement> A(JsonElement? e) =>
        e != null && e.Value.ValueKind == JsonValueKind.Array ? e.Value.EnumerateArray().ToList() : new List<JsonElement>();

    // ------------------------------------------------------------------ dates

    static string Now() => DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

    /// <summary>Reads a date as the client writes it; null when empty, unreadable or year 1 ("none").</summary>
    static DateTime? ParseDate(string s)
    {
        if (string.IsNullOrWhiteSpace(s) || s.Contains("0000-00-00"))
            return null;
        DateTime d;
        if (DateTimeOffset.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var dto))
            d = dto.DateTime;
        else if (DateTime.TryParse(s, CultureInfo.GetCultureInfo("en-US"), DateTimeStyles.None, out var d2))
            d = d2;
        else
            return null;
        return d.Year <= 1 ? null : d;
    }

    /// <summary>An expiry date from the client in the state's form: 'yyyy-MM-dd', or '' for none.</summary>
    static string ExpIn(string s)
    {
        var d = ParseDate(s);
        return d == null ? "" : d.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
    }

    static string StampIn(string s)
    {
        var d = ParseDate(s);
        return d == null ? Now() : d.Value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
    }

    /// <summary>A state date ('yyyy-MM-dd' or 'yyyy-MM-dd HH:mm:ss') as ISO text, or null.</summary>
    static string Iso(string s)
    {
        if (string.IsNullOrEmpty(s)) return null;
        if (!DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)) return null;
        return d.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
    }

    static string IsoOrMin(string s) => Iso(s) ?? "0001-01-01T00:00:00";

    // ------------------------------------------------------------------ shared look-ups

    int CompanyId() => Convert.ToInt32(db.Scalar("select companyid from company order by companyid limit 1") ?? 0);

    Row Item(int imasterid) => db.One("select * from itemmaster where imasterid = @p0", imasterid);

    Row Location(int ilid) => db.One("select * from invlocations where ilid = @p0", ilid);

    int DefaultLocation(int whid) =>
        Convert.ToInt32(db.Scalar("select ilid from invlocations where warehouseid = @p0 order by ildefault desc, lft limit 1", whid) ?? 0);

    string LoginName(int userid) => userid == 0 ? "" : (string)db.Scalar("select userloginname from users where userid = @p0", userid) ?? "";

    object UserMini(int userid) => new Dictionary<string, object> { ["userid"] = userid, ["username"] = LoginName(userid) };

    object UserMiniNew(int userid) => userid == 0 ? null :
        new Dictionary<string, object> { ["userId"] = userid, ["userName"] = LoginName(userid), ["id"] = userid, ["name"] = LoginName(userid) };

    object WarehouseMini(int whid)
    {
        string name = (string)db.Scalar("select whname from warehouse where whid = @p0", whid) ?? "";
        return new Dictionary<string, object> { ["warehouseid"] = whid, ["warehousename"] = name };
    }

    object WarehouseMiniNew(int whid)
    {
        string name = (string)db.Scalar("select whname from warehouse where whid = @p0", whid) ?? "";
        return new Dictionary<string, object> { ["id"] = whid, ["name"] = name, ["warehouseId"] = whid, ["warehouseName"] = name };
    }

    object LocationMini(int ilid) =>
        new Dictionary<string, object> { ["id"] = ilid, ["name"] = (string)db.Scalar("select ilname from invlocations where ilid = @p0", ilid) ?? "" };

    static object ItemMini(Row m) => new Dictionary<string, object>
    {
        ["imasterid"] = m.I("imasterid"), ["sku"] = m.S("imastersku"), ["upc"] = m.S("imasterupc"), ["description"] = m.S("imasterdesc")
    };

    object CompanyMini() => new Dictionary<string, object> { ["companyid"] = CompanyId() };

    // ------------------------------------------------------------------ stock

    /// <summary>Stock keys follow the item: lot only for lot-tracked items, expiry only for perishables.</summary>
    static (string lot, string exp) Key(Row item, string lot, string exp) =>
        (item != null && item.I("tracklot") == 1 ? (lot ?? "").Trim() : "", item != null && item.I("perishable") == 1 ? (exp ?? "") : "");

    void AddStock(int wh, int loc, int imasterid, string lot, string exp, double qty, double? price = null, string date = null, int receiptid = 0)
    {
        var row = db.One("select stockid from stock where whid = @p0 and invlocationid = @p1 and imasterid = @p2 and lotnumber = @p3 and expirydate = @p4 order by stockid limit 1",
            wh, loc, imasterid, lot, exp);
        if (row != null)
        {
            db.X("update stock set quantity = quantity + @p0 where stockid = @p1", qty, row.I("stockid"));
            return;
        }
        var item = Item(imasterid);
        db.X("insert into stock (whid, invlocationid, imasterid, lotnumber, expirydate, quantity, uom, datedelivered, purchasedprice, receiptid) values (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9)",
            wh, loc, imasterid, lot, exp, qty, item?.S("imasteruom") ?? "EA", date ?? Now(), price ?? item?.D("imasterprice") ?? 0, receiptid);
    }

    /// <summary>Takes qty off the location, the given lot/expiry first, never below zero.</summary>
    void RemoveStock(int wh, int loc, int imasterid, string lot, string exp, double qty)
    {
        var rows = db.Q("select stockid, quantity from stock where whid = @p0 and invlocationid = @p1 and imasterid = @p2 and quantity > 0 " +
                        "order by case when lotnumber = @p3 and expirydate = @p4 then 0 when lotnumber = @p3 then 1 else 2 end, stockid",
            wh, loc, imasterid, lot, exp);
        foreach (var r in rows)
        {
            if (qty <= 0) break;
            double take = Math.Min(qty, r.D("quantity"));
            db.X("update stock set quantity = quantity - @p0 where stockid = @p1", take, r.I("stockid"));
            qty -= take;
        }
    }

    /// <summary>Sets on-hand at the location/lot/expiry; returns what it was.</summary>
    double SetStock(int wh, int loc, int imasterid, string lot, string exp, double qty)
    {
        if (qty < 0) qty = 0;
        var rows = db.Q("select stockid, quantity from stock where whid = @p0 and invlocationid = @p1 and imasterid = @p2 and lotnumber = @p3 and expirydate = @p4 order by stockid",
            wh, loc, imasterid, lot, exp);
        double before = rows.Sum(r => r.D("quantity"));
        if (rows.Count == 0)
        {
            if (qty > 0) AddStock(wh, loc, imasterid, lot, exp, qty);
            return 0;
        }
        db.X("update stock set quantity = @p0 where stockid = @p1", qty, rows[0].I("stockid"));
        foreach (var r in rows.Skip(1))
            db.X("update stock set quantity = 0 where stockid = @p0", r.I("stockid"));
        return before;
    }

    /// <summary>Puts a serial at a location in stock (moving it when it exists).</summary>
    void PlaceSerial(int imasterid, string serialno, int loc)
    {
        var l = Location(loc);
        int wh = l?.I("warehouseid") ?? 0;
        var s = db.One("select serialid from serials where imasterid = @p0 and serialno = @p1", imasterid, serialno);
        if (s != null)
            db.X("update serials set whid = @p0, invlocationid = @p1, picked = 0, limbo = 0, damaged = 0, reservefororderid = 0, reservefortransferid = 0 where serialid = @p2",
                wh, loc, s.I("serialid"));
        else
            db.X("insert into serials (imasterid, whid, invlocationid, serialno) values (@p0, @p1, @p2, @p3)", imasterid, wh, loc, serialno);
    }

    int GoodSerialsAt(int loc, int imasterid) =>
        (int)db.Num("select count(*) from serials where invlocationid = @p0 and imasterid = @p1 and picked = 0 and damaged = 0 and limbo = 0", loc, imasterid);

    // ------------------------------------------------------------------ orders (customer and transfer)

    // Both kinds share one shape: an order table, a line table and an allocation table.
    static string OrderTable(bool to) => to ? "transferorder" : "customerorder";
    static string OrderIdCol(bool to) => to ? "transferorderid" : "customerorderid";
    static string LineTable(bool to) => to ? "transferorderitems" : "customerorderitems";
    static string LineIdCol(bool to) => to ? "transferorderitemid" : "customerorderitemid";
    static string AllocTable(bool to) => to ? "transferorderallocation" : "customerorderallocation";

    class Summary
    {
        public double Ordered, Picked, Dropship, Allocated;
        public bool FullyPicked => Ordered - Picked - Dropship <= 1e-9;
        public bool Partially => Allocated + 1e-9 < Ordered - Picked - Dropship;
    }

    Summary Summarize(bool to, int id)
    {
        var s = new Summary();
        string drop = to ? "0" : "dropshipquantity";
        var r = db.One($"select coalesce(sum(quantity), 0) as q, coalesce(sum(pickedquantity), 0) as p, coalesce(sum({drop}), 0) as d from {LineTable(to)} where {OrderIdCol(to)} = @p0", id);
        s.Ordered = r.D("q"); s.Picked = r.D("p"); s.Dropship = r.D("d");
        s.Allocated = db.Num($"select coalesce(sum(a.allocatedquantity), 0) from {AllocTable(to)} a join {LineTable(to)} i on i.{LineIdCol(to)} = a.{LineIdCol(to)} where i.{OrderIdCol(to)} = @p0", id);
        return s;
    }

    bool Closed(bool to, Row o, Summary s) =>
        o.I("completed") == 1 || o.I("cancelled") == 1 || (to && o.I("deleted") == 1) || (!to && o.S("status") != "open") || s.FullyPicked;

    /// <summary>pick: allocation left to pick and every remaining unit allocated; open: not closed
    /// (with includeAllocation, only orders that have allocation left).</summary>
    bool Listed(bool to, Row o, Summary s, string status, bool includeAllocation)
    {
        if (Closed(to, o, s)) return false;
        if (string.Equals(status, "pick", StringComparison.OrdinalIgnoreCase))
            return s.Allocated > 1e-9 && !s.Partially;
        return !includeAllocation || s.Allocated > 1e-9;
    }

    List<(Row order, Summary sum)> Orders(bool to, Row user, string status, bool includeAllocation, bool allWarehouses)
    {
        string whCol = to ? "originwhid" : "whid";
        var rows = allWarehouses
            ? db.Q($"select * from {OrderTable(to)} order by {OrderIdCol(to)}")
            : db.Q($"select * from {OrderTable(to)} where {whCol} = @p0 order by {OrderIdCol(to)}", user.I("whid"));
        var list = new List<(Row, Summary)>();
        foreach (var o in rows)
        {
            var s = Summarize(to, o.I(OrderIdCol(to)));
            if (Listed(to, o, s, status, includeAllocation))
                list.Add((o, s));
        }
        return list;
    }

    IResult OrderList(HttpContext c, Row user, bool to)
    {
        string status = c.Request.Query["status"].ToString();
        bool includeItems = QBool(c, "includeItems");
        var list = new List<object>();
        foreach (var (o, s) in Orders(to, user, status, QBool(c, "includeAllocation"), QBool(c, "includeAllWarehouses")))
            list.Add(OrderJson(to, o, s, includeItems));
        return Json(list);
    }

    IResult OrderCount(HttpContext c, Row user, bool to)
    {
        string status = c.Request.Query["status"].ToString();
        // The open count is what the partial-orders list shows: open orders with allocation left.
        bool open = !string.Equals(status, "pick", StringComparison.OrdinalIgnoreCase);
        return Json(new Dictionary<string, object> { ["count"] = Orders(to, user, status, open, false).Count });
    }

    object OrderJson(bool to, Row o, Summary s, bool includeItems)
    {
        int id = o.I(OrderIdCol(to));
        var d = new Dictionary<string, object>();
        if (to)
        {
            d["transferorderid"] = id;
            d["prepareddate"] = Iso(o.S("prepareddate"));
            d["requiredby"] = Iso(o.S("requiredby"));
            d["originwarehouse"] = WarehouseMini(o.I("originwhid"));
            d["destinationwarehouse"] = WarehouseMini(o.I("destinationwhid"));
            d["preferwhid"] = o.I("originwhid");
        }
        else
        {
            d["customerorderid"] = id;
            d["ordernumber"] = o.S("ordernumber");
            var cust = db.One("select * from customer where customerid = @p0", o.I("customerid"));
            d["customer"] = new Dictionary<string, object> { ["customerid"] = o.I("customerid"), ["fullname"] = cust?.S("fullname") ?? "" };
            d["ordereddate"] = Iso(o.S("ordereddate"));
            d["preferwhid"] = o.I("whid");
            d["warehouse"] = WarehouseMini(o.I("whid"));
            d["status"] = o.S("status");
        }
        d["pickclaimer"] = UserMini(o.I("pickclaimerid"));
        d["partiallyallocated"] = s.Partially;
        d["pickedcount"] = (int)s.Picked;
        d["dropshippedcount"] = (int)s.Dropship;
        d["orderedcount"] = (int)s.Ordered;
        d["completed"] = o.I("completed") == 1;
        if (includeItems)
        {
            d["items"] = Allocations(to, id);
            d["availableserials"] = AvailableSerials(to, id);
        }
        return d;
    }

    /// <summary>One row per allocation with something left to pick.</summary>
    List<object> Allocations(bool to, int id)
    {
        string extra = to ? "" : ", i.customerprice, i.discountpercentage, i.partofkit, a.shippedquantity as allocshipped";
        var rows = db.Q($"select a.*, i.imasterid, i.quantity as linequantity, i.uom {extra}, l.ilname, l.warehouseid " +
                        $"from {AllocTable(to)} a join {LineTable(to)} i on i.{LineIdCol(to)} = a.{LineIdCol(to)} " +
                        $"join invlocations l on l.ilid = a.invlocationid " +
                        $"where i.{OrderIdCol(to)} = @p0 and a.allocatedquantity > 0 order by l.ilname, a.allocationid", id);
        var list = new List<object>();
        foreach (var r in rows)
        {
            var m = Item(r.I("imasterid"));
            var d = new Dictionary<string, object>();
            d[LineIdCol(to)] = r.I(LineIdCol(to));
            if (to)
            {
                d["transferorder"] = new Dictionary<string, object> { ["transferorderid"] = id };
                d["uom"] = r.S("uom");
            }
            else
            {
                d["customerorder"] = new Dictionary<string, object> { ["customerorderid"] = id, ["companyid"] = CompanyId() };
                d["orderquantity"] = r.D("linequantity");
                d["orderuom"] = r.S("uom");
                d["customerprice"] = r.D("customerprice");
                d["discountpercentage"] = r.D("discountpercentage");
                d["partofkit"] = r.I("partofkit") == 1;
                d["shippedquantity"] = r.D("allocshipped");
            }
            d["company"] = CompanyMini();
            d["itemmaster"] = ItemMini(m);
            d["quantity"] = r.D("linequantity");
            d["warehouse"] = WarehouseMini(r.I("warehouseid"));
            d["location"] = new Dictionary<string, object> { ["id"] = r.I("invlocationid"), ["name"] = r.S("ilname") };
            d["allocatedquantity"] = r.D("allocatedquantity");
            d["pickedquantity"] = r.D("pickedquantity");
            d["lotnumber"] = r.S("lotnumber");
            d["expirationdate"] = Iso(r.S("expirydate"));
            d["serialized"] = m.I("serialized") == 1;
            list.Add(d);
        }
        return list;
    }

    IResult AllocationsResult(bool to, int id)
    {
        if (db.One($"select 1 from {OrderTable(to)} where {OrderIdCol(to)} = @p0", id) == null)
            return Error(404, "not_found", "The requested resource doesn't exist", "id");
        return Json(Allocations(to, id));
    }

    /// <summary>Free serials of serialized items at the order's allocated locations.</summary>
    List<object> AvailableSerials(bool to, int id)
    {
        var pairs = db.Q($"select distinct i.imasterid, a.invlocationid from {AllocTable(to)} a join {LineTable(to)} i on i.{LineIdCol(to)} = a.{LineIdCol(to)} " +
                         $"join itemmaster m on m.imasterid = i.imasterid where i.{OrderIdCol(to)} = @p0 and a.allocatedquantity > 0 and m.serialized = 1 " +
                         "order by i.imasterid, a.invlocationid", id);
        string reserve = to
            ? "reservefororderid = 0 and (reservefortransferid = 0 or reservefortransferid = @p2)"
            : "reservefortransferid = 0 and (reservefororderid = 0 or reservefororderid = @p2)";
        var list = new List<object>();
        foreach (var p in pairs)
        {
            int im = p.I("imasterid"), loc = p.I("invlocationid");
            var m = Item(im);
            var serials = db.Q($"select * from serials where imasterid = @p0 and invlocationid = @p1 and picked = 0 and damaged = 0 and limbo = 0 and {reserve} order by serialno", im, loc, id);
            list.Add(new Dictionary<string, object>
            {
                ["imasterid"] = im,
                ["locationid"] = loc,
                ["serials"] = serials.Select(s => SerialJson(s, m)).ToList()
            });
        }
        return list;
    }

    object SerialJson(Row s, Row m) => new Dictionary<string, object>
    {
        ["serialid"] = s.I("serialid"),
        ["serialno"] = s.S("serialno"),
        ["company"] = CompanyMini(),
        ["item"] = ItemMini(m),
        ["warehouse"] = WarehouseMini(s.I("whid")),
        ["location"] = LocationMini(s.I("invlocationid")),
        ["clientid"] = s.I("clientid"),
        ["reservefororderid"] = s.I("reservefororderid"),
        ["reservefortransferid"] = s.I("reservefortransferid")
    };

    IResult SerialsForOrder(HttpContext c)
    {
        int co = QInt(c, "customer_order"), to = QInt(c, "transfer_order");
        if (co > 0) return Json(AvailableSerials(false, co));
        if (to > 0) return Json(AvailableSerials(true, to));
        return Json(new List<object>());
    }

    /// <summary>GET reports the claimer; PUT claims when free or already mine (else reports the
    /// holder); DELETE frees when free or mine (else reports the holder). Repeats change nothing.</summary>
    IResult Claim(string table, string idCol, string claimCol, int id, Row user, string method)
    {
        var row = db.One($"select {claimCol} as claimer from {table} where {idCol} = @p0", id);
        if (row == null)
            return Error(404, "not_found", "The requested resource doesn't exist", "id");
        int holder = row.I("claimer"), me = user.I("userid");
        if (method == "GET")
            return Json(UserMini(holder));
        if (holder != 0 && holder != me)
            return Json(UserMini(holder));
        int next = method == "PUT" ? me : 0;
        db.X($"update {table} set {claimCol} = @p0 where {idCol} = @p1", next, id);
        if (table == "cyclecount" && next != 0)
            db.X("update cyclecount set inprogress = 1 where cyclecountid = @p0", id);
        return Json(UserMini(next));
    }

    /// <summary>Each pick lowers the allocation at its location/lot and raises picked (capped at
    /// what is allocated, so a repeated pick changes nothing), lowers on-hand and consumes the serials.</summary>
    IResult Pick(bool to, int id, Row user, JsonElement? body)
    {
        var order = db.One($"select * from {OrderTable(to)} where {OrderIdCol(to)} = @p0", id);
        if (order == null)
            return Error(404, "not_found", "The requested resource doesn't exist", "id");
        foreach (var p in A(body))
        {
            int lineId = NI(P(p, LineIdCol(to)));
            int loc = NI(P(p, "locationid"));
            double qty = N(P(p, "quantity"));
            var line = db.One($"select * from {LineTable(to)} where {LineIdCol(to)} = @p0 and {OrderIdCol(to)} = @p1", lineId, id);
            if (line == null || qty <= 0)
                continue;
            var item = Item(line.I("imasterid"));
            var (lot, _) = Key(item, S(P(p, "lotnumber")), "");
            var allocs = db.Q($"select * from {AllocTable(to)} where {LineIdCol(to)} = @p0 and invlocationid = @p1 and allocatedquantity > 0 order by allocationid", lineId, loc);
            var alloc = allocs.FirstOrDefault(a => a.S("lotnumber") == lot) ?? allocs.FirstOrDefault();
            string exp = "";
            if (alloc != null)
            {
                qty = Math.Min(qty, alloc.D("allocatedquantity"));
                lot = alloc.S("lotnumber");
                exp = alloc.S("expirydate");
                db.X($"update {AllocTable(to)} set allocatedquantity = allocatedquantity - @p0, pickedquantity = pickedquantity + @p0 where allocationid = @p1", qty, alloc.I("allocationid"));
            }
            else
            {
                double drop = to ? 0 : line.D("dropshipquantity");
                qty = Math.Min(qty, line.D("quantity") - line.D("pickedquantity") - drop);
            }
            if (qty <= 0)
                continue;
            db.X($"update {LineTable(to)} set pickedquantity = pickedquantity + @p0 where {LineIdCol(to)} = @p1", qty, lineId);
            int wh = Location(loc)?.I("warehouseid") ?? user.I("whid");
            RemoveStock(wh, loc, line.I("imasterid"), lot, exp, qty);
            string reserveCol = to ? "reservefortransferid" : "reservefororderid";
            foreach (var sn in A(P(p, "serials")).Select(e => S(e)).Where(x => !string.IsNullOrWhiteSpace(x)))
                db.X($"update serials set picked = 1, {reserveCol} = @p0 where imasterid = @p1 and serialno = @p2 and picked = 0", id, line.I("imasterid"), sn.Trim());
        }
        if (!to && Summarize(false, id).FullyPicked)
            db.X("update customerorder set status = 'picked' where customerorderid = @p0 and status = 'open'", id);
        return Json(Allocations(to, id));
    }

    // ------------------------------------------------------------------ cycle counts

    object CycleCountJson(Row cc, bool withLocations)
    {
        int id = cc.I("cyclecountid");
        var locs = db.Q("select * from cyclecountlocation where cyclecountid = @p0 and removed = 0 order by cyclecountlocationid", id);
        var d = new Dictionary<string, object>
        {
            ["cyclecountid"] = id,
            ["company"] = CompanyMini(),
            ["warehouse"] = WarehouseMini(cc.I("whid")),
            ["user"] = UserMini(cc.I("createdby")),
            ["counter"] = UserMini(cc.I("claimerid")),
            ["claimed"] = cc.I("claimerid") != 0,
            ["claimer"] = UserMini(cc.I("claimerid")),
            ["datestarted"] = IsoOrMin(cc.S("datestarted")),
            ["inprogress"] = cc.I("inprogress") == 1,
            ["completed"] = cc.I("completed") == 1,
            ["completedby"] = UserMini(cc.I("completedby")),
            ["completeddate"] = IsoOrMin(cc.S("completeddate")),
            ["approved"] = cc.I("approved") == 1,
            ["approvedby"] = UserMini(cc.I("approvedby")),
            ["approveddate"] = IsoOrMin(cc.S("approveddate")),
            ["accuracy"] = (int)Math.Round(cc.D("accuracy")),
            ["locationcount"] = locs.Count,
            ["completedlocationcount"] = locs.Count(l => l.I("completed") == 1),
            ["notifyemail"] = cc.S("notifyemail")
        };
        if (withLocations)
        {
            var list = locs.Select(l => CycleCountLocationJson(l, cc)).ToList();
            d["cyclecountlocations"] = list;
            d["locations"] = list;
        }
        return d;
    }

    object CycleCountLocationJson(Row ccl, Row cc) => new Dictionary<string, object>
    {
        ["cyclecountlocationid"] = ccl.I("cyclecountlocationid"),
        ["cyclecountid"] = ccl.I("cyclecountid"),
        ["completed"] = ccl.I("completed") == 1,
        ["location"] = LocationMini(ccl.I("invlocationid")),
        ["items"] = CycleCountItems(ccl, cc)
    };

    static Dictionary<string, object> CountItem(Row m, string lot, string exp, string serial, double expected, double found, double damaged, bool counted) => new Dictionary<string, object>
    {
        ["imasterid"] = m.I("imasterid"),
        ["sku"] = m.S("imastersku"),
        ["upc"] = m.S("imasterupc"),
        ["imasterupc"] = m.S("imasterupc"),
        ["imasterprice"] = m.D("imasterprice"),
        ["description"] = m.S("imasterdesc"),
        ["uom"] = m.S("imasteruom"),
        ["lotnumber"] = lot,
        ["expirationdate"] = Iso(exp),
        ["serial"] = serial,
        ["expected"] = expected,
        ["found"] = (int)found,
        ["damaged"] = (int)damaged,
        ["anomaly"] = counted && Math.Abs(found - damaged - expected) > 1e-9 ? 1 : 0
    };

    /// <summary>A processed location shows its counted lines; an open one shows what is in stock
    /// there now, one line per item x lot x expiry, or per serial for serialized items.</summary>
    List<object> CycleCountItems(Row ccl, Row cc)
    {
        var list = new List<object>();
        if (ccl.I("completed") == 1)
        {
            foreach (var r in db.Q("select * from cyclecountitem where cyclecountlocationid = @p0 order by cyclecountitemid", ccl.I("cyclecountlocationid")))
            {
                var m = Item(r.I("imasterid"));
                if (m != null)
                    list.Add(CountItem(m, r.S("lotnumber"), r.S("expirydate"), r.S("serial"), r.D("expected"), r.D("found"), r.D("damaged"), true));
            }
            return list;
        }
        int loc = ccl.I("invlocationid");
        var rows = db.Q("select imasterid, lotnumber, expirydate, sum(quantity) as q from stock where whid = @p0 and invlocationid = @p1 and quantity > 0 " +
                        "group by imasterid, lotnumber, expirydate order by imasterid, lotnumber, expirydate", cc.I("whid"), loc);
        var serialDone = new HashSet<int>();
        foreach (var r in rows)
        {
            var m = Item(r.I("imasterid"));
            if (m == null) continue;
            if (m.I("serialized") == 1)
            {
                if (!serialDone.Add(m.I("imasterid"))) continue;
                var serials = db.Q("select serialno from serials where imasterid = @p0 and invlocationid = @p1 and picked = 0 and damaged = 0 and limbo = 0 order by serialno", m.I("imasterid"), loc);
                if (serials.Count > 0)
                {
                    foreach (var s in serials)
                        list.Add(CountItem(m, r.S("lotnumber"), r.S("expirydate"), s.S("serialno"), 1, 0, 0, false));
                    continue;
                }
            }
            list.Add(CountItem(m, r.S("lotnumber"), r.S("expirydate"), "", r.D("q"), 0, 0, false));
        }
        return list;
    }

    IResult CycleCountList(HttpContext c, Row user)
    {
        bool withLocations = QBool(c, "includeLocations");
        var list = db.Q("select * from cyclecount where whid = @p0 and completed = 0 order by cyclecountid", user.I("whid"))
            .Select(cc => CycleCountJson(cc, withLocations)).ToList();
        return Json(list);
    }

    /// <summary>Open counts in the user's warehouse, unclaimed or claimed by the user, with locations left.</summary>
    IResult CycleCountCount(Row user)
    {
        int n = 0;
        foreach (var cc in db.Q("select * from cyclecount where whid = @p0 and completed = 0 and (claimerid = 0 or claimerid = @p1)", user.I("whid"), user.I("userid")))
        {
            double left = db.Num("select count(*) from cyclecountlocation where cyclecountid = @p0 and removed = 0 and completed = 0", cc.I("cyclecountid"));
            if (left > 0) n++;
        }
        return Json(new Dictionary<string, object> { ["count"] = n });
    }

    IResult CycleCountCreate(Row user, JsonElement? body)
    {
        int wh = user.I("whid");
        // As the app's offline twin does: each location with the ones nested under it (lft/rgt),
        // leaving out locations already in an open count and locations with no stock.
        var ids = new List<int>();
        foreach (var e in A(P(body, "locationIds")))
        {
            var l = Location(NI(e));
            if (l == null || l.I("warehouseid") != wh) continue;
            foreach (var sub in db.Q("select ilid from invlocations where warehouseid = @p0 and lft between @p1 and @p2 order by lft", wh, l.I("lft"), l.I("rgt")))
            {
                int id = sub.I("ilid");
                if (ids.Contains(id)) continue;
                bool busy = db.One("select 1 from cyclecountlocation ccl join cyclecount cc on cc.cyclecountid = ccl.cyclecountid " +
                                   "where ccl.invlocationid = @p0 and ccl.removed = 0 and ccl.completed = 0 and cc.completed = 0", id) != null;
                bool stocked = db.Num("select coalesce(sum(quantity), 0) from stock where whid = @p0 and invlocationid = @p1", wh, id) > 0;
                if (!busy && stocked) ids.Add(id);
            }
        }
        if (ids.Count == 0)
            return Error(400, "invalid_parameter", "Invalid value for parameter", "locationIds");
        int claimer = NI(P(body, "claimerId"));
        if (claimer != 0 && db.One("select 1 from users where userid = @p0", claimer) == null)
            claimer = 0;
        int ccid = db.Insert("insert into cyclecount (whid, createdby, claimerid, datestarted, inprogress) values (@p0, @p1, @p2, @p3, @p4)",
            wh, user.I("userid"), claimer, Now(), claimer != 0 ? 1 : 0);
        foreach (int id in ids)
            db.X("insert into cyclecountlocation (cyclecountid, invlocationid) values (@p0, @p1)", ccid, id);
        return Json(CycleCountJson(db.One("select * from cyclecount where cyclecountid = @p0", ccid), true));
    }

    /// <summary>The locations of a count still to be counted.</summary>
    IResult CycleCountLocations(int id)
    {
        var cc = db.One("select * from cyclecount where cyclecountid = @p0", id);
        if (cc == null)
            return Error(404, "not_found", "The requested resource doesn't exist", "id");
        var list = db.Q("select * from cyclecountlocation where cyclecountid = @p0 and removed = 0 and completed = 0 order by cyclecountlocationid", id)
            .Select(l => CycleCountLocationJson(l, cc)).ToList();
        return Json(list);
    }

    /// <summary>Stores the counts, sets on-hand there to found - damaged, completes the location
    /// and, with the last one, the count. A location already completed is left as it is.</summary>
    IResult CycleCountProcessLocation(int ccid, int cclid, Row user, JsonElement? body)
    {
        var cc = db.One("select * from cyclecount where cyclecountid = @p0", ccid);
        var ccl = db.One("select * from cyclecountlocation where cyclecountlocationid = @p0 and cyclecountid = @p1", cclid, ccid);
        if (cc == null || ccl == null)
            return Error(404, "not_found", "The requested resource doesn't exist", "id");
        if (ccl.I("completed") == 1 || ccl.I("removed") == 1)
            return Json(CycleCountJson(cc, false));

        int wh = cc.I("whid"), loc = ccl.I("invlocationid");
        var plain = new Dictionary<(int, string, string), double>();
        var serialItems = new Dictionary<int, (string lot, string exp)>();
        foreach (var r in A(body))
        {
            var m = Item(NI(P(r, "imasterid")));
            if (m == null) continue;
            var (lot, exp) = Key(m, S(P(r, "lotnumber")), ExpIn(S(P(r, "expirationdate"))));
            string serial = (S(P(r, "serial")) ?? "").Trim();
            double expected = N(P(r, "expected")), found = N(P(r, "found")), damaged = N(P(r, "damaged"));
            db.X("insert into cyclecountitem (cyclecountlocationid, imasterid, lotnumber, expirydate, serial, expected, found, damaged, unexpected) values (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8)",
                cclid, m.I("imasterid"), lot, exp, serial, expected, found, damaged, expected == 0 ? 1 : 0);
            int im = m.I("imasterid");
            if (m.I("serialized") == 1 && serial != "")
            {
                serialItems[im] = (lot, exp);
                if (found - damaged >= 1)
                    PlaceSerial(im, serial, loc);
                else if (damaged > 0)
                    db.X("update serials set damaged = 1 where imasterid = @p0 and serialno = @p1 and invlocationid = @p2", im, serial, loc);
                else
                    db.X("update serials set limbo = 1 where imasterid = @p0 and serialno = @p1 and invlocationid = @p2", im, serial, loc);
            }
            else
            {
                var k = (im, lot, exp);
                plain[k] = (plain.TryGetValue(k, out double v) ? v : 0) + Math.Max(0, found - damaged);
            }
        }
        foreach (var kv in plain)
            SetStock(wh, loc, kv.Key.Item1, kv.Key.Item2, kv.Key.Item3, kv.Value);
        foreach (var kv in serialItems)
            SetStock(wh, loc, kv.Key, kv.Value.lot, kv.Value.exp, GoodSerialsAt(loc, kv.Key));

        db.X("update cyclecountlocation set completed = 1, completedby = @p0, completeddate = @p1 where cyclecountlocationid = @p2", user.I("userid"), Now(), cclid);
        db.X("update cyclecount set inprogress = 1 where cyclecountid = @p0", ccid);
        FinishCountIfDone(ccid, user.I("userid"));
        return Json(CycleCountJson(db.One("select * from cyclecount where cyclecountid = @p0", ccid), false));
    }

    void FinishCountIfDone(int ccid, int userid)
    {
        double left = db.Num("select count(*) from cyclecountlocation where cyclecountid = @p0 and removed = 0 and completed = 0", ccid);
        if (left > 0) return;
        var r = db.One("select count(*) as n, coalesce(sum(case when abs(found - damaged - expected) < 0.000001 then 1 else 0 end), 0) as ok " +
                       "from cyclecountitem i join cyclecountlocation l on l.cyclecountlocationid = i.cyclecountlocationid where l.cyclecountid = @p0 and l.removed = 0", ccid);
        double accuracy = r.I("n") == 0 ? 100 : Math.Round(100.0 * r.I("ok") / r.I("n"), 2);
        db.X("update cyclecount set completed = 1, inprogress = 0, completedby = @p0, completeddate = @p1, accuracy = @p2 where cyclecountid = @p3 and completed = 0",
            userid, Now(), accuracy, ccid);
    }

    IResult CycleCountRemoveLocation(int ccid, int cclid, Row user)
    {
        var ccl = db.One("select * from cyclecountlocation where cyclecountlocationid = @p0 and cyclecountid = @p1", cclid, ccid);
        if (ccl == null)
            return Error(404, "not_found", "The requested resource doesn't exist", "id");
        if (ccl.I("completed") == 0)
        {
            db.X("update cyclecountlocation set removed = 1 where cyclecountlocationid = @p0", cclid);
            FinishCountIfDone(ccid, user.I("userid"));
        }
        return Json(CycleCountJson(db.One("select * from cyclecount where cyclecountid = @p0", ccid), false));
    }

    IResult CycleCountNotifyEmail(int ccid, JsonElement? body)
    {
        var cc = db.One("select * from cyclecount where cyclecountid = @p0", ccid);
        if (cc == null)
            return Error(404, "not_found", "The requested resource doesn't exist", "id");
        db.X("update cyclecount set notifyemail = @p0 where cyclecountid = @p1", S(P(body, "notifyEmail")) ?? "", ccid);
        return Json(CycleCountJson(db.One("select * from cyclecount where cyclecountid = @p0", ccid), false));
    }

    IResult NewCycleCounts(Row user)
    {
        var list = new List<object>();
        foreach (var cc in db.Q("select * from cyclecount where whid = @p0 order by cyclecountid", user.I("whid")))
        {
            var locs = db.Q("select * from cyclecountlocation where cyclecountid = @p0 and removed = 0 order by cyclecountlocationid", cc.I("cyclecountid"));
            list.Add(new Dictionary<string, object>
            {
                ["id"] = cc.I("cyclecountid"),
                ["completed"] = cc.I("completed") == 1,
                ["warehouse"] = WarehouseMiniNew(cc.I("whid")),
                ["locations"] = locs.Select(l => new Dictionary<string, object>
                {
                    ["id"] = l.I("cyclecountlocationid"),
                    ["completed"] = l.I("completed") == 1,
                    ["location"] = LocationMini(l.I("invlocationid"))
                }).ToList()
            });
        }
        return Json(new Dictionary<string, object> { ["cycleCounts"] = list });
    }

    // ------------------------------------------------------------------ stock adjustments

    /// <summary>Sets on-hand to found - damaged at each line's location/lot/expiry (or places,
    /// damages or loses the serial); new stock rows are allowed. Warehouse: the user's.</summary>
    IResult StockAdjust(Row user, JsonElement? body)
    {
        var m = Item(NI(P(body, "itemId")));
        if (m == null)
            return Error(400, "invalid_parameter", "Invalid value for parameter", "itemId");
        int im = m.I("imasterid");
        int wh = NI(P(body, "warehouseId"));
        if (wh <= 0 || db.One("select 1 from warehouse where whid = @p0", wh) == null)
            wh = user.I("whid");
        int adj = db.Insert("insert into stockadjustment (userid, whid, imasterid, itemsku, clientid, note, createddate) values (@p0, @p1, @p2, @p3, @p4, @p5, @p6)",
            user.I("userid"), wh, im, S(P(body, "itemSku")) ?? m.S("imastersku"), NI(P(body, "clientId")), S(P(body, "note")) ?? "", Now());
        foreach (var line in A(P(body, "inventory")))
        {
            int loc = NI(P(line, "locationid"));
            var l = Location(loc);
            if (l == null)
            {
                loc = DefaultLocation(wh);
                l = Location(loc);
            }
            int lwh = l?.I("warehouseid") ?? wh;
            var (lot, exp) = Key(m, S(P(line, "lotNumber")), ExpIn(S(P(line, "expirationDate"))));
            string serial = (S(P(line, "serialNumber")) ?? "").Trim();
            double found = N(P(line, "found")), damaged = N(P(line, "damaged"));
            double target = Math.Max(0, found - damaged), before;
            if (m.I("serialized") == 1 && serial != "")
            {
                if (target >= 1)
                    PlaceSerial(im, serial, loc);
                else if (damaged > 0)
                    db.X("update serials set damaged = 1 where imasterid = @p0 and serialno = @p1", im, serial);
                else
                    db.X("update serials set limbo = 1 where imasterid = @p0 and serialno = @p1 and invlocationid = @p2", im, serial, loc);
                target = GoodSerialsAt(loc, im);
            }
            before = SetStock(lwh, loc, im, lot, exp, target);
            db.X("insert into stockadjustmentline (adjustmentid, invlocationid, lotnumber, expirydate, serialno, found, damaged, previousquantity, newquantity) values (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8)",
                adj, loc, lot, exp, serial, found, damaged, before, target);
        }
        return Json(new Dictionary<string, object> { ["id"] = adj, ["status"] = "success" });
    }

    // ------------------------------------------------------------------ inventory views

    IResult Items(HttpContext c, Row user)
    {
        int page = Math.Max(0, QInt(c, "page")), perPage = QInt(c, "perpage", 50);
        if (perPage <= 0) perPage = 50;
        int wh = user.I("whid");
        var rows = db.Q("select m.*, sum(s.quantity) as instock, min(s.invlocationid) as firstloc from stock s join itemmaster m on m.imasterid = s.imasterid " +
                        "where s.whid = @p0 and s.quantity > 0 group by m.imasterid order by m.imastersku limit @p1 offset @p2", wh, perPage, page * perPage);
        var list = new List<object>();
        foreach (var m in rows)
        {
            int im = m.I("imasterid");
            var w = db.One("select * from itemmasterwh where imasterid = @p0 and warehouseid = @p1", im, wh);
            double allocated =
                db.Num("select coalesce(sum(a.allocatedquantity), 0) from customerorderallocation a join customerorderitems i on i.customerorderitemid = a.customerorderitemid " +
                       "join invlocations l on l.ilid = a.invlocationid where i.imasterid = @p0 and l.warehouseid = @p1", im, wh) +
                db.Num("select coalesce(sum(a.allocatedquantity), 0) from transferorderallocation a join transferorderitems i on i.transferorderitemid = a.transferorderitemid " +
                       "join invlocations l on l.ilid = a.invlocationid where i.imasterid = @p0 and l.warehouseid = @p1", im, wh);
            double onOrder = db.Num("select coalesce(sum(l.polqty - l.delivered), 0) from poline l join poheader h on h.pohid = l.pohid " +
                                    "where l.polimasterid = @p0 and h.whid = @p1 and l.delivered < l.polqty", im, wh);
            int loc = w != null && w.I("imasterwhilid") > 0 ? w.I("imasterwhilid") : m.I("firstloc");
            list.Add(new Dictionary<string, object>
            {
                ["imasterid"] = im, ["sku"] = m.S("imastersku"), ["description"] = m.S("imasterdesc"), ["category"] = m.S("imastercategory"),
                ["uom"] = m.S("imasteruom"), ["upc"] = m.S("imasterupc"),
                ["userfield1"] = m.S("userfield1"), ["userfield2"] = m.S("userfield2"), ["userfield3"] = m.S("userfield3"),
                ["userfield4"] = m.S("userfield4"), ["userfield5"] = m.S("userfield5"), ["userfield6"] = null,
                ["locationid"] = loc, ["targetlocationid"] = loc, ["expirationdate"] = null, ["lotnumber"] = "",
                ["reorderlevel"] = w?.D("reorderlvl") ?? 0, ["instock"] = m.D("instock"), ["allocated"] = allocated,
                ["onorder"] = onOrder, ["parlevel"] = w?.D("parlevel") ?? 0, ["serialno"] = ""
            });
        }
        return Json(list);
    }

    IResult ItemLocations(int im, Row user)
    {
        var rows = db.Q("select s.invlocationid, l.ilname, sum(s.quantity) as q, min(case when s.expirydate = '' then null else s.expirydate end) as e " +
                        "from stock s join invlocations l on l.ilid = s.invlocationid where s.whid = @p0 and s.imasterid = @p1 and s.quantity > 0 " +
                        "group by s.invlocationid, l.ilname order by l.ilname", user.I("whid"), im);
        return Json(rows.Select(r => new Dictionary<string, object>
        {
            ["imasterid"] = im,
            ["locationid"] = r.I("invlocationid").ToString(CultureInfo.InvariantCulture),
            ["location"] = r.S("ilname"),
            ["quantity"] = (int)r.D("q"),
            ["expirydate"] = r.S("e") == "" ? "" : r.S("e") + " 00:00:00"
        }).ToList());
    }

    IResult ItemLocationsSplit(int im, Row user)
    {
        var m = Item(im);
        if (m == null)
            return Json(new List<object>());
        var rows = db.Q("select s.*, l.ilname from stock s join invlocations l on l.ilid = s.invlocationid where s.whid = @p0 and s.imasterid = @p1 and s.quantity > 0 " +
                        "order by l.ilname, s.lotnumber, s.expirydate", user.I("whid"), im);
        var list = new List<object>();
        var serialLocs = new HashSet<int>();
        foreach (var r in rows)
        {
            int loc = r.I("invlocationid");
            Dictionary<string, object> Line(int instock, string serial) => new Dictionary<string, object>
            {
                ["invitemid"] = r.I("stockid"), ["imasterid"] = im,
                ["invlocationid"] = loc.ToString(CultureInfo.InvariantCulture), ["targetlocationid"] = loc.ToString(CultureInfo.InvariantCulture),
                ["locationname"] = r.S("ilname"), ["instock"] = instock, ["lotnumber"] = r.S("lotnumber"),
                ["expirydate"] = r.S("expirydate") == "" ? "0000-00-00 00:00:00" : r.S("expirydate") + " 00:00:00",
                ["serialized"] = serial != "", ["serialno"] = serial,
                ["clientid"] = m.I("clientid").ToString(CultureInfo.InvariantCulture), ["clientname"] = ""
            };
            if (m.I("serialized") == 1)
            {
                if (!serialLocs.Add(loc)) continue;
                var serials = db.Q("select serialno from serials where imasterid = @p0 and invlocationid = @p1 and picked = 0 and damaged = 0 and limbo = 0 order by serialno", im, loc);
                if (serials.Count > 0)
                {
                    list.AddRange(serials.Select(s => Line(1, s.S("serialno"))));
                    continue;
                }
            }
            list.Add(Line((int)r.D("quantity"), ""));
        }
        return Json(list);
    }

    IResult ChangeWarehouse(Row user, int userId, int whid)
    {
        if (db.One("select 1 from warehouse where whid = @p0", whid) == null)
            return Error(404, "not_found", "The requested resource doesn't exist", "whid");
        bool admin = db.One("select 1 from userrole ur join roles r on r.roleid = ur.roleid where ur.userid = @p0 and r.rolecode = 'ADMIN'", user.I("userid")) != null;
        if (userId != user.I("userid") && !admin)
            return Error(403, "forbidden", "User doesn't have the required permission(s) to perform this request");
        if (db.X("update users set whid = @p0 where userid = @p1", whid, userId) == 0)
            return Error(404, "not_found", "The requested resource doesn't exist", "userId");
        return Json(new Dictionary<string, object> { ["userid"] = userId, ["whid"] = whid });
    }

    // ------------------------------------------------------------------ transfer orders (new API)

    object TransferOrderReceiveJson(Row t)
    {
        int id = t.I("transferorderid");
        var items = db.Q("select t.*, m.imastersku, m.imasterdesc, " +
                         "(select coalesce(sum(a.allocatedquantity), 0) from transferorderallocation a where a.transferorderitemid = t.transferorderitemid) as allocated " +
                         "from transferorderitems t join itemmaster m on m.imasterid = t.imasterid where t.transferorderid = @p0 order by t.transferorderitemid", id);
        return new Dictionary<string, object>
        {
            ["id"] = id,
            ["originWarehouse"] = WarehouseMiniNew(t.I("originwhid")),
            ["destinationWarehouse"] = WarehouseMiniNew(t.I("destinationwhid")),
            ["draft"] = t.I("draft") == 1,
            ["completed"] = t.I("completed") == 1,
            ["requiredBy"] = Iso(t.S("requiredby")),
            ["createdDate"] = Iso(t.S("createddate")),
            ["preparedBy"] = UserMiniNew(t.I("preparedby")),
            ["preparedDate"] = Iso(t.S("prepareddate")),
            ["shipVia"] = t.S("shipvia"),
            ["deleted"] = t.I("deleted") == 1,
            ["deletedBy"] = UserMiniNew(t.I("deletedby")),
            ["deletedDate"] = Iso(t.S("deleteddate")),
            ["cancelled"] = t.I("cancelled") == 1,
            ["cancelledBy"] = UserMiniNew(t.I("cancelledby")),
            ["cancelledDate"] = Iso(t.S("cancelleddate")),
            ["cancelledReason"] = t.S("cancelledreason"),
            ["notes"] = t.S("notes"),
            ["tags"] = new List<object>(),
            ["items"] = items.Select(i => new Dictionary<string, object>
            {
                ["id"] = i.I("transferorderitemid"), ["itemId"] = i.I("imasterid"), ["sku"] = i.S("imastersku"), ["description"] = i.S("imasterdesc"),
                ["quantity"] = i.D("quantity"), ["uom"] = i.S("uom"), ["allocatedQuantity"] = i.D("allocated"),
                ["pickedQuantity"] = i.D("pickedquantity"), ["deliveredQuantity"] = i.D("deliveredquantity")
            }).ToList()
        };
    }

    IResult TransferOrdersOpen(HttpContext c)
    {
        bool open = !string.Equals(c.Request.Query["open"].ToString(), "false", StringComparison.OrdinalIgnoreCase);
        string where = open ? " where completed = 0 and cancelled = 0 and deleted = 0" : "";
        var list = db.Q("select * from transferorder" + where + " order by transferorderid").Select(TransferOrderReceiveJson).ToList();
        return Json(new Dictionary<string, object> { ["transferOrders"] = list });
    }

    static IResult ToResponse(int id, bool completed = false) =>
        Json(new Dictionary<string, object> { ["id"] = id, ["transferOrderId"] = id, ["transferorderid"] = id, ["completed"] = completed });

    /// <summary>Adds what arrives to the destination location and to delivered, capped at the line
    /// quantity (so a repeated receipt adds nothing); serials move there. Completed once every line
    /// is delivered.</summary>
    IResult TransferOrderReceive(int id, Row user, JsonElement? body)
    {
        var t = db.One("select * from transferorder where transferorderid = @p0", id);
        if (t == null)
            return Error(404, "not_found", "The requested resource doesn't exist", "id");
        if (t.I("cancelled") == 1 || t.I("deleted") == 1)
            return Error(400, "invalid_action", "Unable to perform requested action on this resource", "id");
        int loc = NI(P(body, "locationId"));
        var l = Location(loc);
        if (l == null)
        {
            loc = DefaultLocation(t.I("destinationwhid"));
            l = Location(loc);
        }
        int wh = l?.I("warehouseid") ?? t.I("destinationwhid");
        foreach (var e in A(P(body, "items")))
        {
            var line = db.One("select * from transferorderitems where transferorderitemid = @p0 and transferorderid = @p1", NI(P(e, "id")), id);
            if (line == null) continue;
            double q = Math.Min(N(P(e, "quantity")), line.D("quantity") - line.D("deliveredquantity"));
            var m = Item(line.I("imasterid"));
            if (q > 0)
            {
                db.X("update transferorderitems set deliveredquantity = deliveredquantity + @p0 where transferorderitemid = @p1", q, line.I("transferorderitemid"));
                var a = db.One("select * from transferorderallocation where transferorderitemid = @p0 order by pickedquantity > 0 desc, allocationid limit 1", line.I("transferorderitemid"));
                var (lot, exp) = Key(m, a?.S("lotnumber"), a?.S("expirydate"));
                AddStock(wh, loc, line.I("imasterid"), lot, exp, q);
            }
            foreach (var sn in A(P(e, "serialNumbers")).Select(x => S(x)).Where(x => !string.IsNullOrWhiteSpace(x)))
                PlaceSerial(line.I("imasterid"), sn.Trim(), loc);
        }
        bool done = db.One("select 1 from transferorderitems where transferorderid = @p0 and deliveredquantity < quantity", id) == null;
        if (done)
            db.X("update transferorder set completed = 1 where transferorderid = @p0", id);
        return ToResponse(id, done);
    }

    /// <summary>Allocates a line from the origin warehouse's free stock.</summary>
    void AllocateLine(int lineId, int imasterid, double qty, int originWh)
    {
        var rows = db.Q("select s.invlocationid, s.lotnumber, s.expirydate, sum(s.quantity) as q from stock s join invlocations l on l.ilid = s.invlocationid " +
                        "where s.whid = @p0 and s.imasterid = @p1 and s.quantity > 0 group by s.invlocationid, s.lotnumber, s.expirydate order by l.lft, s.lotnumber", originWh, imasterid);
        foreach (var r in rows)
        {
            if (qty <= 0) break;
            object[] key = { r.I("invlocationid"), imasterid, r.S("lotnumber"), r.S("expirydate") };
            double taken =
                db.Num("select coalesce(sum(a.allocatedquantity), 0) from customerorderallocation a join customerorderitems i on i.customerorderitemid = a.customerorderitemid " +
                       "where a.invlocationid = @p0 and i.imasterid = @p1 and a.lotnumber = @p2 and a.expirydate = @p3", key) +
                db.Num("select coalesce(sum(a.allocatedquantity), 0) from transferorderallocation a join transferorderitems i on i.transferorderitemid = a.transferorderitemid " +
                       "where a.invlocationid = @p0 and i.imasterid = @p1 and a.lotnumber = @p2 and a.expirydate = @p3", key);
            double free = r.D("q") - taken;
            if (free <= 0) continue;
            double take = Math.Min(free, qty);
            db.X("insert into transferorderallocation (transferorderitemid, invlocationid, lotnumber, expirydate, allocatedquantity, pickedquantity) values (@p0, @p1, @p2, @p3, @p4, 0)",
                lineId, r.I("invlocationid"), r.S("lotnumber"), r.S("expirydate"), take);
            qty -= take;
        }
    }

    /// <summary>Creates a transfer order: origin = the supplying warehouse, destination = the
    /// requesting user's warehouse; lines are allocated from the origin's stock.</summary>
    IResult TransferOrderCreate(Row user, JsonElement? body)
    {
        int origin = NI(P(body, "originWarehouseId"));
        int dest = user.I("whid");
        if (db.One("select 1 from warehouse where whid = @p0", origin) == null)
            return Error(400, "invalid_parameter", "Invalid value for parameter", "originWarehouseId");
        if (origin == dest)
            return Error(400, "invalid_parameter", "Invalid value for parameter", "originWarehouseId");
        var lines = A(P(body, "items")).Where(e => N(P(e, "quantity")) > 0 && Item(NI(P(e, "itemId"))) != null).ToList();
        if (lines.Count == 0)
            return Error(400, "invalid_parameter_missing", "Required parameter is missing", "items");
        string requiredBy = P(body, "requiredBy") != null ? StampIn(S(P(body, "requiredBy"))) : Now();
        int id = db.Insert("insert into transferorder (originwhid, destinationwhid, requiredby, createddate, preparedby, prepareddate, shipvia, notes) values (@p0, @p1, @p2, @p3, @p4, @p5, '', @p6)",
            origin, dest, requiredBy, Now(), user.I("userid"), Now(), S(P(body, "notes")) ?? "");
        foreach (var e in lines)
            AddTransferLine(id, origin, NI(P(e, "itemId")), N(P(e, "quantity")));
        return ToResponse(id);
    }

    void AddTransferLine(int toid, int origin, int imasterid, double qty)
    {
        var m = Item(imasterid);
        int lineId = db.Insert("insert into transferorderitems (transferorderid, imasterid, quantity, uom, pickedquantity, deliveredquantity) values (@p0, @p1, @p2, @p3, 0, 0)",
            toid, imasterid, qty, m.S("imasteruom"));
        AllocateLine(lineId, imasterid, qty, origin);
    }

    /// <summary>Replaces the lines (lines sent with an id are kept with the new quantity, others
    /// added, missing ones removed) and requiredBy. Not allowed once picking has started.</summary>
    IResult TransferOrderEdit(int id, Row user, JsonElement? body)
    {
        var t = db.One("select * from transferorder where transferorderid = @p0", id);
        if (t == null)
            return Error(404, "not_found", "The requested resource doesn't exist", "id");
        if (t.I("cancelled") == 1 || t.I("completed") == 1 || t.I("deleted") == 1)
            return Error(400, "invalid_action", "Unable to perform requested action on this resource", "id");
        if (db.Num("select coalesce(sum(pickedquantity + deliveredquantity), 0) from transferorderitems where transferorderid = @p0", id) > 0)
            return Error(400, "invalid_action", "Unable to perform requested action on this resource", "items");
        var keep = new HashSet<int>();
        var incoming = A(P(body, "items")).ToList();
        foreach (var e in incoming)
        {
            int lineId = NI(P(e, "id"));
            if (lineId > 0 && db.One("select 1 from transferorderitems where transferorderitemid = @p0 and transferorderid = @p1", lineId, id) != null)
                keep.Add(lineId);
        }
        foreach (var old in db.Q("select transferorderitemid from transferorderitems where transferorderid = @p0", id))
            db.X("delete from transferorderallocation where transferorderitemid = @p0", old.I("transferorderitemid"));
        db.X("delete from transferorderitems where transferorderid = @p0 and transferorderitemid not in (" +
             (keep.Count == 0 ? "0" : string.Join(",", keep)) + ")", id);
        foreach (var e in incoming)
        {
            int lineId = NI(P(e, "id"));
            double q = N(P(e, "quantity"));
            if (keep.Contains(lineId))
            {
                if (q <= 0)
                {
                    db.X("delete from transferorderitems where transferorderitemid = @p0", lineId);
                    continue;
                }
                var line = db.One("select * from transferorderitems where transferorderitemid = @p0", lineId);
                db.X("update transferorderitems set quantity = @p0 where transferorderitemid = @p1", q, lineId);
                AllocateLine(lineId, line.I("imasterid"), q, t.I("originwhid"));
            }
            else if (q > 0 && Item(NI(P(e, "itemId"))) != null)
                AddTransferLine(id, t.I("originwhid"), NI(P(e, "itemId")), q);
        }
        if (P(body, "requiredBy") != null)
            db.X("update transferorder set requiredby = @p0 where transferorderid = @p1", StampIn(S(P(body, "requiredBy"))), id);
        if (P(body, "notes") != null && S(P(body, "notes")) != null)
            db.X("update transferorder set notes = @p0 where transferorderid = @p1", S(P(body, "notes")), id);
        return ToResponse(id);
    }

    /// <summary>Cancels (with who and when) and releases its allocation. Cancelling again is fine.</summary>
    IResult TransferOrderCancel(int id, Row user, JsonElement? body)
    {
        var t = db.One("select * from transferorder where transferorderid = @p0", id);
        if (t == null)
            return Error(404, "not_found", "The requested resource doesn't exist", "id");
        if (t.I("cancelled") == 1)
            return ToResponse(id);
        if (t.I("completed") == 1 || db.Num("select coalesce(sum(pickedquantity + deliveredquantity), 0) from transferorderitems where transferorderid = @p0", id) > 0)
            return Error(400, "invalid_action", "Unable to perform requested action on this resource", "id");
        int by = NI(P(P(body, "cancelledBy"), "userId"));
        if (by <= 0 || db.One("select 1 from users where userid = @p0", by) == null)
            by = user.I("userid");
        db.X("update transferorder set cancelled = 1, cancelledby = @p0, cancelleddate = @p1, cancelledreason = @p2, pickclaimerid = 0 where transferorderid = @p3",
            by, Now(), S(P(body, "cancelledReason")) ?? "", id);
        db.X("update transferorderallocation set allocatedquantity = 0 where transferorderitemid in (select transferorderitemid from transferorderitems where transferorderid = @p0)", id);
        return ToResponse(id);
    }

    // ------------------------------------------------------------------ inventory uploads

    /// <summary>Reads an uploaded inventory database (base64 of gzip of SQLite, md5 of the gzip):
    /// the change tables' rows, or null with the error.</summary>
    static Dictionary<string, List<Row>> ReadUpload(string base64, string md5, out string error)
    {
        error = null;
        byte[] gz;
        try { gz = Convert.FromBase64String(base64 ?? ""); }
        catch (FormatException) { error = "The database is not valid base64"; return null; }
        if (gz.Length == 0) { error = "No database was sent"; return null; }
        if (!string.Equals(Convert.ToHexStringLower(MD5.HashData(gz)), (md5 ?? "").Trim(), StringComparison.OrdinalIgnoreCase))
        { error = "Checksum mismatch"; return null; }
        string tmp = Path.Combine(Path.GetTempPath(), "pelviria-upload-" + Guid.NewGuid().ToString("N") + ".sqlite");
        var tables = new Dictionary<string, List<Row>>();
        try
        {
            using (var input = new GZipStream(new MemoryStream(gz), CompressionMode.Decompress))
            using (var output = File.Create(tmp))
                input.CopyTo(output);
            using var conn = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = tmp, Mode = SqliteOpenMode.ReadOnly, Pooling = false }.ToString());
            conn.Open();
            foreach (string name in new[] { "receiveditem", "receivedserial", "receipt", "receivednopoitem", "receivednoposerial" })
            {
                var list = new List<Row>();
                using var check = conn.CreateCommand();
                check.CommandText = "select count(*) from sqlite_master where type = 'table' and name = @p0";
                check.Parameters.AddWithValue("@p0", name);
                if (Convert.ToInt64(check.ExecuteScalar()) > 0)
                {
                    using var cmd = conn.CreateCommand();
                    cmd.CommandText = "select * from " + name + " order by rowid";
                    using var r = cmd.ExecuteReader();
                    while (r.Read())
                    {
                        var row = new Row();
                        for (int i = 0; i < r.FieldCount; i++)
                            row[r.GetName(i)] = r.IsDBNull(i) ? null : r.GetValue(i);
                        list.Add(row);
                    }
                }
                tables[name] = list;
            }
        }
        catch (Exception ex) when (ex is InvalidDataException || ex is SqliteException || ex is IOException)
        {
            error = "The database could not be read: " + ex.Message;
            return null;
        }
        finally
        {
            try { File.Delete(tmp); } catch (IOException) { }
        }
        return tables;
    }

    bool FirstTime(string table, Row row)
    {
        string text = table + "|" + string.Join("|", row.Select(kv => kv.Key + "=" + Convert.ToString(kv.Value, CultureInfo.InvariantCulture)));
        string key = Convert.ToHexStringLower(SHA1.HashData(Encoding.UTF8.GetBytes(text)));
        if (db.One("select 1 from appliedupload where rowkey = @p0", key) != null)
            return false;
        db.X("insert into appliedupload (rowkey, tablename, applieddate) values (@p0, @p1, @p2)", key, table, Now());
        return true;
    }

    int LocationOr(int loc, int wh) => loc > 0 && Location(loc) != null ? loc : DefaultLocation(wh);

    void ApplyTables(Dictionary<string, List<Row>> t, Row user)
    {
        // Receipts against purchase orders: stock in, and delivered on the PO line.
        foreach (var r in t["receiveditem"])
        {
            if (!FirstTime("receiveditem", r)) continue;
            var pl = db.One("select l.*, h.whid from poline l join poheader h on h.pohid = l.pohid where l.polid = @p0", r.I("polid"));
            if (pl == null) continue;
            double q = r.D("deliveredquantity");
            db.X("update poline set delivered = delivered + @p0 where polid = @p1", q, pl.I("polid"));
            int loc = LocationOr(r.I("invlocationid"), pl.I("whid"));
            int wh = Location(loc)?.I("warehouseid") ?? pl.I("whid");
            var (lot, exp) = Key(Item(pl.I("polimasterid")), r.S("lotnumber"), ExpIn(r.S("expirydate")));
            AddStock(wh, loc, pl.I("polimasterid"), lot, exp, q, r.D("purchasedprice"), StampIn(r.S("datedelivered")));
        }
        foreach (var r in t["receivedserial"])
        {
            if (!FirstTime("receivedserial", r) || r.S("serialno").Trim() == "") continue;
            int im = r.I("imasterid");
            var pl = db.One("select l.*, h.whid from poline l join poheader h on h.pohid = l.pohid where l.polid = @p0", r.I("polid"));
            if (im == 0 && pl != null) im = pl.I("polimasterid");
            PlaceSerial(im, r.S("serialno").Trim(), LocationOr(r.I("invlocationid"), pl?.I("whid") ?? user.I("whid")));
        }
        // Receipts without a PO.
        var receipts = new Dictionary<int, Row>();
        foreach (var r in t["receipt"])
        {
            receipts[r.I("receiptid")] = r;
            if (!FirstTime("receipt", r)) continue;
            int wh = r.I("warehouseid") > 0 ? r.I("warehouseid") : user.I("whid");
            db.X("insert into receipt (clientreceiptid, ponumber, supplierid, whid, invlocationid, datedelivered, userid) values (@p0, @p1, @p2, @p3, @p4, @p5, @p6)",
                r.I("receiptid"), r.S("ponumber"), r.I("supplierid"), wh, r.I("invlocationid"), StampIn(r.S("datedelivered")), user.I("userid"));
        }
        foreach (var r in t["receivednopoitem"])
        {
            if (!FirstTime("receivednopoitem", r)) continue;
            var m = Item(r.I("imasterid"));
            if (m == null) continue;
            receipts.TryGetValue(r.I("receiptid"), out var rc);
            int wh = rc != null && rc.I("warehouseid") > 0 ? rc.I("warehouseid") : user.I("whid");
            int loc = LocationOr(r.I("invlocationid") > 0 ? r.I("invlocationid") : rc?.I("invlocationid") ?? 0, wh);
            wh = Location(loc)?.I("warehouseid") ?? wh;
            var (lot, exp) = Key(m, r.S("lotnumber"), ExpIn(r.S("expirydate")));
            AddStock(wh, loc, m.I("imasterid"), lot, exp, r.D("deliveredquantity"), r.D("purchasedprice"), StampIn(r.S("datedelivered")));
        }
        foreach (var r in t["receivednoposerial"])
        {
            if (!FirstTime("receivednoposerial", r) || r.S("serialno").Trim() == "") continue;
            receipts.TryGetValue(r.I("receiptid"), out var rc);
            int wh = rc != null && rc.I("warehouseid") > 0 ? rc.I("warehouseid") : user.I("whid");
            PlaceSerial(r.I("imasterid"), r.S("serialno").Trim(), LocationOr(r.I("invlocationid"), wh));
        }
    }

    IResult ReceivingProcess(Row user, JsonElement? body)
    {
        var tables = ReadUpload(S(P(body, "pushdb")), S(P(body, "checksum")), out string error);
        if (tables == null)
            return Json(new Dictionary<string, object> { ["status"] = "failure", ["error"] = error }, 400);
        ApplyTables(tables, user);
        return Json(new Dictionary<string, object> { ["status"] = "success", ["error"] = "" });
    }

    // ------------------------------------------------------------------ database downloads

    static readonly Dictionary<string, string[]> Schemas = new Dictionary<string, string[]>
    {
        ["zen_core"] = new[]
        {
            "create table dl.users (userid integer primary key autoincrement not null, whid integer, userloginname varchar(30), userpassword varchar(64), usertype varchar(15), securekey varchar(64), specifyputaway integer, mobiletoken varchar)",
            "create table dl.roles (roleid integer primary key autoincrement not null, rolename varchar(32), rolecode varchar(10), lft integer, rgt integer)",
            "create table dl.userrole (userroleid integer primary key autoincrement not null, userid integer, roleid integer)",
            "create table dl.warehouse (whid integer primary key autoincrement not null, whname varchar(50), whaddress1 varchar(50), whaddress2 varchar(50), whaddress3 varchar(50), whcity varchar(30), whstate varchar(2), whzip varchar(10), whtel varchar(12), whfax varchar(12), timezone varchar(32))",
            "create table dl.invlocations (ilid integer primary key autoincrement not null, warehouseid integer, ilname varchar(30), ildescription varchar(50), ildefault integer, ilgoodsin integer, ilgoodsout integer, lft integer, rgt integer, importcode varchar(32), AddedToCycleCount integer, AlreadyInCycleCount integer)",
            "create table dl.unitofmeasurement (uomid integer primary key autoincrement not null, \"default\" integer, uomname varchar(24), defaultqty integer)",
            "create table dl.category (id integer primary key autoincrement not null, name varchar(30), description varchar(500), shortcode varchar(10), imageid integer, deleted integer, clientid integer)",
            "create table dl.suppliers (supplierid integer primary key autoincrement not null, suppliername varchar(50), supplieraddress1 varchar(50), supplieraddress2 varchar(50), suppliercity varchar(30), supplierstate varchar(2), supplierzip varchar(10), suppliercontact1 varchar(50), supplierphone1 varchar(12), suppliercontact2 varchar(50), supplierphone2 varchar(12), supplierofcphone varchar(12), supplierfax varchar(12), supplieremail1 varchar(50), supplieremail2 varchar(50), supplierwebsite varchar(100), supplieraccountno varchar(50), supplieraccountterms varchar(20), clientid integer)",
            "create table dl.cfconcept (cfconceptid integer primary key autoincrement not null, conceptcode varchar(30), conceptname varchar(30), conceptnameplural varchar(30), conceptnameabbv varchar(10), conceptnameabbvplural varchar(11), use integer, role varchar(10))",
            "create table dl.cfvalues (cfid integer primary key autoincrement not null, conceptid integer, fieldcode varchar(30), fieldname varchar(30), fieldnameabbv varchar(30), use integer, mustuse integer)",
            "create table dl.cfsection (cfsectionid integer primary key autoincrement not null, sectioncode varchar(30), sectionname varchar(30), use integer, role varchar(10))",
            "insert into dl.users select userid, whid, userloginname, userpassword, usertype, securekey, specifyputaway, mobiletoken from main.users",
            "insert into dl.roles select roleid, rolename, rolecode, lft, rgt from main.roles",
            "insert into dl.userrole select userroleid, userid, roleid from main.userrole",
            "insert into dl.warehouse select whid, whname, whaddress1, whaddress2, whaddress3, whcity, whstate, whzip, whtel, whfax, timezone from main.warehouse",
            "insert into dl.invlocations select ilid, warehouseid, ilname, ildescription, ildefault, ilgoodsin, ilgoodsout, lft, rgt, importcode, 0, 0 from main.invlocations",
            "insert into dl.unitofmeasurement select uomid, \"default\", uomname, defaultqty from main.unitofmeasurement",
            "insert into dl.category select id, name, description, shortcode, imageid, deleted, clientid from main.category",
            "insert into dl.suppliers select supplierid, suppliername, supplieraddress1, supplieraddress2, suppliercity, supplierstate, supplierzip, suppliercontact1, supplierphone1, suppliercontact2, supplierphone2, supplierofcphone, supplierfax, supplieremail1, supplieremail2, supplierwebsite, supplieraccountno, supplieraccountterms, clientid from main.suppliers",
            "insert into dl.cfconcept select cfconceptid, conceptcode, conceptname, conceptnameplural, conceptnameabbv, conceptnameabbvplural, use, role from main.cfconcept",
            "insert into dl.cfvalues select cfid, conceptid, fieldcode, fieldname, fieldnameabbv, use, mustuse from main.cfvalues",
            "insert into dl.cfsection select cfsectionid, sectioncode, sectionname, use, role from main.cfsection",
        },
        ["zen_reference"] = new[]
        {
            "create table dl.itemmaster (imasterid integer primary key autoincrement not null, imastersku varchar(30), imasterupc varchar, imasterdesc varchar(150), imastercategory varchar(50), imasteruom varchar(15), imasterprice float, imasterweight float, imastereconorder float, imasterleadtime integer, imasterkit integer, imasterimage varchar(50), perishable integer, tracklot integer, active integer, leakageriskid integer, minccfrequencyid integer, clientid integer, serialized integer, userfield1 varchar(100), userfield2 varchar(100), userfield3 varchar(100), userfield4 varchar(100), userfield5 varchar(100))",
            "create table dl.itemmasteruom (imuomid integer primary key autoincrement not null, imasterid integer, uomid integer, quantity integer, splituomid integer)",
            "create table dl.itemmasterwh (imasterwhid integer primary key autoincrement not null, imasterid integer, warehouseid integer, reorderlvl float, parlevel float, defaultloc varchar(30), imasterwhilid integer)",
            "insert into dl.itemmaster select imasterid, imastersku, imasterupc, imasterdesc, imastercategory, imasteruom, imasterprice, imasterweight, imastereconorder, imasterleadtime, imasterkit, imasterimage, perishable, tracklot, active, leakageriskid, minccfrequencyid, clientid, serialized, userfield1, userfield2, userfield3, userfield4, userfield5 from main.itemmaster",
            "insert into dl.itemmasteruom select imuomid, imasterid, uomid, quantity, splituomid from main.itemmasteruom",
            "insert into dl.itemmasterwh select imasterwhid, imasterid, warehouseid, reorderlvl, parlevel, defaultloc, imasterwhilid from main.itemmasterwh",
        },
        // invitems leaves out the client's computed columns (instock, parlevel, requestCount, serialno):
        // its queries alias sum(...) as instock and s.serialno as serialno, and a real column of that
        // name would win over the alias in HAVING and GROUP BY.
        ["zen_inventory"] = new[]
        {
            "create table dl.invitems (offlineinvitemid integer primary key autoincrement not null, invitemid integer, whid integer, imasterid integer, receiptid integer, deliveredquantity float, deliveryuom varchar(15), datedelivered datetime, expirydate datetime, putaway integer, accepted integer, stockquantity float, invlocationid integer, targetlocationid integer, reserveitemid integer, reserved integer, locked integer, lockedbyuserid integer, lockedtimestamp datetime, picked integer, pickedbyuserid integer, pickeddate datetime, reclaimable integer, shipped integer, purchasedprice float, lotnumber varchar(25), limbo integer, temp integer, leaked integer, datelost datetime, packageno varchar(10), itemno varchar(10), palletno varchar(20))",
            "create table dl.serials (serialid integer primary key autoincrement not null, imasterid integer, whid integer, invlocationid integer, putaway integer, limbo integer, damaged integer, serialno varchar(200), clientid integer, reservefororderid integer, reservefortransferid integer, reserved integer)",
            "create table dl.poheader (pohid integer primary key autoincrement not null, pohaltid varchar(30), whid integer, pohrequiredby datetime, pohshipmethod varchar(30), pohterms varchar(30), pohpreparedby integer, pohprepareddate datetime, pohsupplierid integer, clientid integer, pohcreateddate datetime, purchasedforclient integer, notes varchar(512), suppliername varchar(50), colorIndex integer)",
            "create table dl.poline (polid integer primary key autoincrement not null, pohid integer, polvitemno varchar(30), poldesc varchar(512), poluom varchar(10), polunitcost float, polqty float, polimasterid integer, delivered float, colorIndex integer, location varchar, locationid integer, userfield1 varchar, userfield2 varchar, userfield3 varchar, userfield4 varchar, userfield5 varchar)",
            "create table dl.customerorder (customerorderid integer primary key autoincrement not null, ordersourceref varchar(10), status varchar(10), ordereddate datetime, completeddate datetime, completed integer, extordernumber varchar(50), orderplacedbyuserid integer, orderplaced integer, ordernumber varchar(50), cancelled integer, cancelledby integer, cancelleddate datetime, deleted integer, deleteddate datetime, qbstatus integer, ordertotal float, projectno varchar(20))",
            "create table dl.customerorderitems (customerorderitemid integer primary key autoincrement not null, customerorderid integer, imasterid integer, quantity float, missing integer)",
            "create table dl.customerorderstatus (customerorderstatusid integer primary key autoincrement not null, code varchar(10), description varchar(50), companyid integer, clientid integer)",
            "create table dl.cyclecount (ccid integer primary key autoincrement not null, datestarted datetime, datecompleted datetime, whid integer, userid integer, claimerid integer, inprogress integer, completed integer, completedby integer, completeddate datetime, accuracy float, adjustment integer)",
            "create table dl.cyclecountitem (ccitemid integer primary key autoincrement not null, whid integer, ccid integer, cclocid integer, imasterwhid integer, lotnumber varchar(25), expirydate datetime, amountexpected float, amountfound float, amountdamaged float, reason varchar(255), unexpected integer, inspectedby integer, datetime datetime, completed integer)",
            "create table dl.cyclecountlocations (cclocid integer primary key autoincrement not null, whid integer, invlocid integer, ccid integer, completed integer, completedby integer, completeddate datetime, locationaccuracy float)",
            "create table dl.cyclecountlocation (cclocid integer primary key autoincrement not null, whid integer, invlocid integer, ccid integer, completed integer, completedby integer, completeddate datetime, locationaccuracy float)",
            "create table dl.itemserial (itemserialid integer primary key autoincrement not null, customerorderitemid integer, serial varchar)",
            "create table dl.itemmovement (movementid integer primary key autoincrement not null, imasterid integer, receiptid integer, quantity float, userid integer, locationid integer, originallocationid integer, palletno varchar, lotnumber varchar, expirydate datetime, isputaway integer, deliveredquantity float, deliveryuom varchar(15), whid integer)",
            "create table dl.itemstockchanges (changeid integer primary key autoincrement not null, imasterid integer, uomid integer, warehouseid integer, locationid integer, mode varchar(50), quantity integer, timescanned datetime, userid integer)",
            "create table dl.pickeditem (pickeditemid integer primary key autoincrement not null, customerorderitemid integer, customerorderid integer, transferorderitemid integer, transferorderid integer, pickedquantity float, pickedfromlocationid integer, imasterid integer, lotnumber varchar, expirydate datetime, pickeddate datetime, ismissing integer, isoffline integer, pickedby integer)",
            "create table dl.receiveditem (receiveditemid integer primary key autoincrement not null, pohid integer, polid integer, invlocationid integer, deliveredquantity float, delivereduom varchar(15), purchasedprice float, datedelivered varchar, lotnumber varchar(25), expirydate varchar)",
            "create table dl.receivedserial (receivedserialid integer primary key autoincrement not null, polid integer, imasterid integer, serialno varchar(200), invlocationid integer)",
            "create table dl.receivednopoitem (receiveditemid integer primary key autoincrement not null, receiptid integer, imasterid integer, ponumber varchar(30), invlocationid integer, deliveredquantity float, delivereduom varchar(15), purchasedprice float, datedelivered varchar, lotnumber varchar(25), expirydate varchar)",
            "create table dl.receivednoposerial (receivedserialid integer primary key autoincrement not null, receiptid integer, receiveditemid integer, ponumber varchar(30), imasterid integer, serialno varchar(200), invlocationid integer)",
            "create table dl.receipt (receiptid integer primary key autoincrement not null, ponumber varchar(30), invlocationid integer, supplierid integer, warehouseid integer, datedelivered datetime)",
            "create table dl.syncitem (syncitemid integer primary key autoincrement not null, tablename varchar(20), recordid integer, operation varchar(1), userid integer)",
            "insert into dl.invitems (invitemid, whid, imasterid, receiptid, deliveredquantity, deliveryuom, datedelivered, expirydate, putaway, accepted, stockquantity, invlocationid, targetlocationid, " +
                "reserveitemid, reserved, locked, lockedbyuserid, lockedtimestamp, picked, pickedbyuserid, pickeddate, reclaimable, shipped, purchasedprice, lotnumber, limbo, temp, leaked, datelost, packageno, itemno, palletno) " +
                "select stockid, whid, imasterid, coalesce(receiptid, 0), quantity, coalesce(uom, ''), coalesce(datedelivered, '" + NoExpiry + "'), " +
                "case when expirydate = '' then '" + NoExpiry + "' else expirydate || ' 00:00:00' end, 1, 1, quantity, invlocationid, invlocationid, " +
                "0, 0, 0, 0, null, 0, 0, null, 0, 0, coalesce(purchasedprice, 0), lotnumber, 0, 0, 0, null, '', '', '' from main.stock where quantity > 0 order by stockid",
            "insert into dl.serials select serialid, imasterid, whid, invlocationid, putaway, limbo, damaged, serialno, clientid, reservefororderid, reservefortransferid, reservefororderid <> 0 or reservefortransferid <> 0 from main.serials where picked = 0",
            "insert into dl.poheader select h.pohid, h.pohaltid, h.whid, coalesce(h.pohrequiredby, '" + NoExpiry + "'), coalesce(h.pohshipmethod, ''), coalesce(h.pohterms, ''), h.pohpreparedby, " +
                "coalesce(h.pohprepareddate, '" + NoExpiry + "'), h.pohsupplierid, h.clientid, coalesce(h.pohcreateddate, '" + NoExpiry + "'), 0, coalesce(h.notes, ''), coalesce(s.suppliername, ''), 0 " +
                "from main.poheader h left join main.suppliers s on s.supplierid = h.pohsupplierid " +
                "where exists (select 1 from main.poline l where l.pohid = h.pohid and l.delivered < l.polqty)",
            "insert into dl.poline select l.polid, l.pohid, l.polvitemno, l.poldesc, l.poluom, l.polunitcost, l.polqty, l.polimasterid, l.delivered, 0, coalesce(il.ilname, ''), coalesce(l.locationid, 0), " +
                "m.userfield1, m.userfield2, m.userfield3, m.userfield4, m.userfield5 from main.poline l join dl.poheader h on h.pohid = l.pohid " +
                "left join main.invlocations il on il.ilid = l.locationid left join main.itemmaster m on m.imasterid = l.polimasterid",
        },
    };

    /// <summary>Builds one of the client's databases from the current state, gzips it and keeps it
    /// for GET /downloads/NAME. Returns (absolute URL, lowercase md5 of the gzip).</summary>
    (string url, string md5) BuildDownload(HttpContext c, string kind)
    {
        string path = Path.Combine(Path.GetTempPath(), "pelviria-" + kind + "-" + Guid.NewGuid().ToString("N") + ".sqlite");
        byte[] raw;
        lock (db.Lock)
        {
            db.X("attach database @p0 as dl", path);
            try
            {
                foreach (string sql in Schemas[kind])
                    db.X(sql);
            }
            finally
            {
                db.X("detach database dl");
            }
        }
        raw = File.ReadAllBytes(path);
        File.Delete(path);
        byte[] gz;
        using (var ms = new MemoryStream())
        {
            using (var z = new GZipStream(ms, CompressionLevel.Optimal, true))
                z.Write(raw, 0, raw.Length);
            gz = ms.ToArray();
        }
        string name;
        lock (files)
        {
            name = kind + "-" + (++fileCounter) + ".gz";
            files[name] = gz;
            fileOrder.Add(name);
            while (fileOrder.Count > 60)
            {
                files.Remove(fileOrder[0]);
                fileOrder.RemoveAt(0);
            }
        }
        string url = c.Request.Scheme + "://" + c.Request.Host.Value + "/downloads/" + name;
        return (url, Convert.ToHexStringLower(MD5.HashData(gz)));
    }

    // ------------------------------------------------------------------ sessions and SSO

    Row SessionUser(string sessionId)
    {
        if (string.IsNullOrEmpty(sessionId)) return null;
        lock (db.Lock)
            return db.One("select u.* from sessions s join users u on u.userid = s.userid where s.sessionid = @p0", sessionId);
    }

    string NewSession(int userid, string kind)
    {
        string id = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(16));
        db.X("insert into sessions (sessionid, userid, kind, createddate) values (@p0, @p1, @p2, @p3)", id, userid, kind, Now());
        return id;
    }

    List<Row> UserRoles(int userid) =>
        db.Q("select r.* from userrole ur join roles r on r.roleid = ur.roleid where ur.userid = @p0 order by r.roleid", userid);

    /// <summary>The SSO twin of the SOAP downloads, for the session in the Auth0Session header.</summary>
    async Task UserDbs(HttpContext c)
    {
        await ReadBody(c);
        string sid = c.Request.Headers["Auth0Session"].ToString();
        if (string.IsNullOrEmpty(sid)) sid = c.Request.Query["sessionId"].ToString();
        if (SessionUser(sid) == null)
        {
            await Unauthorized().ExecuteAsync(c);
            return;
        }
        var result = new Dictionary<string, object>();
        foreach (var (key, kind) in new[] { ("coredata", "zen_core"), ("referencedata", "zen_reference"), ("invdata", "zen_inventory") })
        {
            var (url, md5) = BuildDownload(c, kind);
            result[key] = new Dictionary<string, object> { ["status"] = "success", ["error"] = "", ["database"] = url, ["databaseMD5"] = md5, ["changesonly"] = false };
        }
        await Json(result).ExecuteAsync(c);
    }

    IResult SsoStatus(HttpContext c)
    {
        var row = db.One("select * from ssoconfig where subdomain = @p0 and enabled = 1", c.Request.Query["subdomain"].ToString());
        if (row == null)
            return Json(new Dictionary<string, object> { ["body"] = null });
        return Json(new Dictionary<string, object>
        {
            ["body"] = new Dictionary<string, object> { ["domain"] = row.S("domain"), ["clientid"] = row.S("clientid"), ["organizationid"] = row.S("organizationid") }
        });
    }

    /// <summary>Accepts the sign-in stand-in's unsigned token (base64url header.payload.) when SSO is
    /// on for the subdomain, the audience is its client id, the nonce matches and "sub" is a user.</summary>
    IResult SsoMobile(HttpContext c)
    {
        IResult Fail(string why) =>
            Json(new Dictionary<string, object> { ["error"] = why, ["status"] = "failure", ["session"] = null }, 401);

        var cfg = db.One("select * from ssoconfig where subdomain = @p0 and enabled = 1", c.Request.Query["subdomain"].ToString());
        if (cfg == null)
            return Fail("Single sign-on is not enabled for this subdomain");
        string token = c.Request.Query["idToken"].ToString();
        string nonce = c.Request.Query["nonce"].ToString();
        JsonElement payload;
        try
        {
            string part = token.Split('.')[1].Replace('-', '+').Replace('_', '/');
            part = part.PadRight(part.Length + (4 - part.Length % 4) % 4, '=');
            payload = JsonDocument.Parse(Convert.FromBase64String(part)).RootElement;
        }
        catch (Exception ex) when (ex is FormatException || ex is JsonException || ex is IndexOutOfRangeException)
        {
            return Fail("Invalid identity token");
        }
        if (S(P(payload, "nonce")) != nonce || string.IsNullOrEmpty(nonce))
            return Fail("Nonce mismatch");
        var aud = P(payload, "aud");
        if (aud != null)
        {
            var auds = aud.Value.ValueKind == JsonValueKind.Array ? A(aud).Select(x => S(x)).ToList() : new List<string> { S(aud) };
            if (!auds.Contains(cfg.S("clientid")))
                return Fail("Token audience mismatch");
        }
        var user = db.One("select * from users where userloginname = @p0", S(P(payload, "sub")) ?? "");
        if (user == null)
            return Fail("Unknown user");
        string sid = NewSession(user.I("userid"), "sso");
        return Json(new Dictionary<string, object>
        {
            ["error"] = "",
            ["status"] = "success",
            ["session"] = new Dictionary<string, object>
            {
                ["id"] = sid,
                ["user"] = new Dictionary<string, object>
                {
                    ["userid"] = user.I("userid").ToString(CultureInfo.InvariantCulture),
                    ["username"] = user.S("userloginname"),
                    ["whid"] = user.I("whid").ToString(CultureInfo.InvariantCulture),
                    ["customerid"] = CompanyId().ToString(CultureInfo.InvariantCulture),
                    ["roles"] = UserRoles(user.I("userid")).Select(r => new Dictionary<string, object>
                    {
                        ["roleid"] = r.I("roleid"), ["rolecode"] = r.S("rolecode"), ["rolename"] = r.S("rolename")
                    }).ToList()
                }
            }
        });
    }

    // ------------------------------------------------------------------ SOAP

    static XElement Child(XElement e, string local) => e?.Elements().FirstOrDefault(x => x.Name.LocalName == local);

    async Task Soap(HttpContext c)
    {
        string text = await ReadBody(c);
        XElement req = null;
        bool wrapped = false;
        try
        {
            var first = XDocument.Parse(text).Descendants().FirstOrDefault(e => e.Name.LocalName == "Body")?.Elements().FirstOrDefault();
            if (first != null && !first.Name.LocalName.EndsWith("Request"))
            {
                var inner = first.Elements().FirstOrDefault(e => e.Name.LocalName.EndsWith("Request"));
                if (inner != null) { req = inner; wrapped = true; }
                else req = first;
            }
            else req = first;
        }
        catch (System.Xml.XmlException) { }

        c.Response.ContentType = "text/xml; charset=utf-8";
        XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
        if (req == null)
        {
            c.Response.StatusCode = 500;
            var fault = new XElement(soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", soap.NamespaceName),
                new XElement(soap + "Body", new XElement(soap + "Fault", new XElement("faultcode", "soap:Client"), new XElement("faultstring", "The request is not a SOAP envelope"))));
            await c.Response.WriteAsync("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + fault.ToString(SaveOptions.DisableFormatting));
            return;
        }
        string op = req.Name.LocalName;
        if (op.EndsWith("Request")) op = op.Substring(0, op.Length - "Request".Length);

        List<XElement> children = SoapOperation(c, op, req);

        XNamespace ns = SoapNs;
        var response = new XElement(ns + (op + "Response"), new XAttribute(XNamespace.Xmlns + "ns1", SoapNs), children);
        if (wrapped)
            response = new XElement(ns + (op + "Response"), new XAttribute(XNamespace.Xmlns + "ns1", SoapNs), new XElement(ns + (op + "Response"), children));
        var envelope = new XElement(soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", soap.NamespaceName), new XElement(soap + "Body", response));
        await c.Response.WriteAsync("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + envelope.ToString(SaveOptions.DisableFormatting));
    }

    static List<XElement> Status(bool ok, string error) =>
        new List<XElement> { new XElement("status", ok ? "Success" : "Failure"), new XElement("error", error ?? "") };

    List<XElement> SoapOperation(HttpContext c, string op, XElement req)
    {
        if (op == "GetSession")
        {
            string username = Child(req, "username")?.Value ?? "";
            string password = Child(req, "password")?.Value ?? "";
            string hash = Convert.ToHexStringLower(SHA1.HashData(Encoding.UTF8.GetBytes(password)));
            lock (db.Lock)
            {
                var user = db.One("select * from users where userloginname = @p0", username);
                if (user == null || !string.Equals(user.S("userpassword"), hash, StringComparison.OrdinalIgnoreCase))
                    return Status(false, "Invalid username or password");
                string sid = NewSession(user.I("userid"), "soap");
                var userEl = new XElement("user",
                    new XAttribute("userid", user.I("userid")), new XAttribute("username", user.S("userloginname")), new XAttribute("password", ""),
                    new XAttribute("whid", user.I("whid")), new XAttribute("customerid", CompanyId()),
                    UserRoles(user.I("userid")).Select(r => new XElement("roles",
                        new XAttribute("roleid", r.I("roleid")), new XAttribute("rolename", r.S("rolename")), new XAttribute("rolecode", r.S("rolecode")))));
                var list = Status(true, "");
                list.Add(new XElement("session", new XElement("id", sid), userEl));
                return list;
            }
        }

        string sessionId = Child(Child(req, "session"), "id")?.Value?.Trim();
        var sessionUser = SessionUser(sessionId);
        if (sessionUser == null)
            return Status(false, "Invalid or expired session");

        switch (op)
        {
            case "DownloadCoreData":
            case "DownloadReferenceData":
            case "DownloadInventoryData":
            {
                string kind = op == "DownloadCoreData" ? "zen_core" : op == "DownloadReferenceData" ? "zen_reference" : "zen_inventory";
                var (url, md5) = BuildDownload(c, kind);
                var list = Status(true, "");
                list.Add(new XElement("database", url));
                list.Add(new XElement("databaseMD5", md5));
                return list;
            }
            case "ProcessInventoryData":
            {
                var tables = ReadUpload(Child(req, "database")?.Value, Child(req, "md5")?.Value, out string error);
                if (tables == null)
                    return Status(false, error);
                lock (db.Lock)
                {
                    var r = InTransaction(() => { ApplyTables(tables, sessionUser); return Results.Ok(); });
                    return r is IStatusCodeHttpResult sc && sc.StatusCode == 500 ? Status(false, "The upload could not be applied") : Status(true, "");
                }
            }
            default:
                return Status(false, "Unknown operation " + op);
        }
    }
}
