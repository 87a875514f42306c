/*
 * Sends password reset emails asynchronously; supportUrl defaults to "#" when the caller omits it.
 */
using System.Threading.Tasks;

namespace CysaRio.AgencyPortal.Logic.Services.Email
{
    public interface IEmailService
    {
        Task SendPasswordResetEmai(string email, string name, string resetLink, string tempPassword, string supportUrl = "#");
    }
}
