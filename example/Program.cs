// A short example of the library in use: AddAliyun with its options from appsettings.json, log
// entries sent through ILoggingBuilder.AddAliyun, then a handful of services used once each.
using System.Text;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using QuasaRio.Aliyun;
using QuasaRio.Aliyun.Logs;
using QuasaRio.Aliyun.MNS;
using QuasaRio.Aliyun.Redis;
using QuasaRio.Aliyun.STS;
using QuasaRio.Aliyun.Storage;

// Setting ContentRootPath to the binary's folder lets appsettings.json load from beside the
// executable, whatever the working directory is.
var builder = Host.CreateApplicationBuilder(new HostApplicationBuilderSettings { Args = args, ContentRootPath = AppContext.BaseDirectory });
builder.Services.AddAliyun(o => builder.Configuration.GetSection("Aliyun").Bind(o));
// The same Logs section is bound for the ILogs reader and passed to the logging provider below, so
// both take their settings from one place.
builder.Services.AddAliyunLogs(o => builder.Configuration.GetSection("Logs").Bind(o));
builder.Logging.AddAliyun(builder.Configuration.GetSection("Logs"));
using var host = builder.Build();
var services = host.Services;

var storage = services.GetRequiredService<IObjectStorage>();
Console.WriteLine("Uploaded: " + await storage.PutObject("example/hello.txt", Encoding.UTF8.GetBytes("hello")));
// The prefix example/ covers the key uploaded just above, so a successful upload appears among
// these keys.
Console.WriteLine("Listed: " + string.Join(", ", (await storage.GetList("example/")).ObjectSummaries.Select(s => s.Key)));

var redis = services.GetRequiredService<IRedis>();
// With a one-minute expiry, the greeting is gone if it is read more than a minute later.
await redis.SetString("example:greeting", "hello from Redis", TimeSpan.FromMinutes(1));
Console.WriteLine("Redis: " + await redis.GetString("example:greeting"));

var mns = services.GetRequiredService<IMNSMQ>();
await mns.CreateQueue("example");
await mns.SendMessag("example", "hello from MNS");
// This overload deletes the message once received, because its delete flag defaults to true.
Console.WriteLine("MNS: " + (await mns.ReceiveMessage("example")).Message.Body);

// Requests credentials valid for 900 seconds and reads the Credentials node of the raw JSON.
var credentials = services.GetRequiredService<IClientCertificate>().GetAcsCertificate("example-session", 900)["Credentials"];
Console.WriteLine($"STS: {credentials["AccessKeyId"]} until {credentials["Expiration"]}");

services.GetRequiredService<ILoggerFactory>().CreateLogger("Example").LogInformation("example run at {Time}", DateTime.Now);
// The window spans one minute either side of now, and reverse with offset 0 and one line picks the
// newest match. Single throws unless the entry logged above is already searchable.
var entry = (await services.GetRequiredService<ILogs>().GetLogs(DateTimeOffset.Now.AddMinutes(-1), DateTimeOffset.Now.AddMinutes(1), "example run", true, 0, 1)).Single();
Console.WriteLine($"Log: [{entry["level"]}] {entry["module"]}: {entry["content"]}");
