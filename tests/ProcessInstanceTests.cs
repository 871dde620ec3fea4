/*
 * Checks ProcessInstance. Starting an instance writes one _WF_ProcessInstances row and the first
 * activity row, and the description template is filled from the business record. An instance can
 * be reloaded either by definition and record or by its id, and ExecuteCondition returns the
 * branches whose conditions hold.
 */
using System.Data;
using System.Linq;
using Xunit;

namespace altaTec.WorkFlow.Tests
{
    public class ProcessInstanceTests : WorkFlowTest
    {
        [Fact]
        public void CreateNewInstanceWritesInstanceAndFirstActivity()
        {
            // Every [#GetValueByDesc(X)#] tag is expected to become column X of the record,
            // including repeats, so Applicant is filled in both places.
            AddProcess("P1", "[#GetValueByDesc(Applicant)#]报销[#GetValueByDesc(Amount)#]，[#GetValueByDesc(Applicant)#]");
            AddActivity("A1", "P1", "Fill", "StartNode1;", "End;");
            AddActivity("A2", "P1", "End", "Fill;", "", "2");
            AddRecord("R1", "王五", 350);
            ProcessDefinition definition = new ProcessDefinition(db, "P1");

            ActivityInstance first = new ProcessInstance(db, definition).CreateNewInstance("R1", "U3");

            DataRow row = db.ExecuteTable("select * from _WF_ProcessInstances").Rows[0];
            Assert.Equal("王五报销350，王五", row["Description"]);
            // SQLite returns integers as long, hence State 0L here and Amount 350L below.
            Assert.Equal(new object[] { "P1", "R1", "U3", 0L }, new[] { row["ProcDefiID"], row["RecordID"], row["CreatorID"], row["State"] });
            DataRow activity = db.ExecuteTable("select * from _WF_ActivityInstances").Rows[0];
            Assert.Equal(new object[] { first.InstanceInfo.ID, row["ProcInstID"], "A1", "Fill" },
                new[] { activity["ActiInstID"], activity["ProcInstID"], activity["ActiDefiID"], activity["Name"] });

            // The three-argument constructor is expected to find the instance that was started on
            // record R1 for this definition.
            ProcessInstance loaded = new ProcessInstance(db, definition, "R1");
            Assert.Equal(row["ProcInstID"], loaded.InstanceInfo.ID);
            Assert.Equal("王五", loaded.BusinessDataRow["Applicant"]);
            Assert.Equal("王五报销350，王五", loaded.GetInstanceDescription());
        }

        [Fact]
        public void InstanceLoadedByIdReadsItsBusinessRecord()
        {
            AddProcess("P1", "[#GetValueByDesc(Applicant)#]");
            AddActivity("A1", "P1", "Fill", "StartNode1;", "");
            AddRecord("R1", "王五", 350);
            // The first activity's ProcessInstanceID is the key that the one-argument
            // ProcessInstance constructor takes.
            string id = new ProcessInstance(db, new ProcessDefinition(db, "P1")).CreateNewInstance("R1", "U3").InstanceInfo.ProcessInstanceID;

            Assert.Equal(350L, new ProcessInstance(db, id).BusinessDataRow["Amount"]);
            Assert.Equal("王五", new ProcessInstance(db, id).GetInstanceDescription());
        }

        [Fact]
        public void ExecuteConditionReturnsEveryBranchWhoseConditionHolds()
        {
            AddProcess("P1", "");
            AddActivity("A0", "P1", "Route", "StartNode1;", "Big;Small;Exact;NotExact;", "1",
                condition: "Amount大于100;Amount小于100;Amount等于350;Amount不等于350;");
            foreach (string name in new[] { "Big", "Small", "Exact", "NotExact" })
                AddActivity(name, "P1", name, "Route;", "");
            AddRecord("R1", "王五", 350);
            ProcessDefinition definition = new ProcessDefinition(db, "P1");
            ProcessInstance process = new ProcessInstance(db, definition);
            process.CreateNewInstance("R1", "U3");

            Assert.Equal(new[] { "Big", "Exact" }, process.ExecuteCondition(definition.FirstActivity).Select(a => a.Name));
        }
    }
}
