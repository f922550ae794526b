// Local stand-in server for the market HTTP APIs that the library calls: logistics, real-name and
// mobile three-factor checks, face and ID card comparison, liveness checks, traffic violations and
// ID card OCR. Those services can't be reached from here, so each answer is computed from the
// request and the people, couriers, parcels and vehicles in data.json beside it.
// Start: dotnet MarketApi.dll --urls http://127.0.0.1:PORT --AppCode CODE
using System.Collections.Concurrent;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(args);
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
builder.Services.AddHttpClient();
var app = builder.Build();

string appCode = app.Configuration["AppCode"];
var data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")));
JsonArray Table(string name) => data[name].AsArray();
string Text(JsonNode node, string field) => node?[field]?.GetValue<string>();
JsonNode Person(string idNumber) => Table("people").FirstOrDefault(p => Text(p, "idNumber") == idNumber);
bool Named(JsonNode person, string name) => person != null && Text(person, "name") == name;
// Liveness orders: order number to whether its page was opened.
var livenessOrders = new ConcurrentDictionary<string, bool>();

// The API gateway refuses a request whose Authorization is not "APPCODE <code>".
app.Use(async (context, next) =>
{
    if (!context.Request.Path.StartsWithSegments("/liveness") && context.Request.Headers.Authorization != "APPCODE " + appCode)
    {
        context.Response.StatusCode = 403;
        context.Response.Headers["X-Ca-Error-Message"] = "Invalid AppCode";
        return;
    }
    await next();
});

app.MapGet("/showapi_expressList", (string expName, int maxSize, int page) =>
{
    var couriers = Table("couriers").Where(c => string.IsNullOrEmpty(expName) || Text(c, "expName").Contains(expName)).ToList();
    return new
    {
        showapi_res_code = 0,
        showapi_res_error = "",
        showapi_res_body = new { ret_code = 0, allNum = couriers.Count, maxSize, page, expressList = couriers.Skip((page - 1) * maxSize).Take(maxSize) },
    };
});

app.MapGet("/showapi_expInfo", (string com, string nu) =>
{
    var parcel = Table("parcels").FirstOrDefault(p => Text(p, "com") == com && Text(p, "nu") == nu);
    if (parcel == null)
    {
        return Results.Json(new { showapi_res_code = -1, showapi_res_error = $"快递单号{nu}不存在", showapi_res_body = new { } });
    }
    var courier = Table("couriers").FirstOrDefault(c => Text(c, "simpleName") == com);
    var events = parcel["events"].AsArray().Reverse().ToList();
    return Results.Json(new
    {
        showapi_res_code = 0,
        showapi_res_error = "",
        showapi_res_body = new
        {
            ret_code = 0, flag = true, msg = "查询成功", status = parcel["status"].GetValue<int>(), mailNo = nu,
            expSpellName = com, expTextName = Text(courier, "expName"), tel = Text(courier, "phone"), logo = Text(courier, "imgUrl"),
            update = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), updateStr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
            dataSize = events.Count, data = events, queryTimes = 1, fee_num = 1, upgrade_info = "", possibleExpList = Array.Empty<string>(),
        },
    });
});

// Real-name check v1: form idNo and name.
app.MapPost("/realname/v1", (HttpRequest request) =>
{
    var form = request.Form;
    var person = Person(form["idNo"]);
    if (!Named(person, form["name"]))
    {
        return Results.Json(new { respCode = "0008", respMessage = "身份证号与姓名不一致", idNo = form["idNo"].ToString(), name = form["name"].ToString() });
    }
    string birthday = Text(person, "birthday");
    var born = DateTime.ParseExact(birthday, "yyyyMMdd", null);
    int age = DateTime.Today.Year - born.Year - (DateTime.Today < born.AddYears(DateTime.Today.Year - born.Year) ? 1 : 0);
    return Results.Json(new
    {
        respCode = "0000", respMessage = "身份证信息匹配", idNo = Text(person, "idNumber"), name = Text(person, "name"),
        province = Text(person, "province"), city = Text(person, "city"), county = Text(person, "county"),
        birthday, sex = Text(person, "sex"), age = age.ToString(),
    });
});

// Real-name check v2: form cardNo and realName.
app.MapPost("/realname/v2", (HttpRequest request) =>
{
    var form = request.Form;
    var person = Person(form["cardNo"]);
    bool isok = Named(person, form["realName"]);
    return Results.Json(new
    {
        error_code = 0,
        reason = isok ? "成功" : "身份证号与姓名不一致",
        result = new
        {
            realname = form["realName"].ToString(), idcard = form["cardNo"].ToString(), isok,
            IdCardInfor = new { province = Text(person, "province"), city = Text(person, "city"), district = Text(person, "county"), sex = Text(person, "sex"), birthday = Text(person, "birthday") },
        },
    });
});

bool ThreeFactors(string mobile, string name, string idcard)
{
    var person = Person(idcard);
    return Named(person, name) && Text(person, "mobile") == mobile;
}

// Mobile three-factor check v1: query mobile, name and idcard; result "0" when they belong together.
app.MapGet("/mobile3/v1", (string mobile, string name, string idcard) =>
{
    bool match = ThreeFactors(mobile, name, idcard);
    return new { success = true, code = 200, msg = "成功", data = new { result = match ? "0" : "1", desc = match ? "一致" : "不一致" } };
});

// Mobile three-factor check v2: form idcard, name and mobile; result 0 when they belong together.
app.MapPost("/mobile3/v2", (HttpRequest request) =>
{
    var form = request.Form;
    bool match = ThreeFactors(form["mobile"], form["name"], form["idcard"]);
    return new { code = 200, msg = "成功", success = true, data = new { result = match ? 0 : 1, desc = match ? "一致" : "不一致", orderNo = Guid.NewGuid().ToString("N") } };
});

// Face and ID card comparison: incorrect 100 when name and number match, score 1 when the image is the person's face.
app.MapPost("/face-idcard/compare", (HttpRequest request) =>
{
    var form = request.Form;
    var person = Person(form["idcard"]);
    if (!Named(person, form["name"]))
    {
        return Results.Json(new { code = 200, msg = "成功", data = new { incorrect = 101, score = 0, msg = "身份证号与姓名不一致" } });
    }
    // The photo counts as the person's face only when the image field equals the stored face text
    // exactly, so the score is 1 or 0, whereas a real comparison rates how alike two faces look.
    bool same = form["image"] == Text(person, "face");
    return Results.Json(new { code = 200, msg = "成功", data = new { incorrect = 100, score = same ? 1 : 0, msg = same ? "人像一致" : "人像不一致" } });
});

app.MapPost("/api-mall/api/face_id_card_yi_suo/check", (HttpRequest request) =>
{
    var form = request.Form;
    var person = Person(form["idcard"]);
    bool named = Named(person, form["name"]);
    // As above, the face matches only on exact text equality with the stored face, giving a score
    // of 100 or 0.
    bool same = named && form["image"] == Text(person, "face");
    int resultCode = same ? 1001 : named ? 1002 : 1003;
    string msg = same ? "验证成功" : named ? "人像与身份证不一致" : "身份证号与姓名不一致";
    return new
    {
        success = true, code = 200, msg = "成功",
        data = new
        {
            resultCode, msg, score = same ? 100 : 0, orderNo = Guid.NewGuid().ToString("N"), birthday = Text(person, "birthday"),
            address = named ? Text(person, "province") + Text(person, "city") + Text(person, "county") : null, sex = Text(person, "sex"),
        },
    };
});

app.MapPost("/api/liveness/h5/token", (HttpRequest request) =>
{
    string orderNo = Guid.NewGuid().ToString("N");
    livenessOrders[orderNo] = false;
    return new { success = true, code = 200, msg = "成功", data = new { orderNo, url = $"{request.Scheme}://{request.Host}/liveness/{orderNo}" } };
});

// The liveness page: opening it passes the order's check.
app.MapGet("/liveness/{orderNo}", (string orderNo) =>
{
    if (!livenessOrders.ContainsKey(orderNo)) return Results.NotFound();
    livenessOrders[orderNo] = true;
    return Results.Content("<html><body>活体检测通过</body></html>", "text/html; charset=utf-8");
});

app.MapPost("/api/liveness/h5/result", (HttpRequest request) =>
{
    string orderNo = request.Form["orderNo"];
    if (orderNo == null || !livenessOrders.TryGetValue(orderNo, out bool passed))
    {
        return Results.Json(new { success = false, code = 400, msg = "订单不存在" });
    }
    return Results.Json(new
    {
        success = true, code = 200, msg = "成功",
        data = new
        {
            result = passed ? 1 : 2, faceImageUrl = passed ? $"{request.Scheme}://{request.Host}/liveness/{orderNo}/face.jpg" : null,
            orderNo, desc = passed ? "活体检测通过" : "活体检测未完成", requestTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
        },
    });
});

app.MapGet("/illegal/query", (string engineno, string frameno, string lsnum, string lsprefix) =>
{
    var vehicle = Table("vehicles").FirstOrDefault(v => Text(v, "lsprefix") == lsprefix && Text(v, "lsnum") == lsnum
        && Text(v, "engineno") == engineno && Text(v, "frameno") == frameno);
    if (vehicle == null)
    {
        return Results.Json(new { status = 201, msg = "车辆信息不匹配" });
    }
    var violations = vehicle["violations"].AsArray();
    return Results.Json(new
    {
        status = 0,
        msg = "ok",
        result = new
        {
            lsprefix, lsnum, carorg = Text(vehicle, "carorg"), count = violations.Count,
            totalprice = violations.Sum(v => int.Parse(Text(v, "price"))).ToString(),
            totalscore = violations.Sum(v => int.Parse(Text(v, "score"))).ToString(),
            list = violations,
        },
    });
});

// ID card OCR: reads the image (base64, or a URL it downloads) as UTF-8 lines "field: value".
app.MapPost("/rest/160601/ocr/ocr_idcard.json", async (JsonObject body, IHttpClientFactory httpClientFactory) =>
{
    string image = body["image"]?.GetValue<string>() ?? "";
    string side = body["configure"]?["side"]?.GetValue<string>();
    string text = "";
    try
    {
        text = image.StartsWith("http://") || image.StartsWith("https://")
            ? await httpClientFactory.CreateClient().GetStringAsync(image)
            : Encoding.UTF8.GetString(Convert.FromBase64String(image));
    }
    catch (Exception)
    {
    }
    if (text.Trim().Length == 0)
    {
        return Results.Json(new { success = false, error_msg = "image is empty or unreadable" }, statusCode: 400);
    }
    var lines = text.Split('\n').Select(l => l.Split(':', 2)).Where(p => p.Length == 2).ToDictionary(p => p[0].Trim(), p => p[1].Trim());
    string[] fields = side == "back" ? new[] { "issue", "start_date", "end_date" } : new[] { "name", "num", "sex", "nationality", "address", "birth" };
    var result = new JsonObject { ["success"] = true, ["config_str"] = body["configure"]?.ToJsonString(), ["request_id"] = Guid.NewGuid().ToString() };
    foreach (string field in fields)
    {
        result[field] = lines.GetValueOrDefault(field, "");
    }
    return Results.Json(result);
});

app.Run();
