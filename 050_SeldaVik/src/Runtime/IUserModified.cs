using System;

namespace SeldaVik.Runtime
{
    /// <summary>
    /// Allows user to restore a value to it's last committed state.
    /// </summary>
    public interface IUserModified
    {
        /// <summary>
        /// IsModified reports unsaved user changes; ResetUserData returns an Action and does not
        /// reset by itself.
        /// </summary>
        bool IsModified { get; }

        Action ResetUserData();
    }
}
