/*
 * Declares a marker attribute with no members, so applying it carries no data.
 */
using System;

namespace MegaTile2.Models
{
    internal class TextParameterAttribute : Attribute
    {
    }
}
