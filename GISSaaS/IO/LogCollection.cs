// The vendor library's log of the errors met while features are converted.
using System;
using System.Collections.Generic;

namespace GISSaaS.IO
{
    public class LogCollection : List<string>
    {
        public void AddLog(string message, Exception ex)
        {
            Add(message + ": " + ex.Message);
        }
    }
}
