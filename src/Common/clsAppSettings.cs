using System;

namespace DaldaTra.Common
{
    /// <summary>
    /// Query_Timeout is read each time a reader creates a command, so a change applies only to
    /// commands created afterwards.
    /// </summary>
    public static class clsAppSettings
    {
        // seconds a database command may run before it times out
        public static Int32 Query_Timeout { get; set; } = 30;
    }
}
