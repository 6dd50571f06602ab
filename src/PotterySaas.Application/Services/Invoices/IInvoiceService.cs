/*
 * Lists, reads, creates and cancels invoices; create and cancel take the acting user's id so the
 * invoice can record it.
 */
using PotterySaas.Application.Dtos.Invoices;

namespace PotterySaas.Application.Services.Invoices;

public interface IInvoiceService
{
    Task<List<InvoiceListItemDto>> GetAllAsync(CancellationToken cancellationToken = default);
    Task<InvoiceDto> GetByIdAsync(Guid id, CancellationToken cancellationToken = default);
    Task<InvoiceDto> CreateAsync(CreateInvoiceDto dto, Guid createdByUserId, CancellationToken cancellationToken = default);
    Task<InvoiceDto> CancelAsync(Guid id, Guid canceledByUserId, CancellationToken cancellationToken = default);
}
