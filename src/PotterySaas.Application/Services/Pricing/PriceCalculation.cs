namespace PotterySaas.Application.Services.Pricing;

public record PriceCalculationInput(
    decimal? BasePrice,
    decimal? TenantDefaultBasePrice,
    decimal SizeMultiplier,
    decimal TypeMultiplier,
    decimal MethodMultiplier,
    decimal MaterialMultiplier,
    decimal CreatorMultiplier,
    decimal Step);

public record PriceCalculationResult(decimal? SuggestedPrice);

public interface IPriceCalculationService
{
    PriceCalculationResult Calculate(PriceCalculationInput input);
}

/// <summary>
/// Suggested price = (base price, else the workspace's default) x the five multipliers,
/// rounded to the nearest multiple of the rounding step. No base price at all: no suggestion.
/// </summary>
public class PriceCalculationService : IPriceCalculationService
{
    public PriceCalculationResult Calculate(PriceCalculationInput input)
    {
        var basePrice = input.BasePrice ?? input.TenantDefaultBasePrice;
        if (basePrice is null)
            return new PriceCalculationResult(null);

        var price = basePrice.Value * input.SizeMultiplier * input.TypeMultiplier * input.MethodMultiplier
                    * input.MaterialMultiplier * input.CreatorMultiplier;
        return new PriceCalculationResult(RoundToStep(price, input.Step));
    }

    private static decimal RoundToStep(decimal price, decimal step) =>
        step > 0 ? Math.Round(price / step, MidpointRounding.AwayFromZero) * step : price;
}
