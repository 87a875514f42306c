using CysaRio.AgencyPortal.Logic.Entities;
using CysaRio.AgencyPortal.Logic.Persistence;
using CysaRio.Helpers.PortalLogic.Services;
using Microsoft.Extensions.Logging;

namespace CysaRio.AgencyPortal.Logic.Services;

/// <summary>
/// Agency site and program settings; failures are reported through the response errors.
/// </summary>
public class AgencySiteSettingsService
{
    private readonly ILogger<AgencySiteSettingsService> logger;
    private readonly AgencySiteSettingsPersistence persistence;

    public AgencySiteSettingsService(ILogger<AgencySiteSettingsService> logger, AgencySiteSettingsPersistence persistence)
    {
        this.logger = logger;
        this.persistence = persistence;
    }

    /// <summary>
    /// The program settings of the agency that the agency, franchise, office or agent code belongs
    /// to; an empty list when there are none.
    /// </summary>
    public ServiceResponse<List<AgencyProgramSettings>> GetProgramSettingsByAgencyCode(ServiceRequest<string> producerCode)
    {
        var response = new ServiceResponse<List<AgencyProgramSettings>>();
        try
        {
            response.ResponseData = this.persistence.GetProgramSettingsByAgencyCode(producerCode.RequestData);
        }
        catch (Exception ex)
        {
            this.logger.LogError(ex, ex.Message);
            response.AddError(ex.Message);
        }

        return response;
    }
}
