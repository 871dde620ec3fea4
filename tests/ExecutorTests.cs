/*
 * Checks which users GetExecutors returns for activity Check, whose roles R1 and R2 give the
 * candidates U1, U2 and U3, and how the instance's organization and the condition text in C21
 * narrow that set. The constructor builds users, roles, departments and one started instance for
 * every test. Executors rewrites C21 and then reloads the instance, so each case sees the
 * condition it sets.
 */
using System.Linq;
using Xunit;

namespace altaTec.WorkFlow.Tests
{
    public class ExecutorTests : WorkFlowTest
    {
        private string checkId;

        public ExecutorTests()
        {
            // U3 是创建者，属于科室 D1 和处室 D2；U6 的角色不在活动中
            AddProcess("P1", "");
            AddActivity("A1", "P1", "Fill", "StartNode1;", "Check;");
            AddActivity("A2", "P1", "Check", "Fill;", "", roles: "R1,R2");
            // With two values per row, each pair is one row: A2-R1 and A2-R2.
            InsertRows("_C03 (C00,C01)", 2, "A2", "R1", "A2", "R2");
            InsertRows("_Users (UserID,UserName)", 2, "U1", "张三", "U2", "李四", "U3", "王五", "U6", "赵六");
            InsertRows("_User_Roles (UserID,RoleID)", 2, "U1", "R1", "U2", "R2", "U3", "R1", "U6", "R3");
            // U3 is in D1 and D2, U1 in D1 and D3, U6 in D1 and U2 in D2. The record R1 added
            // below has DeptID D3.
            InsertRows("_User_Dept_Cache (UserID,DeptID)", 2, "U1", "D1", "U3", "D1", "U6", "D1", "U2", "D2", "U3", "D2", "U1", "D3");
            InsertRows("_Departments (DeptID,TypeName)", 2, "D1", "科室", "D2", "处室", "D3", "组");
            AddRecord("R1", "王五", 350, "D3");
            ActivityInstance first = new ProcessInstance(db, new ProcessDefinition(db, "P1")).CreateNewInstance("R1", "U3");
            checkId = first.GetOutgoingActivities("U3")[0].InstanceInfo.ID;
        }

        private string Executors(string condition)
        {
            db.ExecuteNonQuery("update _C02 set C21=@p0 where C00=@p1", condition, "A2");
            // The IDs and names are sorted, so the comparison does not depend on the order the
            // query returns users.
            return string.Join(",", new ActivityInstance(db, checkId).GetExecutors().Select(u => u.ID + u.Name).OrderBy(u => u));
        }

        [Fact]
        public void ExecutorsAreTheHoldersOfTheActivityRoles()
        {
            Assert.Equal("U1张三,U2李四,U3王五", Executors(""));
        }

        [Fact]
        public void OrganizationOfTheInstanceNarrowsTheExecutors()
        {
            // OrgID is set directly in the database. Of the role holders, only U2 and U3 are in
            // D2.
            db.ExecuteNonQuery("update _WF_ActivityInstances set OrgID=@p0 where ActiInstID=@p1", "D2", checkId);

            Assert.Equal("U2李四,U3王五", Executors(""));
            Assert.Equal("U3王五", Executors("[#creatorfilter#]"));
        }

        /// <summary>
        /// Worked from the data: creatorid is U3; deptid(科室) is D1, whose role holders are U1 and
        /// U3; groupfilter(处室) keeps D2's members; and fieldvalue(DeptID) reads D3 from the record,
        /// where only U1 is. Tag names match regardless of case, as creatorFilter here and
        /// creatorfilter above show.
        /// </summary>
        [Theory]
        [InlineData("[#creatorFilter#]", "U3王五")]
        [InlineData("select UserID from _Users where UserID<>'[#creatorid#]'", "U1张三,U2李四")]
        [InlineData("select UserID from _User_Dept_Cache where DeptID='[#deptid(科室)#]'", "U1张三,U3王五")]
        [InlineData("[#groupfilter(处室)#]", "U2李四,U3王五")]
        [InlineData("[#fieldvalue(DeptID)#]", "U1张三")]
        [InlineData("select UserID from _User_Dept_Cache where DeptID='[#deptid(科室)#]' and UserID<>'[#creatorid#]'", "U1张三")]
        public void FilterTagsNarrowTheExecutors(string condition, string expected)
        {
            Assert.Equal(expected, Executors(condition));
        }
    }
}
