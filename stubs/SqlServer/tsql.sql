-- Stands in for SQL Server (TDS listener handing work to PostgreSQL).
-- The helpers that translated T-SQL calls, in schema tsql (on every stand-in session's search_path).
-- Run by the stand-in once per process; re-runnable.
CREATE SCHEMA IF NOT EXISTS tsql;

-- ISNULL(a, b): the type of a wins; ISNULL(bitColumn, 0) stays a bit.
CREATE OR REPLACE FUNCTION tsql.isnull(anycompatible, anycompatible) RETURNS anycompatible
    LANGUAGE sql IMMUTABLE AS 'SELECT coalesce($1, $2)';
CREATE OR REPLACE FUNCTION tsql.isnull(text, text) RETURNS text
    LANGUAGE sql IMMUTABLE AS 'SELECT coalesce($1, $2)';
CREATE OR REPLACE FUNCTION tsql.isnull(boolean, integer) RETURNS boolean
    LANGUAGE sql IMMUTABLE AS 'SELECT coalesce($1, $2 <> 0)';

-- LEN ignores trailing blanks.
CREATE OR REPLACE FUNCTION tsql.len(text) RETURNS integer
    LANGUAGE sql IMMUTABLE AS 'SELECT length(rtrim($1))';

-- SCOPE_IDENTITY(): the identity value last generated in this session (numeric, as in SQL Server), or NULL.
CREATE OR REPLACE FUNCTION tsql.scope_identity() RETURNS numeric LANGUAGE plpgsql VOLATILE AS $$
BEGIN
    RETURN lastval();
EXCEPTION WHEN object_not_in_prerequisite_state THEN
    RETURN NULL;
END $$;

-- DATEADD(unit, n, date): the unit arrives as text ('hour', 'dd', ...).
CREATE OR REPLACE FUNCTION tsql.unit(text) RETURNS interval LANGUAGE sql IMMUTABLE AS $$
    SELECT CASE lower($1)
        WHEN 'year' THEN interval '1 year' WHEN 'yy' THEN interval '1 year' WHEN 'yyyy' THEN interval '1 year'
        WHEN 'quarter' THEN interval '3 months' WHEN 'qq' THEN interval '3 months' WHEN 'q' THEN interval '3 months'
        WHEN 'month' THEN interval '1 month' WHEN 'mm' THEN interval '1 month' WHEN 'm' THEN interval '1 month'
        WHEN 'week' THEN interval '1 week' WHEN 'wk' THEN interval '1 week' WHEN 'ww' THEN interval '1 week'
        WHEN 'hour' THEN interval '1 hour' WHEN 'hh' THEN interval '1 hour'
        WHEN 'minute' THEN interval '1 minute' WHEN 'mi' THEN interval '1 minute' WHEN 'n' THEN interval '1 minute'
        WHEN 'second' THEN interval '1 second' WHEN 'ss' THEN interval '1 second' WHEN 's' THEN interval '1 second'
        WHEN 'millisecond' THEN interval '1 millisecond' WHEN 'ms' THEN interval '1 millisecond'
        ELSE interval '1 day' END $$;
CREATE OR REPLACE FUNCTION tsql.dateadd(text, double precision, timestamp) RETURNS timestamp
    LANGUAGE sql IMMUTABLE AS 'SELECT $3 + trunc($2) * tsql.unit($1)';
CREATE OR REPLACE FUNCTION tsql.dateadd(text, double precision, timestamptz) RETURNS timestamptz
    LANGUAGE sql STABLE AS 'SELECT $3 + trunc($2) * tsql.unit($1)';
CREATE OR REPLACE FUNCTION tsql.dateadd(text, double precision, date) RETURNS date
    LANGUAGE sql IMMUTABLE AS 'SELECT ($3 + trunc($2) * tsql.unit($1))::date';

-- bit columns compared with 0 / 1: boolean = integer and the like.
CREATE OR REPLACE FUNCTION tsql.booleq(boolean, integer) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT $1 = ($2 <> 0)';
CREATE OR REPLACE FUNCTION tsql.boolne(boolean, integer) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT $1 <> ($2 <> 0)';
CREATE OR REPLACE FUNCTION tsql.inteq(integer, boolean) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT ($1 <> 0) = $2';
CREATE OR REPLACE FUNCTION tsql.intne(integer, boolean) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT ($1 <> 0) <> $2';
DO $$
BEGIN
    IF NOT EXISTS (SELECT 1 FROM pg_operator WHERE oprname = '=' AND oprleft = 'boolean'::regtype AND oprright = 'integer'::regtype) THEN
        CREATE OPERATOR tsql.= (LEFTARG = boolean, RIGHTARG = integer, FUNCTION = tsql.booleq);
        CREATE OPERATOR tsql.<> (LEFTARG = boolean, RIGHTARG = integer, FUNCTION = tsql.boolne);
        CREATE OPERATOR tsql.= (LEFTARG = integer, RIGHTARG = boolean, FUNCTION = tsql.inteq);
        CREATE OPERATOR tsql.<> (LEFTARG = integer, RIGHTARG = boolean, FUNCTION = tsql.intne);
    END IF;
    -- '+' joins strings.
    IF NOT EXISTS (SELECT 1 FROM pg_operator WHERE oprname = '+' AND oprleft = 'text'::regtype AND oprright = 'text'::regtype) THEN
        CREATE OPERATOR tsql.+ (LEFTARG = text, RIGHTARG = text, FUNCTION = textcat);
    END IF;
END $$;
DO $$
BEGIN
    -- 0 / 1 assigned to a bit column (INSERT ... VALUES (..., 0), SET IsDeleted = 1), and the reverse.
    UPDATE pg_cast SET castcontext = 'a' WHERE castcontext = 'e'
        AND ((castsource = 'integer'::regtype AND casttarget = 'boolean'::regtype)
          OR (castsource = 'boolean'::regtype AND casttarget = 'integer'::regtype));
EXCEPTION WHEN insufficient_privilege THEN
    RAISE WARNING 'tsql helpers: not a superuser, so 0/1 cannot be assigned to boolean columns';
END $$;

-- SUM keeps the argument's type, as in T-SQL (PostgreSQL widens integer to bigint).
DO $$
BEGIN
    IF NOT EXISTS (SELECT 1 FROM pg_proc WHERE proname = 'sum' AND pronamespace = 'tsql'::regnamespace) THEN
        CREATE AGGREGATE tsql.sum(integer) (SFUNC = int4pl, STYPE = integer);
        CREATE AGGREGATE tsql.sum(bigint) (SFUNC = int8pl, STYPE = bigint);
        CREATE AGGREGATE tsql.sum(numeric) (SFUNC = numeric_add, STYPE = numeric);
        CREATE AGGREGATE tsql.sum(real) (SFUNC = float4pl, STYPE = real);
        CREATE AGGREGATE tsql.sum(double precision) (SFUNC = float8pl, STYPE = double precision);
    END IF;
END $$;
