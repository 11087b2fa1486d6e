/*
 * Holds a NetworkUser given at construction, rejecting null.
 */
using System;

namespace SeldaVik.Core.Commands.Network
{
    public class NetworkUserCommandSource
    {
        private readonly NetworkUser networkUser;

        public NetworkUserCommandSource(NetworkUser networkUser)
        {
            if (networkUser == null) throw new ArgumentNullException("networkUser");
            this.networkUser = networkUser;
        }
    }
}
