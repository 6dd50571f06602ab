/*
 * Dashboard summary: product counts per status, the total product count, and available counts per
 * creator.
 */
namespace PotterySaas.Application.Dtos.Dashboard;

public record StatusCountDto(string Status, int Count);

public record CreatorAvailableCountDto(string Creator, int Count);

public record DashboardSummaryDto(List<StatusCountDto> StatusCounts, int TotalProducts, List<CreatorAvailableCountDto> AvailableByCreator);
