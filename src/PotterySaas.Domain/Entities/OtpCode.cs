/*
 * One code issued to a phone number, with its expiry, a used flag, a count of failed attempts and
 * an optional tenant.
 */
namespace PotterySaas.Domain.Entities;

public class OtpCode
{
    public Guid Id { get; set; }
    public Guid? TenantId { get; set; }
    public string PhoneNumber { get; set; } = string.Empty;
    public string Code { get; set; } = string.Empty;
    public DateTime ExpiresAt { get; set; }
    public bool IsUsed { get; set; }
    public int FailedAttempts { get; set; }
    public DateTime CreatedAt { get; set; }
}
