/*
 * Exposes the two-step SMS sign-in: request-otp asks the auth service to send a code, then
 * verify-otp exchanges phone and code for a token result. Both calls hand the service the tenant
 * id from ICurrentTenantService, which for a caller without a token comes from the header lookup.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using PotterySaas.Application.Common;
using PotterySaas.Application.Dtos.Auth;
using PotterySaas.Application.Services.Auth;

namespace PotterySaas.Api.Controllers;

/// <summary>Sign-in by SMS code. The workspace is named by the X-Tenant-Slug header (none: the super admin).</summary>
[ApiController]
[Route("api/[controller]")]
[AllowAnonymous]
public class AuthController : ControllerBase
{
    private readonly IAuthService _authService;
    private readonly ICurrentTenantService _currentTenant;

    public AuthController(IAuthService authService, ICurrentTenantService currentTenant)
    {
        _authService = authService;
        _currentTenant = currentTenant;
    }

    [HttpPost("request-otp")]
    public async Task<IActionResult> RequestOtp(RequestOtpDto dto, CancellationToken cancellationToken = default)
    {
        // Answers 204 with no body; failures such as an unknown workspace slug arrive as
        // exceptions that the middleware in Program.cs turns into 404, 400 or 429.
        await _authService.RequestOtpAsync(_currentTenant.TenantId, dto.PhoneNumber, cancellationToken);
        return NoContent();
    }

    [HttpPost("verify-otp")]
    public Task<AuthResultDto> VerifyOtp(VerifyOtpDto dto, CancellationToken cancellationToken = default) =>
        _authService.VerifyOtpAsync(_currentTenant.TenantId, dto.PhoneNumber, dto.Code, cancellationToken);
}
