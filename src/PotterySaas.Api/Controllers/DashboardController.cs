/*
 * Serves the dashboard summary in one GET, leaving the counting of products by status and by
 * creator to the dashboard service.
 */
using Microsoft.AspNetCore.Mvc;
using PotterySaas.Application.Dtos.Dashboard;
using PotterySaas.Application.Services.Dashboard;

namespace PotterySaas.Api.Controllers;

[ApiController]
[Route("api/[controller]")]
public class DashboardController : ControllerBase
{
    private readonly IDashboardService _dashboardService;

    public DashboardController(IDashboardService dashboardService)
    {
        _dashboardService = dashboardService;
    }

    [HttpGet]
    public Task<DashboardSummaryDto> Get(CancellationToken cancellationToken = default) =>
        _dashboardService.GetSummaryAsync(cancellationToken);
}
