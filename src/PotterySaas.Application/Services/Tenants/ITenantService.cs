/*
 * Lists, creates and updates workspaces; creation takes the first admin's details along with the
 * workspace.
 */
using PotterySaas.Application.Dtos.Tenants;

namespace PotterySaas.Application.Services.Tenants;

public interface ITenantService
{
    Task<List<TenantDto>> GetAllAsync(CancellationToken cancellationToken = default);
    Task<TenantDto> CreateAsync(CreateTenantDto dto, CancellationToken cancellationToken = default);
    Task<TenantDto> UpdateAsync(Guid id, UpdateTenantDto dto, CancellationToken cancellationToken = default);
}
