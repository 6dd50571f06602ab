/*
 * Per-tenant settings: an optional default base price, a price rounding step, a code pattern and
 * the last code sequence number used.
 */
namespace PotterySaas.Domain.Entities;

public class TenantSettings
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public decimal? DefaultBasePrice { get; set; }
    public decimal PriceRoundingStep { get; set; }
    public string CodePattern { get; set; } = string.Empty;
    public int LastCodeSequence { get; set; }
}
