/*
 * Sends no SMS: it writes the phone number and OTP code to the log at warning level and finishes
 * at once, so codes can be read from the log output.
 */
using PotterySaas.Application.Common;
using Microsoft.Extensions.Logging;

namespace PotterySaas.Infrastructure.Sms;

public class ConsoleSmsSender : ISmsSender
{
    private readonly ILogger<ConsoleSmsSender> _logger;

    public ConsoleSmsSender(ILogger<ConsoleSmsSender> logger)
    {
        _logger = logger;
    }

    public Task SendOtpAsync(string phoneNumber, string code, CancellationToken cancellationToken = default)
    {
        _logger.LogWarning("=== [DEV OTP] Phone: {Phone}  Code: {Code} ===", phoneNumber, code);
        return Task.CompletedTask;
    }
}
