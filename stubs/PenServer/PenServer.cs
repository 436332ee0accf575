// Stand-in for the scanning pen and the two services in front of it, on 127.0.0.1, so that 004's
// own clients can run here:
//   - the Wi-Fi relay (WpsWifiClient): wss://127.0.0.1:PORT/ , JSON {cmd, sessionId, body};
//   - the WPS Go message hub (WpsGoClient): wss://127.0.0.1:PORT/ExchangeHub , PascalCase JSON;
//   - the pen's own TCP port that `adb forward` reaches (UsbTcpClientManager): 127.0.0.1:ADB_PORT,
//     the relay's packets with the body wrapped as {"content": "<json>"}.
// One pen stands behind all three and answers from its own state (model, firmware, serial,
// battery, scan language, hand). Lines on standard input tell it what to do:
//   scan TEXT | button N | battery N (the level it reports from then on; falling to LowBattery it
//   warns over the relay and the USB link) | unplug (the pen goes away: its USB link and port
//   close, the relay unbinds, the hub reports DEVICE_DISCONNECTED) | plug (the hub reports
//   DEVICE_CONNECTED)
// Usage: PenServer [--port 8443] [--adb-port 10071]; it prints "ready" once listening.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace PenServer;

/// <summary>The pen's state. The serial is the region prefix 36636 and the 10-digit pen id.</summary>
class Pen
{
    public string Serial = "366361234567890";
    public string PenId => Serial.Substring(5);
    public string Model = "MSE100";
    public string Firmware = "2.1.80";
    public string AppVersion = "1.0.5";
    public const int LowBattery = 20;
    public int Battery = 80;
    public int ScanLang = 3;
    public bool RightHand = true;
    public volatile bool Present = true;

    /// <summary>Raised for a scan (text) or a button press (id).</summary>
    public event Action<string>? Scanned;
    public event Action<int>? ButtonPressed;
    public event Action? Unplugged;
    public event Action? Plugged;
    public event Action? BatteryLow;

    public void Scan(string text) => Scanned?.Invoke(text);
    public void PressButton(int id) => ButtonPressed?.Invoke(id);

    public void SetBattery(int level)
    {
        bool falls = Battery > LowBattery && level <= LowBattery;
        Battery = level;
        if (falls)
            BatteryLow?.Invoke();
    }

    public void Plug()
    {
        Present = true;
        Plugged?.Invoke();
    }

    public void Unplug()
    {
        Present = false;
        Unplugged?.Invoke();
    }
}

static class Program
{
    static readonly Pen ThePen = new Pen();

    public static async Task Main(string[] args)
    {
        int port = Option(args, "--port", 8443);
        int adbPort = Option(args, "--adb-port", 10071);

        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port, l => l.UseHttps(SelfSignedCertificate())));
        var app = builder.Build();
        app.UseWebSockets();
        app.Map("/ExchangeHub", async ctx => await Accept(ctx, ws => new HubSession(ws, ThePen).Run()));
        app.Map("/", async ctx => await Accept(ctx, ws => new RelaySession(ws, ThePen).Run()));
        await app.StartAsync();

        var adb = new TcpListener(IPAddress.Loopback, adbPort);
        adb.Start();
        _ = Task.Run(() => AcceptUsb(adb));

        Console.WriteLine("ready");
        string? line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] parts = line.Split(' ', 2);
            string arg = parts.Length > 1 ? parts[1] : "";
            switch (parts[0])
            {
                case "scan": ThePen.Scan(arg); break;
                case "button":
                    if (int.TryParse(arg, out int id))
                        ThePen.PressButton(id);
                    break;
                case "battery":
                    if (int.TryParse(arg, out int level))
                        ThePen.SetBattery(level);
                    break;
                case "unplug":
                    if (ThePen.Present)
                    {
                        // An unplugged pen's port takes no connection, which the adb stand-in checks.
                        adb.Stop();
                        ThePen.Unplug();
                    }
                    break;
                case "plug":
                    if (!ThePen.Present)
                    {
                        adb.Start();
                        _ = Task.Run(() => AcceptUsb(adb));
                        ThePen.Plug();
                    }
                    break;
            }
        }
        adb.Stop();
        await app.StopAsync();
    }

    static int Option(string[] args, string name, int value)
    {
        int i = Array.IndexOf(args, name);
        return i >= 0 && i + 1 < args.Length ? int.Parse(args[i + 1]) : value;
    }

    /// <summary>The clients require TLS and accept any certificate, so a fresh one does.</summary>
    static X509Certificate2 SelfSignedCertificate()
    {
        using var rsa = RSA.Create(2048);
        var request = new CertificateRequest("CN=127.0.0.1", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        using var cert = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
        return X509CertificateLoader.LoadPkcs12(cert.Export(X509ContentType.Pfx), null);
    }

    static async Task Accept(HttpContext ctx, Func<WebSocket, Task> session)
    {
        if (!ctx.WebSockets.IsWebSocketRequest)
        {
            ctx.Response.StatusCode = 400;
            return;
        }
        await session(await ctx.WebSockets.AcceptWebSocketAsync());
    }

    static async Task AcceptUsb(TcpListener listener)
    {
        while (true)
        {
            TcpClient client;
            try { client = await listener.AcceptTcpClientAsync(); }
            catch (Exception) { return; }
            _ = Task.Run(() => new UsbSession(client, ThePen).Run());
        }
    }
}

/// <summary>What the pen answers to a relay message, shared by the relay and the USB link.</summary>
static class PenReplies
{
    /// <summary>The reply's text for msgType, changing the pen's state where the message sets it.</summary>
    public static JsonNode? Answer(Pen pen, int msgType, JsonNode? text)
    {
        switch (msgType)
        {
            case 102:
                return new JsonObject { ["devModel"] = pen.Model, ["firmwareVer"] = pen.Firmware, ["appVer"] = pen.AppVersion, ["devId"] = pen.Serial };
            case 103:
                return new JsonObject { ["electric"] = pen.Battery };
            case 104:
                // Sent as the text "{ scanLang: 3 }", which is not strict JSON.
                pen.ScanLang = int.Parse(Regex.Match(text?.ToString() ?? "", @"scanLang:\s*(\d+)").Groups[1].Value);
                return new JsonObject { ["scanLang"] = pen.ScanLang };
            case 105:
                pen.RightHand = text?["direction"]?.GetValue<bool>() ?? pen.RightHand;
                return new JsonObject { ["direction"] = pen.RightHand };
            case 106:
            case 107:
                return new JsonObject { ["timeType"] = text?["timeType"]?.GetValue<int>() ?? 0 };
            case 108:
                return new JsonObject { ["uiLang"] = int.Parse(Regex.Match(text?.ToString() ?? "", @"uiLang:\s*(\d+)").Groups[1].Value) };
            default:
                return null;
        }
    }

    public static string Message(Pen pen, int msgType, JsonNode? text, int sessionId)
    {
        var content = new JsonObject { ["msgType"] = msgType, ["uid"] = pen.Serial, ["penid"] = pen.Serial, ["text"] = text };
        return Frame(31, sessionId, content);
    }

    /// <summary>{cmd, sessionId, body: {content: "<json>"}}: content is always a string.</summary>
    public static string Frame(int cmd, int sessionId, JsonObject content)
    {
        return new JsonObject { ["cmd"] = cmd, ["sessionId"] = sessionId, ["body"] = new JsonObject { ["content"] = content.ToJsonString() } }.ToJsonString();
    }
}

abstract class WebSocketSession
{
    readonly WebSocket socket;
    readonly SemaphoreSlim sendLock = new SemaphoreSlim(1, 1);
    protected readonly Pen Pen;

    protected WebSocketSession(WebSocket socket, Pen pen)
    {
        this.socket = socket;
        Pen = pen;
    }

    public async Task Run()
    {
        Pen.Scanned += OnScan;
        Pen.ButtonPressed += OnButton;
        Pen.Unplugged += OnUnplug;
        Pen.Plugged += OnPlug;
        Pen.BatteryLow += OnBatteryLow;
        try
        {
            var buffer = new byte[8192];
            var message = new MemoryStream();
            while (socket.State == WebSocketState.Open)
            {
                WebSocketReceiveResult result = await socket.ReceiveAsync(buffer, CancellationToken.None);
                if (result.MessageType == WebSocketMessageType.Close)
                    break;
                message.Write(buffer, 0, result.Count);
                if (!result.EndOfMessage)
                    continue;
                string text = Encoding.UTF8.GetString(message.ToArray());
                message.SetLength(0);
                await Handle(JsonNode.Parse(text)!);
            }
            if (socket.State == WebSocketState.CloseReceived)
                await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
        }
        catch (WebSocketException)
        {
        }
        finally
        {
            Pen.Scanned -= OnScan;
            Pen.ButtonPressed -= OnButton;
            Pen.Unplugged -= OnUnplug;
            Pen.Plugged -= OnPlug;
            Pen.BatteryLow -= OnBatteryLow;
        }
    }

    protected abstract Task Handle(JsonNode request);
    protected abstract void OnScan(string text);
    protected abstract void OnButton(int id);
    protected virtual void OnUnplug() { }
    protected virtual void OnPlug() { }
    protected virtual void OnBatteryLow() { }

    protected async Task Send(string json)
    {
        await sendLock.WaitAsync();
        try
        {
            await socket.SendAsync(Encoding.UTF8.GetBytes(json), WebSocketMessageType.Text, true, CancellationToken.None);
        }
        finally
        {
            sendLock.Release();
        }
    }
}

/// <summary>The Wi-Fi relay: register, bind to the pen by its serial, then pass messages to it.</summary>
class RelaySession : WebSocketSession
{
    string? boundPen;

    public RelaySession(WebSocket socket, Pen pen) : base(socket, pen) { }

    protected override async Task Handle(JsonNode request)
    {
        int cmd = request["cmd"]!.GetValue<int>();
        int sessionId = request["sessionId"]?.GetValue<int>() ?? 0;
        JsonNode? body = request["body"];
        switch (cmd)
        {
            case 1:
                await Send(new JsonObject { ["cmd"] = 1, ["sessionId"] = sessionId }.ToJsonString());
                break;
            case 30:
                await Send(PenReplies.Frame(30, sessionId, new JsonObject { ["code"] = 8000, ["data"] = "" }));
                break;
            case 32:
                {
                    string penid = body?["penid"]?.ToString() ?? "";
                    bool found = Pen.Present && penid == Pen.Serial;
                    boundPen = found ? penid : null;
                    await Send(PenReplies.Frame(32, sessionId, new JsonObject
                    {
                        ["uid"] = body?["uid"]?.ToString(), ["penid"] = penid, ["code"] = found ? 8000 : 9002, ["data"] = found ? "" : "{}"
                    }));
                }
                break;
            case 31:
                {
                    if (boundPen == null || !Pen.Present || body?["toUid"]?.ToString() != boundPen)
                    {
                        // A refusal carries no data.
                        await Send(PenReplies.Frame(31, sessionId, new JsonObject { ["code"] = 9002 }));
                        break;
                    }
                    await Send(PenReplies.Frame(31, sessionId, new JsonObject { ["code"] = 8000, ["data"] = "{}" }));
                    int msgType = body!["msgType"]!.GetValue<int>();
                    await Send(PenReplies.Message(Pen, msgType, PenReplies.Answer(Pen, msgType, body["text"]), sessionId));
                }
                break;
            case 34:
                boundPen = null;
                await Send(PenReplies.Frame(34, sessionId, new JsonObject { ["code"] = 8000 }));
                break;
        }
    }

    protected override void OnScan(string text)
    {
        if (boundPen != null)
            _ = Send(PenReplies.Message(Pen, 100, new JsonObject { ["scanBody"] = text }, 0));
    }

    protected override void OnButton(int id)
    {
        // The relay carries only the home key.
        if (boundPen != null)
            _ = Send(PenReplies.Message(Pen, 101, new JsonObject(), 0));
    }

    /// <summary>The pen is gone: the relay unbinds it.</summary>
    protected override void OnUnplug()
    {
        string? penid = boundPen;
        boundPen = null;
        if (penid != null)
            _ = Send(PenReplies.Frame(34, 0, new JsonObject { ["penid"] = penid, ["code"] = 9002 }));
    }

    /// <summary>The low battery warning is SetUiLanguage's type with no text.</summary>
    protected override void OnBatteryLow()
    {
        if (boundPen != null)
            _ = Send(PenReplies.Message(Pen, 108, null, 0));
    }
}

/// <summary>The WPS Go hub: connect, pair with the pen by its 10-digit id, then pass requests to it.</summary>
class HubSession : WebSocketSession
{
    readonly string connectionId = Guid.NewGuid().ToString("N");
    bool paired;

    public HubSession(WebSocket socket, Pen pen) : base(socket, pen) { }

    protected override async Task Handle(JsonNode request)
    {
        string command = request["Command"]!.ToString();
        if (command == "CONNECT")
        {
            await Send(new JsonObject { ["Command"] = "CONNECT_RETURN", ["Data"] = connectionId }.ToJsonString());
            return;
        }
        if (command != "SENDDATA")
            return;

        string req = request["Data"]!["Request"]!.ToString();
        string id = request["Data"]!["DeviceConnect"]!["Id"]!.ToString();
        bool reachable = Pen.Present && id == Pen.PenId;
        switch (req)
        {
            case "APP_PAIR":
            case "APP_FIND":
                paired = reachable;
                await Return(req, id, reachable ? "OK" : "DEVICE_NOT_FOUND");
                break;
            case "APP_UNPAIR":
                paired = false;
                await Return(req, id, "OK");
                break;
            case "APP_LONG_POOLING":
                await Return(req, id, paired && reachable ? "OK" : "DEVICE_NOT_CONNECTED");
                break;
            case "APP_SEND_TO_DEVICE":
                if (!paired || !reachable)
                {
                    await Return(req, id, "DEVICE_NOT_CONNECTED");
                    break;
                }
                await Return(req, id, "OK");
                JsonNode toPen = JsonNode.Parse(request["Data"]!["DeviceConnect"]!["Data"]!.ToString())!;
                int type = toPen["Type"]!.GetValue<int>();
                JsonNode? value = Answer(type, toPen["Value"]);
                if (value != null)
                    await Broadcast(type, value);
                break;
        }
    }

    JsonNode? Answer(int type, JsonNode? value)
    {
        switch (type)
        {
            case 0:
                return new JsonObject
                {
                    ["DeviceModel"] = Pen.Model, ["FirmwareVer"] = Pen.Firmware, ["AppVer"] = Pen.AppVersion,
                    ["ScanLang"] = Pen.ScanLang, ["RightHand"] = Pen.RightHand ? 0 : 1
                };
            case 1:
                Pen.ScanLang = value!.GetValue<int>();
                return Pen.ScanLang;
            case 2:
                Pen.RightHand = value!.GetValue<int>() == 0;
                return Pen.RightHand ? 0 : 1;
            case 4:
                return Pen.Battery;
            default:
                return null;
        }
    }

    Task Return(string request, string deviceId, string code)
    {
        return Send(new JsonObject { ["Command"] = "SENDDATA_RETURN", ["Request"] = request, ["DeviceId"] = deviceId, ["Code"] = code }.ToJsonString());
    }

    Task Broadcast(int type, JsonNode value)
    {
        string data = new JsonObject { ["Type"] = type, ["Value"] = value }.ToJsonString();
        return Send(new JsonObject { ["Command"] = "SVR_BOARDCAST", ["ConnectionID"] = connectionId, ["Code"] = "APP_DATA_FROM_DEVICE", ["Data"] = data }.ToJsonString());
    }

    Task Notice(string code)
    {
        return Send(new JsonObject { ["Command"] = "SVR_BOARDCAST", ["ConnectionID"] = connectionId, ["Code"] = code, ["DeviceId"] = Pen.PenId }.ToJsonString());
    }

    protected override void OnUnplug()
    {
        if (paired)
            _ = Notice("DEVICE_DISCONNECTED");
    }

    protected override void OnPlug()
    {
        if (paired)
            _ = Notice("DEVICE_CONNECTED");
    }

    protected override void OnScan(string text)
    {
        if (paired)
            _ = Broadcast(3, text);
    }

    protected override void OnButton(int id)
    {
        if (paired)
            _ = Broadcast(5, id);
    }
}

/// <summary>The pen's own TCP port: relay packets with the body as {"content": "<json>"}.</summary>
class UsbSession
{
    readonly TcpClient client;
    readonly NetworkStream stream;
    readonly Pen pen;
    readonly object sendLock = new object();

    public UsbSession(TcpClient client, Pen pen)
    {
        this.client = client;
        stream = client.GetStream();
        this.pen = pen;
    }

    public async Task Run()
    {
        pen.Scanned += OnScan;
        pen.ButtonPressed += OnButton;
        pen.BatteryLow += OnBatteryLow;
        pen.Unplugged += client.Close;
        try
        {
            var buffer = new byte[8192];
            var pending = new StringBuilder();
            int read;
            while ((read = await stream.ReadAsync(buffer)) > 0)
            {
                pending.Append(Encoding.UTF8.GetString(buffer, 0, read));
                foreach (JsonNode request in TakeMessages(pending))
                    Handle(request);
            }
        }
        catch (Exception)
        {
        }
        finally
        {
            pen.Scanned -= OnScan;
            pen.ButtonPressed -= OnButton;
            pen.BatteryLow -= OnBatteryLow;
            pen.Unplugged -= client.Close;
            client.Close();
        }
    }

    /// <summary>Takes the complete JSON objects off the front of the buffer.</summary>
    static List<JsonNode> TakeMessages(StringBuilder pending)
    {
        var messages = new List<JsonNode>();
        string text = pending.ToString();
        int depth = 0, start = 0, used = 0;
        bool inString = false, escaped = false;
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            if (inString)
            {
                if (escaped) escaped = false;
                else if (c == '\\') escaped = true;
                else if (c == '"') inString = false;
            }
            else if (c == '"') inString = true;
            else if (c == '{' && depth++ == 0) start = i;
            else if (c == '}' && --depth == 0)
            {
                messages.Add(JsonNode.Parse(text.Substring(start, i - start + 1))!);
                used = i + 1;
            }
        }
        pending.Remove(0, used);
        return messages;
    }

    void Handle(JsonNode request)
    {
        int sessionId = request["sessionId"]?.GetValue<int>() ?? 0;
        if (request["cmd"]!.GetValue<int>() != 31)
            return;
        JsonNode body = JsonNode.Parse(request["body"]!["content"]!.ToString())!;
        int msgType = body["msgType"]!.GetValue<int>();
        Send(PenReplies.Message(pen, msgType, PenReplies.Answer(pen, msgType, body["text"]), sessionId));
    }

    void OnScan(string text) => Send(PenReplies.Message(pen, 100, new JsonObject { ["scanBody"] = text }, 0));

    void OnButton(int id) => Send(PenReplies.Message(pen, 101, new JsonObject(), 0));

    void OnBatteryLow() => Send(PenReplies.Message(pen, 108, null, 0));

    void Send(string json)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(json);
        lock (sendLock)
        {
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
