/*
 * Records and cancels product sales for the current tenant through an EF Core context, and lists
 * and fetches invoices. Create and cancel each open a database transaction, take the tenant id
 * from the injected tenant service, and move every product involved between the tenant's "Sold"
 * and "Available" status definitions. Both then save, commit, reload the invoice with its
 * customer, items and products through LoadFullInvoiceAsync, and map it with ToDto. Queries on
 * invoices, customers, products and invoice items add no tenant condition here. Only the status
 * definition lookups filter by tenant id.
 */
using Microsoft.EntityFrameworkCore;
using PotterySaas.Application.Common;
using PotterySaas.Application.Dtos.Invoices;
using PotterySaas.Application.Services.Invoices;
using PotterySaas.Domain.Entities;
using PotterySaas.Domain.Enums;
using PotterySaas.Infrastructure.Persistence;

namespace PotterySaas.Infrastructure.Services.Invoices;

public class InvoiceService : IInvoiceService
{
    private readonly AppDbContext _db;
    private readonly ICurrentTenantService _currentTenant;

    public InvoiceService(AppDbContext db, ICurrentTenantService currentTenant)
    {
        _db = db;
        _currentTenant = currentTenant;
    }

    /// <summary>
    /// Loads every invoice with its customer and items, newest date first, and maps the rows in
    /// memory. Items are included only so their count can be returned. An invoice without a loaded
    /// customer gets an empty name and phone.
    /// </summary>
    public async Task<List<InvoiceListItemDto>> GetAllAsync(CancellationToken cancellationToken = default)
    {
        var invoices = await _db.Invoices
            .Include(i => i.Customer)
            .Include(i => i.Items)
            .OrderByDescending(i => i.Date)
            .ToListAsync(cancellationToken);

        return invoices.Select(i => new InvoiceListItemDto(
            i.Id,
            i.Customer?.Name ?? string.Empty,
            i.Customer?.PhoneNumber ?? string.Empty,
            i.Date,
            i.TotalPrice,
            i.Status.ToString(),
            i.Items.Count)).ToList();
    }

    /// <summary>
    /// A missing id raises NotFoundException rather than returning null.
    /// </summary>
    public async Task<InvoiceDto> GetByIdAsync(Guid id, CancellationToken cancellationToken = default)
    {
        var invoice = await LoadFullInvoiceAsync(id, cancellationToken)
            ?? throw new NotFoundException("Invoice not found.");

        return ToDto(invoice);
    }

    /// <summary>
    /// Every check runs before anything is written, so a rejected request leaves the database
    /// unchanged.
    /// </summary>
    public async Task<InvoiceDto> CreateAsync(CreateInvoiceDto dto, Guid createdByUserId, CancellationToken cancellationToken = default)
    {
        if (dto.Items is null || dto.Items.Count == 0)
            throw new BusinessRuleException("An invoice must contain at least one product.");

        var tenantId = RequireTenantId();

        await using var transaction = await _db.Database.BeginTransactionAsync(cancellationToken);

        // The phone is trimmed both for the lookup and for storage, so " 0555 " and "0555" resolve
        // to the same customer.
        var normalizedPhone = dto.CustomerPhone.Trim();
        var customer = await _db.Customers.FirstOrDefaultAsync(c => c.PhoneNumber == normalizedPhone, cancellationToken);
        if (customer is null)
        {
            if (string.IsNullOrWhiteSpace(dto.CustomerName))
                throw new BusinessRuleException("Customer not found for this phone number; a name is required to create a new customer.");

            // The new customer is only tracked here. It is written by the single SaveChangesAsync
            // call below, or discarded if a later check throws.
            customer = new Customer { Id = Guid.NewGuid(), TenantId = tenantId, Name = dto.CustomerName.Trim(), PhoneNumber = normalizedPhone, CreatedAt = DateTime.UtcNow };
            _db.Customers.Add(customer);
        }

        var productIds = dto.Items.Select(i => i.ProductId).ToList();
        // For example, items for products A, A and B give 3 ids but only 2 distinct ones, so the
        // request is rejected.
        if (productIds.Count != productIds.Distinct().Count())
            throw new BusinessRuleException("A product can appear only once in an invoice.");
        var products = await _db.Products.Include(p => p.StatusDefinition).Where(p => productIds.Contains(p.Id)).ToListAsync(cancellationToken);

        // Because the ids are already known to be distinct, any shortfall means a missing product.
        // For example, 3 requested and 2 found throws.
        if (products.Count != productIds.Count)
            throw new BusinessRuleException("One or more products could not be found.");

        // An item on any active invoice blocks the whole request. Items on canceled invoices are
        // ignored, so products freed by CancelAsync can be sold again.
        var alreadySold = await _db.InvoiceItems.Where(ii => productIds.Contains(ii.ProductId) && ii.Invoice.Status == InvoiceStatus.Active).Select(ii => ii.ProductId).ToListAsync(cancellationToken);
        if (alreadySold.Count > 0)
            throw new BusinessRuleException("One or more products already belong to an active invoice.");

        foreach (var product in products)
        {
            // The status name is compared ignoring case. A product whose status definition is not
            // loaded has a null name and counts as unavailable.
            if (!string.Equals(product.StatusDefinition?.Name, "Available", StringComparison.OrdinalIgnoreCase))
                throw new BusinessRuleException($"Product '{product.Name}' ({product.Code}) is not available for sale.");
        }

        var soldDefinition = await _db.Definitions.FirstOrDefaultAsync(
            d => d.TenantId == tenantId && d.DefinitionType == DefinitionType.ProductStatus && d.Name == "Sold", cancellationToken);

        if (soldDefinition is null)
            throw new BusinessRuleException("No 'Sold' status definition is configured for this tenant.");

        var invoice = new Invoice
        {
            Id = Guid.NewGuid(),
            TenantId = tenantId,
            CustomerId = customer.Id,
            Date = DateTime.UtcNow,
            Status = InvoiceStatus.Active,
            CreatedByUserId = createdByUserId,
            TotalPrice = 0m
        };

        // The total is the sum of the prices sent in the request, not any price stored on the
        // product. For example, 25.00 and 40.50 give 65.50.
        decimal total = 0m;
        foreach (var itemInput in dto.Items)
        {
            // First cannot fail here, because every requested id was matched to a loaded product
            // above.
            var product = products.First(p => p.Id == itemInput.ProductId);
            product.StatusDefinitionId = soldDefinition.Id;
            product.UpdatedAt = DateTime.UtcNow;

            invoice.Items.Add(new InvoiceItem
            {
                Id = Guid.NewGuid(),
                InvoiceId = invoice.Id,
                ProductId = product.Id,
                Price = itemInput.Price
            });

            total += itemInput.Price;
        }

        invoice.TotalPrice = total;
        _db.Invoices.Add(invoice);

        // One save writes the customer, product status changes, invoice and items together. If it
        // or the commit throws, the transaction is disposed uncommitted and rolled back.
        await _db.SaveChangesAsync(cancellationToken);
        await transaction.CommitAsync(cancellationToken);

        // The invoice is reloaded after commit so that the DTO carries customer and product names.
        var created = await LoadFullInvoiceAsync(invoice.Id, cancellationToken)
            ?? throw new NotFoundException("Invoice not found after creation.");

        return ToDto(created);
    }

    /// <summary>
    /// Reverses a sale: it returns the invoice's products to "Available" and marks the invoice
    /// canceled with time and user.
    /// </summary>
    public async Task<InvoiceDto> CancelAsync(Guid id, Guid canceledByUserId, CancellationToken cancellationToken = default)
    {
        var tenantId = RequireTenantId();

        await using var transaction = await _db.Database.BeginTransactionAsync(cancellationToken);

        var invoice = await _db.Invoices.Include(i => i.Items).FirstOrDefaultAsync(i => i.Id == id, cancellationToken)
            ?? throw new NotFoundException("Invoice not found.");

        // Only an already canceled invoice is refused, and that invoice is left untouched.
        if (invoice.Status == InvoiceStatus.Canceled)
            throw new BusinessRuleException("Invoice is already canceled.");

        var availableDefinition = await _db.Definitions.FirstOrDefaultAsync(
            d => d.TenantId == tenantId && d.DefinitionType == DefinitionType.ProductStatus && d.Name == "Available", cancellationToken)
            ?? throw new BusinessRuleException("No 'Available' status definition is configured for this tenant.");

        var productIds = invoice.Items.Select(i => i.ProductId).ToList();
        // Items whose product no longer exists are skipped silently, and the invoice is still
        // canceled.
        var products = await _db.Products.Where(p => productIds.Contains(p.Id)).ToListAsync(cancellationToken);

        foreach (var product in products)
        {
            product.StatusDefinitionId = availableDefinition.Id;
            product.UpdatedAt = DateTime.UtcNow;
        }

        invoice.Status = InvoiceStatus.Canceled;
        invoice.CanceledAt = DateTime.UtcNow;
        invoice.CanceledByUserId = canceledByUserId;

        await _db.SaveChangesAsync(cancellationToken);
        await transaction.CommitAsync(cancellationToken);

        var updated = await LoadFullInvoiceAsync(invoice.Id, cancellationToken)
            ?? throw new NotFoundException("Invoice not found after cancellation.");

        return ToDto(updated);
    }

    /// <summary>
    /// Includes the customer and each item's product, which ToDto needs for names and codes. It
    /// returns null when no invoice has the id.
    /// </summary>
    private async Task<Invoice?> LoadFullInvoiceAsync(Guid id, CancellationToken cancellationToken) =>
        await _db.Invoices
            .Include(i => i.Customer)
            .Include(i => i.Items).ThenInclude(ii => ii.Product)
            .FirstOrDefaultAsync(i => i.Id == id, cancellationToken);

    /// <summary>
    /// Used only by the writing operations. Reads never need a tenant id here.
    /// </summary>
    private Guid RequireTenantId() =>
        _currentTenant.TenantId ?? throw new BusinessRuleException("No tenant context available for this request.");

    /// <summary>
    /// Missing navigations become empty strings, and the status is sent as its enum name.
    /// </summary>
    private static InvoiceDto ToDto(Invoice i) => new(
        i.Id,
        i.CustomerId,
        i.Customer?.Name ?? string.Empty,
        i.Customer?.PhoneNumber ?? string.Empty,
        i.Date,
        i.TotalPrice,
        i.Status.ToString(),
        i.CanceledAt,
        i.CanceledByUserId,
        i.CreatedByUserId,
        i.Items.Select(it => new InvoiceItemDto(it.Id, it.ProductId, it.Product?.Name ?? string.Empty, it.Product?.Code ?? string.Empty, it.Price)).ToList());
}
