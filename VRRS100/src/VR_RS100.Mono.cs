/*
 * Stand-in for the Windows service control manager's start-time extension under Mono:
 * mono-service has no wait hints, and Mono's ServiceBase.RequestAdditionalTime throws
 * NotImplementedException, which OnStart would take for a failed start. Elsewhere the call goes
 * to ServiceBase as before.
 */
using System;

namespace VRRS100
{
    public partial class VR_RS100
    {
        private new void RequestAdditionalTime(int milliseconds)
        {
            try
            {
                base.RequestAdditionalTime(milliseconds);
            }
            catch (NotImplementedException)
            {
            }
        }
    }
}
