/*
 * Builds the dashboard summary; it takes no workspace id as input.
 */
using PotterySaas.Application.Dtos.Dashboard;

namespace PotterySaas.Application.Services.Dashboard;

public interface IDashboardService
{
    Task<DashboardSummaryDto> GetSummaryAsync(CancellationToken cancellationToken = default);
}
