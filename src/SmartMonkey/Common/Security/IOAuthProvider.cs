using System;

namespace SmartMonkey.Common.Security
{
    /// <summary>
    /// Signs a request; the result goes behind "OAuth " in its Authorization header.
    /// </summary>
    public interface IOAuthProvider
    {
        string GenerateOAuthHeader(Uri uri, string method);
    }
}
