using System;

namespace OBVOZA
{
    /// <summary>
    /// Raised by FVServer.EndChange when the client settings of a server were changed.
    /// </summary>
    public delegate void FVServerChanged(FVServer server, EventArgs e);
}
