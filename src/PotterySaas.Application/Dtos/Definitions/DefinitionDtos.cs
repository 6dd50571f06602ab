/*
 * Definition shapes for read, create and update; the type travels as text, create defaults to sort
 * order 0 and active, and update carries no type.
 */
namespace PotterySaas.Application.Dtos.Definitions;

public record DefinitionDto(Guid Id, string DefinitionType, string Name, decimal PriceMultiplier, string? CodePrefix, int SortOrder, bool IsActive);

public record CreateDefinitionDto(string DefinitionType, string Name, decimal PriceMultiplier, string? CodePrefix, int SortOrder = 0, bool IsActive = true);

public record UpdateDefinitionDto(string Name, decimal PriceMultiplier, string? CodePrefix, int SortOrder = 0, bool IsActive = true);
