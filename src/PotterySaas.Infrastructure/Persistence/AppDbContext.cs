/*
 * Entity Framework Core context that exposes the application's tables and limits every query to
 * the current tenant. Entity mappings come from configuration classes in this assembly, and tenant
 * filters are added on top. The filters read the injected tenant service when each query runs, so
 * the same model serves every request. Child rows (product images, invoice items) are scoped
 * through their parent's tenant.
 */
using Microsoft.EntityFrameworkCore;
using PotterySaas.Application.Common;
using PotterySaas.Domain.Entities;
using System.Reflection;

namespace PotterySaas.Infrastructure.Persistence;

public class AppDbContext : DbContext
{
    /// <summary>
    /// Read inside each query filter when a query executes, not when the model is built, so results
    /// follow this instance's tenant state.
    /// </summary>
    private readonly ICurrentTenantService _currentTenant;

    public AppDbContext(DbContextOptions<AppDbContext> options, ICurrentTenantService currentTenant)
        : base(options)
    {
        _currentTenant = currentTenant;
    }

    public DbSet<Tenant> Tenants => Set<Tenant>();
    public DbSet<TenantSettings> TenantSettings => Set<TenantSettings>();
    public DbSet<User> Users => Set<User>();
    public DbSet<OtpCode> OtpCodes => Set<OtpCode>();
    public DbSet<Definition> Definitions => Set<Definition>();
    public DbSet<Product> Products => Set<Product>();
    public DbSet<ProductImage> ProductImages => Set<ProductImage>();
    public DbSet<Customer> Customers => Set<Customer>();
    public DbSet<Invoice> Invoices => Set<Invoice>();
    public DbSet<InvoiceItem> InvoiceItems => Set<InvoiceItem>();

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        base.OnModelCreating(modelBuilder);

        // Runs before the filters below. A later HasQueryFilter call on the same entity replaces
        // an earlier one, so these filters override any set in configuration classes.
        modelBuilder.ApplyConfigurationsFromAssembly(Assembly.GetExecutingAssembly());

        // Global query filters: tenant-aware entities are automatically scoped to the
        // current tenant context (TenantId). A SuperAdmin sees all tenants' data, except
        // for users, where only users without a tenant are visible.

        modelBuilder.Entity<Definition>().HasQueryFilter(
            e => _currentTenant.IsSuperAdmin
                 || e.TenantId == _currentTenant.TenantId);

        modelBuilder.Entity<Product>().HasQueryFilter(
            e => _currentTenant.IsSuperAdmin
                 || e.TenantId == _currentTenant.TenantId);

        modelBuilder.Entity<Customer>().HasQueryFilter(
            e => _currentTenant.IsSuperAdmin
                 || e.TenantId == _currentTenant.TenantId);

        modelBuilder.Entity<Invoice>().HasQueryFilter(
            e => _currentTenant.IsSuperAdmin
                 || e.TenantId == _currentTenant.TenantId);

        // Unlike the others this is a choice rather than an OR: a SuperAdmin gets tenantless users
        // only, and a tenant user gets only that tenant's users.
        modelBuilder.Entity<User>().HasQueryFilter(
            e => _currentTenant.IsSuperAdmin
                 ? e.TenantId == null
                 : e.TenantId == _currentTenant.TenantId);

        // Images and invoice items are matched through their parent's TenantId, so filtered
        // queries must join the product or invoice.
        modelBuilder.Entity<ProductImage>().HasQueryFilter(
            e => _currentTenant.IsSuperAdmin
                 || e.Product.TenantId == _currentTenant.TenantId);

        modelBuilder.Entity<InvoiceItem>().HasQueryFilter(
            e => _currentTenant.IsSuperAdmin
                 || e.Invoice.TenantId == _currentTenant.TenantId);
    }
}
