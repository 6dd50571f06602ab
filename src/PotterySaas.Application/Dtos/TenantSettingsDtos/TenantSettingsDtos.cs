/*
 * Workspace pricing and code settings, read and written with the same three fields.
 */
namespace PotterySaas.Application.Dtos.TenantSettingsDtos;

public record TenantSettingsDto(decimal? DefaultBasePrice, decimal PriceRoundingStep, string CodePattern);

public record UpdateTenantSettingsDto(decimal? DefaultBasePrice, decimal PriceRoundingStep, string CodePattern);
