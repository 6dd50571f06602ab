/*
 * Lets a signed-in caller look up a customer by phone number and create one, passing each call
 * straight to the customer service.
 */
using Microsoft.AspNetCore.Mvc;
using PotterySaas.Application.Dtos.Customers;
using PotterySaas.Application.Services.Customers;

namespace PotterySaas.Api.Controllers;

[ApiController]
[Route("api/[controller]")]
public class CustomersController : ControllerBase
{
    private readonly ICustomerService _customerService;

    public CustomersController(ICustomerService customerService)
    {
        _customerService = customerService;
    }

    [HttpGet("by-phone")]
    public async Task<ActionResult<CustomerDto>> GetByPhone([FromQuery] string phone, CancellationToken cancellationToken = default) =>
        await _customerService.FindByPhoneAsync(phone, cancellationToken) is { } customer ? customer : NotFound();

    [HttpPost]
    public Task<CustomerDto> Create(CreateCustomerDto dto, CancellationToken cancellationToken = default) =>
        _customerService.CreateAsync(dto, cancellationToken);
}
