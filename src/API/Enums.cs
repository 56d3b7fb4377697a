/*
 * Result codes returned by the Calls methods. Each ConnectionFailed covers any exception raised
 * during the call. Other members are chosen from the reply's root element name, and sometimes its
 * exact error text.
 */
namespace Garlerel.API
{
    public enum AddAlbumResult
    {
        Success,
        Failed,
        ConnectionFailed,
    }

    public enum AddImageResult
    {
        Success,
        ImageExists,
        Failed,
        ConnectionFailed,
    }

    public enum AddMachineResult
    {
        Success,
        MachineExists,
        ConnectionFailed,
    }

    public enum AddUserResult
    {
        Success,
        /// <summary>
        /// AddUser returns this for any reply that is neither success nor the exact
        /// email-already-used error text.
        /// </summary>
        UserExists,
        EmailUsed,
        ConnectionFailed,
    }

    public enum ChangePasswordResult
    {
        Success,
        /// <summary>
        /// ChangePassword returns this for any reply other than success or the exact old-password
        /// error.
        /// </summary>
        NoSuchUserExists,
        OldPasswordIncorrect,
        ConnectionFailed,
    }

    public enum DeleteAlbumResult
    {
        Success,
        Failed,
        ConnectionFailed,
    }

    public enum DeleteImageResult
    {
        Success,
        Failed,
        ConnectionFailed,
    }

    public enum LoginUserResult
    {
        Success,
        /// <summary>
        /// GetUserInfo returns this only when the service answers with a protocol error.
        /// </summary>
        NoMatch,
        ConnectionFailed,
    }

    public enum RenameAlbumResult
    {
        Success,
        Failed,
        ConnectionFailed,
    }

    public enum RenameImageResult
    {
        Success,
        Failed,
        ConnectionFailed,
    }
}
