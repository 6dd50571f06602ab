/*
 * Request and response shapes for SMS sign-in; the result carries the token, its expiry and the
 * user, whose tenant id may be null.
 */
namespace PotterySaas.Application.Dtos.Auth;

public record RequestOtpDto(string PhoneNumber);

public record VerifyOtpDto(string PhoneNumber, string Code);

public record UserDto(Guid Id, Guid? TenantId, string FullName, string PhoneNumber, string Role);

public record AuthResultDto(string Token, DateTime ExpiresAt, UserDto User);
