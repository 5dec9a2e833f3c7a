-- Stand-in for the Oracle database behind the report service: the tables and columns that the
-- SQL of ALVOTOData names, text as varchar and measures as double precision, and the Oracle
-- functions that it calls. Chinese text is stored as GB2312 bytes read as ISO-8859-1 characters.

-- NVL, with Oracle's rule that an empty string is null, on its first argument.
CREATE FUNCTION nvl(text, text) RETURNS text LANGUAGE sql IMMUTABLE
AS $$ SELECT CASE WHEN $1 IS NULL OR $1 = '' THEN $2 ELSE $1 END $$;

-- TO_NUMBER with a single argument.
CREATE FUNCTION to_number(text) RETURNS numeric LANGUAGE sql IMMUTABLE
AS $$ SELECT $1::numeric $$;

-- STRAGG: the values joined with commas, nulls left out.
CREATE FUNCTION stragg_add(text, text) RETURNS text LANGUAGE sql IMMUTABLE
AS $$ SELECT CASE WHEN $2 IS NULL THEN $1 WHEN $1 IS NULL THEN $2 ELSE $1 || ',' || $2 END $$;
CREATE AGGREGATE stragg(text) (SFUNC = stragg_add, STYPE = text);

-- STRAGG(DISTINCT ...) for the report service's bridge: each value once, in order.
CREATE FUNCTION stragg_distinct_add(text[], text) RETURNS text[] LANGUAGE sql IMMUTABLE
AS $$ SELECT CASE WHEN $2 IS NULL OR $2 = ANY($1) THEN $1 ELSE $1 || $2 END $$;
CREATE FUNCTION stragg_distinct_end(text[]) RETURNS text LANGUAGE sql IMMUTABLE
AS $$ SELECT NULLIF(array_to_string(ARRAY(SELECT unnest($1) ORDER BY 1), ','), '') $$;
CREATE AGGREGATE stragg_distinct(text) (SFUNC = stragg_distinct_add, STYPE = text[], INITCOND = '{}',
    FINALFUNC = stragg_distinct_end);

-- Order positions and their order headers.
CREATE TABLE abpos (abpmandant varchar, abpaufkrs varchar, abpauflfd varchar, abpaufpos varchar,
    abpart varchar, abpvar varchar, abpfarbe varchar, abpbeschich varchar,
    abpsollmenge1 double precision, abpstartdata double precision, abpenddata double precision,
    abpanrkr varchar, abpalfdnr varchar);
CREATE TABLE apkopf (apkmandant varchar, apkanrkrs varchar, apkalfdnr varchar, apkspezif varchar);

-- Steps of a position, and the settings of each step.
CREATE TABLE abfolge (abfmandant varchar, abfaufkrs varchar, abfauflfd varchar, abfaufpos varchar,
    abfafolge varchar, abfagang varchar, abfbzagang varchar, abfkstkrs varchar, abfkst varchar,
    abfmtyp varchar, abfsollstart double precision, abfsolldat double precision);
CREATE TABLE abarte (abemandant varchar, abeaufkrs varchar, abeauflfd varchar, abeaufpos varchar,
    abeafolge varchar, abeaevor varchar, abemodnr varchar, abeeinstnr varchar, abewertx varchar,
    abewertn varchar, abeiwertx varchar);

-- Machine master and the settings each machine has.
CREATE TABLE amstamm (ammandant varchar, amkstkrs varchar, amkst varchar, amtyp varchar,
    amnrkrs varchar, amlfdnr varchar, ampos varchar);
CREATE TABLE ameinst (amemandant varchar, amenrkrs varchar, amelfdnr varchar, amepos varchar,
    amemodnr varchar, ameeinstnr varchar, amebez varchar, amemass varchar);

-- Article width, yarn texts and quality plan steps, for the report header.
CREATE TABLE vaart (vaamandant varchar, vaadart varchar, vaabrtbis double precision);
CREATE TABLE txtind (txtimandant varchar, txtitxtart varchar, txtipind varchar, txtisind varchar);
CREATE TABLE txtkon (txtkmandant varchar, txtkpind varchar, txtktext varchar);
CREATE TABLE qpzuord (qpzmandant varchar, qpzpnrkrs varchar, qpzplfdnr varchar, qpzartst varchar,
    qpzart varchar);
CREATE TABLE qpstep (qpsmandant varchar, qpspnrkrs varchar, qpsplfdnr varchar, qpsmerkm varchar,
    qpsnswert double precision, qpsnsug double precision, qpsnsog double precision);
