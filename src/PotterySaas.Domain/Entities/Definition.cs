/*
 * A workspace's lookup value of one definition type, carrying a price multiplier, an optional code
 * prefix, a sort order and an active flag.
 */
using PotterySaas.Domain.Enums;

namespace PotterySaas.Domain.Entities;

public class Definition
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public DefinitionType DefinitionType { get; set; }
    public string Name { get; set; } = string.Empty;
    public decimal PriceMultiplier { get; set; }
    public string? CodePrefix { get; set; }
    public int SortOrder { get; set; }
    public bool IsActive { get; set; }
}
