/*
 * Holds one image of a product: which angle it shows, its URL string and its position in the
 * display order.
 */
using PotterySaas.Domain.Enums;

namespace PotterySaas.Domain.Entities;

public class ProductImage
{
    public Guid Id { get; set; }
    public Guid ProductId { get; set; }
    public Product Product { get; set; } = null!;
    public ImageAngle Angle { get; set; }
    public string S3Url { get; set; } = string.Empty;
    public int SortOrder { get; set; }
}
