/*
 * Three account levels; Garlerel.Windows.XP declares a separate copy.
 */
namespace Garlerel.Windows
{
    public enum AccountType
    {
        Basic,
        Premium,
        Professional
    }
}
