namespace Garlerel.Windows.XP
{
    /// <summary>
    /// A separate copy of the enum, not the same type as Garlerel.Windows.AccountType.
    /// </summary>
    public enum AccountType
    {
        Basic,
        Premium,
        Professional
    }
}
