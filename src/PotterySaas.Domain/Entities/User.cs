/*
 * Describes a user with a name, phone number and role. TenantId is nullable, so a user need not
 * belong to any tenant.
 */
using PotterySaas.Domain.Enums;

namespace PotterySaas.Domain.Entities;

public class User
{
    public Guid Id { get; set; }
    public Guid? TenantId { get; set; }
    public string FullName { get; set; } = string.Empty;
    public string PhoneNumber { get; set; } = string.Empty;
    public UserRole Role { get; set; }
    public DateTime CreatedAt { get; set; }
}
