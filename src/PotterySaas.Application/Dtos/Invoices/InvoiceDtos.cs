/*
 * Invoice shapes: creation names the customer by phone with an optional name and lists product ids
 * with their prices; the full invoice adds cancel details, its creator and items, while the list
 * view gives only an item count.
 */
namespace PotterySaas.Application.Dtos.Invoices;

public record CreateInvoiceItemDto(Guid ProductId, decimal Price);

public record CreateInvoiceDto(string CustomerPhone, string? CustomerName, List<CreateInvoiceItemDto> Items);

public record InvoiceListItemDto(Guid Id, string CustomerName, string CustomerPhone, DateTime Date, decimal TotalPrice, string Status, int ItemCount);

public record InvoiceItemDto(Guid Id, Guid ProductId, string ProductName, string ProductCode, decimal Price);

public record InvoiceDto(
    Guid Id, Guid CustomerId, string CustomerName, string CustomerPhone, DateTime Date, decimal TotalPrice, string Status,
    DateTime? CanceledAt, Guid? CanceledByUserId, Guid CreatedByUserId, List<InvoiceItemDto> Items);
