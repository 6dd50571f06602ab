/*
 * Lists, reads, creates and cancels invoices through the invoice service. Create and cancel also
 * pass the signed-in user's id, read from the token's name identifier claim, so the service can
 * record who made or canceled the invoice.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Mvc;
using PotterySaas.Application.Dtos.Invoices;
using PotterySaas.Application.Services.Invoices;

namespace PotterySaas.Api.Controllers;

[ApiController]
[Route("api/[controller]")]
public class InvoicesController : ControllerBase
{
    private readonly IInvoiceService _invoiceService;

    public InvoicesController(IInvoiceService invoiceService)
    {
        _invoiceService = invoiceService;
    }

    [HttpGet]
    public Task<List<InvoiceListItemDto>> GetAll(CancellationToken cancellationToken = default) =>
        _invoiceService.GetAllAsync(cancellationToken);

    [HttpGet("{id:guid}")]
    public Task<InvoiceDto> Get(Guid id, CancellationToken cancellationToken = default) =>
        _invoiceService.GetByIdAsync(id, cancellationToken);

    [HttpPost]
    public Task<InvoiceDto> Create(CreateInvoiceDto dto, CancellationToken cancellationToken = default) =>
        _invoiceService.CreateAsync(dto, UserId, cancellationToken);

    [HttpPost("{id:guid}/cancel")]
    public Task<InvoiceDto> Cancel(Guid id, CancellationToken cancellationToken = default) =>
        _invoiceService.CancelAsync(id, UserId, cancellationToken);

    /// <summary>
    /// Guid.Parse throws if the claim is missing or not a GUID; every route here requires an
    /// authenticated user, and the name identifier claim is expected to hold that user's id.
    /// </summary>
    private Guid UserId => Guid.Parse(User.FindFirstValue(ClaimTypes.NameIdentifier)!);
}
