/*
 * Reads and replaces the pricing and code settings; neither call takes a workspace id.
 */
using PotterySaas.Application.Dtos.TenantSettingsDtos;

namespace PotterySaas.Application.Services.TenantSettingsService;

public interface ITenantSettingsService
{
    Task<TenantSettingsDto> GetAsync(CancellationToken cancellationToken = default);
    Task<TenantSettingsDto> UpdateAsync(UpdateTenantSettingsDto dto, CancellationToken cancellationToken = default);
}
