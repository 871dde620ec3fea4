/*
 * Checks WorkTask.Send. After the creator's task on the first activity is saved and reloaded,
 * sending to both outgoing instances should give each listed user a task, remove the sender's
 * task, and change the activity states.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;
using Xunit;

namespace altaTec.WorkFlow.Tests
{
    public class WorkTaskTests : WorkFlowTest
    {
        [Fact]
        public void SendActivatesTheTargetsGivesEachUserATaskAndEndsTheSendersTask()
        {
            ActivityInstance first = StartFillCheckPay();
            string[] targets = first.GetOutgoingActivities("U3").Select(a => a.InstanceInfo.ID).ToArray();
            WorkTask task = new WorkTask(db);
            task.ProcessInstanceID = first.InstanceInfo.ProcessInstanceID;
            task.ActivityInstanceID = first.InstanceInfo.ID;
            task.Receiver = "U3";
            task.Save();
            // A WorkTask built from "-" followed by a definition id is expected to report that id
            // as ProcessDefinitionID.
            Assert.Equal("P1", new WorkTask(db, "-P1").ProcessDefinitionID);
            WorkTask loaded = new WorkTask(db, task.ID);
            Assert.Equal(first.InstanceInfo.ID, loaded.ActivityInstanceID);
            XmlDocument xml = new XmlDocument();
            // The first target goes to U1 and U2, the second to U4. This test inserts no _Users
            // rows, yet each listed id is expected to receive a task.
            xml.LoadXml("<send><a id=\"" + targets[0] + "\"><u>U1</u><u>U2</u></a><a id=\"" + targets[1] + "\"><u>U4</u></a></send>");

            loaded.Send("U3", xml);

            IEnumerable<string> tasks = db.ExecuteTable("select * from _WF_Tasks order by Receiver").Rows.Cast<DataRow>()
                .Select(r => r["Receiver"] + ":" + r["ActiInstID"] + ":" + r["Creator"] + ":" + r["ProcInstID"] + ":" + r["IncomingType"]);
            string suffix = ":U3:" + task.ProcessInstanceID + ":发送";
            // The query reads every task row, and only the three sent tasks remain, so the saved
            // U3 task is gone after Send.
            Assert.Equal(new[] { "U1:" + targets[0] + suffix, "U2:" + targets[0] + suffix, "U4:" + targets[1] + suffix }, tasks);
            // The sending activity is expected at state "2" and both targets at "1".
            Assert.Equal(new[] { "2", "1", "1" }, new[] { first.InstanceInfo.ID, targets[0], targets[1] }
                .Select(id => new ActivityInstance(db, id).InstanceInfo.State));
        }
    }
}
