using System;

namespace Garvevik.WebServiceModel
{
    /// <summary>
    /// A unit refused a request (HTTP 403), as it does for a password that is not an
    /// administrator's.
    /// </summary>
    public class ForbiddenException : Exception
    {
    }
}
