/*
 * Offers list, create, update and delete for definitions, the lookup rows that products point at
 * by id, with each call passed unchanged to the definition service.
 */
using Microsoft.AspNetCore.Mvc;
using PotterySaas.Application.Dtos.Definitions;
using PotterySaas.Application.Services.Definitions;

namespace PotterySaas.Api.Controllers;

[ApiController]
[Route("api/[controller]")]
public class DefinitionsController : ControllerBase
{
    private readonly IDefinitionService _definitionService;

    public DefinitionsController(IDefinitionService definitionService)
    {
        _definitionService = definitionService;
    }

    /// <summary>
    /// The optional type query value is handed on as text; when absent it arrives as null, and how
    /// that filters is left to the service.
    /// </summary>
    [HttpGet]
    public Task<List<DefinitionDto>> GetAll([FromQuery] string? type, CancellationToken cancellationToken = default) =>
        _definitionService.GetAllAsync(type, cancellationToken);

    [HttpPost]
    public Task<DefinitionDto> Create(CreateDefinitionDto dto, CancellationToken cancellationToken = default) =>
        _definitionService.CreateAsync(dto, cancellationToken);

    /// <summary>
    /// The GUID route constraint keeps other segments from matching; the body carries no definition
    /// type, so an update cannot change a definition's type.
    /// </summary>
    [HttpPut("{id:guid}")]
    public Task<DefinitionDto> Update(Guid id, UpdateDefinitionDto dto, CancellationToken cancellationToken = default) =>
        _definitionService.UpdateAsync(id, dto, cancellationToken);

    [HttpDelete("{id:guid}")]
    public async Task<IActionResult> Delete(Guid id, CancellationToken cancellationToken = default)
    {
        await _definitionService.DeleteAsync(id, cancellationToken);
        return NoContent();
    }
}
