/*
 * Finds a customer by phone, giving null when none matches, and creates customers.
 */
using PotterySaas.Application.Dtos.Customers;

namespace PotterySaas.Application.Services.Customers;

public interface ICustomerService
{
    Task<CustomerDto?> FindByPhoneAsync(string phone, CancellationToken cancellationToken = default);
    Task<CustomerDto> CreateAsync(CreateCustomerDto dto, CancellationToken cancellationToken = default);
}
