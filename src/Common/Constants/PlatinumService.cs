/*
 * Lists the service kinds a console title can show; Crontab is the only member.
 */
namespace Platinum.Common.Constants
{
    public enum PlatinumService
    {
        Crontab,
    }
}
