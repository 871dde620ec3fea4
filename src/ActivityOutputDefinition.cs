/*
 * Holds an activity's sub-process settings: the mode, the sub-process id, and the parameters
 * passed when ActivityInstance starts the child process.
 */
using System.Collections.Generic;

namespace altaTec.WorkFlow
{
    public class ActivityOutputDefinition
    {
        private int subProcessMode = 0;
        private string subProcessId = null;
        private IList<ActivityOutputParam> subProcessParams = new List<ActivityOutputParam>();
        public int SubProcessMode
        {
            get { return subProcessMode; }
            set { subProcessMode = value; }
        }
        public string SubProcessID
        {
            get { return subProcessId; }
            set { subProcessId = value; }
        }
        /// <summary>
        /// There is no setter, so callers add to or edit the existing list.
        /// </summary>
        public IList<ActivityOutputParam> SubProcessParams
        {
            get { return subProcessParams; }
        }
    }
}
