using PotterySaas.Domain.Enums;

namespace PotterySaas.Domain.Entities;

/// <summary>
/// A sale to one customer in one workspace, with a stored total, a status, the creating user, a
/// nullable cancel time and canceling user, and its line items.
/// </summary>
public class Invoice
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CustomerId { get; set; }
    public Customer Customer { get; set; } = null!;
    public DateTime Date { get; set; }
    public decimal TotalPrice { get; set; }
    public InvoiceStatus Status { get; set; }
    public Guid CreatedByUserId { get; set; }
    public DateTime? CanceledAt { get; set; }
    public Guid? CanceledByUserId { get; set; }
    public ICollection<InvoiceItem> Items { get; set; } = new List<InvoiceItem>();
}
