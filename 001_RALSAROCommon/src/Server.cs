/*
 * Holds a parent process ID and two port numbers, and lets subclasses check whether that parent
 * process is still alive.
 */
using System;
using System.Diagnostics;

namespace RALSARO.Common
{
    public class Server
    {
        public int ParentProcessID { get; set; }
        public int LibPort { get; set; }
        public int ParentPort { get; set; }

        protected bool IsParentRunning()
        {
            try
            {
                using var parent = Process.GetProcessById(ParentProcessID);
                if(parent.HasExited == true)
                {
                    return false;
                }
            }
            catch (Exception)
            {
                // Any failure to find or query the process, such as an ID with no running process,
                // counts as not running.
                return false;
            }
            return true;
        }

    }
}
