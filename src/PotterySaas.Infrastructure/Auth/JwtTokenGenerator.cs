/*
 * Builds signed JSON Web Tokens for users who sign in. JwtOptions supplies the issuer, audience,
 * shared key and lifetime. GenerateToken turns a User into claims, adds the tenant claims only
 * when the user has a tenant, and signs the token with HMAC-SHA256. The slug is read from
 * ICurrentTenantService, so that service must already hold the current request's slug before
 * GenerateToken runs.
 */
using System.Security.Claims;
using System.Text;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;
using PotterySaas.Application.Common;
using PotterySaas.Domain.Entities;

namespace PotterySaas.Infrastructure.Auth;

public class JwtOptions
{
    public string Issuer { get; set; } = "PotterySaas";
    public string Audience { get; set; } = "PotterySaas";

    /// <summary>HMAC-SHA256 signing key: at least 32 characters.</summary>
    public string Key { get; set; } = string.Empty;

    /// <summary>
    /// The default of 720 minutes gives each token a 12-hour life.
    /// </summary>
    public int ExpiryMinutes { get; set; } = 720;

    /// <summary>
    /// The key bytes are the UTF-8 encoding of Key, so 32 ASCII characters give a 256-bit key.
    /// </summary>
    public SymmetricSecurityKey SigningKey() => new(Encoding.UTF8.GetBytes(Key));
}

/// <summary>
/// Issues the sign-in token. Besides the user's id and role it carries the workspace
/// (tenant_id, and tenant_slug named by the sign-in request) that CurrentTenantService reads back.
/// </summary>
public class JwtTokenGenerator : IJwtTokenGenerator
{
    public const string TenantIdClaim = "tenant_id";
    public const string TenantSlugClaim = "tenant_slug";

    private readonly JwtOptions _options;
    private readonly ICurrentTenantService _currentTenant;

    public JwtTokenGenerator(IOptions<JwtOptions> options, ICurrentTenantService currentTenant)
    {
        _options = options.Value;
        _currentTenant = currentTenant;
    }

    public (string Token, DateTime ExpiresAt) GenerateToken(User user)
    {
        // The expiry is computed once, so the returned ExpiresAt is the same instant written into
        // the token.
        var expiresAt = DateTime.UtcNow.AddMinutes(_options.ExpiryMinutes);
        var claims = new Dictionary<string, object>
        {
            [ClaimTypes.NameIdentifier] = user.Id.ToString(),
            [ClaimTypes.Role] = user.Role.ToString()
        };
        // Users without a tenant get neither a tenant_id nor a tenant_slug claim.
        if (user.TenantId is not null)
        {
            claims[TenantIdClaim] = user.TenantId.Value.ToString();
            // If no slug is known, the claim is still written, holding an empty string.
            claims[TenantSlugClaim] = _currentTenant.TenantSlug ?? string.Empty;
        }

        var token = new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
        {
            Issuer = _options.Issuer,
            Audience = _options.Audience,
            Claims = claims,
            Expires = expiresAt,
            SigningCredentials = new SigningCredentials(_options.SigningKey(), SecurityAlgorithms.HmacSha256)
        });
        return (token, expiresAt);
    }
}
