/*
 * Sends OTP codes through an SMS provider's HTTP API. Options give the base URL, endpoint path,
 * API key and pattern code. The constructor applies the base address and key header to the
 * injected HttpClient, and SendOtpAsync posts a JSON body with recipient, code and pattern code. A
 * non-success status is logged with the response body and raised as an InvalidOperationException,
 * so callers see a failed send as an exception.
 */
using PotterySaas.Application.Common;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Net.Http.Json;

namespace PotterySaas.Infrastructure.Sms;

public class MedianaSmsOptions
{
    public string BaseUrl { get; set; } = "https://api.mediana.ir";
    public string SendEndpoint { get; set; } = "/sms/v1/send/otp";
    public string ApiKey { get; set; } = string.Empty;
    public string OtpPatternCode { get; set; } = string.Empty;
}

public class MedianaSmsSender : ISmsSender
{
    private readonly HttpClient _httpClient;
    private readonly MedianaSmsOptions _options;
    private readonly ILogger<MedianaSmsSender> _logger;

    public MedianaSmsSender(HttpClient httpClient, IOptions<MedianaSmsOptions> options, ILogger<MedianaSmsSender> logger)
    {
        _httpClient = httpClient;
        _options = options.Value;
        _logger = logger;

        // Configure base address and API key header
        if (_httpClient.BaseAddress == null && !string.IsNullOrWhiteSpace(_options.BaseUrl))
        {
            _httpClient.BaseAddress = new Uri(_options.BaseUrl);
            // TryAddWithoutValidation adds the header without checking the format of the key
            // value.
            _httpClient.DefaultRequestHeaders.TryAddWithoutValidation("x-api-key", _options.ApiKey);
        }
    }

    public async Task SendOtpAsync(string phoneNumber, string code, CancellationToken cancellationToken = default)
    {
        var requestObj = new MedianaSendRequest
        { 
            OtpCode = code, 
            Recipient = phoneNumber, 
            PatternCode = _options.OtpPatternCode 
        };

        // The endpoint is relative and is resolved against BaseAddress. PostAsJsonAsync uses the
        // web JSON defaults, so the properties go out camelCased as recipient, otpCode and
        // patternCode.
        var response = await _httpClient.PostAsJsonAsync(_options.SendEndpoint, requestObj, cancellationToken);

        if (!response.IsSuccessStatusCode)
        {
            var errorContent = await response.Content.ReadAsStringAsync(cancellationToken);
            // The response body is read only on failure and logged so the provider's error text is
            // kept.
            _logger.LogError("Mediana SMS send failed. Status: {Status}. Body: {Body}", response.StatusCode, errorContent);
            throw new InvalidOperationException($"Failed to send OTP via Mediana.ir (status {response.StatusCode}).");
        }
    }

    private class MedianaSendRequest
    {
        public string Recipient { get; set; } = string.Empty;
        public string OtpCode { get; set; } = string.Empty;
        public string PatternCode { get; set; } = string.Empty;
    }
}
