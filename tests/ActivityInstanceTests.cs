/*
 * Checks how an activity instance creates instances for the activities that follow it. It covers
 * one instance per outgoing definition, one per listed organization, and, for an activity with a
 * sub-process, a started sub-process on a new business record per organization. Each test builds
 * definitions with the WorkFlowTest helpers, starts the process as U3 on record R1, then reloads
 * instances by id to see what was stored.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace altaTec.WorkFlow.Tests
{
    public class ActivityInstanceTests : WorkFlowTest
    {
        [Fact]
        public void GetOutgoingActivitiesCreatesOneInstancePerActivityAndSavesThem()
        {
            ActivityInstance first = StartFillCheckPay();

            IList<ActivityInstance> outgoing = first.GetOutgoingActivities("U3");

            // The instances come back in the order of Fill's outgoing text, "Check;Pay;".
            Assert.Equal(new[] { "A2", "A3" }, outgoing.Select(a => a.InstanceInfo.DefinitionID));
            Assert.Equal(new[] { "Check", "Pay" }, outgoing.Select(a => a.InstanceInfo.Name));
            // Three rows: the first activity written when the instance started, plus the two new
            // ones.
            Assert.Equal(3, db.ExecuteTable("select * from _WF_ActivityInstances").Rows.Count);
            ActivityInstance loaded = new ActivityInstance(db, first.InstanceInfo.ID);
            // Calling GetOutgoingActivities on a reloaded instance is expected to return the
            // already saved instances, with the same ids, rather than create new ones.
            Assert.Equal(outgoing.Select(a => a.InstanceInfo.ID), loaded.GetOutgoingActivities("U3").Select(a => a.InstanceInfo.ID));
            Assert.Equal("A2", loaded.GetOutgoingActivities("U3")[0].InstanceInfo.DefinitionID);
        }

        [Fact]
        public void CreateOutgoingActivitiesOnItsOwnSavesTheOutgoingIds()
        {
            ActivityInstance first = StartFillCheckPay();

            // Only CreateOutgoingActivities is called here. The reload shows that the first
            // activity's Outgoing holds two comma-separated ids.
            first.CreateOutgoingActivities("U3");

            Assert.Equal(2, new ActivityInstance(db, first.InstanceInfo.ID).InstanceInfo.Outgoing.Split(',').Length);
        }

        [Fact]
        public void ActivityDistributedToOrganizationsGetsOneInstancePerOrganization()
        {
            AddProcess("P1", "");
            AddActivity("A1", "P1", "Fill", "StartNode1;", "Check;");
            // The organizations "D1,D2" go into C22. One Check instance is expected per entry, in
            // that order, each with its OrganizationID.
            AddActivity("A2", "P1", "Check", "Fill;", "", organizations: "D1,D2");
            AddRecord("R1", "王五", 350);
            ActivityInstance first = new ProcessInstance(db, new ProcessDefinition(db, "P1")).CreateNewInstance("R1", "U3");

            IList<ActivityInstance> outgoing = first.GetOutgoingActivities("U3");

            Assert.Equal(new[] { "D1", "D2" }, outgoing.Select(a => new ActivityInstance(db, a.InstanceInfo.ID).InstanceInfo.OrganizationID));
            Assert.All(outgoing, a => Assert.Equal("A2", a.InstanceInfo.DefinitionID));
            // The first activity's Outgoing is expected to be the new instance ids joined with
            // commas.
            Assert.Equal(string.Join(",", outgoing.Select(a => a.InstanceInfo.ID)), new ActivityInstance(db, first.InstanceInfo.ID).InstanceInfo.Outgoing);
        }

        [Fact]
        public void OrganizationWithSubProcessStartsItOnANewBusinessRecord()
        {
            AddProcess("P1", "");
            AddActivity("A1", "P1", "Fill", "StartNode1;", "Branch;");
            AddActivity("A2", "P1", "Branch", "Fill;", "", organizations: "D1,D2",
                subProcess: "<sub mode=\"0\" id=\"SP\"><p desc=\"金额\" type=\"f\" name=\"Amount\"/><p desc=\"组织\" type=\"a\" name=\"OrganizationID\"/></sub>");
            AddProcess("SP", "[#GetValueByDesc(DeptID)#]:[#GetValueByDesc(Amount)#]",
                "<params><p desc=\"金额\" field=\"Amount\"/><p desc=\"部门\" field=\"DeptID\"/></params>");
            AddActivity("S1", "SP", "SubFirst", "StartNode1;", "");
            AddRecord("R1", "王五", 350);
            ProcessInstance process = new ProcessInstance(db, new ProcessDefinition(db, "P1"));
            ActivityInstance first = process.CreateNewInstance("R1", "U3");

            IList<ActivityInstance> outgoing = first.GetOutgoingActivities("U3");

            ActivityInstance[] subActivities = outgoing.Select(a => new ActivityInstance(db, a.InstanceInfo.ID).SubActivity).ToArray();
            Assert.All(subActivities, a => Assert.Equal("S1", a.InstanceInfo.DefinitionID));
            // The test expects SP's description template to render as D1:350 and D2:350. That
            // means each sub-process sees its own organization as DeptID and the parent's Amount
            // of 350.
            Assert.Equal(new[] { "D1:350", "D2:350" }, subActivities.Select(a => a.Process.GetInstanceDescription()));
            // The table holds R1 plus one new Expense record for each of the two sub-processes.
            Assert.Equal(3, db.ExecuteTable("select * from Expense").Rows.Count);
            IList<ActivityOutputParam> subParams = outgoing[0].OutputDefinition.SubProcessParams;
            // Assert.Same requires HandleSubProcessParam to return the very list it was given.
            Assert.Same(subParams, process.HandleSubProcessParam(subParams));
        }
    }
}
