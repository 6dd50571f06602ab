/*
 * Reads and replaces the workspace's pricing and code settings: default base price, price rounding
 * step and product code pattern. Both routes pass through to the settings service with no
 * workspace id taken here.
 */
using Microsoft.AspNetCore.Mvc;
using PotterySaas.Application.Dtos.TenantSettingsDtos;
using PotterySaas.Application.Services.TenantSettingsService;

namespace PotterySaas.Api.Controllers;

[ApiController]
[Route("api/[controller]")]
public class TenantSettingsController : ControllerBase
{
    private readonly ITenantSettingsService _tenantSettingsService;

    public TenantSettingsController(ITenantSettingsService tenantSettingsService)
    {
        _tenantSettingsService = tenantSettingsService;
    }

    [HttpGet]
    public Task<TenantSettingsDto> Get(CancellationToken cancellationToken = default) =>
        _tenantSettingsService.GetAsync(cancellationToken);

    /// <summary>
    /// PUT replaces all three values at once; a null default base price is a value to store, not an
    /// omission.
    /// </summary>
    [HttpPut]
    public Task<TenantSettingsDto> Update(UpdateTenantSettingsDto dto, CancellationToken cancellationToken = default) =>
        _tenantSettingsService.UpdateAsync(dto, cancellationToken);
}
