/*
 * A plain data holder for one process instance: its id, definition, creator, record, description
 * and state, plus a list of its activity records.
 */
using System.Collections.Generic;

namespace altaTec.WorkFlow
{
    public class ProcessInstanceInfo
    {
        private string id;
        private string definitionId;
        private string creatorId;
        private string recordId;
        private string description;
        private string state;
        /// <summary>
        /// Starts as an empty list, so Nodes is null only if a caller assigns null.
        /// </summary>
        private IList<ActivityInstanceInfo> nodes = new List<ActivityInstanceInfo>();
        public string ID
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }
        public string DefinitionID
        {
            get
            {
                return definitionId;
            }
            set
            {
                definitionId = value;
            }
        }
        public string CreatorID
        {
            get
            {
                return creatorId;
            }
            set
            {
                creatorId = value;
            }
        }
        public string RecordID
        {
            get
            {
                return recordId;
            }
            set
            {
                recordId = value;
            }
        }
        public IList<ActivityInstanceInfo> Nodes
        {
            get
            {
                return nodes;
            }
            set
            {
                nodes = value;
            }
        }
        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                description = value;
            }
        }
        public string State
        {
            get
            {
                return state;
            }
            set
            {
                state = value;
            }
        }
    }
}
