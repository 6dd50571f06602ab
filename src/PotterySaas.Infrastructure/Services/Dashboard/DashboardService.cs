/*
 * Builds dashboard figures for products with three separate database queries: a count per status
 * name, the overall total, and how many products per creator name are in the status named
 * Available.
 */
using Microsoft.EntityFrameworkCore;
using PotterySaas.Application.Dtos.Dashboard;
using PotterySaas.Application.Services.Dashboard;
using PotterySaas.Infrastructure.Persistence;

namespace PotterySaas.Infrastructure.Services.Dashboard;

public class DashboardService : IDashboardService
{
    private readonly AppDbContext _db;

    public DashboardService(AppDbContext db)
    {
        _db = db;
    }

    public async Task<DashboardSummaryDto> GetSummaryAsync(CancellationToken cancellationToken = default)
    {
        // Filtered automatically by the AppDbContext tenant query filters.
        var statusCounts = await _db.Products
            .GroupBy(p => p.StatusDefinition.Name)
            .Select(g => new StatusCountDto(g.Key, g.Count()))
            .ToListAsync(cancellationToken);

        // Taken in its own query, not summed from the status groups above.
        var totalProducts = await _db.Products.CountAsync(cancellationToken);

        // Filters on the status name text, so only a status named exactly Available counts.
        var availableByCreator = await _db.Products
            .Where(p => p.StatusDefinition.Name == "Available")
            .GroupBy(p => p.CreatorDefinition.Name)
            .Select(g => new CreatorAvailableCountDto(g.Key, g.Count()))
            .ToListAsync(cancellationToken);

        return new DashboardSummaryDto(statusCounts, totalProducts, availableByCreator);
    }
}
