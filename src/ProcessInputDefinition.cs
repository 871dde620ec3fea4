/*
 * Holds the input parameters that ProcessDefinition parses from its XML.
 */
using System.Collections.Generic;

namespace altaTec.WorkFlow
{
    public class ProcessInputDefinition
    {
        private IList<ProcessInputParam> inputParams=new List<ProcessInputParam>();
        public IList<ProcessInputParam> InputParams
        {
            get { return inputParams; }
        }
    }
}
