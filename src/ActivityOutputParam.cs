/*
 * Describes one value passed to a sub-process. ActivityInstance.OutputDefinition fills
 * VariableValue according to VariableType and VariableName.
 */
namespace altaTec.WorkFlow
{
    public class ActivityOutputParam
    {
        private string description = null;
        private string variableType = null;
        private string variableName = null;
        private string variableValue = null;
        public string Description
        {
            get { return description; }
            set { description = value; }
        }
        /// <summary>
        /// With "f", VariableName names a business-data column; with "a" and the name
        /// OrganizationID, the activity's organization is used. Other types are left as set.
        /// </summary>
        public string VariableType
        {
            get { return variableType; }
            set { variableType = value; }
        }
        public string VariableName
        {
            get { return variableName; }
            set { variableName = value; }
        }
        public string VariableValue
        {
            get { return variableValue; }
            set { variableValue = value; }
        }
    }
}
