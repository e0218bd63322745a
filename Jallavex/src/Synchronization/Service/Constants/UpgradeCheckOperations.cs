/*
 * Two upgrade check modes; Immediate is zero, so it is the default value.
 */
namespace Jallavex.Synchronization.Service.Constants
{
    public enum UpgradeCheckOperations
    {
        Immediate,
        Linger
    }
}
