/*
 * Raised when a main-server reply reports maintenance status; it has a fixed message and carries
 * no data.
 */
using System;

namespace midaRex.Pos.Synchronization.Clients
{
    internal class MaintenanceOnServerException : ApplicationException
    {
        public MaintenanceOnServerException()
            : base("Main server declined synchronization because maintenance window is turned on")
        {
            
        }
    }
}
