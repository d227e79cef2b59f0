/*
 * Enumerates the Crontab service commands in the form the generator writes.
 */
namespace Platinum.Common.Protocols.Crontab
{
    public enum CrontabCommand
    {
        Start,
    }
}
