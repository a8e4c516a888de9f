/*
 * An exception with no message or extra data, created through the base Exception constructor.
 */
using System;

namespace MegaTile2.Classes
{
    public class ApplicationShouldExitException : Exception
    {
        public ApplicationShouldExitException()
            : base()
        {
        }
    }
}
