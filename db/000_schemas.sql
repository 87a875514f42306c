-- The portal database in PostgreSQL's dialect. stubs/start.sh loads every db/*.sql file in name
-- order, each in one transaction, on every start: each file must be re-runnable
-- (CREATE ... IF NOT EXISTS, CREATE OR REPLACE; drop a function first when its signature changes).
-- Names are unquoted, so PostgreSQL folds them to lower case: identifiers are case-insensitive,
-- as in SQL Server. Column types follow what the C# reads (DataRow.Field<T> is strict):
-- int -> integer, long -> bigint, bool -> boolean, decimal -> numeric, DateTimeOffset -> timestamptz,
-- DateTime -> timestamp or date, string -> text, byte[] -> bytea, Guid -> uuid. A text column that the
-- library's inline SQL compares, searches or keys on is citext: it compares ignoring case, as under
-- SQL Server's default collation (the stand-in sends text parameters as citext).
-- count(*) and sum(integer) are bigint here: cast them to integer when C# reads an int.
--
-- STORED PROCEDURE CONVENTION (how stubs/SqlServer runs a call to [Schema].[Name]):
--  1. The call runs the function schema.name as SELECT * FROM schema.name(p_x => ..., ...).
--  2. Parameters: the T-SQL parameter @X is the function parameter p_x (the prefix keeps parameter
--     names apart from column names). Only parameters the function declares are passed, in named
--     notation and cast to the declared type, so a DEFAULT covers a parameter the caller leaves out,
--     and a parameter the function does not declare is ignored (the stand-in logs it).
--  3. Result set: the columns of the function's result (RETURNS TABLE (...), SETOF, or a scalar) are
--     the columns of the result set, one row per function row. Column names come back in the case the
--     function body spells them (SELECT b.BugReportId ... gives BugReportId).
--  4. OUTPUT parameters: a result column named p_x (an OUT or INOUT parameter, or a RETURNS TABLE
--     column) sets @X from the first row (NULL when there is no row) and is not part of the result
--     set. A function whose only columns are such outputs sends no result set.
--  5. Cursors: each result column of type refcursor is a result set of its own; the stand-in fetches
--     it after the plain result set, in order, inside one transaction. Use this for several result
--     sets, or for rows plus an output that must be right even when there are no rows.
--  6. RETURNS void sends nothing; the return status is always 0.
--  Examples in 010_bug_reports.sql:
--    output only (ExecuteNonQuery):    InsertBugReport(..., OUT p_bugreportid integer)
--    output and rows (FillTable):      PageBugReports(..., OUT p_totalrecordcount integer, OUT page refcursor)
--    rows (FillTable):                 SelectBugReport(p_bugreportid integer) RETURNS TABLE (...)
--    nothing (ExecuteNonQuery):        MarkBugReportAsSpam(...) RETURNS void
--    one value (ExecuteScalar):        RETURNS integer, or RETURNS TABLE (NewId integer)
--  Function bodies are plain PostgreSQL (compare booleans with true/false; the T-SQL helpers below are
--  only on the stand-in's search path). In PL/pgSQL, RETURNS TABLE columns are variables too:
--  qualify column references (b.Login) or write LANGUAGE sql functions.
--  The table-valued parameter Portal.IntValuesTableType (one int column) arrives as integer[].
--  T-SQL text sent by the library (not procedures) is translated by the stand-in; the helpers it
--  needs live in schema tsql, which the stand-in creates itself.

CREATE EXTENSION IF NOT EXISTS citext;
CREATE SCHEMA IF NOT EXISTS Portal;
CREATE SCHEMA IF NOT EXISTS Catalogs;
CREATE SCHEMA IF NOT EXISTS Dashboard;
CREATE SCHEMA IF NOT EXISTS Report;
