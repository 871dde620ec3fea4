using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace altaTec.WorkFlow.Tests
{
    public class ActivityInstanceTests : WorkFlowTest
    {
        private ActivityInstance StartInstance()
        {
            AddProcess("P1", "");
            AddActivity("A1", "P1", "Fill", "StartNode1;", "Check;Pay;");
            AddActivity("A2", "P1", "Check", "Fill;", "");
            AddActivity("A3", "P1", "Pay", "Fill;", "");
            AddRecord("R1", "王五", 350);
            return new ProcessInstance(db, new ProcessDefinition(db, "P1")).CreateNewInstance("R1", "U3");
        }

        [Fact]
        public void GetOutgoingActivitiesCreatesOneInstancePerActivityAndSavesThem()
        {
            ActivityInstance first = StartInstance();

            IList<ActivityInstance> outgoing = first.GetOutgoingActivities("U3");

            Assert.Equal(new[] { "A2", "A3" }, outgoing.Select(a => a.InstanceInfo.DefinitionID));
            Assert.Equal(new[] { "Check", "Pay" }, outgoing.Select(a => a.InstanceInfo.Name));
            Assert.Equal(3, db.ExecuteTable("select * from _WF_ActivityInstances").Rows.Count);
            ActivityInstance loaded = new ActivityInstance(db, first.InstanceInfo.ID);
            Assert.Equal(outgoing.Select(a => a.InstanceInfo.ID), loaded.GetOutgoingActivities("U3").Select(a => a.InstanceInfo.ID));
            Assert.Equal("A2", loaded.GetOutgoingActivities("U3")[0].InstanceInfo.DefinitionID);
        }

        [Fact]
        public void CreateOutgoingActivitiesOnItsOwnSavesTheOutgoingIds()
        {
            ActivityInstance first = StartInstance();

            first.CreateOutgoingActivities("U3");

            Assert.Equal(2, new ActivityInstance(db, first.InstanceInfo.ID).InstanceInfo.Outgoing.Split(',').Length);
        }
    }
}
