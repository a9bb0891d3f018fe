/*
 * Talks to a device over TCP with a key/value command protocol, reading and writing configuration
 * sections by turning them into commands through mapper objects and turning the replies back into
 * config objects. Every public read or write ends in SendCommandsAsync, which opens a fresh
 * connection for each attempt. It checks once per instance whether the device wants
 * authentication, authenticates each new connection when it does, and then sends the commands one
 * at a time through FailsafeTransmissionAsync. Retries happen at two levels: per command inside
 * one connection, and per connection with growing delays.
 */
using System.Globalization;
using System.Net.Sockets;
using NLog;
using Remote2ControlLib.Devices.Mapping;
using Remote2ControlLib.TcpAdapter;
using static Remote2ControlLib.Devices.C4lDeviceMapping;

namespace Remote2ControlLib.Devices;

/// <summary>
/// The authenticationToken delegate is only invoked when the device reports that authentication is
/// required, and it is called again for every connection that needs it.
/// </summary>
public class C4LDevice(string host, uint port, DeviceProtocol deviceProtocol, Func<Task<string>> authenticationToken)
{
    private readonly DeviceProtocol _deviceProtocol = deviceProtocol;
    private readonly Func<Task<string>> _authenticationToken = authenticationToken;
    /// <summary>
    /// Static, so every device instance logs through the same class logger.
    /// </summary>
    private static Logger logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Is <c>null</c> if it has not been checked yet whether the device requires authentication.
    /// </summary>
    private bool? AuthRequired { get; set; } = null;

    public string Host { get; private set; } = host;
    public uint Port { get; private set; } = port;

    /// <summary>
    /// Used for the SMTP, e-mail, NTP and Ethernet sections; port mappers are instead created per
    /// call because they need a port number and a language offset.
    /// </summary>
    private readonly C4lDeviceMapping _mapper = new C4lDeviceMapping();
    /// <summary>
    /// Shared by WriteConfig and GetSystemConfigAsync, so the keys written and read for the system
    /// section come from one place.
    /// </summary>
    private readonly SystemConfigMapper _systemConfigMapper = new SystemConfigMapper();


    public async Task RestartDevice()
    {
        var cmds = new List<Command>
        {
            new Command("FC01"),
            new Command("FC99"),
        };
        await SendCommandsAsync(cmds).ConfigureAwait(false);
    }

    public async Task WriteConfig(object config, CultureInfo cultureInfo)
    {
        // Computed before the type dispatch even though only the port mappers use it; the system
        // config mapper ignores it.
        int tpLanguageCoordinates = GetTpLanguageCoordinatesByCultureInfo(cultureInfo);

        IDictionary<string, string> cmds;

        if (config is SystemConfig systemConfig)
        {
            cmds = _systemConfigMapper.FromConfig(systemConfig);
        }
        else if (config is DigitalInputPortConfig digitalInputPortConfig)
        {
            cmds = new DigitalInputPortConfigMapper(digitalInputPortConfig.PortNumber, tpLanguageCoordinates)
                .FromConfig(digitalInputPortConfig);
        }
        else if (config is DigitalOutputPortConfig digitalOutputPortConfig)
        {
            cmds = new DigitalOutputPortConfigMapper(digitalOutputPortConfig.PortNumber, tpLanguageCoordinates)
                .FromConfig(digitalOutputPortConfig);
        }
        else if (config is AnalogInputPortConfig analogInputPortConfig)
        {
            cmds = new AnalogInputPortConfigMapper(analogInputPortConfig.PortNumber, tpLanguageCoordinates)
                .FromConfig(analogInputPortConfig);
        }
        else if (config is AnalogOutputPortConfig analogOutputPortConfig)
        {
            cmds = new AnalogOutputPortConfigMapper(analogOutputPortConfig.PortNumber, tpLanguageCoordinates)
                .FromConfig(analogOutputPortConfig);
        }
        else
        {
            // A null config, or any type without a branch above, ends up here.
            throw new NotImplementedException();
        }

        // Each mapper entry becomes one command carrying both the key and the value to write.
        var commands = cmds.Select((rawCmd) => new Command(rawCmd.Key, rawCmd.Value)).ToList();

        // Add reboot command at start and stop of reboot
        commands.Insert(0, new Command("FC01"));
        commands.Add(new Command("FC00"));

        await SendCommandsAsync(commands).ConfigureAwait(false);
    }

    public async Task<SystemConfig> GetSystemConfigAsync()
    {
        ICollection<string> systemConfigCommands = _systemConfigMapper.Commands;
        // resultMap is keyed by the key of each response, which the mapper looks up to fill the
        // config.
        var resultMap = await SendCommandsAsync(systemConfigCommands).ConfigureAwait(false);
        return _systemConfigMapper.ToConfig(resultMap);
    }

    public async Task<SMTPConfig> GetSMTPConfigAsync()
    {
        var cmds = SMTPConfigCommands();
        var resultMap = await SendCommandsAsync(cmds).ConfigureAwait(false);
        return _mapper.ToSMTPConfig(resultMap);
    }

    public async Task<EMailConfig> GetEMailConfigAsync(CultureInfo? cultureInfo = null)
    {
        cultureInfo ??= CultureInfo.CurrentCulture;

        var cmds = EMailCoordinatesCommands();
        var resultMap = await SendCommandsAsync(cmds).ConfigureAwait(false);
        int tpLanguageCoordinates = GetTpLanguageCoordinatesByCultureInfo(cultureInfo);
        // Worked example: replies "5" and "3" with a German culture (1000) give 5 + 3 * 1000 =
        // 3005. A non-numeric reply makes int.Parse throw here.
        int coordinates = int.Parse(resultMap[cmds[0]]) + int.Parse(resultMap[cmds[1]]) * tpLanguageCoordinates;

        // The second round trip opens a new connection, so authentication is repeated if the
        // device requires it.
        cmds = EMailConfigCommands(coordinates);
        resultMap = await SendCommandsAsync(cmds).ConfigureAwait(false);
        return _mapper.ToEMailConfig(resultMap, coordinates);
    }

    /// <summary>
    /// The touch panel language coordinates associated with the current cultureinfo
    /// </summary>
    private static int GetTpLanguageCoordinatesByCultureInfo(CultureInfo cultureInfo)
    {
        // "de-DE" gives 1000 and "en-US" gives 2000; the invariant culture has an empty name and
        // falls to the default of 1000.
        string language = cultureInfo.Name.ToLowerInvariant();

        if (language.StartsWith("de"))
        {
            // German
            return 1000;
        }
        else if (language.StartsWith("en"))
        {
            // English
            return 2000;
        }
        else
        {
            // default to german
            return 1000;
        }
    }

    public async Task<NTPConfig> GetNTPConfigAsync()
    {
        var cmds = NTPConfigCommands();
        var resultMap = await SendCommandsAsync(cmds).ConfigureAwait(false);
        return _mapper.ToNTPConfig(resultMap);
    }

    public async Task<EthernetConfig> EthernetConfigAsync(int ethPort)
    {
        var cmds = EthernetConfigCommands(ethPort);
        var resultMap = await SendCommandsAsync(cmds).ConfigureAwait(false);
        return _mapper.ToEthernetConfig(resultMap, ethPort);
    }

    public async Task<DigitalInputPortConfig> DigitalInputPortConfigAsync(int portNumber, CultureInfo? cultureInfo = null)
    {
        cultureInfo ??= CultureInfo.CurrentCulture;
        var tpLanguageCoordinates = GetTpLanguageCoordinatesByCultureInfo(cultureInfo);
        var mapper = new DigitalInputPortConfigMapper(portNumber, tpLanguageCoordinates);
        // The same mapper instance builds the command list and parses the replies, so both use the
        // same port and language offset.
        var resultMap = await SendCommandsAsync(mapper.Commands).ConfigureAwait(false);
        return mapper.ToConfig(resultMap);
    }

    public async Task<DigitalOutputPortConfig> DigitalOutputPortConfigAsync(int portNumber, CultureInfo cultureInfo)
    {
        cultureInfo ??= CultureInfo.CurrentCulture;
        var tpLanguageCoordinates = GetTpLanguageCoordinatesByCultureInfo(cultureInfo);
        var mapper = new DigitalOutputPortConfigMapper(portNumber, tpLanguageCoordinates);
        var resultMap = await SendCommandsAsync(mapper.Commands).ConfigureAwait(false);
        return mapper.ToConfig(resultMap);
    }

    public async Task<AnalogInputPortConfig> AnalogInputConfigAsync(int portNumber, CultureInfo cultureInfo)
    {
        int tpLanguageCoordinates = GetTpLanguageCoordinatesByCultureInfo(cultureInfo);
        var mapper = new AnalogInputPortConfigMapper(portNumber, tpLanguageCoordinates);
        var resultMap = await SendCommandsAsync(mapper.Commands).ConfigureAwait(false);
        return mapper.ToConfig(resultMap);
    }

    public async Task<AnalogOutputPortConfig> AnalogOutputPortConfigAsync(int portNumber, CultureInfo cultureInfo)
    {
        int tpLanguageCoordinates = GetTpLanguageCoordinatesByCultureInfo(cultureInfo);
        var mapper = new AnalogOutputPortConfigMapper(portNumber, tpLanguageCoordinates);
        var resultMap = await SendCommandsAsync(mapper.Commands).ConfigureAwait(false);
        return mapper.ToConfig(resultMap);
    }

    public async Task<ParameterBackupConfig> ParameterBackupConfigAsync()
    {
        var mapper = new ParameterBackupConfigMapper();
        var resultMap = await SendCommandsAsync(mapper.Commands).ConfigureAwait(false);
        return mapper.ToConfig(resultMap);
    }

    public async Task<TemplateBackupConfig> TemplateBackupConfigAsync()
    {
        var mapper = new TemplateBackupConfigMapper();
        var resultMap = await SendCommandsAsync(mapper.Commands).ConfigureAwait(false);
        return mapper.ToConfig(resultMap);
    }

    public async Task<Dictionary<string, string>> SendCommandsAsync(ICollection<Command> commands)
    {
        var responseMapping = new Dictionary<string, string>();
        // A set lets each command be removed once it succeeds, so a later attempt only resends
        // what is still missing.
        var remainingCommands = new HashSet<Command>(commands);

        int retryCount = 0;
        const int maxRetryCount = 5;
        // At most five connection attempts; the loop also ends early once nothing is left to send.
        while (retryCount < maxRetryCount && remainingCommands.Count > 0)
        {
            if (retryCount > 0)
            {
                const int baseDelay = 1000;
                // Attempt 2 waits 1000 ms, attempt 3 waits 2000 ms, attempt 4 waits 4000 ms and
                // attempt 5 waits 8000 ms.
                int waitTime = (int)Math.Pow(2, retryCount - 1) * baseDelay;
                await Task.Delay(waitTime).ConfigureAwait(false);
            }

            try
            {
                // Each attempt opens and disposes its own connection, so per-connection state such
                // as authentication must be redone every time.
                using var tcpClient = await ConnectAsync().ConfigureAwait(false);
                using var cs = buildCommandStream(tcpClient);

                // The first call per instance sends one extra probe command on this connection;
                // later calls reuse the cached answer.
                if (await IsGampEnabled(cs).ConfigureAwait(false))
                {
                    await AuthenticateConnection(cs).ConfigureAwait(false);
                }

                // Iterates over a snapshot because remainingCommands is modified inside the loop.
                var currentRunCommands = remainingCommands.ToList();

                foreach (var command in currentRunCommands)
                {
                    var response = await FailsafeTransmissionAsync(cs, command).ConfigureAwait(false);
                    // A later response with the same key overwrites the earlier one.
                    responseMapping[response.Key] = response.Value;
                    // Removing the command right after its reply means that responses gathered
                    // before a failure are kept across attempts.
                    remainingCommands.Remove(command);
                }
                break;
            }
            catch (TransmissionException ex)
            {
                // Only TransmissionException leads to a retry; anything else, including socket
                // errors from ConnectAsync, propagates at once.
                logger.Error($"Connection error occurred (attempt {retryCount + 1}/{maxRetryCount}): {ex.Message}");
            }
            catch (Exception)
            {
                throw;
            }

            retryCount++;
        }

        if (remainingCommands.Count > 0)
        {
            // Raised once all attempts are used up, reporting how many commands never got a reply.
            throw new TimeoutException($"Failed to complete {remainingCommands.Count} commands after {maxRetryCount} attempts.");
        }

        return responseMapping;
    }

    private async Task<bool> IsGampEnabled(CommandStream cs)
    {
        // The answer is cached per instance, so the probe runs at most once per successful check.
        if (AuthRequired != null)
        {
            return AuthRequired.GetValueOrDefault();
        }

        try
        {
            logger.Debug("Check if GAMP is enabled on {device}:{port}", Host, Port);
            Command requestAuth = new Command
            {
                Key = "PA12",
            };

            var response = await FailsafeTransmissionAsync(cs, requestAuth).ConfigureAwait(false);

            // Any reply other than "1" is treated as no authentication needed.
            AuthRequired = response.Value == "1";
        }
        catch (TransmissionException ex) when (ex.InnerException is TimeoutException)
        {
            logger.Debug("GAMP Enabled check resulted in timeout, assuming no GAMP is enabled.");
            // The timeout case is not cached, so the next connection probes again.
            return false;
        }

        return AuthRequired.GetValueOrDefault();
    }

    private async Task AuthenticateConnection(CommandStream cs)
    {
        if (_authenticationToken == null)
        {
            // Not a TransmissionException, so SendCommandsAsync rethrows it without retrying.
            throw new NotImplementedException($"GMP is enabled, but no Authentication was provided!");
        }

        logger.Debug("Request IdToken {device}:{port}", Host, Port);
        // A new token is requested for every authenticated connection instead of being reused.
        string idToken = await _authenticationToken().ConfigureAwait(false);

        logger.Debug("Authenticate Connection with JWT {device}:{port}", Host, Port);
        var cmd = new Command("FC03", $"JWT.{idToken}");

        // The reply is ignored; only an exception from the transmission stops the command batch.
        await FailsafeTransmissionAsync(cs, cmd).ConfigureAwait(false);
    }

    public async Task<Dictionary<string, string>> SendCommandsAsync(ICollection<string> commands)
    {
        // Plain keys become commands without a value, which is how the read paths query settings.
        var cmds = commands.Select((rawCmd) => new Command(rawCmd)).ToList();
        return await SendCommandsAsync(cmds).ConfigureAwait(false);
    }

    protected virtual async Task<TcpClient> ConnectAsync()
    {
        var client = new TcpClient();
        try
        {
            await client.ConnectAsync(Host, (int)Port).ConfigureAwait(false);
        }
        catch
        {
            // Disposing here releases the socket when the connect fails, since the caller never
            // receives the client.
            client.Dispose();
            throw;
        }

        return client;
    }

    protected virtual CommandStream buildCommandStream(TcpClient client)
    {
        // Framing characters come from the protocol passed in; being virtual, this and
        // ConnectAsync let a subclass supply another transport.
        return new CommandStream(client.GetStream())
        {
            StartChars = _deviceProtocol.StartChars,
            StopChars = _deviceProtocol.StopChars,
            Delimiter = _deviceProtocol.Delimiter,
        };
    }

    private async Task<Command> FailsafeTransmissionAsync(
        CommandStream cs,
        Command command,
        int maxRetries = 10,
        int retryDelay = 100,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(cs);
        ArgumentNullException.ThrowIfNull(command);

        // Zero would skip the loop and go straight to the final exception, so it is rejected up
        // front.
        if (maxRetries <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(maxRetries), "Must be greater than zero.");
        }

        int attempt = 1;

        while (attempt <= maxRetries)
        {
            try
            {
                logger.Debug("Attempt {Attempt}: Sending command... Key: {command}", attempt, command.Key);

                await cs.WriteAsync(command).ConfigureAwait(false);

                var result = await cs.Read(cancellationToken).ConfigureAwait(false);

                // Only an incomplete result with an empty key is resent, with no delay; an
                // incomplete result that has a key is returned as is.
                if (result is IncompleteCommand && string.IsNullOrEmpty(result.Key))
                {
                    logger.Debug("Attempt {Attempt}: Received incomplete command, retrying...", attempt);
                }
                else
                {
                    logger.Debug("Attempt {Attempt}: Command successfully processed.", attempt);
                    return result;
                }
            }
            catch (TimeoutException ex)
            {
                logger.Warn("Attempt {Attempt}: Timeout occurred: {Message}", attempt, ex.Message);

                if (attempt >= maxRetries)
                {
                    logger.Error("Maximum retry attempts reached. Unable to complete the command transmission.");
                    // The TimeoutException is kept as the inner exception so IsGampEnabled can
                    // tell a timeout apart from other failures.
                    throw new TransmissionException("Command transmission failed after multiple retries.", ex);
                }

                // Cancelling during this wait throws out of the catch block unwrapped, not as a
                // TransmissionException.
                await Task.Delay(retryDelay, cancellationToken).ConfigureAwait(false); // Wait before retrying
            }
            catch (OperationCanceledException)
            {
                logger.Warn("Command transmission was canceled.");
                throw;
            }
            catch (Exception ex)
            {
                logger.Error("Attempt {Attempt}: Unexpected error: {Message}", attempt, ex.Message);
                // Other failures, such as stream errors, are wrapped as well, so SendCommandsAsync
                // retries them on a new connection.
                throw new TransmissionException("An unexpected error occurred during command transmission.", ex);
            }

            attempt++; // Increment attempt count
        }

        // Reached only when every attempt returned an incomplete result with an empty key.
        throw new TransmissionException("Command transmission failed unexpectedly.", null);
    }
}
