/*
 * Names seven kinds of definition, matching Product's seven Definition links.
 */
namespace PotterySaas.Domain.Enums;

public enum DefinitionType
{
    Size,
    Type,
    Method,
    Material,
    Creator,
    Place,
    ProductStatus
}
