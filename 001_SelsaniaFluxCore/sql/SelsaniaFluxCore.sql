-- Selsania Flux core schema (PostgreSQL): tables, one function per stored procedure the code calls
-- (same name, parameters = the @names without '@', INOUT for output parameters, result columns named as
-- the row wrappers read them), and seed data. Re-runnable. Load: psql -v ON_ERROR_STOP=1 -f SelsaniaFluxCore.sql

-- tables
CREATE TABLE IF NOT EXISTS coreAdminUsers (pk_id serial PRIMARY KEY, emailaddress text, nt_username text, realname text, issuperuser boolean NOT NULL DEFAULT false, passwordhash text NOT NULL DEFAULT '');
CREATE TABLE IF NOT EXISTS coreAdminGroups (pk_id serial PRIMARY KEY, groupname text);
CREATE TABLE IF NOT EXISTS coreAdminGroupUsers (fk_user int NOT NULL, fk_group int NOT NULL, PRIMARY KEY (fk_user, fk_group));
CREATE TABLE IF NOT EXISTS coreAdminGroupPermissions (pk_id serial PRIMARY KEY, fk_group int NOT NULL, permission text NOT NULL, UNIQUE (fk_group, permission));
CREATE TABLE IF NOT EXISTS coreAuditEvents (pk_id serial PRIMARY KEY, fk_userid int, severity int, eventtype int, class text NOT NULL DEFAULT '', app text NOT NULL DEFAULT '', message text, eventdt timestamp NOT NULL DEFAULT localtimestamp);
CREATE TABLE IF NOT EXISTS coreSchedulerTasks (pk_id serial PRIMARY KEY, taskname text, executenext timestamp, finished boolean, frequency int, "interval" int, timesremaining int, execute text, taskexpires boolean, expiretask timestamp);
CREATE TABLE IF NOT EXISTS coreRegistry (pk_id serial PRIMARY KEY, fk_parentid int NOT NULL DEFAULT -1, keyname text, keytype int, valuestring text);
CREATE TABLE IF NOT EXISTS coreKnownAddins (pk_id serial PRIMARY KEY, guid text, addinname text, versionstring text);
CREATE TABLE IF NOT EXISTS coreWFDefinitions (pk_id serial PRIMARY KEY, handlercodeid text, defname text);
CREATE TABLE IF NOT EXISTS coreWFProcesses (pk_id serial PRIMARY KEY, fk_definitionid int, processname text, processtype int, datacanview boolean, datacanedit boolean, rank int);
CREATE TABLE IF NOT EXISTS coreWFTaskings (pk_id serial PRIMARY KEY, fk_processid int, taskcaption text, csv_operatorid text, csv_groupid text, getusermethod text, systemtask boolean, systemexitat int, systemexitatunit int, activatetaskat int, activatetaskatunit int, deadlinetaskat int, deadlinetaskatunit int);
CREATE TABLE IF NOT EXISTS coreWFTaskExitPaths (pk_id serial PRIMARY KEY, fk_taskingid int, caption text, uitaskmethod text, csv_allowedgroups text);
CREATE TABLE IF NOT EXISTS coreWFExitActions (pk_id serial PRIMARY KEY, fk_exitpathid int, rank int, method text, propertybag text);
CREATE TABLE IF NOT EXISTS coreWFProcessStarts (pk_id serial PRIMARY KEY, fk_processid int, rank int, method text, propertybag text);
CREATE TABLE IF NOT EXISTS coreWFTasks (pk_id serial PRIMARY KEY, handlercodeid text, fk_definitionid int, fk_processid int, fk_taskingid int, fk_foroperatorid int, fk_foroperatorgroupid int, forsystem boolean NOT NULL DEFAULT false, forsystemexecdt timestamp, taskcaption text, dataitemtext text, fk_dataid int, startdt timestamp, duedt timestamp);
CREATE TABLE IF NOT EXISTS coreCmsNodes (pk_id serial PRIMARY KEY, fk_parentid int NOT NULL DEFAULT -1, fk_stypeid text, nodename text NOT NULL, nodepath text NOT NULL DEFAULT '/', rank int NOT NULL DEFAULT 1, fk_checkedoutto int NOT NULL DEFAULT -1, workingversion int NOT NULL DEFAULT 1);
CREATE UNIQUE INDEX IF NOT EXISTS coreCmsNodes_name ON coreCmsNodes (fk_parentid, lower(nodename));
CREATE TABLE IF NOT EXISTS coreCmsVersions (pk_id serial PRIMARY KEY, fk_contentid int NOT NULL, versionnumber int NOT NULL, nodetitle text, hasembargostart boolean NOT NULL DEFAULT false, publishstartdt timestamp, hasembargoend boolean NOT NULL DEFAULT false, publishuntildt timestamp, expiryactionid int NOT NULL DEFAULT -1, expiryactiondataid int NOT NULL DEFAULT -1, xmldata text, workflowstatus int NOT NULL DEFAULT 0, fk_ownerid int NOT NULL DEFAULT -1, checkinnotes text, ispublished boolean NOT NULL DEFAULT false, fk_publishedby int NOT NULL DEFAULT -1, versiondt timestamp NOT NULL DEFAULT localtimestamp, UNIQUE (fk_contentid, versionnumber));
CREATE TABLE IF NOT EXISTS coreCmsMappings (pk_id serial PRIMARY KEY, domain text, fk_homepage int, fk_rootpage int);
CREATE TABLE IF NOT EXISTS coreCmsTaxonomy (pk_id serial PRIMARY KEY, fk_parentid int NOT NULL DEFAULT -1, name text NOT NULL);
CREATE TABLE IF NOT EXISTS coreCmsTaxonomyContent (fk_contentid int NOT NULL, fk_categoryid int NOT NULL, PRIMARY KEY (fk_contentid, fk_categoryid));

-- row shapes (column names as the C# row wrappers read them)
CREATE OR REPLACE VIEW vAdminUser AS SELECT pk_id AS "PK_ID", emailaddress AS "EmailAddress", nt_username AS "NT_Username", realname AS "RealName", issuperuser AS "IsSuperUser" FROM coreAdminUsers;
CREATE OR REPLACE VIEW vAdminGroup AS SELECT pk_id AS "PK_ID", groupname AS "GroupName" FROM coreAdminGroups;
CREATE OR REPLACE VIEW vAdminGroupPermission AS SELECT pk_id AS "PK_ID", fk_group AS "FK_Group", permission AS "Permission" FROM coreAdminGroupPermissions;
CREATE OR REPLACE VIEW vAuditEvent AS SELECT pk_id AS "PK_ID", fk_userid AS "FK_UserID", severity AS "Severity", eventtype AS "EventType", class AS "Class", app AS "App", message AS "Message", eventdt AS "EventDT" FROM coreAuditEvents;
CREATE OR REPLACE VIEW vSchedulerTask AS SELECT pk_id AS "PK_ID", taskname AS "TaskName", executenext AS "ExecuteNext", finished AS "Finished", frequency AS "Frequency", "interval" AS "Interval", timesremaining AS "TimesRemaining", execute AS "Execute", taskexpires AS "TaskExpires", expiretask AS "ExpireTask" FROM coreSchedulerTasks;
CREATE OR REPLACE VIEW vRegistryNode AS SELECT pk_id AS "PK_ID", fk_parentid AS "FK_ParentID", keyname AS "KeyName", keytype AS "KeyType", valuestring AS "ValueString" FROM coreRegistry;
CREATE OR REPLACE VIEW vKnownAddin AS SELECT pk_id AS "PK_ID", guid AS "GUID", addinname AS "AddinName", versionstring AS "VersionString" FROM coreKnownAddins;
CREATE OR REPLACE VIEW vWFDefinition AS SELECT pk_id AS "PK_ID", handlercodeid AS "HandlerCodeID", defname AS "DefName" FROM coreWFDefinitions;
CREATE OR REPLACE VIEW vWFProcess AS SELECT pk_id AS "PK_ID", fk_definitionid AS "FK_DefinitionID", processname AS "ProcessName", processtype AS "ProcessType", datacanview AS "DataCanView", datacanedit AS "DataCanEdit", rank AS "Rank" FROM coreWFProcesses;
CREATE OR REPLACE VIEW vWFTasking AS SELECT pk_id AS "PK_ID", fk_processid AS "FK_ProcessID", taskcaption AS "TaskCaption", csv_operatorid AS "CSV_OperatorID", csv_groupid AS "CSV_GroupID", getusermethod AS "GetUserMethod", systemtask AS "SystemTask", systemexitat AS "SystemExitAt", systemexitatunit AS "SystemExitAtUnit", activatetaskat AS "ActivateTaskAt", activatetaskatunit AS "ActivateTaskAtUnit", deadlinetaskat AS "DeadlineTaskAt", deadlinetaskatunit AS "DeadlineTaskAtUnit" FROM coreWFTaskings;
CREATE OR REPLACE VIEW vWFTaskExitPath AS SELECT pk_id AS "PK_ID", fk_taskingid AS "FK_TaskingID", caption AS "Caption", uitaskmethod AS "uiTaskMethod", csv_allowedgroups AS "CSV_AllowedGroups" FROM coreWFTaskExitPaths;
CREATE OR REPLACE VIEW vWFExitAction AS SELECT pk_id AS "PK_ID", fk_exitpathid AS "FK_ExitPathID", rank AS "Rank", method AS "Method", propertybag AS "PropertyBag" FROM coreWFExitActions;
CREATE OR REPLACE VIEW vWFProcessStart AS SELECT pk_id AS "PK_ID", fk_processid AS "FK_ProcessID", rank AS "Rank", method AS "Method", propertybag AS "PropertyBag" FROM coreWFProcessStarts;
CREATE OR REPLACE VIEW vWFTask AS SELECT pk_id AS "PK_ID", handlercodeid AS "HandlerCodeID", fk_definitionid AS "FK_DefinitionID", fk_processid AS "FK_ProcessID", fk_taskingid AS "FK_TaskingID", fk_foroperatorid AS "FK_ForOperatorID", fk_foroperatorgroupid AS "FK_ForOperatorGroupID", forsystem AS "ForSystem", forsystemexecdt AS "ForSystemExecDT", taskcaption AS "TaskCaption", dataitemtext AS "DataItemText", fk_dataid AS "FK_DataID", startdt AS "StartDT", duedt AS "DueDT" FROM coreWFTasks;
CREATE OR REPLACE VIEW vCmsMapping AS SELECT pk_id AS "PK_ID", domain AS "Domain", fk_homepage AS "FK_Homepage", fk_rootpage AS "FK_Rootpage" FROM coreCmsMappings;
CREATE OR REPLACE VIEW vCmsTaxonomy AS SELECT pk_id AS "PK_ID", fk_parentid AS "FK_ParentID", name AS "Name" FROM coreCmsTaxonomy;
CREATE OR REPLACE VIEW vCmsVersion AS SELECT n.pk_id AS "PK_ID", n.fk_parentid AS "FK_ParentID", n.fk_stypeid AS "FK_STypeID", v.nodetitle AS "NodeTitle", n.nodename AS "NodeName", n.nodepath AS "NodePath",
  v.hasembargostart AS "HasEmbargoStart", v.publishstartdt AS "PublishStartDT", v.hasembargoend AS "HasEmbargoEnd", v.publishuntildt AS "PublishUntilDT", v.expiryactionid AS "ExpiryActionID", v.expiryactiondataid AS "ExpiryActionDataID",
  v.xmldata AS "XMLData", v.workflowstatus AS "WorkflowStatus", n.fk_checkedoutto AS "FK_CheckedOutTo",
  (SELECT string_agg(c.fk_categoryid::text, ',' ORDER BY c.fk_categoryid) FROM coreCmsTaxonomyContent c WHERE c.fk_contentid = n.pk_id) AS "DataTaxonomyCategories",
  v.versionnumber AS "VersionNumber", v.fk_ownerid AS "FK_OwnerID", v.checkinnotes AS "CheckinNotes", v.ispublished AS "IsPublished", v.fk_publishedby AS "FK_PublishedBy", v.versiondt AS "VersionDT", n.rank AS "Rank", (v.versionnumber = n.workingversion) AS "IsWorkingVersion"
  FROM coreCmsNodes n JOIN coreCmsVersions v ON v.fk_contentid = n.pk_id;
CREATE OR REPLACE VIEW vCmsWorking AS SELECT * FROM vCmsVersion WHERE "IsWorkingVersion";

-- security: users
CREATE OR REPLACE FUNCTION coreAdminUserGetAll(sortexpression text DEFAULT NULL, sortdirection int DEFAULT 0) RETURNS SETOF vAdminUser LANGUAGE sql STABLE AS $$
  SELECT u.* FROM vAdminUser u ORDER BY
    CASE WHEN coalesce(sortdirection, 0) <> 1 THEN CASE lower(sortexpression) WHEN 'emailaddress' THEN lower(u."EmailAddress") WHEN 'nt_username' THEN lower(u."NT_Username") WHEN 'realname' THEN lower(u."RealName") END END ASC,
    CASE WHEN sortdirection = 1 THEN CASE lower(sortexpression) WHEN 'emailaddress' THEN lower(u."EmailAddress") WHEN 'nt_username' THEN lower(u."NT_Username") WHEN 'realname' THEN lower(u."RealName") END END DESC,
    CASE WHEN coalesce(sortdirection, 0) <> 1 AND lower(sortexpression) = 'issuperuser' THEN u."IsSuperUser" END ASC,
    CASE WHEN sortdirection = 1 AND lower(sortexpression) = 'issuperuser' THEN u."IsSuperUser" END DESC,
    CASE WHEN sortdirection = 1 THEN -u."PK_ID" ELSE u."PK_ID" END $$;
CREATE OR REPLACE FUNCTION coreAdminUserGetAllInGroup(id int DEFAULT NULL) RETURNS SETOF vAdminUser LANGUAGE sql STABLE AS $$
  SELECT u.* FROM vAdminUser u JOIN coreAdminGroupUsers g ON g.fk_user = u."PK_ID" WHERE g.fk_group = $1 ORDER BY u."PK_ID" $$;
CREATE OR REPLACE FUNCTION coreAdminUserGetByID(id int DEFAULT NULL) RETURNS SETOF vAdminUser LANGUAGE sql STABLE AS $$
  SELECT * FROM vAdminUser WHERE "PK_ID" = id $$;
CREATE OR REPLACE FUNCTION coreAdminUserGetByEmail(email text DEFAULT NULL) RETURNS SETOF vAdminUser LANGUAGE sql STABLE AS $$
  SELECT * FROM vAdminUser WHERE lower("EmailAddress") = lower(email) ORDER BY "PK_ID" LIMIT 1 $$;
CREATE OR REPLACE FUNCTION coreAdminUserGetByNT(ntname text DEFAULT NULL) RETURNS SETOF vAdminUser LANGUAGE sql STABLE AS $$
  SELECT * FROM vAdminUser WHERE lower("NT_Username") = lower(ntname) AND ntname <> '' ORDER BY "PK_ID" LIMIT 1 $$;
CREATE OR REPLACE FUNCTION coreAdminUserGetByFormCredentials(email text DEFAULT NULL, phash text DEFAULT NULL) RETURNS SETOF vAdminUser LANGUAGE sql STABLE AS $$
  SELECT v.* FROM vAdminUser v JOIN coreAdminUsers u ON u.pk_id = v."PK_ID"
  WHERE lower(u.emailaddress) = lower($1) AND u.passwordhash <> '' AND upper(u.passwordhash) = upper($2) ORDER BY v."PK_ID" LIMIT 1 $$;
CREATE OR REPLACE FUNCTION coreAdminUserSave(INOUT pk_id int DEFAULT -1, emailaddress text DEFAULT NULL, nt_username text DEFAULT NULL, realname text DEFAULT NULL, issuperuser boolean DEFAULT false) LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
  IF coalesce(pk_id, -1) <= 0 THEN
    INSERT INTO coreAdminUsers AS t (emailaddress, nt_username, realname, issuperuser) VALUES (emailaddress, nt_username, realname, coalesce(issuperuser, false)) RETURNING t.pk_id INTO pk_id;
  ELSE
    UPDATE coreAdminUsers t SET emailaddress = emailaddress, nt_username = nt_username, realname = realname, issuperuser = coalesce(issuperuser, false) WHERE t.pk_id = pk_id;
  END IF;
END $$;
CREATE OR REPLACE FUNCTION coreAdminUserSetPassword(id int DEFAULT NULL, phash text DEFAULT NULL) RETURNS void LANGUAGE sql AS $$
  UPDATE coreAdminUsers SET passwordhash = upper(coalesce($2, '')) WHERE pk_id = $1 $$;
CREATE OR REPLACE FUNCTION coreAdminUserDeleteByID(id int DEFAULT NULL) RETURNS void LANGUAGE sql AS $$
  DELETE FROM coreAdminGroupUsers WHERE fk_user = $1;
  DELETE FROM coreAdminUsers WHERE pk_id = $1 $$;
CREATE OR REPLACE FUNCTION coreAdminUserClearGroups(userid int DEFAULT NULL) RETURNS void LANGUAGE sql AS $$
  DELETE FROM coreAdminGroupUsers WHERE fk_user = $1 $$;
CREATE OR REPLACE FUNCTION coreAdminUserAddGroup(userid int DEFAULT NULL, groupid int DEFAULT NULL) RETURNS void LANGUAGE sql AS $$
  INSERT INTO coreAdminGroupUsers (fk_user, fk_group) VALUES ($1, $2) ON CONFLICT DO NOTHING $$;

-- security: groups and permissions
CREATE OR REPLACE FUNCTION coreAdminGroupsGetAll() RETURNS SETOF vAdminGroup LANGUAGE sql STABLE AS $$
  SELECT * FROM vAdminGroup ORDER BY "PK_ID" $$;
CREATE OR REPLACE FUNCTION coreAdminGroupsGetByID(id int DEFAULT NULL) RETURNS SETOF vAdminGroup LANGUAGE sql STABLE AS $$
  SELECT * FROM vAdminGroup WHERE "PK_ID" = id $$;
CREATE OR REPLACE FUNCTION coreAdminGroupsGetForUser(userid int DEFAULT NULL) RETURNS SETOF vAdminGroup LANGUAGE sql STABLE AS $$
  SELECT g.* FROM vAdminGroup g JOIN coreAdminGroupUsers u ON u.fk_group = g."PK_ID" WHERE u.fk_user = $1 ORDER BY g."PK_ID" $$;
CREATE OR REPLACE FUNCTION coreAdminGroupsSave(INOUT id int DEFAULT -1, groupname text DEFAULT NULL) LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
  IF coalesce(id, -1) <= 0 THEN
    INSERT INTO coreAdminGroups AS t (groupname) VALUES (groupname) RETURNING t.pk_id INTO id;
  ELSE
    UPDATE coreAdminGroups t SET groupname = groupname WHERE t.pk_id = id;
  END IF;
END $$;
CREATE OR REPLACE FUNCTION coreAdminGroupsDeleteByID(groupid int DEFAULT NULL) RETURNS void LANGUAGE sql AS $$
  DELETE FROM coreAdminGroupUsers WHERE fk_group = $1;
  DELETE FROM coreAdminGroupPermissions WHERE fk_group = $1;
  DELETE FROM coreAdminGroups WHERE pk_id = $1 $$;
CREATE OR REPLACE FUNCTION coreAdminGroupsClearPermissions(groupid int DEFAULT NULL) RETURNS void LANGUAGE sql AS $$
  DELETE FROM coreAdminGroupPermissions WHERE fk_group = $1 $$;
CREATE OR REPLACE FUNCTION coreAdminGroupsGetPermissions(groupid int DEFAULT NULL) RETURNS SETOF vAdminGroupPermission LANGUAGE sql STABLE AS $$
  SELECT * FROM vAdminGroupPermission WHERE "FK_Group" = groupid ORDER BY "Permission" $$;
CREATE OR REPLACE FUNCTION coreAdminGroupsGrantPermission(groupid int DEFAULT NULL, pcode text DEFAULT NULL) RETURNS void LANGUAGE sql AS $$
  INSERT INTO coreAdminGroupPermissions (fk_group, permission) SELECT $1, $2 WHERE coalesce($2, '') <> '' ON CONFLICT DO NOTHING $$;

-- audit
CREATE OR REPLACE FUNCTION coreAuditGetEventClasses() RETURNS TABLE ("Class" text) LANGUAGE sql STABLE AS $$
  SELECT DISTINCT e.class FROM coreAuditEvents e ORDER BY 1 $$;
CREATE OR REPLACE FUNCTION coreAuditGetEventClassesInType(typeid int DEFAULT NULL) RETURNS TABLE ("Class" text) LANGUAGE sql STABLE AS $$
  SELECT DISTINCT e.class FROM coreAuditEvents e WHERE e.eventtype = $1 ORDER BY 1 $$;
CREATE OR REPLACE FUNCTION coreAuditGetApplicationClasses() RETURNS TABLE ("App" text) LANGUAGE sql STABLE AS $$
  SELECT DISTINCT e.app FROM coreAuditEvents e ORDER BY 1 $$;
CREATE OR REPLACE FUNCTION coreAuditGetApplicationClassesInEventClass(eventclass text DEFAULT NULL) RETURNS TABLE ("App" text) LANGUAGE sql STABLE AS $$
  SELECT DISTINCT e.app FROM coreAuditEvents e WHERE e.class LIKE coalesce(nullif($1, ''), '%') ORDER BY 1 $$;
CREATE OR REPLACE FUNCTION coreAuditGetApplicationClassesInEventClassForType(eventclass text DEFAULT NULL, typeid int DEFAULT NULL) RETURNS TABLE ("App" text) LANGUAGE sql STABLE AS $$
  SELECT DISTINCT e.app FROM coreAuditEvents e WHERE e.class LIKE coalesce(nullif($1, ''), '%') AND e.eventtype = $2 ORDER BY 1 $$;
CREATE OR REPLACE FUNCTION coreAuditGetEventsForClassApp(eventclass text DEFAULT NULL, appname text DEFAULT NULL) RETURNS SETOF vAuditEvent LANGUAGE sql STABLE AS $$
  SELECT * FROM vAuditEvent WHERE "Class" LIKE coalesce(nullif(eventclass, ''), '%') AND "App" LIKE coalesce(nullif(appname, ''), '%') ORDER BY "EventDT" DESC, "PK_ID" DESC $$;
CREATE OR REPLACE FUNCTION coreAuditGetEventsForClassAppAndType(eventclass text DEFAULT NULL, appname text DEFAULT NULL, typeid int DEFAULT NULL) RETURNS SETOF vAuditEvent LANGUAGE sql STABLE AS $$
  SELECT * FROM vAuditEvent WHERE "Class" LIKE coalesce(nullif(eventclass, ''), '%') AND "App" LIKE coalesce(nullif(appname, ''), '%') AND "EventType" = typeid ORDER BY "EventDT" DESC, "PK_ID" DESC $$;
CREATE OR REPLACE FUNCTION coreAuditSearchEvents(searchtext text DEFAULT NULL, severity int DEFAULT NULL, uid int DEFAULT NULL, typeid int DEFAULT NULL, class text DEFAULT NULL, app text DEFAULT NULL, start timestamp DEFAULT NULL, "end" timestamp DEFAULT NULL) RETURNS SETOF vAuditEvent LANGUAGE sql STABLE AS $$
  SELECT * FROM vAuditEvent WHERE coalesce("Message", '') ILIKE coalesce(nullif($1, ''), '%') AND "Severity" >= coalesce($2, 0)
    AND (coalesce($3, -1) < 0 OR "FK_UserID" = $3) AND (coalesce($4, -1) < 0 OR "EventType" = $4)
    AND "Class" LIKE coalesce(nullif($5, ''), '%') AND "App" LIKE coalesce(nullif($6, ''), '%')
    AND "EventDT" >= coalesce($7, '-infinity') AND "EventDT" <= coalesce($8, 'infinity')
  ORDER BY "EventDT" DESC, "PK_ID" DESC $$;
CREATE OR REPLACE FUNCTION coreAuditClearLogs() RETURNS void LANGUAGE sql AS $$
  DELETE FROM coreAuditEvents $$;
CREATE OR REPLACE FUNCTION coreAuditClearLogsBefore(dtstamp timestamp DEFAULT NULL) RETURNS void LANGUAGE sql AS $$
  DELETE FROM coreAuditEvents WHERE eventdt < $1 $$;
CREATE OR REPLACE FUNCTION coreAuditRaise(uid int DEFAULT -1, sid int DEFAULT 0, tid int DEFAULT 0, class text DEFAULT NULL, app text DEFAULT NULL, message text DEFAULT NULL) RETURNS void LANGUAGE sql AS $$
  INSERT INTO coreAuditEvents (fk_userid, severity, eventtype, class, app, message) VALUES (coalesce($1, -1), coalesce($2, 0), coalesce($3, 0), coalesce($4, ''), coalesce($5, ''), $6) $$;

-- scheduler
CREATE OR REPLACE FUNCTION coreSchedulerGetAll(orderby int DEFAULT 0, sortdirection int DEFAULT 0) RETURNS SETOF vSchedulerTask LANGUAGE sql STABLE AS $$
  SELECT t.* FROM vSchedulerTask t ORDER BY
    CASE WHEN coalesce($2, 0) <> 1 THEN CASE coalesce($1, 0) WHEN 0 THEN lower(t."TaskName") WHEN 6 THEN lower(t."Execute") END END ASC,
    CASE WHEN $2 = 1 THEN CASE coalesce($1, 0) WHEN 0 THEN lower(t."TaskName") WHEN 6 THEN lower(t."Execute") END END DESC,
    CASE WHEN coalesce($2, 0) <> 1 THEN CASE $1 WHEN 1 THEN t."ExecuteNext" WHEN 8 THEN t."ExpireTask" END END ASC,
    CASE WHEN $2 = 1 THEN CASE $1 WHEN 1 THEN t."ExecuteNext" WHEN 8 THEN t."ExpireTask" END END DESC,
    CASE WHEN coalesce($2, 0) <> 1 THEN CASE $1 WHEN 2 THEN t."Finished"::int WHEN 3 THEN t."Frequency" WHEN 4 THEN t."Interval" WHEN 5 THEN t."TimesRemaining" WHEN 7 THEN t."TaskExpires"::int WHEN 9 THEN t."PK_ID" END END ASC,
    CASE WHEN $2 = 1 THEN CASE $1 WHEN 2 THEN t."Finished"::int WHEN 3 THEN t."Frequency" WHEN 4 THEN t."Interval" WHEN 5 THEN t."TimesRemaining" WHEN 7 THEN t."TaskExpires"::int WHEN 9 THEN t."PK_ID" END END DESC,
    t."PK_ID" $$;
CREATE OR REPLACE FUNCTION coreSchedulerGetAllDue() RETURNS SETOF vSchedulerTask LANGUAGE sql STABLE AS $$
  SELECT * FROM vSchedulerTask WHERE NOT coalesce("Finished", false) AND "ExecuteNext" <= localtimestamp
    AND (NOT coalesce("TaskExpires", false) OR "ExpireTask" > localtimestamp) ORDER BY "ExecuteNext", "PK_ID" $$;
CREATE OR REPLACE FUNCTION coreSchedulerGetByID(pk_id int DEFAULT NULL) RETURNS SETOF vSchedulerTask LANGUAGE sql STABLE AS $$
  SELECT * FROM vSchedulerTask WHERE "PK_ID" = $1 $$;
CREATE OR REPLACE FUNCTION coreSchedulerSave(INOUT pk_id int DEFAULT -1, taskname text DEFAULT NULL, executenext timestamp DEFAULT NULL, finished boolean DEFAULT false, frequency int DEFAULT 0, "interval" int DEFAULT 0, timesremaining int DEFAULT 0, execute text DEFAULT NULL, taskexpires boolean DEFAULT false, expiretask timestamp DEFAULT NULL) LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
  IF coalesce(pk_id, -1) <= 0 THEN
    INSERT INTO coreSchedulerTasks AS t (taskname, executenext, finished, frequency, "interval", timesremaining, execute, taskexpires, expiretask)
      VALUES (taskname, executenext, finished, frequency, "interval", timesremaining, execute, taskexpires, expiretask) RETURNING t.pk_id INTO pk_id;
  ELSE
    UPDATE coreSchedulerTasks t SET taskname = taskname, executenext = executenext, finished = finished, frequency = frequency, "interval" = "interval",
      timesremaining = timesremaining, execute = execute, taskexpires = taskexpires, expiretask = expiretask WHERE t.pk_id = pk_id;
  END IF;
END $$;
CREATE OR REPLACE FUNCTION coreSchedulerDeleteByID(pk_id int DEFAULT NULL) RETURNS void LANGUAGE sql AS $$
  DELETE FROM coreSchedulerTasks t WHERE t.pk_id = $1 $$;

-- registry
CREATE OR REPLACE FUNCTION coreRegistryGetChildren(parentid int DEFAULT -1) RETURNS SETOF vRegistryNode LANGUAGE sql STABLE AS $$
  SELECT * FROM vRegistryNode WHERE coalesce("FK_ParentID", -1) = coalesce($1, -1) ORDER BY "PK_ID" $$;
CREATE OR REPLACE FUNCTION coreRegistryGetByID(id int DEFAULT NULL) RETURNS SETOF vRegistryNode LANGUAGE sql STABLE AS $$
  SELECT * FROM vRegistryNode WHERE "PK_ID" = id $$;
CREATE OR REPLACE FUNCTION coreRegistrySave(INOUT id int DEFAULT -1, fk_parentid int DEFAULT -1, keyname text DEFAULT NULL, keytype int DEFAULT 0, valuestring text DEFAULT NULL) LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
  IF coalesce(id, -1) <= 0 THEN
    INSERT INTO coreRegistry AS t (fk_parentid, keyname, keytype, valuestring) VALUES (coalesce(fk_parentid, -1), keyname, keytype, valuestring) RETURNING t.pk_id INTO id;
  ELSE
    UPDATE coreRegistry t SET fk_parentid = coalesce(fk_parentid, -1), keyname = keyname, keytype = keytype, valuestring = valuestring WHERE t.pk_id = id;
  END IF;
END $$;

-- workflow: definitions
CREATE OR REPLACE FUNCTION coreWFDefinitionsGetByHandler(handlercode text DEFAULT NULL) RETURNS SETOF vWFDefinition LANGUAGE sql STABLE AS $$
  SELECT * FROM vWFDefinition WHERE "HandlerCodeID" = handlercode ORDER BY "PK_ID" $$;
CREATE OR REPLACE FUNCTION coreWFDefinitionsGetByID(id int DEFAULT NULL) RETURNS SETOF vWFDefinition LANGUAGE sql STABLE AS $$
  SELECT * FROM vWFDefinition WHERE "PK_ID" = id $$;
CREATE OR REPLACE FUNCTION coreWFDefinitionsSave(INOUT id int DEFAULT -1, handlercode text DEFAULT NULL, defname text DEFAULT NULL) LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
  IF coalesce(id, -1) <= 0 THEN
    INSERT INTO coreWFDefinitions AS t (handlercodeid, defname) VALUES (handlercode, defname) RETURNING t.pk_id INTO id;
  ELSE
    UPDATE coreWFDefinitions t SET handlercodeid = handlercode, defname = defname WHERE t.pk_id = id;
  END IF;
END $$;

-- workflow: exit actions, exit paths, taskings, process starts, processes (deletes cascade downwards)
CREATE OR REPLACE FUNCTION coreWFExitActionsGetByExitPathID(id int DEFAULT NULL) RETURNS SETOF vWFExitAction LANGUAGE sql STABLE AS $$
  SELECT * FROM vWFExitAction WHERE "FK_ExitPathID" = id ORDER BY "Rank", "PK_ID" $$;
CREATE OR REPLACE FUNCTION coreWFExitActionsGetNextRankForExitPathID(id int DEFAULT NULL) RETURNS TABLE ("LastRank" int) LANGUAGE sql STABLE AS $$
  SELECT coalesce(max(a.rank), 0) FROM coreWFExitActions a WHERE a.fk_exitpathid = $1 $$;
CREATE OR REPLACE FUNCTION coreWFExitActionsSave(INOUT id int DEFAULT -1, fk_exitpathid int DEFAULT NULL, rank int DEFAULT NULL, method text DEFAULT NULL, propertybag text DEFAULT NULL) LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
  IF coalesce(id, -1) <= 0 THEN
    INSERT INTO coreWFExitActions AS t (fk_exitpathid, rank, method, propertybag) VALUES (fk_exitpathid, rank, method, propertybag) RETURNING t.pk_id INTO id;
  ELSE
    UPDATE coreWFExitActions t SET fk_exitpathid = fk_exitpathid, rank = rank, method = method, propertybag = propertybag WHERE t.pk_id = id;
  END IF;
END $$;
CREATE OR REPLACE FUNCTION coreWFTaskExitPathsGetByTaskingID(id int DEFAULT NULL) RETURNS SETOF vWFTaskExitPath LANGUAGE sql STABLE AS $$
  SELECT * FROM vWFTaskExitPath WHERE "FK_TaskingID" = id ORDER BY "PK_ID" $$;
CREATE OR REPLACE FUNCTION coreWFTaskExitPathsGetByID(id int DEFAULT NULL) RETURNS SETOF vWFTaskExitPath LANGUAGE sql STABLE AS $$
  SELECT * FROM vWFTaskExitPath WHERE "PK_ID" = id $$;
CREATE OR REPLACE FUNCTION coreWFTaskExitPathsSave(INOUT id int DEFAULT -1, fk_taskingid int DEFAULT NULL, caption text DEFAULT NULL, uitaskmethod text DEFAULT NULL, csv_allowedgroups text DEFAULT NULL) LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
  IF coalesce(id, -1) <= 0 THEN
    INSERT INTO coreWFTaskExitPaths AS t (fk_taskingid, caption, uitaskmethod, csv_allowedgroups) VALUES (fk_taskingid, caption, uitaskmethod, csv_allowedgroups) RETURNING t.pk_id INTO id;
  ELSE
    UPDATE coreWFTaskExitPaths t SET fk_taskingid = fk_taskingid, caption = caption, uitaskmethod = uitaskmethod, csv_allowedgroups = csv_allowedgroups WHERE t.pk_id = id;
  END IF;
END $$;
CREATE OR REPLACE FUNCTION coreWFTaskExitPathsDeleteByID(id int DEFAULT NULL) RETURNS void LANGUAGE sql AS $$
  DELETE FROM coreWFExitActions WHERE fk_exitpathid = $1;
  DELETE FROM coreWFTaskExitPaths WHERE pk_id = $1 $$;
CREATE OR REPLACE FUNCTION coreWFTaskingsGetByProcessID(id int DEFAULT NULL) RETURNS SETOF vWFTasking LANGUAGE sql STABLE AS $$
  SELECT * FROM vWFTasking WHERE "FK_ProcessID" = id ORDER BY "PK_ID" $$;
CREATE OR REPLACE FUNCTION coreWFTaskingsGetByID(id int DEFAULT NULL) RETURNS SETOF vWFTasking LANGUAGE sql STABLE AS $$
  SELECT * FROM vWFTasking WHERE "PK_ID" = id $$;
CREATE OR REPLACE FUNCTION coreWFTaskingsPurge(id int) RETURNS void LANGUAGE sql AS $$
  DELETE FROM coreWFExitActions WHERE fk_exitpathid IN (SELECT e.pk_id FROM coreWFTaskExitPaths e WHERE e.fk_taskingid = $1);
  DELETE FROM coreWFTaskExitPaths WHERE fk_taskingid = $1;
  DELETE FROM coreWFTasks WHERE fk_taskingid = $1;
  DELETE FROM coreWFTaskings WHERE pk_id = $1 $$;
CREATE OR REPLACE FUNCTION coreWFTaskingsSave(INOUT id int DEFAULT -1, fk_processid int DEFAULT NULL, taskcaption text DEFAULT NULL, csv_operatorid text DEFAULT NULL, csv_groupid text DEFAULT NULL, getusermethod text DEFAULT NULL, systemtask boolean DEFAULT false, systemexitat int DEFAULT 0, systemexitatunit int DEFAULT 0, activatetaskat int DEFAULT 0, activatetaskatunit int DEFAULT 0, deadlinetaskat int DEFAULT 0, deadlinetaskatunit int DEFAULT 0) LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
  IF coalesce(id, -1) <= 0 THEN
    INSERT INTO coreWFTaskings AS t (fk_processid, taskcaption, csv_operatorid, csv_groupid, getusermethod, systemtask, systemexitat, systemexitatunit, activatetaskat, activatetaskatunit, deadlinetaskat, deadlinetaskatunit)
      VALUES (fk_processid, taskcaption, csv_operatorid, csv_groupid, getusermethod, systemtask, systemexitat, systemexitatunit, activatetaskat, activatetaskatunit, deadlinetaskat, deadlinetaskatunit) RETURNING t.pk_id INTO id;
  ELSE
    UPDATE coreWFTaskings t SET fk_processid = fk_processid, taskcaption = taskcaption, csv_operatorid = csv_operatorid, csv_groupid = csv_groupid, getusermethod = getusermethod, systemtask = systemtask,
      systemexitat = systemexitat, systemexitatunit = systemexitatunit, activatetaskat = activatetaskat, activatetaskatunit = activatetaskatunit, deadlinetaskat = deadlinetaskat, deadlinetaskatunit = deadlinetaskatunit WHERE t.pk_id = id;
  END IF;
END $$;
CREATE OR REPLACE FUNCTION coreWFTaskingsDeleteByID(id int DEFAULT NULL) RETURNS void LANGUAGE sql AS $$
  SELECT coreWFTaskingsPurge($1) $$;
CREATE OR REPLACE FUNCTION coreWFProcessStartGetByProcessID(id int DEFAULT NULL) RETURNS SETOF vWFProcessStart LANGUAGE sql STABLE AS $$
  SELECT * FROM vWFProcessStart WHERE "FK_ProcessID" = id ORDER BY "Rank", "PK_ID" $$;
CREATE OR REPLACE FUNCTION coreWFProcessStartGetByID(id int DEFAULT NULL) RETURNS SETOF vWFProcessStart LANGUAGE sql STABLE AS $$
  SELECT * FROM vWFProcessStart WHERE "PK_ID" = id $$;
CREATE OR REPLACE FUNCTION coreWFProcessStartGetByProcessIDAndRank(id int DEFAULT NULL, rank int DEFAULT NULL) RETURNS SETOF vWFProcessStart LANGUAGE sql STABLE AS $$
  SELECT * FROM vWFProcessStart WHERE "FK_ProcessID" = id AND "Rank" = rank ORDER BY "PK_ID" LIMIT 1 $$;
CREATE OR REPLACE FUNCTION coreWFProcessStartGetNextRankForProcessID(id int DEFAULT NULL) RETURNS TABLE ("LastRank" int) LANGUAGE sql STABLE AS $$
  SELECT coalesce(max(s.rank), 0) FROM coreWFProcessStarts s WHERE s.fk_processid = $1 $$;
CREATE OR REPLACE FUNCTION coreWFProcessStartSave(INOUT id int DEFAULT -1, fk_processid int DEFAULT NULL, rank int DEFAULT NULL, method text DEFAULT NULL, propertybag text DEFAULT NULL) LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
  IF coalesce(id, -1) <= 0 THEN
    INSERT INTO coreWFProcessStarts AS t (fk_processid, rank, method, propertybag) VALUES (fk_processid, rank, method, propertybag) RETURNING t.pk_id INTO id;
  ELSE
    UPDATE coreWFProcessStarts t SET fk_processid = fk_processid, rank = rank, method = method, propertybag = propertybag WHERE t.pk_id = id;
  END IF;
END $$;
CREATE OR REPLACE FUNCTION coreWFProcessStartDeleteByID(id int DEFAULT NULL) RETURNS void LANGUAGE sql AS $$
  DELETE FROM coreWFProcessStarts WHERE pk_id = $1 $$;
CREATE OR REPLACE FUNCTION coreWFProcessGetByDefinitionID(id int DEFAULT NULL) RETURNS SETOF vWFProcess LANGUAGE sql STABLE AS $$
  SELECT * FROM vWFProcess WHERE "FK_DefinitionID" = id ORDER BY "Rank", "PK_ID" $$;
CREATE OR REPLACE FUNCTION coreWFProcessGetByID(id int DEFAULT NULL) RETURNS SETOF vWFProcess LANGUAGE sql STABLE AS $$
  SELECT * FROM vWFProcess WHERE "PK_ID" = id $$;
CREATE OR REPLACE FUNCTION coreWFProcessSave(INOUT id int DEFAULT -1, fk_definitionid int DEFAULT NULL, processname text DEFAULT NULL, processtype int DEFAULT 0, datacanview boolean DEFAULT false, datacanedit boolean DEFAULT false, rank int DEFAULT NULL) LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
  IF coalesce(id, -1) <= 0 THEN
    INSERT INTO coreWFProcesses AS t (fk_definitionid, processname, processtype, datacanview, datacanedit, rank) VALUES (fk_definitionid, processname, processtype, datacanview, datacanedit, rank) RETURNING t.pk_id INTO id;
  ELSE
    UPDATE coreWFProcesses t SET fk_definitionid = fk_definitionid, processname = processname, processtype = processtype, datacanview = datacanview, datacanedit = datacanedit, rank = rank WHERE t.pk_id = id;
  END IF;
END $$;
CREATE OR REPLACE FUNCTION coreWFProcessDeleteByID(id int DEFAULT NULL) RETURNS void LANGUAGE sql AS $$
  SELECT coreWFTaskingsPurge(t.pk_id) FROM coreWFTaskings t WHERE t.fk_processid = $1;
  DELETE FROM coreWFProcessStarts WHERE fk_processid = $1;
  DELETE FROM coreWFTasks WHERE fk_processid = $1;
  DELETE FROM coreWFProcesses WHERE pk_id = $1 $$;
CREATE OR REPLACE FUNCTION coreWFDefinitionsDeleteByID(id int DEFAULT NULL) RETURNS void LANGUAGE sql AS $$
  SELECT coreWFProcessDeleteByID(p.pk_id) FROM coreWFProcesses p WHERE p.fk_definitionid = $1;
  DELETE FROM coreWFTasks WHERE fk_definitionid = $1;
  DELETE FROM coreWFDefinitions WHERE pk_id = $1 $$;

-- workflow: tasks
CREATE OR REPLACE FUNCTION coreWFTasksGetByID(id int DEFAULT NULL) RETURNS SETOF vWFTask LANGUAGE sql STABLE AS $$
  SELECT * FROM vWFTask WHERE "PK_ID" = id $$;
CREATE OR REPLACE FUNCTION coreWFTasksGetNonSystemTasksFor(handlercodeid text DEFAULT NULL, dataid int DEFAULT NULL) RETURNS SETOF vWFTask LANGUAGE sql STABLE AS $$
  SELECT * FROM vWFTask WHERE NOT "ForSystem" AND "HandlerCodeID" = $1 AND "FK_DataID" = $2 ORDER BY "PK_ID" $$;
CREATE OR REPLACE FUNCTION coreWFTasksGetSystemTasksExpired() RETURNS SETOF vWFTask LANGUAGE sql STABLE AS $$
  SELECT * FROM vWFTask WHERE "ForSystem" AND "ForSystemExecDT" <= localtimestamp ORDER BY "ForSystemExecDT", "PK_ID" $$;
CREATE OR REPLACE FUNCTION coreWFTasksGetOperatorTasks(operatorid int DEFAULT NULL, grouplist text DEFAULT NULL) RETURNS SETOF vWFTask LANGUAGE sql STABLE AS $$
  SELECT * FROM vWFTask WHERE NOT "ForSystem" AND (("FK_ForOperatorID" = $1 AND $1 <> -1)
    OR ("FK_ForOperatorGroupID" <> -1 AND "FK_ForOperatorGroupID"::text = ANY (string_to_array(replace(coalesce($2, ''), ' ', ''), ','))))
  ORDER BY "DueDT", "PK_ID" $$;
CREATE OR REPLACE FUNCTION coreWFTasksExistForDefinitionID(id int DEFAULT NULL) RETURNS TABLE ("TaskCount" int) LANGUAGE sql STABLE AS $$
  SELECT count(*)::int FROM coreWFTasks t WHERE t.fk_definitionid = $1 $$;
CREATE OR REPLACE FUNCTION coreWFTasksSave(INOUT id int DEFAULT -1, handlercodeid text DEFAULT NULL, fk_definitionid int DEFAULT NULL, fk_processid int DEFAULT NULL, fk_taskingid int DEFAULT NULL, fk_foroperatorid int DEFAULT -1, fk_foroperatorgroupid int DEFAULT -1, forsystem boolean DEFAULT false, forsystemexecdt timestamp DEFAULT NULL, startdt timestamp DEFAULT NULL, duedt timestamp DEFAULT NULL, taskcaption text DEFAULT NULL, dataitemtext text DEFAULT NULL, fk_dataid int DEFAULT NULL) LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
  IF coalesce(id, -1) <= 0 THEN
    INSERT INTO coreWFTasks AS t (handlercodeid, fk_definitionid, fk_processid, fk_taskingid, fk_foroperatorid, fk_foroperatorgroupid, forsystem, forsystemexecdt, startdt, duedt, taskcaption, dataitemtext, fk_dataid)
      VALUES (handlercodeid, fk_definitionid, fk_processid, fk_taskingid, fk_foroperatorid, fk_foroperatorgroupid, coalesce(forsystem, false), forsystemexecdt, startdt, duedt, taskcaption, dataitemtext, fk_dataid) RETURNING t.pk_id INTO id;
  ELSE
    UPDATE coreWFTasks t SET handlercodeid = handlercodeid, fk_definitionid = fk_definitionid, fk_processid = fk_processid, fk_taskingid = fk_taskingid, fk_foroperatorid = fk_foroperatorid,
      fk_foroperatorgroupid = fk_foroperatorgroupid, forsystem = coalesce(forsystem, false), forsystemexecdt = forsystemexecdt, startdt = startdt, duedt = duedt, taskcaption = taskcaption,
      dataitemtext = dataitemtext, fk_dataid = fk_dataid WHERE t.pk_id = id;
  END IF;
END $$;
CREATE OR REPLACE FUNCTION coreWFTasksDeleteByID(id int DEFAULT NULL) RETURNS void LANGUAGE sql AS $$
  DELETE FROM coreWFTasks WHERE pk_id = $1 $$;
CREATE OR REPLACE FUNCTION coreWFTasksDeleteByTskingID(id int DEFAULT NULL) RETURNS void LANGUAGE sql AS $$
  DELETE FROM coreWFTasks WHERE fk_taskingid = $1 $$;
CREATE OR REPLACE FUNCTION coreWFTasksDeleteByProcessID(id int DEFAULT NULL) RETURNS void LANGUAGE sql AS $$
  DELETE FROM coreWFTasks WHERE fk_processid = $1 $$;
CREATE OR REPLACE FUNCTION coreWFTasksDeleteByDefinitionID(id int DEFAULT NULL) RETURNS void LANGUAGE sql AS $$
  DELETE FROM coreWFTasks WHERE fk_definitionid = $1 $$;
CREATE OR REPLACE FUNCTION coreWFTasksDeleteByHandlerAndDataID(handlercodeid text DEFAULT NULL, dataid int DEFAULT NULL) RETURNS void LANGUAGE sql AS $$
  DELETE FROM coreWFTasks t WHERE t.handlercodeid = $1 AND t.fk_dataid = $2 $$;
CREATE OR REPLACE FUNCTION coreWFTasksDeleteByTaskingAndDataID(taskingid int DEFAULT NULL, dataid int DEFAULT NULL) RETURNS void LANGUAGE sql AS $$
  DELETE FROM coreWFTasks t WHERE t.fk_taskingid = $1 AND t.fk_dataid = $2 $$;

-- cms: domain mappings
CREATE OR REPLACE FUNCTION coreCMSMapGetAll() RETURNS SETOF vCmsMapping LANGUAGE sql STABLE AS $$
  SELECT * FROM vCmsMapping ORDER BY "Domain", "PK_ID" $$;
CREATE OR REPLACE FUNCTION coreCMSMapGetByID(id int DEFAULT NULL) RETURNS SETOF vCmsMapping LANGUAGE sql STABLE AS $$
  SELECT * FROM vCmsMapping WHERE "PK_ID" = id $$;
CREATE OR REPLACE FUNCTION coreCMSMapGetByDomain(domain text DEFAULT NULL) RETURNS SETOF vCmsMapping LANGUAGE sql STABLE AS $$
  SELECT * FROM vCmsMapping WHERE lower("Domain") = lower($1) ORDER BY "PK_ID" LIMIT 1 $$;
CREATE OR REPLACE FUNCTION coreCMSMapSave(INOUT id int DEFAULT -1, domain text DEFAULT NULL, fk_homepage int DEFAULT -1, fk_rootpage int DEFAULT -1) LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
  IF coalesce(id, -1) <= 0 THEN
    INSERT INTO coreCmsMappings AS t (domain, fk_homepage, fk_rootpage) VALUES (domain, fk_homepage, fk_rootpage) RETURNING t.pk_id INTO id;
  ELSE
    UPDATE coreCmsMappings t SET domain = domain, fk_homepage = fk_homepage, fk_rootpage = fk_rootpage WHERE t.pk_id = id;
  END IF;
END $$;
CREATE OR REPLACE FUNCTION coreCMSMapDelete(id int DEFAULT NULL) RETURNS void LANGUAGE sql AS $$
  DELETE FROM coreCmsMappings WHERE pk_id = $1 $$;

-- cms: data taxonomy
CREATE OR REPLACE FUNCTION coreCmsTaxonomyGetByID(id int DEFAULT NULL) RETURNS SETOF vCmsTaxonomy LANGUAGE sql STABLE AS $$
  SELECT * FROM vCmsTaxonomy WHERE "PK_ID" = id $$;
CREATE OR REPLACE FUNCTION coreCmsTaxonomyGetForParentID(parentid int DEFAULT -1) RETURNS SETOF vCmsTaxonomy LANGUAGE sql STABLE AS $$
  SELECT * FROM vCmsTaxonomy WHERE "FK_ParentID" = coalesce(parentid, -1) ORDER BY lower("Name"), "PK_ID" $$;
CREATE OR REPLACE FUNCTION coreCmsTaxonomyGetByParentAndName(parentid int DEFAULT -1, name text DEFAULT NULL) RETURNS SETOF vCmsTaxonomy LANGUAGE sql STABLE AS $$
  SELECT * FROM vCmsTaxonomy WHERE "FK_ParentID" = coalesce($1, -1) AND lower("Name") = lower($2) ORDER BY "PK_ID" LIMIT 1 $$;
CREATE OR REPLACE FUNCTION coreCmsTaxonomyClearForContent(cid int DEFAULT NULL) RETURNS void LANGUAGE sql AS $$
  DELETE FROM coreCmsTaxonomyContent WHERE fk_contentid = $1 $$;
CREATE OR REPLACE FUNCTION coreCmsTaxonomyAddForContent(cid int DEFAULT NULL, categoryid int DEFAULT NULL) RETURNS void LANGUAGE sql AS $$
  INSERT INTO coreCmsTaxonomyContent (fk_contentid, fk_categoryid) VALUES ($1, $2) ON CONFLICT DO NOTHING $$;

-- cms: content nodes and versions (the working version is the newest; at most one version is published)
CREATE OR REPLACE FUNCTION coreCmsChildPath(parentid int) RETURNS text LANGUAGE sql STABLE AS $$
  SELECT coalesce((SELECT n.nodepath || n.nodename || '/' FROM coreCmsNodes n WHERE n.pk_id = $1), '/') $$;
CREATE OR REPLACE FUNCTION coreCmsFixPaths(cid int) RETURNS void LANGUAGE sql AS $$
  WITH RECURSIVE t(pk_id, path) AS (
    SELECT n.pk_id, coreCmsChildPath($1) FROM coreCmsNodes n WHERE n.fk_parentid = $1 AND $1 > 0
    UNION ALL SELECT n.pk_id, t.path || p.nodename || '/' FROM t JOIN coreCmsNodes p ON p.pk_id = t.pk_id JOIN coreCmsNodes n ON n.fk_parentid = t.pk_id)
  UPDATE coreCmsNodes n SET nodepath = t.path FROM t WHERE n.pk_id = t.pk_id $$;
CREATE OR REPLACE FUNCTION coreCmsNewVersion(cid int, fromversion int, status int, ownerid int, notes text) RETURNS int LANGUAGE sql AS $$
  INSERT INTO coreCmsVersions (fk_contentid, versionnumber, nodetitle, hasembargostart, publishstartdt, hasembargoend, publishuntildt, expiryactionid, expiryactiondataid, xmldata, workflowstatus, fk_ownerid, checkinnotes)
    SELECT v.fk_contentid, n.workingversion + 1, v.nodetitle, v.hasembargostart, v.publishstartdt, v.hasembargoend, v.publishuntildt, v.expiryactionid, v.expiryactiondataid, v.xmldata, $3, $4, $5
    FROM coreCmsVersions v JOIN coreCmsNodes n ON n.pk_id = v.fk_contentid WHERE v.fk_contentid = $1 AND v.versionnumber = $2;
  UPDATE coreCmsNodes n SET workingversion = n.workingversion + 1 WHERE n.pk_id = $1 AND EXISTS (SELECT 1 FROM coreCmsVersions v WHERE v.fk_contentid = $1 AND v.versionnumber = n.workingversion + 1)
    RETURNING n.workingversion $$;
CREATE OR REPLACE FUNCTION coreCmsAdxGetByParentID(parentid int DEFAULT -1, sortexpression text DEFAULT 'RANK', sortdirection int DEFAULT 0) RETURNS SETOF vCmsWorking LANGUAGE sql STABLE AS $$
  SELECT w.* FROM vCmsWorking w WHERE w."FK_ParentID" = coalesce($1, -1) ORDER BY
    CASE WHEN coalesce($3, 0) <> 1 THEN CASE upper($2) WHEN 'NODENAME' THEN lower(w."NodeName") WHEN 'NODETITLE' THEN lower(w."NodeTitle") END END ASC,
    CASE WHEN $3 = 1 THEN CASE upper($2) WHEN 'NODENAME' THEN lower(w."NodeName") WHEN 'NODETITLE' THEN lower(w."NodeTitle") END END DESC,
    CASE WHEN coalesce($3, 0) <> 1 THEN CASE upper($2) WHEN 'PK_ID' THEN w."PK_ID" WHEN 'NODENAME' THEN NULL WHEN 'NODETITLE' THEN NULL ELSE w."Rank" END END ASC,
    CASE WHEN $3 = 1 THEN CASE upper($2) WHEN 'PK_ID' THEN w."PK_ID" WHEN 'NODENAME' THEN NULL WHEN 'NODETITLE' THEN NULL ELSE w."Rank" END END DESC,
    CASE WHEN $3 = 1 THEN -w."PK_ID" ELSE w."PK_ID" END $$;
CREATE OR REPLACE FUNCTION coreCmsAdxGetByID(id int DEFAULT NULL) RETURNS SETOF vCmsWorking LANGUAGE sql STABLE AS $$
  SELECT * FROM vCmsWorking WHERE "PK_ID" = id $$;
CREATE OR REPLACE FUNCTION coreCmsAdxGetByIDAndVersion(id int DEFAULT NULL, version int DEFAULT NULL) RETURNS SETOF vCmsVersion LANGUAGE sql STABLE AS $$
  SELECT * FROM vCmsVersion WHERE "PK_ID" = id AND "VersionNumber" = version $$;
CREATE OR REPLACE FUNCTION coreCmsAdxGetVersionsForID(contentid int DEFAULT NULL) RETURNS SETOF vCmsVersion LANGUAGE sql STABLE AS $$
  SELECT * FROM vCmsVersion WHERE "PK_ID" = contentid ORDER BY "VersionNumber" $$;
CREATE OR REPLACE FUNCTION coreCmsAdxGetCheckoutsFor(userid int DEFAULT NULL) RETURNS SETOF vCmsWorking LANGUAGE sql STABLE AS $$
  SELECT * FROM vCmsWorking WHERE "FK_CheckedOutTo" = userid AND userid <> -1 ORDER BY "NodePath", "NodeName" $$;
CREATE OR REPLACE FUNCTION coreCmsAdxGetWaitingSubmissionFor(userid int DEFAULT NULL) RETURNS SETOF vCmsWorking LANGUAGE sql STABLE AS $$
  SELECT * FROM vCmsWorking WHERE "WorkflowStatus" = 2 AND (coalesce(userid, -1) = -1 OR "FK_OwnerID" = userid) ORDER BY "VersionDT", "PK_ID" $$;
CREATE OR REPLACE FUNCTION coreCmsAdxGetExpired() RETURNS SETOF vCmsWorking LANGUAGE sql STABLE AS $$
  SELECT w.* FROM vCmsWorking w WHERE EXISTS (SELECT 1 FROM coreCmsVersions v WHERE v.fk_contentid = w."PK_ID" AND (v.ispublished OR v.versionnumber = w."VersionNumber")
    AND v.hasembargoend AND v.publishuntildt < localtimestamp) ORDER BY w."PK_ID" $$;
CREATE OR REPLACE FUNCTION coreCmsAdxGetByParentAndName(parentid int DEFAULT -1, nodename text DEFAULT NULL) RETURNS SETOF vCmsWorking LANGUAGE sql STABLE AS $$
  SELECT * FROM vCmsWorking WHERE "FK_ParentID" = coalesce($1, -1) AND lower("NodeName") = lower($2) $$;
CREATE OR REPLACE FUNCTION coreCmsLiveGetByID(id int DEFAULT NULL) RETURNS SETOF vCmsVersion LANGUAGE sql STABLE AS $$
  SELECT * FROM vCmsVersion WHERE "PK_ID" = id AND "IsPublished" AND (NOT "HasEmbargoStart" OR "PublishStartDT" <= localtimestamp)
    AND (NOT "HasEmbargoEnd" OR "PublishUntilDT" > localtimestamp) $$;
CREATE OR REPLACE FUNCTION coreCmsCreateNew(INOUT cid int DEFAULT -1, INOUT vid int DEFAULT -1, fk_parentid int DEFAULT -1, fk_stypeid text DEFAULT NULL, nodetitle text DEFAULT NULL, nodename text DEFAULT NULL, nodepath text DEFAULT NULL, useridowner int DEFAULT -1, hasembargostart boolean DEFAULT false, publishstartdt timestamp DEFAULT NULL, hasembargoend boolean DEFAULT false, publishuntildt timestamp DEFAULT NULL, expiryactionid int DEFAULT -1, expiryactiondataid int DEFAULT -1, xmldata text DEFAULT NULL) LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
  IF coalesce(nodename, '') = '' THEN RAISE EXCEPTION 'coreCmsCreateNew: empty NodeName'; END IF;
  INSERT INTO coreCmsNodes AS t (fk_parentid, fk_stypeid, nodename, nodepath, rank, fk_checkedoutto, workingversion)
    VALUES (coalesce(fk_parentid, -1), fk_stypeid, nodename, coalesce(nullif(nodepath, ''), coreCmsChildPath(fk_parentid)),
      (SELECT coalesce(max(s.rank), 0) + 1 FROM coreCmsNodes s WHERE s.fk_parentid = coalesce(fk_parentid, -1)), coalesce(useridowner, -1), 1)
    RETURNING t.pk_id INTO cid;
  INSERT INTO coreCmsVersions (fk_contentid, versionnumber, nodetitle, hasembargostart, publishstartdt, hasembargoend, publishuntildt, expiryactionid, expiryactiondataid, xmldata, workflowstatus, fk_ownerid)
    VALUES (cid, 1, nodetitle, coalesce(hasembargostart, false), publishstartdt, coalesce(hasembargoend, false), publishuntildt, coalesce(expiryactionid, -1), coalesce(expiryactiondataid, -1), xmldata, 1, coalesce(useridowner, -1));
  vid := 1;
END $$;
CREATE OR REPLACE FUNCTION coreCmsUpdateVersion(cid int DEFAULT NULL, nodetitle text DEFAULT NULL, hasembargostart boolean DEFAULT false, publishstartdt timestamp DEFAULT NULL, hasembargoend boolean DEFAULT false, publishuntildt timestamp DEFAULT NULL, expiryactionid int DEFAULT -1, expiryactiondataid int DEFAULT -1, xmldata text DEFAULT NULL) RETURNS void LANGUAGE plpgsql AS $$
#variable_conflict use_variable
DECLARE n coreCmsNodes;
BEGIN
  SELECT * INTO n FROM coreCmsNodes x WHERE x.pk_id = cid;
  IF NOT FOUND THEN RETURN; END IF;
  IF EXISTS (SELECT 1 FROM coreCmsVersions v WHERE v.fk_contentid = cid AND v.versionnumber = n.workingversion AND v.ispublished) THEN
    PERFORM coreCmsNewVersion(cid, n.workingversion, CASE WHEN n.fk_checkedoutto <> -1 THEN 1 ELSE 0 END,
      (SELECT CASE WHEN n.fk_checkedoutto <> -1 THEN n.fk_checkedoutto ELSE v.fk_ownerid END FROM coreCmsVersions v WHERE v.fk_contentid = cid AND v.versionnumber = n.workingversion), NULL);
  END IF;
  UPDATE coreCmsVersions v SET nodetitle = nodetitle, hasembargostart = coalesce(hasembargostart, false), publishstartdt = publishstartdt, hasembargoend = coalesce(hasembargoend, false),
    publishuntildt = publishuntildt, expiryactionid = coalesce(expiryactionid, -1), expiryactiondataid = coalesce(expiryactiondataid, -1), xmldata = xmldata, versiondt = localtimestamp
    FROM coreCmsNodes x WHERE x.pk_id = cid AND v.fk_contentid = cid AND v.versionnumber = x.workingversion;
END $$;
CREATE OR REPLACE FUNCTION coreCmsCheckout(cid int DEFAULT NULL, ownerid int DEFAULT NULL) RETURNS void LANGUAGE plpgsql AS $$
#variable_conflict use_variable
DECLARE n coreCmsNodes;
BEGIN
  SELECT * INTO n FROM coreCmsNodes x WHERE x.pk_id = cid;
  IF NOT FOUND THEN RETURN; END IF;
  IF EXISTS (SELECT 1 FROM coreCmsVersions v WHERE v.fk_contentid = cid AND v.versionnumber = n.workingversion AND v.ispublished) THEN
    PERFORM coreCmsNewVersion(cid, n.workingversion, 1, ownerid, NULL);
  ELSE
    UPDATE coreCmsVersions v SET workflowstatus = 1, fk_ownerid = ownerid WHERE v.fk_contentid = cid AND v.versionnumber = n.workingversion;
  END IF;
  UPDATE coreCmsNodes x SET fk_checkedoutto = coalesce(ownerid, -1) WHERE x.pk_id = cid;
END $$;
CREATE OR REPLACE FUNCTION coreCmsCheckin(cid int DEFAULT NULL, ownerid int DEFAULT NULL, notes text DEFAULT NULL) RETURNS void LANGUAGE sql AS $$
  UPDATE coreCmsVersions v SET workflowstatus = 0, fk_ownerid = coalesce($2, v.fk_ownerid), checkinnotes = $3, versiondt = localtimestamp
    FROM coreCmsNodes n WHERE n.pk_id = $1 AND v.fk_contentid = $1 AND v.versionnumber = n.workingversion AND NOT v.ispublished;
  UPDATE coreCmsNodes SET fk_checkedoutto = -1 WHERE pk_id = $1 $$;
CREATE OR REPLACE FUNCTION coreCmsRollbackTo(cid int DEFAULT NULL, versionnumber int DEFAULT NULL, ownerid int DEFAULT NULL) RETURNS void LANGUAGE sql AS $$
  SELECT coreCmsNewVersion($1, $2, 0, coalesce($3, -1), 'Rolled back to version ' || $2)
    FROM coreCmsNodes n WHERE n.pk_id = $1 AND n.workingversion <> $2;
  UPDATE coreCmsVersions v SET workflowstatus = 0 FROM coreCmsNodes n WHERE n.pk_id = $1 AND v.fk_contentid = $1 AND v.versionnumber = n.workingversion AND n.workingversion = $2 AND NOT v.ispublished;
  UPDATE coreCmsNodes SET fk_checkedoutto = -1 WHERE pk_id = $1 AND EXISTS (SELECT 1 FROM coreCmsVersions v WHERE v.fk_contentid = $1 AND v.versionnumber = $2) $$;
CREATE OR REPLACE FUNCTION coreCmsSubmitForApproval(cid int DEFAULT NULL) RETURNS void LANGUAGE sql AS $$
  UPDATE coreCmsVersions v SET workflowstatus = 2 FROM coreCmsNodes n WHERE n.pk_id = $1 AND v.fk_contentid = $1 AND v.versionnumber = n.workingversion AND NOT v.ispublished;
  UPDATE coreCmsNodes SET fk_checkedoutto = -1 WHERE pk_id = $1 $$;
CREATE OR REPLACE FUNCTION coreCmsPublishVersion(cid int DEFAULT NULL, owninguserid int DEFAULT NULL, versioncount int DEFAULT -1) RETURNS void LANGUAGE sql AS $$
  UPDATE coreCmsVersions v SET ispublished = false, workflowstatus = CASE WHEN v.workflowstatus = 3 THEN 0 ELSE v.workflowstatus END
    FROM coreCmsNodes n WHERE n.pk_id = $1 AND v.fk_contentid = $1 AND v.versionnumber <> n.workingversion AND v.ispublished;
  UPDATE coreCmsVersions v SET ispublished = true, workflowstatus = 3, fk_publishedby = coalesce($2, -1), versiondt = localtimestamp
    FROM coreCmsNodes n WHERE n.pk_id = $1 AND v.fk_contentid = $1 AND v.versionnumber = n.workingversion;
  UPDATE coreCmsNodes SET fk_checkedoutto = -1 WHERE pk_id = $1;
  DELETE FROM coreCmsVersions v WHERE coalesce($3, -1) > 0 AND v.fk_contentid = $1 AND NOT v.ispublished
    AND v.versionnumber NOT IN (SELECT x.versionnumber FROM coreCmsVersions x WHERE x.fk_contentid = $1 ORDER BY x.versionnumber DESC LIMIT greatest($3, 1)) $$;
CREATE OR REPLACE FUNCTION coreCmsRenumber(parentid int) RETURNS void LANGUAGE sql AS $$
  UPDATE coreCmsNodes n SET rank = r.rn FROM (SELECT s.pk_id, row_number() OVER (ORDER BY s.rank, s.pk_id)::int AS rn FROM coreCmsNodes s WHERE s.fk_parentid = $1) r
    WHERE n.pk_id = r.pk_id AND n.rank <> r.rn $$;
CREATE OR REPLACE FUNCTION coreCmsRankMove(cid int, step int) RETURNS void LANGUAGE sql AS $$
  SELECT coreCmsRenumber(n.fk_parentid) FROM coreCmsNodes n WHERE n.pk_id = $1;
  UPDATE coreCmsNodes o SET rank = CASE WHEN o.pk_id = $1 THEN o.rank + $2 ELSE o.rank - $2 END
    FROM coreCmsNodes me WHERE me.pk_id = $1 AND o.fk_parentid = me.fk_parentid AND (o.pk_id = $1 OR o.rank = me.rank + $2)
      AND EXISTS (SELECT 1 FROM coreCmsNodes s WHERE s.fk_parentid = me.fk_parentid AND s.rank = me.rank + $2) $$;
CREATE OR REPLACE FUNCTION coreCmsRankUp(cid int DEFAULT NULL) RETURNS void LANGUAGE sql AS $$
  SELECT coreCmsRankMove($1, -1) $$;
CREATE OR REPLACE FUNCTION coreCmsRankDown(cid int DEFAULT NULL) RETURNS void LANGUAGE sql AS $$
  SELECT coreCmsRankMove($1, 1) $$;
CREATE OR REPLACE FUNCTION coreCmsMoveParent(cid int DEFAULT NULL, newparent int DEFAULT -1) RETURNS void LANGUAGE plpgsql AS $$
BEGIN
  IF coalesce(newparent, -1) <> -1 AND (newparent = cid OR EXISTS (WITH RECURSIVE d(id) AS (SELECT cid UNION SELECT n.pk_id FROM coreCmsNodes n JOIN d ON n.fk_parentid = d.id) SELECT 1 FROM d WHERE d.id = newparent)) THEN
    RAISE EXCEPTION 'coreCmsMoveParent: node % cannot move under itself', cid;
  END IF;
  UPDATE coreCmsNodes n SET fk_parentid = coalesce(newparent, -1), nodepath = coreCmsChildPath(newparent),
    rank = (SELECT coalesce(max(s.rank), 0) + 1 FROM coreCmsNodes s WHERE s.fk_parentid = coalesce(newparent, -1)) WHERE n.pk_id = cid AND n.fk_parentid <> coalesce(newparent, -1);
  PERFORM coreCmsFixPaths(cid);
END $$;
CREATE OR REPLACE FUNCTION coreCmsChangeName(cid int DEFAULT NULL, newname text DEFAULT NULL) RETURNS void LANGUAGE plpgsql AS $$
BEGIN
  IF coalesce(newname, '') = '' THEN RAISE EXCEPTION 'coreCmsChangeName: empty name'; END IF;
  UPDATE coreCmsNodes SET nodename = newname WHERE pk_id = cid;
  PERFORM coreCmsFixPaths(cid);
END $$;
CREATE OR REPLACE FUNCTION coreCmsUpdatePath(cid int DEFAULT NULL, newpath text DEFAULT NULL) RETURNS void LANGUAGE sql AS $$
  UPDATE coreCmsNodes SET nodepath = coalesce(nullif($2, ''), '/') WHERE pk_id = $1 $$;
CREATE OR REPLACE FUNCTION coreCmsDelete(cid int DEFAULT NULL) RETURNS void LANGUAGE sql AS $$
  WITH RECURSIVE d(id) AS (SELECT $1 UNION SELECT n.pk_id FROM coreCmsNodes n JOIN d ON n.fk_parentid = d.id),
    a AS (DELETE FROM coreCmsTaxonomyContent WHERE fk_contentid IN (SELECT id FROM d)),
    b AS (DELETE FROM coreCmsVersions WHERE fk_contentid IN (SELECT id FROM d))
  DELETE FROM coreCmsNodes WHERE pk_id IN (SELECT id FROM d) $$;

-- seed: a super user (admin@flux.local / admin), an ordinary user (user@flux.local / user) and a CMS group
INSERT INTO coreAdminUsers (emailaddress, nt_username, realname, issuperuser, passwordhash)
  SELECT 'admin@flux.local', '', 'Flux Administrator', true, 'D033E22AE348AEB5660FC2140AEC35850C4DA997' WHERE NOT EXISTS (SELECT 1 FROM coreAdminUsers WHERE lower(emailaddress) = 'admin@flux.local');
INSERT INTO coreAdminUsers (emailaddress, nt_username, realname, issuperuser, passwordhash)
  SELECT 'user@flux.local', '', 'Flux User', false, '12DEA96FEC20593566AB75692C9949596833ADC9' WHERE NOT EXISTS (SELECT 1 FROM coreAdminUsers WHERE lower(emailaddress) = 'user@flux.local');
INSERT INTO coreAdminGroups (groupname) SELECT 'CMS Editors' WHERE NOT EXISTS (SELECT 1 FROM coreAdminGroups WHERE groupname = 'CMS Editors');
INSERT INTO coreAdminGroupPermissions (fk_group, permission) SELECT pk_id, 'FluxCMSAccess' FROM coreAdminGroups WHERE groupname = 'CMS Editors' ON CONFLICT DO NOTHING;
INSERT INTO coreAdminGroupUsers (fk_user, fk_group) SELECT u.pk_id, g.pk_id FROM coreAdminUsers u, coreAdminGroups g WHERE lower(u.emailaddress) = 'admin@flux.local' AND g.groupname = 'CMS Editors' ON CONFLICT DO NOTHING;
