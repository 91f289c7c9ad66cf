// Stands in for the ANT USB stick library (ANT_Managed_Library): the exception it throws when the stick or a channel fails.
using System;

namespace ANT_Managed_Library
{
    public class ANT_Exception : Exception
    {
        public ANT_Exception(string message) : base(message)
        {
        }
    }
}
