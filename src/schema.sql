-- 工作流库的数据表：流程定义、活动定义、实例、任务，以及它读取的用户、部门和业务表信息
create table _C01 (C00 varchar(50) primary key, C01 varchar(200), C02 varchar(2000), C03 varchar(50), C11 varchar(4000));
create table _C02 (C00 varchar(50) primary key, C01 varchar(50), C02 varchar(200), C03 varchar(100), C04 varchar(1000), C05 varchar(1000), C06 varchar(1000),
    C07 varchar(10), C08 int, C09 int, C15 varchar(200), C16 varchar(1000), C21 varchar(4000), C22 varchar(1000), C23 varchar(4000));
create table _C03 (C00 varchar(50), C01 varchar(50));
create table _WF_ProcessInstances (ProcInstID varchar(50) primary key, ProcDefiID varchar(50), RecordID varchar(50), CreatorID varchar(50),
    CreationTime datetime, State int, Description varchar(2000));
create table _WF_ActivityInstances (ActiInstID varchar(50) primary key, ProcInstID varchar(50), ActiDefiID varchar(50), State int,
    Name varchar(200), OrgID varchar(50), Outgoing varchar(4000), SubActiInstID varchar(50));
create table _WF_Tasks (TaskID varchar(50) primary key, ProcInstID varchar(50), Receiver varchar(50), Creator varchar(50), CreationTime datetime,
    ActiInstID varchar(50), FromActiInstID varchar(50), IncomingType varchar(50));
create table _Users (UserID varchar(50) primary key, UserName varchar(100));
create table _User_Roles (UserID varchar(50), RoleID varchar(50));
create table _User_Dept_Cache (UserID varchar(50), DeptID varchar(50));
create table _Departments (DeptID varchar(50) primary key, TypeName varchar(100));
create table _DataEntities (EntityID varchar(50) primary key, ObjectID varchar(100), PrimaryKey varchar(100));
