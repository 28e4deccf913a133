-- SQL Anywhere compatibility objects for the PostgreSQL stand-in of the local database (see SAClient.cs).
-- Load once into the target database, as the role that owns it (dba).
CREATE SCHEMA IF NOT EXISTS dba;
CREATE SCHEMA IF NOT EXISTS dbo;
DO $$ BEGIN
  EXECUTE format('ALTER DATABASE %I SET search_path = dba, dbo, public', current_database());
  EXECUTE format('ALTER DATABASE %I SET datestyle = ''ISO, MDY''', current_database());
END $$;

-- IsNull(a, b)
CREATE FUNCTION public.isnull(anycompatible, anycompatible) RETURNS anycompatible LANGUAGE sql IMMUTABLE AS 'SELECT coalesce($1, $2)';

-- DateTime(x); also takes 'YYYY/MM/DD HH' (hour only)
CREATE FUNCTION public.datetime(text) RETURNS timestamp LANGUAGE sql STABLE AS
  $$SELECT (CASE WHEN $1 ~ '^\s*\d{4}[/-]\d{1,2}[/-]\d{1,2}\s+\d{1,2}\s*$' THEN $1 || ':00' ELSE $1 END)::timestamp$$;
CREATE FUNCTION public.datetime(timestamp) RETURNS timestamp LANGUAGE sql IMMUTABLE AS 'SELECT $1';
CREATE FUNCTION public.datetime(timestamptz) RETURNS timestamp LANGUAGE sql STABLE AS 'SELECT $1::timestamp';
CREATE FUNCTION public.datetime(date) RETURNS timestamp LANGUAGE sql IMMUTABLE AS 'SELECT $1::timestamp';

CREATE FUNCTION public.today() RETURNS date LANGUAGE sql STABLE AS 'SELECT current_date';
CREATE FUNCTION public.lcase(text) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT lower($1)';
CREATE FUNCTION public.ucase(text) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT upper($1)';
CREATE FUNCTION public.datalength(text) RETURNS integer LANGUAGE sql IMMUTABLE AS 'SELECT octet_length($1)';

-- DateFormat(ts, 'YYYY/MM/DD HH' | 'NN' | 'YYYYMMDDHHNNSS'): NN = minutes, HH = 24-hour
CREATE FUNCTION public.dateformat(timestamp, text) RETURNS text LANGUAGE sql STABLE AS
  $$SELECT to_char($1, replace(replace(upper($2), 'NN', 'MI'), 'HH', 'HH24'))$$;

-- Left / SubString on numbers (SQL Anywhere converts the number to a string)
CREATE FUNCTION public.left(numeric, integer) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT left($1::text, $2)';
CREATE FUNCTION public.substring(numeric, integer, integer) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT substring($1::text, $2, $3)';

-- string + string, string / number, varchar =/<> number (compared as numbers)
CREATE FUNCTION public.sa_concat(text, text) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT $1 || $2';
CREATE OPERATOR public.+ (LEFTARG = text, RIGHTARG = text, FUNCTION = public.sa_concat);
CREATE FUNCTION public.sa_text_div(text, integer) RETURNS numeric LANGUAGE sql IMMUTABLE AS 'SELECT $1::numeric / $2';
CREATE OPERATOR public./ (LEFTARG = text, RIGHTARG = integer, FUNCTION = public.sa_text_div);
CREATE FUNCTION public.sa_text_eq(text, numeric) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT $1::numeric = $2';
CREATE FUNCTION public.sa_text_ne(text, numeric) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT $1::numeric <> $2';
CREATE OPERATOR public.= (LEFTARG = text, RIGHTARG = numeric, FUNCTION = public.sa_text_eq);
CREATE OPERATOR public.<> (LEFTARG = text, RIGHTARG = numeric, FUNCTION = public.sa_text_ne, NEGATOR = OPERATOR(public.=));

-- LIST(x): comma-separated values
CREATE FUNCTION public.sa_list_add(text, anyelement) RETURNS text LANGUAGE sql IMMUTABLE AS
  $$SELECT CASE WHEN $2 IS NULL THEN $1 WHEN $1 IS NULL THEN $2::text ELSE $1 || ',' || $2::text END$$;
CREATE AGGREGATE public.list(anyelement) (SFUNC = public.sa_list_add, STYPE = text);

-- Targets of the stand-in's rewrites: Convert(Int, x), Convert(Decimal(p,s), x), DateAdd(part, n, t)
CREATE FUNCTION public.sa_convert_int(anyelement) RETURNS integer LANGUAGE sql IMMUTABLE AS 'SELECT trunc($1::text::numeric)::integer';
CREATE FUNCTION public.sa_convert_decimal(integer, integer, anyelement) RETURNS numeric LANGUAGE sql IMMUTABLE AS 'SELECT round($3::text::numeric, $2)';
CREATE FUNCTION public.sa_dateadd(text, numeric, timestamp) RETURNS timestamp LANGUAGE sql IMMUTABLE AS $$SELECT $3 + $2 * ('1 ' || $1)::interval$$;

-- T-SQL compatibility catalog (names upper-cased, as LIKE 'T_%' is case-sensitive here)
CREATE VIEW dbo.sysobjects AS
  SELECT c.oid::integer AS id, upper(c.relname)::varchar(128) AS name, (CASE c.relkind WHEN 'v' THEN 'V' ELSE 'U' END)::varchar(2) AS type
  FROM pg_class c JOIN pg_namespace n ON n.oid = c.relnamespace
  WHERE c.relkind IN ('r', 'p', 'v') AND n.nspname NOT IN ('pg_catalog', 'information_schema') AND n.nspname NOT LIKE 'pg_toast%';
CREATE VIEW dbo.syscolumns AS
  SELECT a.attrelid::integer AS id, upper(a.attname)::varchar(128) AS name, a.attnum::integer AS colid
  FROM pg_attribute a JOIN dbo.sysobjects o ON o.id = a.attrelid::integer
  WHERE a.attnum > 0 AND NOT a.attisdropped;
