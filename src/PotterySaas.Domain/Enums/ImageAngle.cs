/*
 * Lists the five sides a ProductImage can show through its Angle property.
 */
namespace PotterySaas.Domain.Enums;

public enum ImageAngle
{
    Front,
    Back,
    Side,
    Top,
    Bottom
}
