/*
 * A customer as returned to clients, and the name and phone needed to create one.
 */
namespace PotterySaas.Application.Dtos.Customers;

public record CustomerDto(Guid Id, string Name, string PhoneNumber, DateTime CreatedAt);

public record CreateCustomerDto(string Name, string PhoneNumber);
