/*
 * Checks that ProcessDefinition loads a process row from _C01 together with its activities and
 * their links from _C02. Also checks that the sub-process XML on an activity definition is parsed
 * into an id, a mode and parameters.
 */
using System.Linq;
using Xunit;

namespace altaTec.WorkFlow.Tests
{
    public class ProcessDefinitionTests : WorkFlowTest
    {
        [Fact]
        public void LoadsTheDefinitionAndItsActivities()
        {
            AddProcess("P1", "报销", "<params><p desc=\"金额\" field=\"Amount\"/><p desc=\"部门\" field=\"DeptID\"/></params>");
            AddActivity("A2", "P1", "Check", "Fill;", "End;", subProcess: "<sub mode=\"0\" id=\"SP\"><p desc=\"金额\" type=\"f\" name=\"Amount\"/></sub>");
            // A1 is inserted after A2, yet FirstActivity is expected to be A1, the activity whose
            // incoming list is "StartNode1;".
            AddActivity("A1", "P1", "Fill", "StartNode1;", "Check;End;");
            AddActivity("A3", "P1", "End", "Fill;Check;", "", "2");
            // For Check, C06 becomes "Fill;", which is read back as its single rollback node A1.
            // C15 becomes "B01;B02;", whose first entry is expected as BusinessID.
            db.ExecuteNonQuery("update _C02 set C06=@p0, C15=@p1 where C00=@p2", "Fill;", "B01;B02;", "A2");

            ProcessDefinition definition = new ProcessDefinition(db, "P1");

            Assert.Equal("报销", definition.Info.Description);
            Assert.Equal("A1", definition.FirstActivity.ID);
            Assert.Equal("Check", definition.FindActivity("A2").Name);
            Assert.Null(definition.FindActivity("A9"));
            // Activities is keyed by activity name, while FindActivity looks up by id and returns
            // null for an unknown id.
            ActivityDefinitionInfo check = definition.Activities["Check"];
            Assert.Equal(new[] { "A2", "A3" }, definition.Activities["Fill"].OutgoingActivities.Select(a => a.ID));
            Assert.Equal(new[] { "A1", "A2" }, definition.Activities["End"].IncomingActivities.Select(a => a.ID));
            Assert.Empty(definition.Activities["End"].OutgoingActivities);
            Assert.Equal("A1", check.RollbackNodes.Single().ID);
            Assert.Equal("B01", check.BusinessID);
            Assert.Equal(new[] { "Amount", "DeptID" }, definition.InputDefinition.InputParams.Select(p => p.FieldName));
            Assert.Equal("SP", check.SubProcess.SubProcessID);
            Assert.Equal(0, check.SubProcess.SubProcessMode);
            Assert.Equal(new[] { "f:Amount:金额" }, check.SubProcess.SubProcessParams.Select(p => p.VariableType + ":" + p.VariableName + ":" + p.Description));
        }

        [Fact]
        public void SubProcessModeOtherThanZeroIsOneAndEmptyXmlGivesNoSubProcess()
        {
            ActivityDefinitionInfo other = new ActivityDefinitionInfo();
            other.SubFlowParamsXml = "<sub mode=\"2\" id=\"SP\"/>";
            ActivityDefinitionInfo empty = new ActivityDefinitionInfo();
            empty.SubFlowParamsXml = "";

            Assert.Equal(1, other.SubProcess.SubProcessMode);
            Assert.Null(empty.SubProcess);
        }
    }
}
