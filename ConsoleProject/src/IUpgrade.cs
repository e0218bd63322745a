namespace JallavexUpgradeProject
{
    public interface IUpgrade
    {
        /// <summary>
        /// True when the synchronizer's files were replaced by a newer version; false when it is
        /// already current or the upgrade failed.
        /// </summary>
        bool DoUpgrade();
    }
}
