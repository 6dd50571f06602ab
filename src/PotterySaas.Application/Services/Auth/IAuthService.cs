/*
 * Two-step SMS sign-in: send a code to a phone, then exchange phone and code for a token; the
 * tenant id may be null.
 */
using PotterySaas.Application.Dtos.Auth;

namespace PotterySaas.Application.Services.Auth;

public interface IAuthService
{
    Task RequestOtpAsync(Guid? tenantId, string phoneNumber, CancellationToken cancellationToken = default);
    Task<AuthResultDto> VerifyOtpAsync(Guid? tenantId, string phoneNumber, string code, CancellationToken cancellationToken = default);
}
