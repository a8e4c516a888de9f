/*
 * Defines a tile grid exception type whose three constructors pass an optional message and inner
 * exception straight to Exception.
 */
using System;

namespace MegaTile2.Models
{
    // Custom Exception Signaling something's gone very wrong.
    public class TileGridException : Exception
    {
        public TileGridException()
        {
        }

        public TileGridException(string message)
            : base(message)
        {
        }

        public TileGridException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
