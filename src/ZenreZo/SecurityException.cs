using System;

namespace ZenreZo
{
    /// <summary>
    /// The server refused the user access. The error handler shows it without the "ERROR: "
    /// prefix and does not log it.
    /// </summary>
    public class SecurityException : Exception
    {
        public SecurityException(string message) : base(message)
        {
        }

        /// <summary>
        /// Finds a SecurityException in the exception or its inner exceptions; securityException
        /// is null when there is none.
        /// </summary>
        public static bool IsSecurityException(Exception ex, out SecurityException securityException)
        {
            securityException = null;
            for (Exception current = ex; current != null; current = current.InnerException)
            {
                securityException = current as SecurityException;
                if (securityException != null)
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// An error the handler shows but does not log.
    /// </summary>
    public class DoNotLogException : Exception
    {
        public DoNotLogException(string message) : base(message)
        {
        }
    }
}
