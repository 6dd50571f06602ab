/*
 * Signs users in by phone with one-time codes. A request step stores a six-digit code for a tenant
 * and phone, then texts it. A verify step checks the code and returns a signed token with the
 * user's details. The two steps share state only through OtpCodes rows: requests are counted by
 * creation time for the rate limit, and verification reads, fails or consumes those rows.
 */
using System.Security.Cryptography;
using Microsoft.EntityFrameworkCore;
using PotterySaas.Application.Common;
using PotterySaas.Application.Dtos.Auth;
using PotterySaas.Application.Services.Auth;
using PotterySaas.Domain.Entities;
using PotterySaas.Infrastructure.Persistence;

namespace PotterySaas.Infrastructure.Services.Auth;

public class AuthService : IAuthService
{
    /// <summary>
    /// These set how many minutes a code stays valid, the length and limit of the rate window, and
    /// how many failed tries turn off a phone's open codes.
    /// </summary>
    private const int OtpExpiryMinutes = 2;
    private const int RateLimitWindowMinutes = 10;
    private const int RateLimitMaxRequests = 3;
    private const int MaxVerifyAttempts = 5;

    private readonly AppDbContext _db;
    private readonly ISmsSender _smsSender;
    private readonly IJwtTokenGenerator _jwtTokenGenerator;

    public AuthService(AppDbContext db, ISmsSender smsSender, IJwtTokenGenerator jwtTokenGenerator)
    {
        _db = db;
        _smsSender = smsSender;
        _jwtTokenGenerator = jwtTokenGenerator;
    }

    public async Task RequestOtpAsync(Guid? tenantId, string phoneNumber, CancellationToken cancellationToken = default)
    {
        // Both steps trim the phone the same way, so stored and looked-up numbers match.
        phoneNumber = NormalizePhone(phoneNumber);

        // Rate limit: max 3 OTP requests per 10 minutes per phone (within the tenant).
        var windowStart = DateTime.UtcNow.AddMinutes(-RateLimitWindowMinutes);
        var recentCount = await _db.OtpCodes
            .Where(o => o.TenantId == tenantId
                        && o.PhoneNumber == phoneNumber
                        && o.CreatedAt >= windowStart)
            .CountAsync(cancellationToken);

        if (recentCount >= RateLimitMaxRequests)
        {
            throw new RateLimitException("Too many OTP requests. Please try again later.");
        }

        var code = GenerateNumericCode();

        var otpCode = new OtpCode
        {
            Id = Guid.NewGuid(),
            TenantId = tenantId,
            PhoneNumber = phoneNumber,
            Code = code,
            ExpiresAt = DateTime.UtcNow.AddMinutes(OtpExpiryMinutes),
            IsUsed = false,
            CreatedAt = DateTime.UtcNow
        };

        // The row is saved before the SMS is sent, so a request whose send fails still counts
        // toward the three-per-window limit.
        _db.OtpCodes.Add(otpCode);
        await _db.SaveChangesAsync(cancellationToken);

        await _smsSender.SendOtpAsync(phoneNumber, code, cancellationToken);
    }

    public async Task<AuthResultDto> VerifyOtpAsync(Guid? tenantId, string phoneNumber, string code, CancellationToken cancellationToken = default)
    {
        phoneNumber = NormalizePhone(phoneNumber);

        // Takes the newest row with this exact code, so an older row with the same digits never
        // decides the outcome.
        var otp = await _db.OtpCodes
            .Where(o => o.TenantId == tenantId
                        && o.PhoneNumber == phoneNumber
                        && o.Code == code)
            .OrderByDescending(o => o.CreatedAt)
            .FirstOrDefaultAsync(cancellationToken);

        if (otp is null || otp.IsUsed || otp.ExpiresAt < DateTime.UtcNow)
        {
            // Count the failed try against the phone's open codes; a code stops working after MaxVerifyAttempts failures.
            await _db.OtpCodes
                .Where(o => o.TenantId == tenantId && o.PhoneNumber == phoneNumber && !o.IsUsed)
                .ExecuteUpdateAsync(s => s
                    .SetProperty(o => o.FailedAttempts, o => o.FailedAttempts + 1)
                    .SetProperty(o => o.IsUsed, o => o.FailedAttempts + 1 >= MaxVerifyAttempts), cancellationToken);
            // The update runs directly in the database, and both setters read the old count. A row
            // at 4 failures goes to 5 and is marked used in the same statement.
            throw new BusinessRuleException("Invalid or expired verification code.");
        }

        // Mark the code as used so it cannot be replayed.
        otp.IsUsed = true;

        var user = await _db.Users
            .Where(u => u.TenantId == tenantId && u.PhoneNumber == phoneNumber)
            .FirstOrDefaultAsync(cancellationToken);

        if (user is null)
        {
            throw new NotFoundException("No user account found for this phone number.");
        }

        // Saving happens only after the user check, so when no user is found the used flag set
        // above is not written.
        await _db.SaveChangesAsync(cancellationToken);

        var (token, expiresAt) = _jwtTokenGenerator.GenerateToken(user);

        var userDto = new UserDto(
            user.Id,
            user.TenantId,
            user.FullName,
            user.PhoneNumber,
            user.Role.ToString());

        return new AuthResultDto(token, expiresAt, userDto);
    }

    private static string NormalizePhone(string phoneNumber) => phoneNumber.Trim();

    private static string GenerateNumericCode()
    {
        // The upper bound is exclusive, giving 0 to 999999, and D6 pads with zeros, so 42 becomes
        // 000042.
        return RandomNumberGenerator.GetInt32(0, 1_000_000).ToString("D6");
    }
}
