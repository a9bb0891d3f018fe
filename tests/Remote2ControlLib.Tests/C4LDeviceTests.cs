using System.Net;
using System.Net.Sockets;
using Remote2ControlLib.Devices;
using Remote2ControlLib.TcpAdapter;
using Xunit;
using static Remote2ControlLib.Tests.Controller;

namespace Remote2ControlLib.Tests;

public class C4LDeviceTests
{
    /// <summary>
    /// Every parameter code holds its own number, e.g. PA501 = "501", plus the given codes.
    /// </summary>
    private static Dictionary<string, string> Table(params (string Key, string Value)[] extra)
    {
        // An extra may replace a PA code's number, as PA300 or PA311 do below, since the indexer
        // overwrites instead of throwing on a duplicate key.
        var table = Enumerable.Range(0, 1000).ToDictionary(i => $"PA{i}", i => i.ToString());
        foreach (var (key, value) in extra)
        {
            table[key] = value;
        }
        return table;
    }

    [Fact]
    public async Task SendCommandsAnswersEachCode()
    {
        using var controller = new Controller(Table());
        var result = await controller.Device.SendCommandsAsync(new List<string> { "PA1", "PA9", "XX1" });
        Assert.Equal("1", result["PA1"]);
        Assert.Equal("9", result["PA9"]);
        Assert.Equal("error.db_read", result["XX1"]);
    }

    [Fact]
    public async Task RestartDeviceSendsFunctionCodes()
    {
        using var controller = new Controller(Table());
        await controller.Device.RestartDevice();
        Assert.Equal(new[] { "FC01", "FC99" }, controller.Sent);
    }

    [Fact]
    public async Task SmtpPasswordIsMasked()
    {
        // PA132 = "1" switches SMTP on; Host, Port and User come from PA135, PA131 and PA137.
        using var controller = new Controller(Table(("PA132", "1"), ("PA138", "gpg --decrypt /etc/smtp.gpg")));
        var smtp = await controller.Device.GetSMTPConfigAsync();
        Assert.True(smtp.Enabled);
        Assert.Equal("135", smtp.Host);
        Assert.Equal(131, smtp.Port);
        Assert.Equal("137", smtp.User);
        // The password is masked as nine stars, not one per character of the 27-character stored
        // text, which never comes back.
        Assert.Equal("*********", smtp.Password);
    }

    [Fact]
    public async Task EMailSubjectIsReadAtTheComputedTextCode()
    {
        // PA140 = 140 plus PA5 = 5 times the English block 2000
        using var controller = new Controller(Table(("TP10140", "Alarm")));
        var mail = await controller.Device.GetEMailConfigAsync(English);
        // From and To are read from PA133 and PA134.
        Assert.Equal("133", mail.From);
        Assert.Equal("134", mail.To);
        Assert.Equal("Alarm", mail.Subject);
    }

    [Fact]
    public async Task NtpIsEnabledByAPort()
    {
        using var controller = new Controller(Table());
        // No code is overridden here; Enabled is expected with PA145, the NTP port, answering 145.
        var ntp = await controller.Device.GetNTPConfigAsync();
        Assert.True(ntp.Enabled);
        Assert.Equal("146", ntp.Server);
        Assert.Equal(145, ntp.Port);
    }

    [Fact]
    public async Task EthernetPortTwoReadsItsBlockAndRouting()
    {
        using var controller = new Controller(Table(("PA300", "1")));
        var eth = await controller.Device.EthernetConfigAsync(2);
        // Port 2's addresses come from PA251 to PA253 and its TCP port from PA261; PA300 = "1"
        // turns Routing on, and the permissions read PA262 and PA272.
        Assert.Equal("251", eth.IPv4);
        Assert.Equal(261, eth.TcpPort);
        Assert.Equal("252", eth.Subnet);
        Assert.Equal("253", eth.Gateway);
        Assert.True(eth.Routing);
        Assert.Equal(262, eth.PermissionConfig.PA);
        Assert.Equal(272, eth.PermissionConfig.SC);
    }

    [Fact]
    public async Task AnalogInputIsRead()
    {
        using var controller = new Controller(Table(("VA1", "4.2"), ("TP2507", "Pressure")));
        // The live value comes from VA1 and the display name from TP2507, 507 plus the English
        // offset 2000.
        var input = await controller.Device.AnalogInputConfigAsync(1, English);
        Assert.Equal(Direction.Input, input.Direction);
        Assert.Equal("4.2", input.Value);
        Assert.Equal("Pressure", input.DisplayName);
        Assert.Equal(501, input.Mode);
        // PA506 answers "506", read as 50.6, so the attenuation is kept in tenths; the write test
        // turns 2.5 into "25".
        Assert.Equal(50.6, input.Attenuation);
        Assert.Equal(523, input.AlarmHighHigh);
    }

    [Fact]
    public async Task AnalogOutputIsRead()
    {
        using var controller = new Controller(Table(("VA2", "7"), ("TP2657", "Valve")));
        // Port 2 lies 50 codes above port 1: its name is TP2657 = 607 + 50 + 2000, Mode PA651 and
        // Follow PA662, against PA612 for port 1.
        var output = await controller.Device.AnalogOutputPortConfigAsync(2, English);
        Assert.Equal(Direction.Output, output.Direction);
        Assert.Equal("7", output.Value);
        Assert.Equal("Valve", output.DisplayName);
        Assert.Equal(651, output.Mode);
        Assert.Equal(662, output.Follow);
    }

    [Fact]
    public async Task AnalogInputIsWrittenBetweenRebootCodes()
    {
        using var controller = new Controller(Table());
        var config = new AnalogInputPortConfig { PortNumber = 1, NameFallback = "P1", NameLocalized = "Pressure", Unit = "bar", Mode = 3, Attenuation = 2.5 };
        await controller.Device.WriteConfig(config, English);
        // Every write is framed by FC01 before the codes and FC00 after them.
        Assert.Equal("FC01", controller.Sent.First());
        Assert.Equal("FC00", controller.Sent.Last());
        Assert.Contains("PA508.bar", controller.Sent);
        // Table shows the stored localized name in TP2507 and Mode in PA501; the Unit frame PA508
        // is checked in Sent.
        Assert.Equal("Pressure", controller.StandIn.Table["TP2507"]);
        Assert.Equal("3", controller.StandIn.Table["PA501"]);
        Assert.Equal("25", controller.StandIn.Table["PA506"]);
    }

    [Fact]
    public async Task AnalogOutputIsWrittenBetweenRebootCodes()
    {
        using var controller = new Controller(Table());
        var config = new AnalogOutputPortConfig { PortNumber = 1, NameFallback = "V1", Unit = "%", Follow = 4 };
        await controller.Device.WriteConfig(config, English);
        Assert.Equal("FC01", controller.Sent.First());
        Assert.Equal("FC00", controller.Sent.Last());
        // Port 1's fallback name goes to PA607 and Follow to PA612.
        Assert.Equal("V1", controller.StandIn.Table["PA607"]);
        Assert.Equal("4", controller.StandIn.Table["PA612"]);
    }

    [Fact]
    public async Task SystemConfigIsRead()
    {
        using var controller = new Controller(Table(("SC", "2026-12-13 10:00:00")));
        var system = await controller.Device.GetSystemConfigAsync();
        // Software, ProjectNumber, Language and SerialNumber are read from PA0, PA1, PA5 and PA9;
        // only SC is set in the table.
        Assert.Equal("0", system.Software);
        Assert.Equal("1", system.ProjectNumber);
        Assert.Equal("5", system.Language);
        Assert.Equal("9", system.SerialNumber);
        Assert.Equal("2026-12-13 10:00:00", system.SystemTime);
        // PA12 answers "12", not "1", so CanGmp is false.
        Assert.False(system.CanGmp);
    }

    [Fact]
    public async Task SystemConfigWritesItsSettableCodes()
    {
        using var controller = new Controller(Table());
        var system = new SystemConfig { ProjectNumber = "4711", Language = "2", SystemTime = "2026-12-24 08:00:00", SerialNumber = "X" };
        await controller.Device.WriteConfig(system, English);
        // SerialNumber is set but not sent, since SystemConfigMapper.FromConfig holds only project
        // number, language and system time, in this order.
        Assert.Equal(new[] { "FC01", "PA1.4711", "PA5.2", "SC.2026-12-24 08:00:00", "FC00" }, controller.Sent);
    }

    [Fact]
    public async Task DigitalInputIsReadFromItsPortBlock()
    {
        using var controller = new Controller(Table(("DI2", "1"), ("TP2312", "Door")));
        var input = await controller.Device.DigitalInputPortConfigAsync(2, English);
        Assert.Equal(Direction.Input, input.Direction);
        Assert.True(input.Value);
        // Port 2 of the English block: TP2312 = 302 + 10 + 2000.
        Assert.Equal("Door", input.DisplayName);
        Assert.Equal(311, input.Mode);
        Assert.Equal("313", input.Unit);
        Assert.Equal(314, input.RisingEdge);
        Assert.Equal(315, input.FallingEdge);
    }

    [Fact]
    public async Task DigitalOutputIsReadFromItsPortBlock()
    {
        using var controller = new Controller(Table(("DO2", "0"), ("TP2412", "Pump")));
        var output = await controller.Device.DigitalOutputPortConfigAsync(2, English);
        Assert.Equal(Direction.Output, output.Direction);
        Assert.False(output.Value);
        Assert.Equal("Pump", output.DisplayName);
        Assert.Equal(411, output.Mode);
        Assert.Equal(413, output.Follow);
    }

    [Fact]
    public async Task DigitalPortsAreWrittenWithoutTheirValue()
    {
        using var controller = new Controller(Table());
        // Value is set true on both ports to show it is still not written.
        await controller.Device.WriteConfig(new DigitalInputPortConfig { PortNumber = 2, NameLocalized = "Door", Unit = "s", Mode = 1, RisingEdge = 6, Value = true }, English);
        await controller.Device.WriteConfig(new DigitalOutputPortConfig { PortNumber = 2, NameFallback = "Pump", Follow = 7, Value = true }, English);
        // Input port 2 stores its localized name in TP2312 and its rising edge in PA314; output
        // port 2 stores its name in PA412 and Follow in PA413.
        Assert.Equal("Door", controller.StandIn.Table["TP2312"]);
        Assert.Equal("6", controller.StandIn.Table["PA314"]);
        Assert.Equal("Pump", controller.StandIn.Table["PA412"]);
        Assert.Equal("7", controller.StandIn.Table["PA413"]);
        // Both FromConfig methods leave Value out, so no DI or DO frame is sent.
        Assert.DoesNotContain(controller.Sent, frame => frame.StartsWith("DI") || frame.StartsWith("DO"));
    }

    [Fact]
    public async Task BackupsHoldEveryAnswer()
    {
        using var controller = new Controller(Table(("TP1312", "Tür")));
        var parameters = await controller.Device.ParameterBackupConfigAsync();
        var templates = await controller.Device.TemplateBackupConfigAsync();
        // One answer per code: 1000 for PA0 to PA999, 2000 for TP1000 to TP2999.
        Assert.Equal(1000, parameters.Values.Count);
        Assert.Equal("999", parameters.Values["PA999"]);
        Assert.Equal(2000, templates.Values.Count);
        // A non-ASCII text survives the UTF-8 encoding in both directions.
        Assert.Equal("Tür", templates.Values["TP1312"]);
        // TP2999 is not in the table; the backup mappers copy answers without ReadFilter, so the
        // error text stays in.
        Assert.Equal("error.db_read", templates.Values["TP2999"]);
    }

    [Fact]
    public async Task MissingLocalizedNameFallsBackToTheParameterName()
    {
        using var controller = new Controller(Table(("DI3", "0")));
        var input = await controller.Device.DigitalInputPortConfigAsync(3, English);
        // TP2322 is unknown, so ReadFilter drops its "error.db_read" answer, NameLocalized is
        // null, and DisplayName falls back to PA322, 302 + 2 × 10.
        Assert.Null(input.NameLocalized);
        Assert.Equal("322", input.DisplayName);
    }

    [Fact]
    public async Task ReadErrorOnARequiredFieldFailsTheRead()
    {
        using var controller = new Controller(Table(("DI2", "1"), ("PA311", "error.db_read")));
        // The error answer removes Mode from ReadFilter's result, so the ToConfig indexer throws
        // KeyNotFoundException.
        await Assert.ThrowsAsync<KeyNotFoundException>(() => controller.Device.DigitalInputPortConfigAsync(2, English));
    }

    [Fact]
    public async Task GmpAuthenticatesBeforeTheCommands()
    {
        // PA12 = "1" turns GMP on, and the token function returns a fixed token.
        using var controller = new Controller(Table(("PA12", "1")), () => Task.FromResult("id-token"));
        await controller.Device.SendCommandsAsync(new List<string> { "PA1" });
        // The GMP check PA12 comes first, then FC03 with JWT and the token as value, then the
        // command itself.
        Assert.Equal(new[] { "PA12", "FC03.JWT.id-token", "PA1" }, controller.StandIn.Received);
    }

    [Fact]
    public async Task GmpWithoutTokenFunctionFails()
    {
        using var controller = new Controller(Table(("PA12", "1")));
        // GMP is on but no token function was given, so the call throws before FC01 goes out.
        await Assert.ThrowsAsync<NotImplementedException>(() => controller.Device.RestartDevice());
        Assert.DoesNotContain("FC01", controller.StandIn.Received);
    }

    [Fact]
    public async Task UnansweredGmpCheckAssumesNoAuthentication()
    {
        using var controller = new Controller(Table());
        // PA12 gets no reply at all; the command is still expected to be read.
        controller.StandIn.Unanswered.Add("PA12");
        var result = await controller.Device.SendCommandsAsync(new List<string> { "PA9" });
        Assert.Equal("9", result["PA9"]);
    }

    [Fact]
    public async Task RefusedConnectionFails()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        // Stopping the listener leaves a free port nobody listens on, so the connection is
        // refused; ThrowsAnyAsync also accepts subclasses of SocketException.
        listener.Stop();
        var protocol = new DeviceProtocol { StartChars = "@", StopChars = "\r\n", Delimiter = "." };
        var device = new C4LDevice("127.0.0.1", (uint)port, protocol, null);
        await Assert.ThrowsAnyAsync<SocketException>(() => device.GetNTPConfigAsync());
    }

    [Fact]
    public async Task ConnectionEndingWithoutReplyIsRetried()
    {
        using var controller = new Controller(Table());
        // The first connection is closed after its first frame, the PA12 check, with no reply. The
        // device connects again, repeats PA12 and reads PA9, hence two PA12 frames.
        controller.StandIn.DropConnections = 1;
        var result = await controller.Device.SendCommandsAsync(new List<string> { "PA9" });
        Assert.Equal("9", result["PA9"]);
        Assert.Equal(2, controller.StandIn.Received.Count(frame => frame == "PA12"));
    }
}
