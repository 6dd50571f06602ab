/*
 * Checks the SMS sender in isolation. A recording handler replaces the network, captures the
 * request and returns a fixed status. The sender is built directly, with fixed options and a null
 * logger.
 */
using System.Net;
using System.Text.Json;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using PotterySaas.Infrastructure.Sms;

namespace PotterySaas.Tests;

public class MedianaSmsSenderTests
{
    /// <summary>
    /// Fixed values to compare against what the handler records.
    /// </summary>
    private static readonly MedianaSmsOptions SmsOptions = new()
    {
        BaseUrl = "http://sms.test", SendEndpoint = "/sms/v1/send/otp", ApiKey = "key-1", OtpPatternCode = "pattern-7"
    };

    [Fact]
    public async Task SendOtp_PostsRecipientCodeAndPatternWithTheApiKey()
    {
        var handler = new RecordingHandler(HttpStatusCode.OK);
        await Sender(handler).SendOtpAsync("09121234567", "123456");

        // The request URL is expected to join BaseUrl and SendEndpoint, and the API key is
        // expected in the x-api-key header.
        Assert.Equal("http://sms.test/sms/v1/send/otp", handler.Request!.RequestUri!.ToString());
        Assert.Equal("key-1", handler.Request.Headers.GetValues("x-api-key").Single());
        var body = JsonDocument.Parse(handler.Body!).RootElement;
        Assert.Equal(("09121234567", "123456", "pattern-7"),
            (body.Str("recipient"), body.Str("otpCode"), body.Str("patternCode")));
    }

    [Fact]
    public async Task SendOtp_FailsOnAnErrorStatus()
    {
        // A 401 from the service must surface as an InvalidOperationException.
        await Assert.ThrowsAsync<InvalidOperationException>(() =>
            Sender(new RecordingHandler(HttpStatusCode.Unauthorized)).SendOtpAsync("0912", "000000"));
    }

    private static MedianaSmsSender Sender(HttpMessageHandler handler) =>
        new(new HttpClient(handler), Options.Create(SmsOptions), NullLogger<MedianaSmsSender>.Instance);

    private class RecordingHandler(HttpStatusCode status) : HttpMessageHandler
    {
        public HttpRequestMessage? Request { get; private set; }
        public string? Body { get; private set; }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Request = request;
            // The body is read during the send and kept, so the test can parse it after
            // SendOtpAsync returns.
            Body = await request.Content!.ReadAsStringAsync(cancellationToken);
            return new HttpResponseMessage(status);
        }
    }
}
