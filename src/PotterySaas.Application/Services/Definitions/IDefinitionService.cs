/*
 * Lists definitions, optionally narrowed by a type given as text, and creates, updates and deletes
 * them by id; no workspace id is passed in.
 */
using PotterySaas.Application.Dtos.Definitions;

namespace PotterySaas.Application.Services.Definitions;

public interface IDefinitionService
{
    Task<List<DefinitionDto>> GetAllAsync(string? type, CancellationToken cancellationToken = default);
    Task<DefinitionDto> CreateAsync(CreateDefinitionDto dto, CancellationToken cancellationToken = default);
    Task<DefinitionDto> UpdateAsync(Guid id, UpdateDefinitionDto dto, CancellationToken cancellationToken = default);
    Task DeleteAsync(Guid id, CancellationToken cancellationToken = default);
}
