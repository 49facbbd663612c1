"""T-SQL for the SQL Server stand-in (server.py): runs the batches, procedures and parameterized
commands that the program and its tests send, on MariaDB.

A batch is parsed into statements; Declare, Set, If, While, Begin/End, Exec and Create/Drop
Procedure run here, with @variables kept here and written into the SQL as literals. Every other
statement is translated to MariaDB SQL ([names], GetDate(), Convert with styles, string + string,
date texts as SQL Server reads them, ...) and run there. Procedures are kept in the table
tsql_procedures of each database and run statement by statement.

A string that reads as a date text ('24-May-2020 21:00', '02/03/2021 14:05:00') is written to
MariaDB in ISO form wherever it stands, so such a text stored in a character column comes back in
ISO form.
"""
import datetime
import decimal
import json
import re

TOKEN_RE = re.compile(r"""
 (?P<ws>\s+)
|(?P<comment>--[^\n]*|/\*.*?\*/)
|(?P<str>[Nn]?'(?:[^']|'')*')
|(?P<bracket>\[[^\]]*\]|"[^"]*")
|(?P<var>@@?[A-Za-z_][A-Za-z0-9_#$@]*)
|(?P<hex>0[xX][0-9A-Fa-f]*)
|(?P<num>\d+\.\d*|\.\d+|\d+)
|(?P<word>[A-Za-z_#][A-Za-z0-9_#$]*)
|(?P<op><>|!=|<=|>=|[-+*/%=<>(),.;~&|^])
""", re.S | re.X)

STATEMENT_START = {'select', 'insert', 'update', 'delete', 'declare', 'set', 'if', 'while', 'begin',
                   'end', 'exec', 'execute', 'create', 'drop', 'truncate', 'alter', 'else', 'return',
                   'print'}
KEYWORDS = STATEMENT_START | {'and', 'or', 'not', 'in', 'exists', 'values', 'over', 'as', 'on', 'from',
                              'where', 'when', 'then', 'case', 'into', 'join', 'by', 'group', 'order',
                              'having', 'is', 'null', 'like', 'between', 'union', 'all', 'distinct',
                              'top', 'inner', 'outer', 'cross', 'partition', 'asc', 'desc', 'with',
                              'table', 'procedure', 'proc', 'full', 'left', 'right'}
STRING_FUNCTIONS = {'replace', 'left', 'right', 'substring', 'ltrim', 'rtrim', 'upper', 'lower',
                    'concat', 'date_format', 'char'}
MONTHS = 'jan feb mar apr may jun jul aug sep oct nov dec'.split()
DATE_TEXTS = [
    (re.compile(r'^(\d{1,2})-([A-Za-z]{3})-(\d{4})(?: (\d{1,2}):(\d{2})(?::(\d{2}))?)?$'), 'dmy'),
    (re.compile(r'^(\d{1,2})/(\d{1,2})/(\d{4})(?: (\d{1,2}):(\d{2})(?::(\d{2}))?)?$'), 'mdy'),
]
CONVERT_STYLES = {101: '%m/%d/%Y', 103: '%d/%m/%Y', 104: '%d.%m.%Y', 105: '%d-%m-%Y',
                  106: '%d %b %Y', 108: '%H:%i:%s', 112: '%Y%m%d', 113: '%d %b %Y %H:%i:%s:000',
                  120: '%Y-%m-%d %H:%i:%s', 121: '%Y-%m-%d %H:%i:%s.000'}
DATE_UNITS = {'day': 'DAY', 'dd': 'DAY', 'd': 'DAY', 'month': 'MONTH', 'mm': 'MONTH', 'm': 'MONTH',
              'year': 'YEAR', 'yy': 'YEAR', 'yyyy': 'YEAR', 'hour': 'HOUR', 'hh': 'HOUR',
              'minute': 'MINUTE', 'mi': 'MINUTE', 'n': 'MINUTE', 'second': 'SECOND', 'ss': 'SECOND',
              's': 'SECOND', 'week': 'WEEK', 'wk': 'WEEK'}

SETUP_SQL = [
    "CREATE TABLE IF NOT EXISTS tsql_procedures (name VARCHAR(128) PRIMARY KEY, params LONGTEXT, body LONGTEXT)",
    # SQL Server's reading of a date text: ISO, dd-Mon-yyyy, mm/dd/yyyy, dd Mon yyyy, with a time.
    """CREATE FUNCTION IF NOT EXISTS tsql_datetime(s VARCHAR(100)) RETURNS DATETIME DETERMINISTIC
RETURN COALESCE(STR_TO_DATE(s, '%Y-%m-%d %H:%i:%s.%f'), STR_TO_DATE(s, '%Y-%m-%d %H:%i:%s'),
  STR_TO_DATE(s, '%Y-%m-%d %H:%i'), STR_TO_DATE(s, '%Y-%m-%d'),
  STR_TO_DATE(s, '%d-%b-%Y %H:%i:%s'), STR_TO_DATE(s, '%d-%b-%Y %H:%i'), STR_TO_DATE(s, '%d-%b-%Y'),
  STR_TO_DATE(s, '%m/%d/%Y %H:%i:%s'), STR_TO_DATE(s, '%m/%d/%Y %H:%i'), STR_TO_DATE(s, '%m/%d/%Y'),
  STR_TO_DATE(s, '%d %b %Y %H:%i:%s'), STR_TO_DATE(s, '%d %b %Y'))""",
]


class TsqlError(Exception):
    pass


class Tok(object):
    __slots__ = ('kind', 'text', 'pos', 'low')

    def __init__(self, kind, text, pos):
        self.kind, self.text, self.pos = kind, text, pos
        self.low = text.lower() if kind == 'word' else text

    def __repr__(self):
        return self.text


def tokenize(text):
    toks, pos = [], 0
    while pos < len(text):
        m = TOKEN_RE.match(text, pos)
        if not m:
            raise TsqlError('Incorrect syntax near %r.' % text[pos:pos + 20])
        if m.lastgroup not in ('ws', 'comment'):
            toks.append(Tok(m.lastgroup, m.group(), pos))
        pos = m.end()
    return toks


def string_value(tok):
    text = tok.text[1:] if tok.text[0] in 'Nn' else tok.text
    return text[1:-1].replace("''", "'")


def date_text(s):
    """A date text as SQL Server reads it, in ISO form; None when it is no such text."""
    for regex, order in DATE_TEXTS:
        m = regex.match(s.strip())
        if not m:
            continue
        a, b, year = m.group(1), m.group(2), int(m.group(3))
        if order == 'dmy':
            if b.lower() not in MONTHS:
                return None
            day, month = int(a), MONTHS.index(b.lower()) + 1
        else:
            month, day = int(a), int(b)
        hour, minute, second = (int(g or 0) for g in m.groups()[3:6])
        return '%04d-%02d-%02d %02d:%02d:%02d' % (year, month, day, hour, minute, second)
    return None


def quote(s):
    return "'" + s.replace("'", "''") + "'"


def literal(value):
    if value is None:
        return 'NULL'
    if isinstance(value, bool):
        return '1' if value else '0'
    if isinstance(value, (int, decimal.Decimal)):
        return str(value)
    if isinstance(value, float):
        return repr(value)
    if isinstance(value, datetime.datetime):
        return quote(value.strftime('%Y-%m-%d %H:%M:%S.%f' if value.microsecond else '%Y-%m-%d %H:%M:%S'))
    if isinstance(value, datetime.date):
        return quote(value.strftime('%Y-%m-%d'))
    if isinstance(value, (bytes, bytearray)):
        return "X'" + bytes(value).hex() + "'" if value else "''"
    s = str(value)
    return quote(date_text(s) or s)


def matching(toks, i):
    """Index of the ')' that closes the '(' at i."""
    depth = 0
    for j in range(i, len(toks)):
        if toks[j].text == '(':
            depth += 1
        elif toks[j].text == ')':
            depth -= 1
            if depth == 0:
                return j
    raise TsqlError("Incorrect syntax: ')' expected.")


def split_commas(toks):
    parts, depth, start = [], 0, 0
    for j, t in enumerate(toks):
        if t.text == '(':
            depth += 1
        elif t.text == ')':
            depth -= 1
        elif t.text == ',' and depth == 0:
            parts.append(toks[start:j])
            start = j + 1
    parts.append(toks[start:])
    return parts if toks else []


def ident(tok):
    return tok.text[1:-1] if tok.kind == 'bracket' else tok.text


def cast_type(type_toks):
    """MariaDB CAST type of a T-SQL type, with the length of a character type."""
    name = ident(type_toks[0]).lower()
    args = [t.text for t in type_toks[2:-1] if t.text != ','] if len(type_toks) > 1 else []
    if name in ('int', 'bigint', 'smallint', 'tinyint', 'bit'):
        return 'SIGNED', None
    if name in ('decimal', 'numeric'):
        return 'DECIMAL(%s)' % ','.join(args or ['18', '0']), None
    if name == 'money':
        return 'DECIMAL(19,4)', None
    if name in ('float', 'real'):
        return 'DOUBLE', None
    if name == 'date':
        return 'DATE', None
    if name in ('datetime', 'datetime2', 'smalldatetime'):
        return 'DATETIME', None
    if name in ('varbinary', 'binary', 'image'):
        return 'BINARY', None
    length = None if not args or args[0].lower() == 'max' else int(args[0])
    return 'CHAR', (30 if not args and name in ('varchar', 'nvarchar', 'char', 'nchar') else length)


def column_type(type_toks):
    """MariaDB column type of a T-SQL column type."""
    name = ident(type_toks[0]).lower()
    args = [t.text for t in type_toks[2:-1] if t.text != ','] if len(type_toks) > 1 else []
    big = not args or args[0].lower() == 'max'
    if name in ('nvarchar', 'varchar'):
        return 'LONGTEXT' if big else 'VARCHAR(%s)' % args[0]
    if name in ('nchar', 'char'):
        return 'CHAR(%s)' % (args[0] if args else '1')
    if name in ('text', 'ntext', 'xml'):
        return 'LONGTEXT'
    if name in ('varbinary', 'image'):
        return 'LONGBLOB' if big else 'VARBINARY(%s)' % args[0]
    if name in ('decimal', 'numeric'):
        return 'DECIMAL(%s)' % ','.join(args or ['18', '0'])
    simple = {'int': 'INT', 'bigint': 'BIGINT', 'smallint': 'SMALLINT', 'tinyint': 'TINYINT UNSIGNED',
              'bit': 'BIT(1)', 'float': 'DOUBLE', 'real': 'FLOAT', 'money': 'DECIMAL(19,4)',
              'datetime': 'DATETIME(3)', 'datetime2': 'DATETIME(6)', 'smalldatetime': 'DATETIME',
              'date': 'DATE', 'time': 'TIME', 'uniqueidentifier': 'CHAR(36)', 'binary': 'BINARY'}
    if name not in simple:
        raise TsqlError('Column, parameter, or variable: cannot find data type %s.' % name)
    return simple[name]


def last_name(toks, j):
    """Index of the last part of a dotted name (dbo.name) that starts at j."""
    while j + 1 < len(toks) and toks[j + 1].text == '.':
        j += 2
    return j


def read_type(toks, i):
    """The tokens of a type that starts at i: a name and an optional (length)."""
    j = i + 1
    if j < len(toks) and toks[j].text == '(':
        j = matching(toks, j) + 1
    return toks[i:j], j


# --------------------------------------------------------------------------------- parsing ----

def statement_end(toks, i, stop_comma=False):
    """End of the expression or statement that starts at i: the next statement keyword at the
    top level (not an End that closes a Case, not the Select of Insert ... Select or Union, not
    the Set of Update)."""
    kind = toks[i].low if i < len(toks) else ''
    depth, cases, seen_set, seen_select = 0, 0, False, False
    j = i + 1 if kind in STATEMENT_START else i
    while j < len(toks):
        t = toks[j]
        if t.text == '(':
            depth += 1
        elif t.text == ')':
            depth -= 1
        elif depth == 0:
            if t.text == ';' or (stop_comma and t.text == ','):
                return j
            if t.low == 'case':
                cases += 1
            elif t.low == 'end' and cases:
                cases -= 1
            elif t.kind == 'word' and t.low in STATEMENT_START:
                prev = toks[j - 1].low
                if t.low == 'select' and (prev in ('union', 'all', 'except', 'intersect') or
                                          (kind == 'insert' and not seen_select)):
                    seen_select = True
                elif t.low == 'set' and kind == 'update' and not seen_set:
                    seen_set = True
                else:
                    return j
        j += 1
    return j


def parse_block(toks, i, in_begin):
    stmts = []
    while i < len(toks):
        if toks[i].text == ';':
            i += 1
            continue
        if toks[i].low == 'end':
            if in_begin:
                return stmts, i + 1
            raise TsqlError("Incorrect syntax near the keyword 'End'.")
        stmt, i = parse_statement(toks, i)
        stmts.append(stmt)
    if in_begin:
        raise TsqlError("Incorrect syntax: 'End' expected.")
    return stmts, i


def parse_statement(toks, i):
    w = toks[i].low
    nxt = toks[i + 1].low if i + 1 < len(toks) else ''
    if w == 'begin' and nxt not in ('tran', 'transaction'):
        stmts, i = parse_block(toks, i + 1, True)
        return ('block', stmts), i
    if w in ('if', 'while'):
        j = statement_end(toks, i + 1)
        cond = toks[i + 1:j]
        body, j = parse_statement(toks, j)
        other = None
        if w == 'if' and j < len(toks) and toks[j].low == 'else':
            other, j = parse_statement(toks, j + 1)
        return (w, cond, body, other), j
    if w == 'declare':
        decls, j = [], i + 1
        while True:
            name = toks[j].text.lower()
            j += 1
            if toks[j].low == 'as':
                j += 1
            type_toks, j = read_type(toks, j)
            expr = None
            if j < len(toks) and toks[j].text == '=':
                k = statement_end(toks, j + 1, stop_comma=True)
                expr, j = toks[j + 1:k], k
            decls.append((name, type_toks, expr))
            if j < len(toks) and toks[j].text == ',':
                j += 1
                continue
            return ('declare', decls), j
    if w == 'set' and toks[i + 1].kind == 'var':
        j = statement_end(toks, i + 3)
        return ('set', toks[i + 1].text.lower(), toks[i + 3:j]), j
    if w in ('exec', 'execute'):
        if nxt == '(':
            k = matching(toks, i + 1)
            return ('exec_text', toks[i + 2:k]), k + 1
        j = last_name(toks, i + 1)
        name = ident(toks[j])
        k = statement_end(toks, j + 1)
        args = []
        for part in split_commas(toks[j + 1:k]):
            if len(part) > 2 and part[0].kind == 'var' and part[1].text == '=':
                args.append((part[0].text.lower(), part[2:]))
            else:
                args.append((None, part))
        return ('exec_proc', name, args), k
    if w == 'create' and nxt in ('procedure', 'proc'):
        return ('create_proc', toks[i:]), len(toks)
    if w == 'drop' and nxt in ('procedure', 'proc'):
        j = last_name(toks, i + 2)
        return ('drop_proc', ident(toks[j])), j + 1
    j = statement_end(toks, i)
    if w in ('print', 'return', 'set', 'begin'):
        return ('noop',), j
    return ('sql', toks[i:j]), j


# ----------------------------------------------------------------------------- translation ----

class Translator(object):
    """Writes T-SQL tokens as MariaDB SQL, with the values of the variables in scope."""

    def __init__(self, variables):
        self.variables = variables

    def statement(self, toks):
        if len(toks) > 2 and toks[0].low == 'create' and toks[1].low == 'table':
            return self.create_table(toks)
        limit = ''
        if len(toks) > 2 and toks[0].low == 'select' and toks[1].low == 'top':
            limit = ' LIMIT ' + toks[2].text
            toks = toks[:1] + toks[3:]
        if toks[0].low == 'update':
            toks = self.update_from(toks)
        return self.expression(toks)[0] + limit

    def update_from(self, toks):
        """Update A Set ... From A Join ... Where ...: MariaDB's Update A Join ... Set ... Where."""
        k, depth = len(toks), 0
        for j, t in enumerate(toks):
            if t.text == '(':
                depth += 1
            elif t.text == ')':
                depth -= 1
            elif depth == 0 and j > 1 and t.low == 'from' and toks[0].low == 'update':
                set_at = next(n for n, s in enumerate(toks) if s.low == 'set')
                where = next((n for n in range(j, k) if toks[n].low == 'where'
                              and self._depth(toks, j, n) == 0), k)
                return toks[:1] + toks[j + 1:where] + toks[set_at:j] + toks[where:]
        return toks

    @staticmethod
    def _depth(toks, start, end):
        return sum(1 if t.text == '(' else -1 if t.text == ')' else 0 for t in toks[start:end])

    def create_table(self, toks):
        j = last_name(toks, 2)
        name = ident(toks[j])
        k = matching(toks, j + 1)
        defs = split_commas(toks[j + 2:k])
        table_pk = any(d and d[0].low in ('constraint', 'primary') and
                       any(t.low == 'primary' for t in d) for d in defs)
        out = []
        for d in defs:
            if d[0].low in ('constraint', 'primary', 'unique'):
                kind = 'PRIMARY KEY' if any(t.low == 'primary' for t in d) else 'UNIQUE KEY'
                g = next(n for n, t in enumerate(d) if t.text == '(')
                cols = [ident(p[0]) for p in split_commas(d[g + 1:matching(d, g)])]
                out.append('%s (%s)' % (kind, ', '.join('`%s`' % c for c in cols)))
                continue
            col = ident(d[0])
            type_toks, n = read_type(d, 1)
            parts, identity, inline_pk = ['`%s`' % col, column_type(type_toks)], False, False
            while n < len(d):
                t = d[n]
                if t.low == 'identity':
                    identity = True
                    n = matching(d, n + 1) + 1 if n + 1 < len(d) and d[n + 1].text == '(' else n + 1
                    continue
                if t.low == 'primary':
                    inline_pk = True
                if t.low in ('clustered', 'nonclustered'):
                    n += 1
                    continue
                if t.low == 'default':
                    e = n + 1
                    if d[e].text == '(':
                        e = matching(d, e)
                    parts.append('DEFAULT (%s)' % self.expression(d[n + 1:e + 1])[0])
                    n = e + 1
                    continue
                parts.append(t.text.upper() if t.kind == 'word' else t.text)
                n += 1
            if identity:
                parts.append('AUTO_INCREMENT')
                if not inline_pk:
                    parts.append('PRIMARY KEY' if not table_pk else ', KEY (`%s`)' % col)
            out.append(' '.join(parts).replace(' , KEY', ', KEY'))
        return 'CREATE TABLE `%s` (%s)' % (name, ', '.join(out))

    def expression(self, toks):
        """MariaDB text of a token run, and whether it is a string."""
        atoms, i = [], 0
        while i < len(toks):
            atom, i = self.atom(toks, i)
            atoms.append(atom)
        # A + chain with a string in it is a concatenation.
        out, i = [], 0
        while i < len(atoms):
            if atoms[i][2] and i + 2 < len(atoms) and atoms[i + 1][0] == '+' and atoms[i + 2][2]:
                chain = [atoms[i]]
                while i + 2 < len(atoms) and atoms[i + 1][0] == '+' and atoms[i + 2][2]:
                    chain.append(atoms[i + 2])
                    i += 2
                if any(a[1] for a in chain):
                    out.append(('CONCAT(%s)' % ', '.join(a[0] for a in chain), True, True))
                else:
                    out.append((' + '.join(a[0] for a in chain), False, True))
            else:
                out.append(atoms[i])
            i += 1
        return ' '.join(a[0] for a in out), len(out) == 1 and out[0][1]

    def atom(self, toks, i):
        """One piece: (text, is a string, is an operand)."""
        t = toks[i]
        nxt = toks[i + 1].text if i + 1 < len(toks) else ''
        if t.kind == 'str':
            return (literal(string_value(t)), True, True), i + 1
        if t.kind == 'num':
            return (t.text, False, True), i + 1
        if t.kind == 'hex':
            return ("X'%s'" % t.text[2:] if len(t.text) > 2 else "''", False, True), i + 1
        if t.kind == 'var':
            name = t.text.lower()
            if name in ('@@identity',):
                return ('LAST_INSERT_ID()', False, True), i + 1
            if name == '@@rowcount':
                return ('ROW_COUNT()', False, True), i + 1
            if name not in self.variables:
                raise TsqlError('Must declare the scalar variable "%s".' % t.text)
            value = self.variables[name]
            return (literal(value), isinstance(value, str), True), i + 1
        if t.text == '(':
            k = matching(toks, i)
            inner, stringy = self.expression(toks[i + 1:k])
            return ('(' + inner + ')', stringy, True), k + 1
        if t.kind in ('word', 'bracket'):
            if t.kind == 'word' and nxt == '(' and (t.low not in KEYWORDS or t.low in ('left', 'right')):
                k = matching(toks, i + 1)
                return self.function(t.low, t.text, toks[i + 2:k]), k + 1
            if t.kind == 'word' and t.low in KEYWORDS:
                return (t.text, False, False), i + 1
            # A name, a.b or dbo.a; sys.tables and sys.procedures are read from MariaDB.
            names, j = [ident(t)], i + 1
            while j + 1 < len(toks) and toks[j].text == '.' and toks[j + 1].kind in ('word', 'bracket', 'op'):
                names.append(ident(toks[j + 1]) if toks[j + 1].text != '*' else '*')
                j += 2
            if len(names) > 1 and names[0].lower() == 'dbo':
                names = names[1:]
            if len(names) == 2 and names[0].lower() == 'sys':
                source = {'tables': "SELECT table_name AS Name FROM information_schema.tables WHERE table_schema = DATABASE()",
                          'procedures': "SELECT name AS Name FROM tsql_procedures"}[names[1].lower()]
                alias = '' if j < len(toks) and toks[j].kind in ('word', 'bracket') and toks[j].low not in KEYWORDS else ' AS sys_' + names[1].lower()
                return ('(%s)%s' % (source, alias), False, True), j
            return ('.'.join(n if n == '*' else '`%s`' % n for n in names), False, True), j
        return (t.text, False, False), i + 1

    def function(self, low, name, arg_toks):
        args = split_commas(arg_toks)
        if low == 'getdate':
            return 'NOW()', False, True
        if low == 'getutcdate':
            return 'UTC_TIMESTAMP()', False, True
        if low == 'scope_identity':
            return 'LAST_INSERT_ID()', False, True
        if low == 'isnull':
            a, s = self.expression(args[0])
            return 'IFNULL(%s, %s)' % (a, self.expression(args[1])[0]), s, True
        if low == 'len':
            return 'CHAR_LENGTH(%s)' % self.expression(args[0])[0], False, True
        if low in ('dateadd', 'datediff'):
            unit = DATE_UNITS[args[0][0].low]
            a, b = self.expression(args[1])[0], self.expression(args[2])[0]
            if low == 'dateadd':
                return 'DATE_ADD(tsql_datetime(%s), INTERVAL %s %s)' % (b, a, unit), False, True
            return 'TIMESTAMPDIFF(%s, tsql_datetime(%s), tsql_datetime(%s))' % (unit, a, b), False, True
        if low in ('convert', 'cast'):
            if low == 'convert':
                type_toks, value_toks = args[0], args[1]
                style = int(args[2][0].text) if len(args) > 2 else None
            else:
                at = max(n for n, t in enumerate(arg_toks) if t.low == 'as')
                type_toks, value_toks, style = arg_toks[at + 1:], arg_toks[:at], None
            return self.convert(type_toks, self.expression(value_toks)[0], style)
        text = '%s(%s)' % (name, ', '.join(self.expression(a)[0] for a in args))
        return text, low in STRING_FUNCTIONS, True

    def convert(self, type_toks, value, style):
        mtype, length = cast_type(type_toks)
        if mtype == 'DATE':
            return 'CAST(tsql_datetime(%s) AS DATE)' % value, False, True
        if mtype == 'DATETIME':
            return 'tsql_datetime(%s)' % value, False, True
        if mtype != 'CHAR':
            return 'CAST(%s AS %s)' % (value, mtype), False, True
        if style in CONVERT_STYLES:
            text = "DATE_FORMAT(tsql_datetime(%s), '%s')" % (value, CONVERT_STYLES[style])
        else:
            text = 'CAST(%s AS CHAR)' % value
        return ('LEFT(%s, %d)' % (text, length) if length else text), True, True


def procedure_definition(toks, source):
    """Name, parameters and body text of a Create Procedure."""
    j = last_name(toks, 2)
    name, j = ident(toks[j]), j + 1
    params = []
    if toks[j].text == '(':
        j += 1
    while toks[j].kind == 'var':
        pname = toks[j].text.lower()
        j += 1
        if toks[j].low == 'as':
            j += 1
        type_toks, j = read_type(toks, j)
        default = None
        if toks[j].text == '=':
            k = statement_end(toks, j + 1, stop_comma=True)
            while toks[k - 1].low in ('output', 'out', 'as'):
                k -= 1
            default, j = source[toks[j + 1].pos:toks[k - 1].pos + len(toks[k - 1].text)], k
        while toks[j].low in ('output', 'out', 'readonly'):
            j += 1
        params.append((pname, source[type_toks[0].pos:type_toks[-1].pos + len(type_toks[-1].text)], default))
        if toks[j].text in (',', ')'):
            j += 1
    if toks[j].low != 'as':
        raise TsqlError("Incorrect syntax: 'As' expected in Create Procedure.")
    return name, params, source[toks[j].pos + 2:]


# ------------------------------------------------------------------------------- execution ----

class Session(object):
    """Runs T-SQL on one MariaDB connection; each statement's outcome goes to sink, which takes
    ('rows', cursor) for a result set and ('done', rowcount or None) for a statement."""

    def __init__(self, connection, sink):
        self.db = connection
        self.sink = sink

    def query(self, sql):
        cur = self.db.cursor()
        cur.execute(sql)
        return cur

    def value(self, text):
        return self.query('SELECT ' + text).fetchone()[0]

    def run_batch(self, text, variables=None):
        toks = tokenize(text)
        stmts, _ = parse_block(toks, 0, False)
        variables = {'types': {}} if variables is None else variables
        for stmt in stmts:
            self.run(stmt, variables, text)

    def coerce(self, type_toks, text):
        mtype, length = cast_type(type_toks)
        if mtype == 'DATE':
            return self.value('CAST(tsql_datetime(%s) AS DATE)' % text)
        if mtype == 'DATETIME':
            return self.value('tsql_datetime(%s)' % text)
        if mtype == 'CHAR':
            v = self.value(text)
            if v is None or isinstance(v, (bytes, bytearray)):
                return v.decode('utf-8') if v is not None else None
            v = v if isinstance(v, str) else self.value('CAST(%s AS CHAR)' % text)
            return v[:length] if length else v
        if mtype == 'BINARY':
            return self.value(text)
        return self.value('CAST(%s AS %s)' % (text, mtype))

    def run(self, stmt, variables, source):
        kind = stmt[0]
        tr = Translator(variables)
        if kind == 'block':
            for s in stmt[1]:
                self.run(s, variables, source)
        elif kind in ('if', 'while'):
            _, cond, body, other = stmt
            while True:
                truth = self.value('CASE WHEN %s THEN 1 ELSE 0 END' % tr.expression(cond)[0])
                if truth:
                    self.run(body, variables, source)
                elif other is not None:
                    self.run(other, variables, source)
                if kind == 'if' or not truth:
                    break
        elif kind == 'declare':
            for name, type_toks, expr in stmt[1]:
                variables[name] = None if expr is None else self.coerce(type_toks, tr.expression(expr)[0])
                variables['types'][name] = type_toks
        elif kind == 'set':
            _, name, expr = stmt
            if name not in variables:
                raise TsqlError('Must declare the scalar variable "%s".' % name)
            variables[name] = self.coerce(variables['types'][name], tr.expression(expr)[0])
        elif kind == 'exec_text':
            expr = stmt[1]
            if len(expr) == 1 and expr[0].kind == 'var' and expr[0].text.lower() in variables:
                self.run_batch(str(variables[expr[0].text.lower()]))
            else:
                self.run_batch(str(self.value(tr.expression(expr)[0])))
        elif kind == 'exec_proc':
            args = [(n, self.value(tr.expression(e)[0])) for n, e in stmt[2]]
            self.call(stmt[1], args)
        elif kind == 'create_proc':
            name, params, body = procedure_definition(stmt[1], source)
            if self.query("SELECT 1 FROM tsql_procedures WHERE name = %s" % quote(name)).fetchone():
                raise TsqlError("There is already an object named '%s' in the database." % name)
            self.query("INSERT INTO tsql_procedures (name, params, body) VALUES (%s, %s, %s)"
                       % (quote(name), quote(json.dumps(params)), quote(body)))
            self.sink('done', None)
        elif kind == 'drop_proc':
            cur = self.query("DELETE FROM tsql_procedures WHERE name = %s" % quote(stmt[1]))
            if not cur.rowcount:
                raise TsqlError("Cannot drop the procedure '%s', because it does not exist." % stmt[1])
            self.sink('done', None)
        elif kind == 'sql':
            cur = self.query(tr.statement(stmt[1]))
            if cur.description:
                self.sink('rows', cur)
            else:
                first = stmt[1][0].low
                self.sink('done', cur.rowcount if first in ('insert', 'update', 'delete') else None)

    def call(self, name, args):
        """Runs a kept procedure with (name or None, value) arguments."""
        row = self.query("SELECT params, body FROM tsql_procedures WHERE name = %s" % quote(name)).fetchone()
        if not row:
            raise TsqlError("Could not find stored procedure '%s'." % name)
        params, body = json.loads(row[0]), row[1]
        named = {('@' + n.lstrip('@')).lower(): v for n, v in args if n}
        positional = [v for n, v in args if not n]
        variables = {'types': {}}
        for index, (pname, ptype, default) in enumerate(params):
            type_toks = tokenize(ptype)
            variables['types'][pname] = type_toks
            if pname in named:
                text = literal(named[pname])
            elif index < len(positional):
                text = literal(positional[index])
            else:
                text = Translator({}).expression(tokenize(default))[0] if default else 'NULL'
            variables[pname] = self.coerce(type_toks, text)
        self.run_batch(body, variables)

    def executesql(self, stmt, declarations, args):
        """sp_executesql: the statement with its parameters as variables."""
        variables = {'types': {}}
        if declarations:
            toks = tokenize(declarations)
            for part in split_commas(toks):
                pname = part[0].text.lower()
                type_toks = part[2:] if len(part) > 1 and part[1].low == 'as' else part[1:]
                type_toks = [t for t in type_toks if t.low not in ('output', 'out')]
                variables['types'][pname] = type_toks
                variables[pname] = None
        for n, v in args:
            variables[n.lower()] = v
        self.run_batch(stmt, variables)
