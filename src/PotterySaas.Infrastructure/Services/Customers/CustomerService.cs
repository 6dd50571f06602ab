/*
 * Finds and creates customers by phone number, trimming the number before it is compared or
 * stored. Both lookups go through the context's Customers set, so the tenant query filter scopes
 * them. A duplicate number within the visible rows is rejected on creation, and results are mapped
 * to DTOs.
 */
using Microsoft.EntityFrameworkCore;
using PotterySaas.Application.Common;
using PotterySaas.Application.Dtos.Customers;
using PotterySaas.Application.Services.Customers;
using PotterySaas.Domain.Entities;
using PotterySaas.Domain.Enums;
using PotterySaas.Infrastructure.Persistence;

namespace PotterySaas.Infrastructure.Services.Customers;

public class CustomerService : ICustomerService
{
    private readonly AppDbContext _db;
    private readonly ICurrentTenantService _currentTenant;

    public CustomerService(AppDbContext db, ICurrentTenantService currentTenant)
    {
        _db = db;
        _currentTenant = currentTenant;
    }

    public async Task<CustomerDto?> FindByPhoneAsync(string phone, CancellationToken cancellationToken = default)
    {
        // Only outer whitespace is removed: " 0501 " matches "0501", but differently punctuated
        // numbers do not.
        var normalized = phone.Trim();

        var customer = await _db.Customers
            .FirstOrDefaultAsync(c => c.PhoneNumber == normalized, cancellationToken);

        return customer is null ? null : ToDto(customer);
    }

    public async Task<CustomerDto> CreateAsync(CreateCustomerDto dto, CancellationToken cancellationToken = default)
    {
        // Resolved first, so a request without a tenant fails before any database work.
        var tenantId = RequireTenantId();
        var normalizedPhone = dto.PhoneNumber.Trim();

        // The tenant filter scopes this check, so the same number can still exist under another
        // tenant.
        var exists = await _db.Customers
            .AnyAsync(c => c.PhoneNumber == normalizedPhone, cancellationToken);

        if (exists)
        {
            throw new BusinessRuleException("A customer with this phone number already exists.");
        }

        var customer = new Customer
        {
            Id = Guid.NewGuid(),
            TenantId = tenantId,
            Name = dto.Name,
            PhoneNumber = normalizedPhone,
            CreatedAt = DateTime.UtcNow
        };

        _db.Customers.Add(customer);
        await _db.SaveChangesAsync(cancellationToken);

        return ToDto(customer);
    }

    /// <summary>
    /// Throws a BusinessRuleException when the tenant service has no TenantId.
    /// </summary>
    private Guid RequireTenantId()
    {
        return _currentTenant.TenantId
            ?? throw new BusinessRuleException("No tenant context available for this request.");
    }

    /// <summary>
    /// Positional DTO arguments: id, name, phone, creation time.
    /// </summary>
    private static CustomerDto ToDto(Customer c) =>
        new(c.Id, c.Name, c.PhoneNumber, c.CreatedAt);
}
