/*
 * Callback type that reports a timed-out function call by its id.
 */
using System;

namespace FA.FdtFacilitation.ProxyManagement
{
    public delegate void FunctionCallTimeOut(Guid id);
}
