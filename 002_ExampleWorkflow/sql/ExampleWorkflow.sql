-- Example.Workflow schema (PostgreSQL): the telephone book table and one function per egTele* stored procedure.
-- Re-runnable. Load after SelsaniaFluxCore.sql: psql -v ON_ERROR_STOP=1 -f ExampleWorkflow.sql

-- tables
CREATE TABLE IF NOT EXISTS egTelephoneBook (pk_id serial PRIMARY KEY, name text, tel text, state int NOT NULL DEFAULT 0, notes text, approvalhistory text, fk_workflowdefinition int NOT NULL DEFAULT -1);
CREATE OR REPLACE VIEW vTelephoneBookEntry AS SELECT pk_id AS "PK_ID", name AS "Name", tel AS "Tel", state AS "State", notes AS "Notes", approvalhistory AS "ApprovalHistory", fk_workflowdefinition AS "FK_WorkflowDefinition" FROM egTelephoneBook;

-- procedures (State 1 = approved)
CREATE OR REPLACE FUNCTION egTeleGetAll() RETURNS SETOF vTelephoneBookEntry LANGUAGE sql STABLE AS $$
  SELECT * FROM vTelephoneBookEntry ORDER BY lower("Name"), "PK_ID" $$;
CREATE OR REPLACE FUNCTION egTeleGetForWF(wfid int DEFAULT NULL) RETURNS SETOF vTelephoneBookEntry LANGUAGE sql STABLE AS $$
  SELECT * FROM vTelephoneBookEntry WHERE "FK_WorkflowDefinition" = wfid ORDER BY lower("Name"), "PK_ID" $$;
CREATE OR REPLACE FUNCTION egTeleGetApproved() RETURNS SETOF vTelephoneBookEntry LANGUAGE sql STABLE AS $$
  SELECT * FROM vTelephoneBookEntry WHERE "State" = 1 ORDER BY lower("Name"), "PK_ID" $$;
CREATE OR REPLACE FUNCTION egTeleGetByID(id int DEFAULT NULL) RETURNS SETOF vTelephoneBookEntry LANGUAGE sql STABLE AS $$
  SELECT * FROM vTelephoneBookEntry WHERE "PK_ID" = id $$;
CREATE OR REPLACE FUNCTION egTeleSave(INOUT id int DEFAULT -1, name text DEFAULT NULL, tel text DEFAULT NULL, state int DEFAULT 0, notes text DEFAULT NULL, approvalhistory text DEFAULT NULL, fk_workflowdefinition int DEFAULT -1) LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
  IF coalesce(id, -1) <= 0 THEN
    INSERT INTO egTelephoneBook AS t (name, tel, state, notes, approvalhistory, fk_workflowdefinition)
      VALUES (name, tel, coalesce(state, 0), notes, approvalhistory, coalesce(fk_workflowdefinition, -1)) RETURNING t.pk_id INTO id;
  ELSE
    UPDATE egTelephoneBook t SET name = name, tel = tel, state = coalesce(state, 0), notes = notes, approvalhistory = approvalhistory,
      fk_workflowdefinition = coalesce(fk_workflowdefinition, -1) WHERE t.pk_id = id;
  END IF;
END $$;
CREATE OR REPLACE FUNCTION egTeleDelete(id int DEFAULT NULL) RETURNS void LANGUAGE sql AS $$
  DELETE FROM egTelephoneBook WHERE pk_id = $1 $$;
