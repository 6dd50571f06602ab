/*
 * Lets the super admin list, create and update workspaces through the tenant service.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using PotterySaas.Application.Dtos.Tenants;
using PotterySaas.Application.Services.Tenants;
using PotterySaas.Domain.Enums;

namespace PotterySaas.Api.Controllers;

[ApiController]
[Route("api/[controller]")]
[Authorize(Roles = nameof(UserRole.SuperAdmin))]
public class TenantsController : ControllerBase
{
    private readonly ITenantService _tenantService;

    public TenantsController(ITenantService tenantService)
    {
        _tenantService = tenantService;
    }

    [HttpGet]
    public Task<List<TenantDto>> GetAll(CancellationToken cancellationToken = default) =>
        _tenantService.GetAllAsync(cancellationToken);

    /// <summary>
    /// Creation also takes the full name and phone number of the workspace's first admin user.
    /// </summary>
    [HttpPost]
    public Task<TenantDto> Create(CreateTenantDto dto, CancellationToken cancellationToken = default) =>
        _tenantService.CreateAsync(dto, cancellationToken);

    [HttpPut("{id:guid}")]
    public Task<TenantDto> Update(Guid id, UpdateTenantDto dto, CancellationToken cancellationToken = default) =>
        _tenantService.UpdateAsync(id, dto, cancellationToken);
}
