-- Замена SQL Server: документы (схема документа, журнал, чтение, контроль, сохранение, удаление).
-- Загружается после schema.sql, seed.sql и 50_client_start.sql. Соглашение о процедурах — в начале schema.sql.
-- Веб-методы DocumentService (KSSmartService/Services/DocumentService.cs) и что они вызывают:
--   GetSchema          exec obj 'КОД'                      -> dbo.obj(code)                     свойства объекта
--                      exec GET_OBJECT_FIELDS @cObj = ..   -> dbo.get_object_fields(cobj)       4 набора: view, edit, select, property
--                      exec EDIT_ALIASES @ObjCode = ..     -> dbo.edit_aliases(objcode)         2 набора: alias, saveAlias
--                      exec EDIT @Link=-1, @ObjCode=..     -> dbo.edit(link, objcode)           таблицы документа (шаблон нового)
--   GetDocumentValues  [#TMP_LOOK_PLAT(REF2)] exec EDIT @Link=N, @ObjCode=..                    значения документа N
--   GetDocumentsList   exec GET_DOC_LIST @nLinkNavigator = N -> dbo.get_doc_list(...)           журнал узла навигатора
--   SaveDocument       <скрипт клиента: строки в SYS_TABLE>, exec dbo.[CHECK] @RID, @ObjCode, @Link,
--                      exec dbo.[SAVE] @ObjCode, @RID, @Link, @PostBack=1 (или exec SAVE_DOC @cObjCode=..),
--                      exec dbo.[SYS_TABLE_DELETE] @RID, @ObjCode
--   DeleteDocuments    #t_doc_links(link, object) + SQL удаления из схемы (REMOVE_OBJECT_METHOD_SQL = exec DOC_DELETE)
--   GetObjectName      exec obj 'КОД' (колонка NAME)
--   GetObjectFlags     exec DOC_EDIT_FLAGS @ObjCode, @link, @bFlags OUTPUT
--   GetSearchSettings  exec dbo.SEARCH_SETTINGS_SELECT @ObjCode, @AutoCode, @DocCode, @funcProp
--   SetAddAttr         select из s_corr_app и dbo.get_val (SQL в самом веб-методе; здесь — данные корреспондентов)
--   GetBKFields        exec get_bk_fields                  -> dbo.get_bk_fields()               разряды КБК
--
-- ======================= КОНТРАКТ С КЛИЕНТОМ (DocumentSchema / Document) =======================
-- obj: LINK, CODE, NAME, TYPE (код класса), CLOSE_CODE (колонка ссылки в журнале — LINK), OPEN_CODE,
--      OBJECT_ACCESS (маска прав: 1 — просмотр, 2 — создание/изменение, 4 — удаление; маска access инструментов),
--      REMOVE_OBJECT_METHOD_SQL (SQL удаления для DeleteDocuments), SAVE_OBJECT_METHOD_SQL (SQL после скрипта сохранения).
-- GET_OBJECT_FIELDS (колонки всех четырех наборов одинаковые, чтобы их можно было менять местами):
--      OBJ_CODE (код элемента), CLASS_NAME (TEXT_CLASS, NUMBER_CLASS, DATE_CLASS, DICT_CLASS, GRID_CLASS, GRID_COLUMN_CLASS),
--      PARENT_CODE (таблица-грид колонки), ALIAS (имя таблицы документа), FIELD_KEY (ключ ссылки), FIELD_DATA (поле
--      значения; у ссылки — FIELD_NAME с наименованием), CONTROL_SOURCE_EDIT (поле хранения), TITLE, ASP_TYPE (text,
--      number, date, dict, grid), DICTIONARY (код справочника), REQUIRED, READ_ONLY, LENGTH, PRECISION, WIDTH,
--      DISPLAY_ORDER, ATTRIBUTES (XML <Attr><Ctrl><prop name="left|top|width|height">), PROP_CODE, VALUE.
--      view — колонки журнала; edit — элементы формы; select — поля представления документа при выборе;
--      property — свойства полей (PROP_CODE = LENGTH, PRECISION, REQUIRED, FORMAT; VALUE).
-- EDIT_ALIASES: alias — calias, orders (номер набора строк EDIT, с 1), name, multirow;
--      saveAlias — calias, orders, save_table (SYS_TABLE), multirow: куда скрипт сохранения пишет таблицу.
-- EDIT: по набору на алиас в порядке orders; шапка — одна строка (LINK, поля, у ссылок еще <FIELD>_NAME),
--      строки таблицы — LINK, LINK_UP, NROW, поля. Link <= 0 — шаблон нового документа со значениями по умолчанию
--      (если есть #TMP_LOOK_PLAT — значения копируются из документа REF2).
-- Скрипт сохранения (оба элемента string[2] SaveDocument могут быть одинаковы): значения всех таблиц документа
--      строками в dbo.SYS_TABLE, по строке на ячейку:
--        insert into SYS_TABLE (RID, OBJ_CODE, CALIAS, NROW, FIELD, VALUE) values ('<guid>', 'КОД', 'doc', 0, 'NUMDOC', '15')
--      RID — guid, который клиент передает в SaveDocument; NROW — номер строки таблицы (у шапки 0); VALUE — текст
--      (числа с точкой или запятой, даты yyyy-MM-dd или dd.MM.yyyy, ссылки — ключ). В шапке можно передать LINK
--      документа (для SAVE_DOC, которому сервер линк не передает). Таблицы-строки сохраняются целиком (заменяются).
-- CHECK -> (htmlcode, state): state 2 — ошибки (не сохранять), 3 — предупреждения, 4 — без замечаний.
-- SAVE / SAVE_DOC -> (link, htmlcode): линк сохраненного документа и протокол.
-- DOC_DELETE -> набор (link, del, message) и набор (htmlcode).
-- ================================================================================================
set search_path = dbo, public;

-- ---------- метаданные ----------
-- Свойства объектов, которые читает obj (значения — в object_var_values, см. п. 8 соглашения)
insert into dbo.s_objects (code, name, class) values
    ('OBJECT_ACCESS',        'Маска прав на объект (1 — просмотр, 2 — изменение, 4 — удаление)', dbo.obj_id('PROPERTY_CLASS')),
    ('REMOVE_OBJECT_METHOD', 'SQL удаления документов',                   dbo.obj_id('PROPERTY_CLASS')),
    ('SAVE_OBJECT_METHOD',   'SQL, выполняемый после скрипта сохранения', dbo.obj_id('PROPERTY_CLASS')),
    ('CONTROL_DICT_METHOD',  'Метод выбора из справочника',               dbo.obj_id('PROPERTY_CLASS'))
on conflict (code) do nothing;

-- Справочники, на которые ссылаются поля документов
insert into dbo.s_objects (code, name, class) values
    ('DICTIONARY_CORR', 'Корреспонденты',                     dbo.obj_id('DICTIONARY_CLASS')),
    ('DICTIONARY_KBK',  'Коды бюджетной классификации',       dbo.obj_id('DICTIONARY_CLASS')),
    ('SEARCH_DOC_REF_UP', 'Расширенный поиск: виды документов', dbo.obj_id('NASTR_CLASS'))
on conflict (code) do nothing;

-- Таблицы (алиасы) вида документа: orders — номер набора строк EDIT (с 1); multirow = 1 — таблица строк.
-- storage — таблица хранения: doc_header (шапки) или doc_rows (строки).
create table dbo.doc_aliases (
    link     int primary key default nextval('dbo.link_seq'),
    object   int not null references dbo.s_objects(link),
    calias   varchar(30) not null,
    orders   int not null,
    name     varchar(254),
    multirow smallint not null default 0,
    required smallint not null default 0,      -- 1 — в таблице строк должна быть хотя бы одна строка
    storage  varchar(63) not null,
    unique (object, calias)
);

-- Поля вида документа. field — колонка таблицы хранения; ftype: TEXT, NUMBER, DATE, DICT (ссылка на справочник dict).
-- list_orders — место в журнале (null — нет в журнале); select_orders — в представлении при выборе;
-- def_value — выражение SQL значения нового документа; read_only = 1 — вычисляется при сохранении.
create table dbo.doc_fields (
    link          int primary key default nextval('dbo.link_seq'),
    object        int not null references dbo.s_objects(link),
    calias        varchar(30) not null,
    field         varchar(30) not null,
    title         varchar(254),
    ftype         varchar(10) not null default 'TEXT',
    dict          varchar(100),
    orders        int,
    list_orders   int,
    select_orders int,
    required      smallint not null default 0,
    read_only     smallint not null default 0,
    len           int,
    prec          int,
    width         int,
    def_value     text,
    unique (object, calias, field)
);

-- Справочники для полей-ссылок: таблица, ключ и наименование (имя для показа).
create table dbo.doc_dicts (
    code        varchar(100) primary key,
    storage     varchar(63) not null,
    key_column  varchar(63) not null,
    name_column varchar(63) not null,
    filter      text                       -- условие отбора строк справочника (SQL), может быть пустым
);

-- Состояния документов; имя состояния — колонка CANALITIC журнала (клиент красит «Забракован»).
create table dbo.doc_state (
    code     int primary key,
    name     varchar(100) not null,
    editable smallint not null default 1   -- 0 — документ нельзя изменять и удалять
);

-- Корреспонденты (получатели, поставщики); реквизиты — в s_corr_app.
create table if not exists dbo.s_corr (
    link int primary key default nextval('dbo.link_seq'),
    name varchar(254) not null,
    inn  varchar(12),
    kpp  varchar(9)
);

-- Шапки документов всех видов (поле doc_fields.field = колонка).
create table dbo.doc_header (
    link      int primary key default nextval('dbo.link_seq'),
    object    int not null references dbo.s_objects(link),
    numdoc    varchar(50),
    date_doc  date,
    summa     numeric(18,2),
    account   int,
    corr      int,
    kbk       int,
    nazn      varchar(500),
    note      varchar(500),
    date_plan date,
    state     int not null default 0 references dbo.doc_state(code),
    users     int,
    created   timestamp not null default localtimestamp
);
create index on dbo.doc_header (object, date_doc);

-- Строки табличных частей документов.
create table dbo.doc_rows (
    link    int primary key default nextval('dbo.link_seq'),
    link_up int not null references dbo.doc_header(link) on delete cascade,
    calias  varchar(30) not null,
    nrow    int not null,
    name    varchar(254),
    kbk     int,
    kol     numeric(18,3),
    price   numeric(18,2),
    summa   numeric(18,2)
);
create index on dbo.doc_rows (link_up);

-- Значения документа на время сохранения (скрипт клиента -> CHECK -> SAVE -> SYS_TABLE_DELETE).
-- spid — сеанс, записавший строки (SAVE_DOC ищет по нему, RID ему не передается).
create table dbo.sys_table (
    link     int primary key default nextval('dbo.link_seq'),
    rid      varchar(40),
    spid     int not null default pg_backend_pid(),
    obj_code varchar(100),
    calias   varchar(30) not null,
    nrow     int not null default 0,
    field    varchar(30) not null,
    value    text
);
create index on dbo.sys_table (rid);

-- Разряды кода бюджетной классификации (GetBKFields).
create table dbo.bk_fields (
    code   varchar(30) primary key,
    name   varchar(254) not null,
    pos    int not null,                   -- первый разряд в коде (с 1)
    len    int not null,
    orders int not null
);

-- ---------- вспомогательные функции ----------
-- Тип PostgreSQL хранения значения поля.
create function dbo.doc_pgtype(ftype varchar) returns varchar language sql immutable as $$
    select case upper(ftype) when 'NUMBER' then 'numeric' when 'DATE' then 'date' when 'DICT' then 'int' else 'varchar' end::varchar
$$;

-- Тип колонки в наборе строк для клиента (дата — datetime SQL Server).
create function dbo.doc_outtype(ftype varchar, len int, prec int) returns varchar language sql immutable as $$
    select case upper(ftype) when 'NUMBER' then format('numeric(18,%s)', coalesce(prec, 2))
                             when 'DATE'   then 'timestamp'
                             when 'DICT'   then 'int'
                             else format('varchar(%s)', coalesce(len, 254)) end::varchar
$$;

-- Текст значения -> нормальная запись для cast (null — пусто); ошибка разбора — исключение.
create function dbo.doc_norm(ftype varchar, val text) returns text language plpgsql immutable as $$
declare v text := nullif(btrim(val), '');
begin
    if v is null then return null; end if;
    case upper(ftype)
        when 'NUMBER' then return replace(replace(replace(v, ' ', ''), chr(160), ''), ',', '.')::numeric::text;
        when 'DICT'   then return v::numeric::int::text;
        when 'DATE'   then
            if v ~ '^\d{1,2}\.\d{1,2}\.\d{4}' then return to_date(substr(v, 1, 10), 'DD.MM.YYYY')::text; end if;
            return v::timestamp::date::text;
        else return val;
    end case;
end $$;

-- То же без исключения: null и признак ошибки через ok.
create function dbo.doc_try_norm(ftype varchar, val text, out v text, out ok boolean) language plpgsql immutable as $$
begin
    v := dbo.doc_norm(ftype, val); ok := true;
exception when others then
    v := null; ok := false;
end $$;

-- Наименование значения справочника по ключу (таблица и колонки — из doc_dicts).
create function dbo.doc_dict_name(dict varchar, key int) returns varchar language plpgsql stable as $$
declare d dbo.doc_dicts; r varchar;
begin
    if key is null then return null; end if;
    select * into d from dbo.doc_dicts x where upper(x.code) = upper(dict);
    if not found then return null; end if;
    execute format('select %I::varchar from dbo.%I where %I = $1 %s limit 1', d.name_column, d.storage, d.key_column,
                   coalesce('and (' || nullif(d.filter, '') || ')', '')) into r using key;
    return r;
end $$;

-- Следующий номер документа вида code.
create function dbo.doc_next_number(code varchar) returns varchar language sql stable as $$
    select (coalesce(max(case when h.numdoc ~ '^\d{1,9}$' then h.numdoc::int end), 0) + 1)::varchar
    from dbo.doc_header h where h.object = dbo.obj_id(code)
$$;

-- Выражения select для таблицы документа (алиас nalias) над источником с псевдонимом t.
create function dbo.doc_select_list(nalias int) returns text language sql stable as $$
    select case when a.multirow = 1
                then 'cast(t.link as int) as "LINK", cast(t.link_up as int) as "LINK_UP", cast(t.nrow as int) as "NROW"'
                else 'cast(t.link as int) as "LINK"' end
        || coalesce((select string_agg(
                        format(', cast(t.%I as %s) as %I', lower(f.field), dbo.doc_outtype(f.ftype, f.len, f.prec), upper(f.field))
                        || case when upper(f.ftype) = 'DICT'
                                then format(', cast(dbo.doc_dict_name(%L, t.%I) as varchar(254)) as %I',
                                            f.dict, lower(f.field), upper(f.field) || '_NAME')
                                else '' end,
                        '' order by f.orders, f.link)
                     from dbo.doc_fields f where f.object = a.object and f.calias = a.calias), '')
    from dbo.doc_aliases a where a.link = nalias
$$;

-- Колонки шапки нового документа в именах хранения: значения по умолчанию (def_value) или из документа-образца d.
create function dbo.doc_new_values(nalias int, from_src boolean) returns text language sql stable as $$
    select '-1 as link' || coalesce(string_agg(
               format(', cast(%s as %s) as %I',
                      coalesce('(' || f.def_value || ')', case when from_src then 'd.' || quote_ident(lower(f.field)) else 'null' end),
                      dbo.doc_pgtype(f.ftype), lower(f.field)),
               '' order by f.orders, f.link), '')
    from dbo.doc_aliases a join dbo.doc_fields f on f.object = a.object and f.calias = a.calias
    where a.link = nalias
$$;

-- Маска прав текущего пользователя на объект (свойство OBJECT_ACCESS; нет значения — все права).
create function dbo.doc_access(code varchar) returns int language sql stable as $$
    select coalesce(nullif(dbo.get_val(code, 'OBJECT_ACCESS', 0), '')::int, 7)
$$;

-- RID сохранения: переданный или последний, записанный этим сеансом для объекта.
create function dbo.doc_rid(rid varchar, objcode varchar) returns varchar language sql stable as $$
    select coalesce(nullif(doc_rid.rid, ''),
                    (select s.rid from dbo.sys_table s
                     where s.spid = pg_backend_pid() and (s.obj_code is null or upper(s.obj_code) = upper(objcode))
                     order by s.link desc limit 1))
$$;

-- Значение ячейки из SYS_TABLE: nrow null — первая строка таблицы (шапка).
create function dbo.doc_staged(rid varchar, calias varchar, nrow int, field varchar) returns text language sql stable as $$
    select s.value from dbo.sys_table s
    where s.rid = doc_staged.rid and lower(s.calias) = lower(doc_staged.calias) and lower(s.field) = lower(doc_staged.field)
      and (doc_staged.nrow is null or s.nrow = doc_staged.nrow)
    order by s.nrow, s.link desc limit 1
$$;

-- Протокол HTML из строк (ошибки и предупреждения). Без объявления кодировки: клиент пишет протокол в файл
-- и в windows-1251 (FormTransferDocumets), и в UTF-8 с BOM (FormPrint).
create function dbo.doc_html(title text, errs text[], warns text[]) returns text language sql immutable as $$
    select '<html><body><h3>' || title || '</h3>'
        || case when coalesce(cardinality(errs), 0) = 0 and coalesce(cardinality(warns), 0) = 0 then '<p>Замечаний нет.</p>' else '' end
        || coalesce('<p><b>Ошибки:</b></p><ul>' || (select string_agg('<li>' || e || '</li>', '') from unnest(errs) e) || '</ul>', '')
        || coalesce('<p><b>Предупреждения:</b></p><ul>' || (select string_agg('<li>' || w || '</li>', '') from unnest(warns) w) || '</ul>', '')
        || '</body></html>'
$$;

-- ---------- процедуры веб-методов ----------
-- exec obj 'КОД' — свойства объекта (s_objects или переменной object_var).
create function dbo.obj(code varchar)
returns table("LINK" int, "CODE" varchar, "NAME" varchar, "TYPE" varchar, "CLOSE_CODE" varchar, "OPEN_CODE" varchar,
              "OBJECT_ACCESS" int, "REMOVE_OBJECT_METHOD_SQL" text, "SAVE_OBJECT_METHOD_SQL" text)
language sql stable as $$
    select o.link, o.code, o.name, c.code,
           coalesce(dbo.get_val(o.code, 'CLOSE_CODE', 0), 'LINK')::varchar, dbo.get_val(o.code, 'OPEN_CODE', 0)::varchar,
           dbo.doc_access(o.code), dbo.get_val(o.code, 'REMOVE_OBJECT_METHOD', 0), dbo.get_val(o.code, 'SAVE_OBJECT_METHOD', 0)
    from dbo.s_objects o left join dbo.s_objects c on c.link = o.class
    where upper(o.code) = upper(obj.code)
    union all
    select v.link, v.code, v.name, p.code, 'LINK'::varchar, null::varchar, dbo.doc_access(p.code), null, null
    from dbo.object_var v left join dbo.s_objects p on p.link = v.object
    where upper(v.code) = upper(obj.code) and not exists (select 1 from dbo.s_objects o where upper(o.code) = upper(obj.code))
$$;

-- Элементы формы и колонки журнала вида документа (общая форма строк всех четырех наборов GET_OBJECT_FIELDS).
create function dbo.doc_controls(cobj varchar)
returns table(obj_code varchar, class_name varchar, parent_code varchar, alias varchar, field_key varchar, field_data varchar,
              control_source_edit varchar, title varchar, asp_type varchar, dictionary varchar, required int, read_only int,
              length int, "precision" int, width int, display_order int, list_order int, select_order int, attributes text,
              multirow int)
language sql stable as $$
    with f as (
        select f.*, a.orders as aorders, a.multirow,
               row_number() over (partition by a.link order by f.orders, f.link) as n
        from dbo.doc_fields f join dbo.doc_aliases a on a.object = f.object and a.calias = f.calias
        where f.object = dbo.obj_id(cobj)
    )
    -- поля: в шапке — отдельные элементы, в таблице строк — колонки грида
    select (case when f.multirow = 1 then 'COL_' else 'EDIT_' end || upper(f.calias) || '_' || upper(f.field))::varchar,
           (case when f.multirow = 1 then 'GRID_COLUMN_CLASS'
                 else case upper(f.ftype) when 'NUMBER' then 'NUMBER_CLASS' when 'DATE' then 'DATE_CLASS'
                                          when 'DICT' then 'DICT_CLASS' when 'BUTTON' then 'BUTTON_CLASS' else 'TEXT_CLASS' end end)::varchar,
           (case when f.multirow = 1 then 'GRID_' || upper(f.calias) else '' end)::varchar,
           f.calias::varchar,
           (case when upper(f.ftype) = 'DICT' then upper(f.field) else '' end)::varchar,
           (case when upper(f.ftype) = 'DICT' then upper(f.field) || '_NAME' else upper(f.field) end)::varchar,
           upper(f.field)::varchar, f.title::varchar,
           (case upper(f.ftype) when 'NUMBER' then 'number' when 'DATE' then 'date' when 'DICT' then 'dict' else 'text' end)::varchar,
           coalesce(f.dict, '')::varchar, f.required::int, f.read_only::int, f.len, f.prec, coalesce(f.width, 150),
           (f.aorders * 100 + f.n)::int, f.list_orders, f.select_orders,
           case when f.multirow = 1 then ''
                else format('<?xml version="1.0" encoding="windows-1251" ?><Attr><Ctrl><prop name="left">%s</prop>'
                            '<prop name="top">%s</prop><prop name="width">%s</prop><prop name="height">22</prop>'
                            '<prop name="caption">%s</prop></Ctrl></Attr>',
                            180, 10 + 28 * (f.n - 1), coalesce(f.width, 200), f.title) end,
           f.multirow::int
    from f
    union all
    -- таблицы строк: гриды под полями шапки, один под другим (до низа формы — последний)
    select ('GRID_' || upper(a.calias))::varchar, 'GRID_CLASS'::varchar, ''::varchar, a.calias::varchar, ''::varchar, ''::varchar,
           ''::varchar, a.name::varchar, 'grid'::varchar, ''::varchar, a.required::int, 0, null::int, null::int, 700,
           (a.orders * 100)::int, null::int, null::int,
           format('<?xml version="1.0" encoding="windows-1251" ?><Attr><Ctrl><prop name="left">10</prop><prop name="top">%s</prop>'
                  '<prop name="width">700</prop><prop name="height">200</prop><prop name="extendtoright">true</prop>'
                  '%s<prop name="caption">%s</prop></Ctrl></Attr>',
                  20 + 28 * (select count(*) from dbo.doc_fields h join dbo.doc_aliases ha on ha.object = h.object and ha.calias = h.calias
                             where h.object = a.object and ha.multirow = 0)
                     + 210 * (select count(*) from dbo.doc_aliases g where g.object = a.object and g.multirow = 1 and g.orders < a.orders),
                  case when exists (select 1 from dbo.doc_aliases g where g.object = a.object and g.multirow = 1 and g.orders > a.orders)
                       then '' else '<prop name="extendtobottom">true</prop>' end, a.name),
           1
    from dbo.doc_aliases a where a.object = dbo.obj_id(cobj) and a.multirow = 1
$$;

-- exec GET_OBJECT_FIELDS @cObj = 'КОД' — наборы view (журнал), edit (форма), select (представление), property (свойства полей).
create function dbo.get_object_fields(cobj varchar) returns setof refcursor language plpgsql as $$
declare
    cols constant text := 'obj_code as "OBJ_CODE", class_name as "CLASS_NAME", parent_code as "PARENT_CODE", alias as "ALIAS", '
        'field_key as "FIELD_KEY", field_data as "FIELD_DATA", control_source_edit as "CONTROL_SOURCE_EDIT", title as "TITLE", '
        'asp_type as "ASP_TYPE", dictionary as "DICTIONARY", required as "REQUIRED", read_only as "READ_ONLY", '
        'length as "LENGTH", "precision" as "PRECISION", width as "WIDTH", display_order as "DISPLAY_ORDER", attributes as "ATTRIBUTES"';
    c1 refcursor; c2 refcursor; c3 refcursor; c4 refcursor;   -- имена курсоров выдает PostgreSQL
begin
    -- журнал: поля шапки с местом в списке
    open c1 for execute 'select ' || cols || ', list_order as "LIST_ORDER" from dbo.doc_controls($1) where multirow = 0 and list_order is not null order by list_order' using cobj;
    return next c1;
    -- форма: поля шапки, гриды и их колонки
    open c2 for execute 'select ' || cols || ' from dbo.doc_controls($1) order by display_order' using cobj;
    return next c2;
    -- представление документа при выборе (номер, дата)
    open c3 for execute 'select ' || cols || ', select_order as "SELECT_ORDER" from dbo.doc_controls($1) where select_order is not null order by select_order' using cobj;
    return next c3;
    -- свойства полей
    open c4 for
        select p.obj_code as "OBJ_CODE", p.alias as "ALIAS", p.control_source_edit as "FIELD_DATA", p.prop_code as "PROP_CODE", p.value as "VALUE"
        from (select c.obj_code, c.alias, c.control_source_edit, c.display_order, x.prop_code, x.value, x.k
              from dbo.doc_controls(cobj) c
              cross join lateral (values (1, 'LENGTH'::varchar, c.length::text), (2, 'PRECISION', c."precision"::text),
                                         (3, 'REQUIRED', c.required::text),
                                         (4, 'FORMAT', case c.asp_type when 'date' then 'dd.MM.yyyy' when 'number' then '#,##0' || case when coalesce(c."precision", 2) > 0 then '.' || repeat('0', coalesce(c."precision", 2)) else '' end end)) x(k, prop_code, value)
              where c.class_name <> 'GRID_CLASS' and x.value is not null) p
        order by p.display_order, p.k;
    return next c4;
end $$;

-- exec EDIT_ALIASES @ObjCode = 'КОД' — таблицы документа (alias) и куда их пишет скрипт сохранения (saveAlias).
create function dbo.edit_aliases(objcode varchar) returns setof refcursor language plpgsql as $$
declare c1 refcursor; c2 refcursor;
begin
    open c1 for select a.calias, a.orders, a.name, a.multirow::int as multirow
                from dbo.doc_aliases a where a.object = dbo.obj_id(objcode) order by a.orders;
    return next c1;
    open c2 for select a.calias, a.orders, 'SYS_TABLE'::varchar as save_table, a.multirow::int as multirow
                from dbo.doc_aliases a where a.object = dbo.obj_id(objcode) order by a.orders;
    return next c2;
end $$;

-- exec EDIT @Link = N, @ObjCode = 'КОД' — таблицы документа N по алиасам; N <= 0 — шаблон нового документа.
create function dbo.edit(link int default -1, objcode varchar default null) returns setof refcursor language plpgsql as $$
#variable_conflict use_variable
declare
    o int := dbo.obj_id(objcode); a record; c refcursor; src int; q text; n int := 0;
    doc int := case when coalesce(edit.link, -1) > 0 then edit.link end;
begin
    if o is null then raise exception 'Объект % не найден', objcode; end if;
    if doc is not null and not exists (select 1 from dbo.doc_header h where h.link = doc and h.object = o) then
        raise exception 'Документ % вида % не найден', doc, objcode;
    end if;
    -- новый документ на основании документов из #TMP_LOOK_PLAT (GetDocumentValues с initialMode)
    if doc is null and to_regclass('pg_temp."#tmp_look_plat"') is not null then
        execute 'select min(t.ref2) from "#tmp_look_plat" t join dbo.doc_header h on h.link = t.ref2' into src;   -- образец может быть другого вида (первоисточник)
    end if;
    for a in select * from dbo.doc_aliases x where x.object = o order by x.orders loop
        n := n + 1;
        c := null;   -- новое имя курсора для каждого набора
        if a.multirow = 0 then
            q := case when doc is not null then format('select %s from dbo.doc_header t where t.link = %s', dbo.doc_select_list(a.link), doc)
                      when src is not null then format('select %s from (select %s from dbo.doc_header d where d.link = %s) t',
                                                       dbo.doc_select_list(a.link), dbo.doc_new_values(a.link, true), src)
                      else format('select %s from (select %s) t', dbo.doc_select_list(a.link), dbo.doc_new_values(a.link, false)) end;
        else
            q := format('select %s from dbo.doc_rows t where t.link_up = %s and t.calias = %L order by t.nrow, t.link',
                        dbo.doc_select_list(a.link), coalesce(doc, src, 0), a.calias);
            -- строки образца копируются в новый документ без своих линков
            if doc is null and src is not null then
                q := replace(q, 'cast(t.link as int) as "LINK", cast(t.link_up as int) as "LINK_UP"',
                                'cast(-1 as int) as "LINK", cast(-1 as int) as "LINK_UP"');
            end if;
        end if;
        open c for execute q;
        return next c;
    end loop;
end $$;

-- exec GET_DOC_LIST @nLinkNavigator = N — журнал документов узла навигатора N (или вида @cObjCode).
-- Колонки: LINK, поля журнала (у ссылок ключ и <FIELD>_NAME), CANALITIC (состояние). Для кода справочника из
-- doc_dicts — его строки (LINK, NAME). @cFields — список полей через запятую (пусто — все поля журнала).
create function dbo.get_doc_list(nlinknavigator int default null, cobjcode varchar default null, cfields varchar default null)
returns refcursor language plpgsql as $$
declare
    o int; ocode varchar; a int; d dbo.doc_dicts; c refcursor; sel text;
begin
    if nlinknavigator is not null then
        select g.object into o from dbo.gate g where g.link = nlinknavigator;
        if o is null then raise exception 'Узел навигатора % не является журналом документов', nlinknavigator; end if;
    else
        o := dbo.obj_id(cobjcode);
    end if;
    select s.code into ocode from dbo.s_objects s where s.link = o;
    select * into d from dbo.doc_dicts x where upper(x.code) = upper(coalesce(ocode, cobjcode));
    if found then
        open c for execute format('select cast(t.%I as int) as "LINK", cast(t.%I as varchar(254)) as "NAME" from dbo.%I t %s order by 2',
                                  d.key_column, d.name_column, d.storage, coalesce('where ' || nullif(d.filter, ''), ''));
        return c;
    end if;
    if o is null then raise exception 'Объект % не найден', cobjcode; end if;
    select x.link into a from dbo.doc_aliases x where x.object = o and x.multirow = 0 order by x.orders limit 1;
    if a is null then
        -- вид без полей: пустой журнал
        open c for select cast(null as int) as "LINK", cast(null as varchar(100)) as "CANALITIC" where false;
        return c;
    end if;
    select 'cast(t.link as int) as "LINK"' || coalesce(string_agg(
               format(', cast(t.%I as %s) as %I', lower(f.field), dbo.doc_outtype(f.ftype, f.len, f.prec), upper(f.field))
               || case when upper(f.ftype) = 'DICT'
                       then format(', cast(dbo.doc_dict_name(%L, t.%I) as varchar(254)) as %I', f.dict, lower(f.field), upper(f.field) || '_NAME')
                       else '' end, '' order by f.list_orders), '')
      into sel
    from dbo.doc_fields f join dbo.doc_aliases x on x.object = f.object and x.calias = f.calias
    where x.link = a and f.list_orders is not null
      and (nullif(btrim(cfields), '') is null
           or upper(f.field) in (select upper(btrim(s)) from unnest(string_to_array(cfields, ',')) s));
    open c for execute format('select %s, cast(s.name as varchar(100)) as "CANALITIC" from dbo.doc_header t '
                              'join dbo.doc_state s on s.code = t.state where t.object = %s order by t.date_doc desc, t.link desc', sel, o);
    return c;
end $$;

-- exec dbo.[CHECK] @RID, @ObjCode, @Link — контроль значений из SYS_TABLE: (htmlcode, state).
create function dbo."check"(rid varchar default null, objcode varchar default null, link int default null)
returns table(htmlcode text, state int) language plpgsql as $$
#variable_conflict use_variable
declare
    o int := dbo.obj_id(objcode); r varchar := dbo.doc_rid(rid, objcode);
    errs text[] := '{}'; warns text[] := '{}'; a record; f record; nr int; v text; p record; st int;
    d date; num varchar; doc int := case when coalesce("check".link, -1) > 0 then "check".link end;
begin
    if o is null then errs := errs || format('Вид документа %s не найден', objcode);
    elsif r is null or not exists (select 1 from dbo.sys_table s where s.rid = r) then
        errs := errs || 'Нет значений документа для контроля'::text;
    else
        if doc is null then doc := nullif((dbo.doc_try_norm('DICT', dbo.doc_staged(r, (select x.calias from dbo.doc_aliases x
                                       where x.object = o and x.multirow = 0 order by x.orders limit 1), null, 'LINK'))).v, '')::int;
            if doc <= 0 then doc := null; end if;
        end if;
        -- состояние сохраненного документа
        select s.editable, s.name into p from dbo.doc_header h join dbo.doc_state s on s.code = h.state where h.link = doc and h.object = o;
        if found and p.editable = 0 then errs := errs || format('Документ в состоянии «%s», изменение запрещено', p.name); end if;
        for a in select * from dbo.doc_aliases x where x.object = o order by x.orders loop
            if a.multirow = 1 and a.required = 1
               and not exists (select 1 from dbo.sys_table s where s.rid = r and lower(s.calias) = lower(a.calias)) then
                errs := errs || format('Нет строк в таблице «%s»', a.name);
            end if;
            -- строки таблицы (у шапки — одна)
            for nr in select distinct s.nrow from dbo.sys_table s where s.rid = r and lower(s.calias) = lower(a.calias)
                      and (a.multirow = 1 or s.nrow = (select min(s2.nrow) from dbo.sys_table s2 where s2.rid = r and lower(s2.calias) = lower(a.calias)))
                      order by 1 loop
                for f in select * from dbo.doc_fields x where x.object = o and x.calias = a.calias and x.read_only = 0 order by x.orders loop
                    v := dbo.doc_staged(r, a.calias, nr, f.field);
                    select * into p from dbo.doc_try_norm(f.ftype, v);
                    if not p.ok then
                        errs := errs || format('%s«%s»: неверное значение «%s»', case when a.multirow = 1 then format('Строка %s, ', nr + 1) else '' end, f.title, v);
                    elsif p.v is null and f.required = 1 and f.def_value is null then   -- пустое с умолчанием заполнит SAVE
                        errs := errs || format('%sне заполнено поле «%s»', case when a.multirow = 1 then format('Строка %s: ', nr + 1) else '' end, f.title);
                    elsif p.v is not null and upper(f.ftype) = 'NUMBER' and f.required = 1 and p.v::numeric <= 0 then
                        errs := errs || format('%s«%s» должно быть больше нуля', case when a.multirow = 1 then format('Строка %s, ', nr + 1) else '' end, f.title);
                    elsif p.v is not null and upper(f.ftype) = 'DICT' and dbo.doc_dict_name(f.dict, p.v::int) is null then
                        errs := errs || format('%s«%s»: значение %s не найдено в справочнике', case when a.multirow = 1 then format('Строка %s, ', nr + 1) else '' end, f.title, p.v);
                    end if;
                end loop;
            end loop;
            -- предупреждения по шапке: дата вне периода, повтор номера
            if a.multirow = 0 then
                d := (dbo.doc_try_norm('DATE', dbo.doc_staged(r, a.calias, null, 'DATE_DOC'))).v::date;
                if d is not null and (d < dbo.get_val('NASTR_BEGIN_DATE', 'DATE_VALUE', 0)::date or d > dbo.get_val('NASTR_END_DATE', 'DATE_VALUE', 0)::date) then
                    warns := warns || format('Дата документа %s вне периода %s — %s', to_char(d, 'DD.MM.YYYY'),
                                             to_char(dbo.get_val('NASTR_BEGIN_DATE', 'DATE_VALUE', 0)::date, 'DD.MM.YYYY'),
                                             to_char(dbo.get_val('NASTR_END_DATE', 'DATE_VALUE', 0)::date, 'DD.MM.YYYY'));
                end if;
                num := nullif(btrim(dbo.doc_staged(r, a.calias, null, 'NUMDOC')), '');
                if num is not null and exists (select 1 from dbo.doc_header h where h.object = o and h.numdoc = num
                                               and h.link is distinct from doc and extract(year from h.date_doc) = extract(year from coalesce(d, current_date))) then
                    warns := warns || format('Документ с номером %s уже есть в этом году', num);
                end if;
            end if;
        end loop;
    end if;
    st := case when cardinality(errs) > 0 then 2 when cardinality(warns) > 0 then 3 else 4 end;
    return query select dbo.doc_html('Контроль документа', errs, warns), st;
end $$;

-- Запись документа из SYS_TABLE (rid) в doc_header/doc_rows: линк plink (<= 0 или нет — новый документ).
create function dbo.doc_store(objcode varchar, rid varchar, plink int) returns table(link int, htmlcode text) language plpgsql as $$
#variable_conflict use_variable
declare
    o int := dbo.obj_id(objcode); a record; f record; nr int; k int; nlink int; rowlink int; isnew boolean; v text;
begin
    if o is null then raise exception 'Вид документа % не найден', objcode; end if;
    if rid is null or not exists (select 1 from dbo.sys_table s where s.rid = rid) then raise exception 'Нет значений документа для сохранения'; end if;
    if coalesce(plink, 0) <= 0 then
        plink := dbo.doc_norm('DICT', dbo.doc_staged(rid, (select x.calias from dbo.doc_aliases x where x.object = o and x.multirow = 0
                                                           order by x.orders limit 1), null, 'LINK'))::int;
    end if;
    if coalesce(plink, 0) > 0 and exists (select 1 from dbo.doc_header h where h.link = plink and h.object = o) then
        nlink := plink; isnew := false;
        if exists (select 1 from dbo.doc_header h join dbo.doc_state s on s.code = h.state where h.link = nlink and s.editable = 0) then
            raise exception 'Документ % нельзя изменять в его состоянии', nlink;
        end if;
    else
        insert into dbo.doc_header (object, users) values (o, dbo.cur_uid()) returning doc_header.link into nlink; isnew := true;
    end if;
    for a in select * from dbo.doc_aliases x where x.object = o order by x.orders loop
        if a.multirow = 0 then
            -- шапка: переданные поля
            for f in select * from dbo.doc_fields x where x.object = o and x.calias = a.calias and x.read_only = 0 loop
                if exists (select 1 from dbo.sys_table s where s.rid = rid and lower(s.calias) = lower(a.calias) and lower(s.field) = lower(f.field)) then
                    v := dbo.doc_norm(f.ftype, dbo.doc_staged(rid, a.calias, null, f.field));
                    execute format('update dbo.%I set %I = cast($1 as %s) where link = $2', a.storage, lower(f.field), dbo.doc_pgtype(f.ftype))
                        using v, nlink;
                end if;
            end loop;
        else
            -- таблица строк заменяется целиком
            delete from dbo.doc_rows r where r.link_up = nlink and r.calias = a.calias;
            k := 0;
            for nr in select distinct s.nrow from dbo.sys_table s where s.rid = rid and lower(s.calias) = lower(a.calias) order by 1 loop
                insert into dbo.doc_rows (link_up, calias, nrow) values (nlink, a.calias, k) returning doc_rows.link into rowlink;
                k := k + 1;
                for f in select * from dbo.doc_fields x where x.object = o and x.calias = a.calias and x.read_only = 0 loop
                    v := dbo.doc_norm(f.ftype, dbo.doc_staged(rid, a.calias, nr, f.field));
                    execute format('update dbo.%I set %I = cast($1 as %s) where link = $2', a.storage, lower(f.field), dbo.doc_pgtype(f.ftype))
                        using v, rowlink;
                end loop;
            end loop;
            -- сумма строки = количество * цена, если оба заданы
            update dbo.doc_rows r set summa = round(r.kol * r.price, 2)
             where r.link_up = nlink and r.calias = a.calias and r.kol is not null and r.price is not null;
        end if;
    end loop;
    -- вычисляемая сумма шапки (поле SUMMA только для чтения) — сумма строк
    if exists (select 1 from dbo.doc_fields x join dbo.doc_aliases y on y.object = x.object and y.calias = x.calias
               where x.object = o and y.multirow = 0 and upper(x.field) = 'SUMMA' and x.read_only = 1) then
        update dbo.doc_header h set summa = (select coalesce(sum(r.summa), 0) from dbo.doc_rows r where r.link_up = nlink) where h.link = nlink;
    end if;
    -- незаполненные поля шапки со значением по умолчанию (def_value): номер, дата, лицевой счет
    for f in select x.*, y.storage from dbo.doc_fields x join dbo.doc_aliases y on y.object = x.object and y.calias = x.calias
             where x.object = o and y.multirow = 0 and x.def_value is not null loop
        execute format('update dbo.%I set %I = cast((%s) as %s) where link = $1 and (%I is null or %I::text = '''')',
                       f.storage, lower(f.field), f.def_value, dbo.doc_pgtype(f.ftype), lower(f.field), lower(f.field)) using nlink;
    end loop;
    return query
        select nlink, dbo.doc_html(format('Документ «%s» № %s от %s %s', (select s.name from dbo.s_objects s where s.link = o),
                                          h.numdoc, to_char(h.date_doc, 'DD.MM.YYYY'), case when isnew then 'создан' else 'сохранен' end),
                                   '{}', '{}')
        from dbo.doc_header h where h.link = nlink;
end $$;

-- exec dbo.[SAVE] @ObjCode, @RID, @Link, @PostBack=1 — сохранение (значения остаются до SYS_TABLE_DELETE).
create function dbo."save"(objcode varchar, rid varchar default null, link int default null, postback int default 1)
returns table(link int, htmlcode text) language sql as $$
    select * from dbo.doc_store(objcode, dbo.doc_rid(rid, objcode), link)
$$;

-- exec SAVE_DOC @cObjCode = 'КОД' — сохранение значений, записанных этим сеансом (линк — из поля LINK шапки).
create function dbo.save_doc(cobjcode varchar) returns table(link int, htmlcode text) language plpgsql as $$
#variable_conflict use_column
declare r varchar := dbo.doc_rid(null, cobjcode);
begin
    return query select * from dbo.doc_store(cobjcode, r, null);
    delete from dbo.sys_table s where s.rid = r;
end $$;

-- exec dbo.[SYS_TABLE_DELETE] @RID, @ObjCode — удаление значений сохранения.
create function dbo.sys_table_delete(rid varchar default null, objcode varchar default null) returns void language sql as $$
    delete from dbo.sys_table s where s.rid = dbo.doc_rid(sys_table_delete.rid, objcode)
$$;

-- exec DOC_DELETE (SQL удаления из схемы) — удаление документов из #t_doc_links(link, object):
-- набор (link, del, message) и набор (htmlcode). Удаляются документы вида object в изменяемом состоянии при праве 4.
create function dbo.doc_delete() returns setof refcursor language plpgsql as $$
declare c1 refcursor; c2 refcursor; msgs text[] := '{}'; x record;
begin
    if to_regclass('pg_temp."#t_doc_links"') is null then raise exception 'Нет таблицы #t_doc_links'; end if;
    create temp table if not exists "#doc_delete_result"(link int, del int, message text);
    truncate "#doc_delete_result";
    for x in execute 'select t.link, t.object, h.link as hlink, h.object as hobject, h.numdoc, s.editable, s.name as sname, o.code
                      from "#t_doc_links" t left join dbo.doc_header h on h.link = t.link
                      left join dbo.doc_state s on s.code = h.state left join dbo.s_objects o on o.link = h.object' loop
        if x.hlink is null then
            insert into "#doc_delete_result" values (x.link, 0, 'документ не найден');
        elsif x.object is not null and x.object <> x.hobject then
            insert into "#doc_delete_result" values (x.link, 0, 'документ другого вида');
        elsif dbo.doc_access(x.code) & 4 = 0 then
            insert into "#doc_delete_result" values (x.link, 0, 'нет права на удаление');
        elsif x.editable = 0 then
            insert into "#doc_delete_result" values (x.link, 0, format('документ в состоянии «%s»', x.sname));
        else
            delete from dbo.doc_header h where h.link = x.hlink;
            insert into "#doc_delete_result" values (x.link, 1, format('документ № %s удален', x.numdoc));
        end if;
    end loop;
    select array_agg(format('%s: %s', r.link, r.message) order by r.link) filter (where r.del = 0) into msgs from "#doc_delete_result" r;
    open c1 for select r.link, r.del, r.message from "#doc_delete_result" r order by r.link;
    return next c1;
    open c2 for select dbo.doc_html(format('Удаление документов: удалено %s из %s',
                                           (select count(*) from "#doc_delete_result" r where r.del = 1),
                                           (select count(*) from "#doc_delete_result")), msgs, '{}') as htmlcode;
    return next c2;
end $$;

-- exec DOC_EDIT_FLAGS @ObjCode, @link, @bFlags OUTPUT — права на документ: маска OBJECT_ACCESS,
-- у документа в неизменяемом состоянии — только просмотр (1).
create function dbo.doc_edit_flags(objcode varchar, link varchar default null, out bflags int) language sql stable as $$
    select case when exists (select 1 from dbo.doc_header h join dbo.doc_state s on s.code = h.state
                             where h.link = nullif(btrim(doc_edit_flags.link), '')::int and h.object = dbo.obj_id(objcode) and s.editable = 0)
                then dbo.doc_access(objcode) & 1 else dbo.doc_access(objcode) end
$$;

-- exec dbo.SEARCH_SETTINGS_SELECT @ObjCode, @AutoCode, @DocCode, @funcProp — настройки расширенного поиска:
-- набор видов документов (из CHAR_VALUE настройки @DocCode, через запятую; @ObjCode — только он)
-- и набор полей поиска с методом выбора справочника (свойство @funcProp справочника).
create function dbo.search_settings_select(objcode varchar default null, autocode varchar default null,
                                           doccode varchar default null, funcprop varchar default null)
returns setof refcursor language plpgsql as $$
declare c1 refcursor; c2 refcursor;
begin
    create temp table if not exists "#search_docs"(link int, code varchar(100), name varchar(254), orders int);
    truncate "#search_docs";
    insert into "#search_docs"
    select o.link, o.code, o.name, row_number() over (order by array_position(string_to_array(upper(replace(dbo.get_val(doccode, 'CHAR_VALUE', 0), ' ', '')), ','), upper(o.code)))
    from dbo.s_objects o
    where upper(o.code) in (select upper(btrim(s)) from unnest(string_to_array(dbo.get_val(doccode, 'CHAR_VALUE', 0), ',')) s)
      and (objcode is null or upper(o.code) = upper(objcode));
    open c1 for select d.link as "LINK", d.code as "OBJ_CODE", d.name as "NAME" from "#search_docs" d order by d.orders;
    return next c1;
    open c2 for select d.code as "OBJ_CODE", f.calias as "ALIAS", upper(f.field)::varchar as "FIELD", f.title as "TITLE",
                       lower(f.ftype)::varchar as "ASP_TYPE", f.dict as "DICTIONARY",
                       case when f.dict is not null then dbo.get_val(f.dict, funcprop, 0) end as "METHOD"
                from "#search_docs" d join dbo.doc_fields f on f.object = d.link
                where f.select_orders is not null or f.list_orders is not null
                order by d.orders, f.calias, f.orders;
    return next c2;
end $$;

-- exec get_bk_fields — разряды кода бюджетной классификации.
create function dbo.get_bk_fields() returns table("CODE" varchar, "NAME" varchar, "POS" int, "LEN" int, "ORDERS" int)
language sql stable as $$
    select b.code, b.name, b.pos, b.len, b.orders from dbo.bk_fields b order by b.orders
$$;

-- ---------- данные ----------
insert into dbo.doc_state (code, name, editable) values
    (0, 'Новый', 1), (1, 'Принят', 0), (2, 'Исполнен', 0), (3, 'Забракован', 1);

insert into dbo.bk_fields (code, name, pos, len, orders) values
    ('GRBS',  'Главный распорядитель',             1,  3, 1),
    ('RZPR',  'Раздел, подраздел',                 4,  4, 2),
    ('CSR',   'Целевая статья',                    8, 10, 3),
    ('VR',    'Вид расходов',                     18,  3, 4),
    ('KOSGU', 'Классификация операций сектора гос. управления', 21, 3, 5);

-- Справочники: корреспонденты, КБК (счета s_account вида DICTIONARY_KBK), лицевые счета пользователя.
insert into dbo.doc_dicts (code, storage, key_column, name_column, filter) values
    ('DICTIONARY_CORR',             's_corr',         'link',    'name',    null),
    ('DICTIONARY_KBK',              's_account',      'link',    'account', 'object = dbo.obj_id(''DICTIONARY_KBK'')'),
    ('DICTIONARY_PERSONAL_ACCOUNT', 's_user_account', 'account', 'name',    null);

insert into dbo.s_corr (link, name, inn, kpp) values
    (700, 'ООО «Канцторг»',                 '7701000001', '770101001'),
    (701, 'АО «Теплосеть»',                 '7702000002', '770201001'),
    (702, 'ИП Петров Сергей Николаевич',     '770300000003', null);
insert into dbo.s_corr_app (link_up, object, value) values
    (700, dbo.obj_id('COLUMN_DICT_CORR_FIO_BOSS'), 'Сидоров А. В.'),
    (700, dbo.obj_id('COLUMN_DICT_CORR_FIO_BUH'),  'Кузнецова Е. П.'),
    (701, dbo.obj_id('COLUMN_DICT_CORR_FIO_BOSS'), 'Морозов Д. И.'),
    (701, dbo.obj_id('COLUMN_DICT_CORR_FIO_BUH'),  'Волкова Н. С.');

insert into dbo.s_account (link, object, account, name) values
    (720, dbo.obj_id('DICTIONARY_KBK'), '90101040100000000244', 'Закупка товаров, работ и услуг'),
    (721, dbo.obj_id('DICTIONARY_KBK'), '90105020100000000244', 'Коммунальные услуги'),
    (722, dbo.obj_id('DICTIONARY_KBK'), '90107020200000000612', 'Субсидии бюджетным учреждениям');

-- Методы выбора справочников (расширенный поиск) и виды документов поиска
insert into dbo.object_var_values (link_up, property, users, value) values
    (dbo.obj_id('DICTIONARY_CORR'), dbo.obj_id('CONTROL_DICT_METHOD'), null, 'SELECT_DICT_CORR'),
    (dbo.obj_id('DICTIONARY_KBK'),  dbo.obj_id('CONTROL_DICT_METHOD'), null, 'GET_DOC_LIST'),
    (dbo.obj_id('DICTIONARY_PERSONAL_ACCOUNT'), dbo.obj_id('CONTROL_DICT_METHOD'), null, 'GET_DOC_LIST'),
    (dbo.obj_id('SEARCH_DOC_REF_UP'), dbo.obj_id('CHAR_VALUE'), null, 'DOCUMENTS_0401060, DOCUMENTS_GOS_NEED');

-- Виды документов навигатора (из 50_client_start.sql): платежное поручение и заявка на закупку (со спецификацией).
insert into dbo.s_objects (code, name, class) values
    ('DOCUMENTS_0401060',  'Платежное поручение', dbo.obj_id('DOCUMENT_CLASS')),
    ('DOCUMENTS_GOS_NEED', 'Заявка на закупку',   dbo.obj_id('DOCUMENT_GZ_CLASS'))
on conflict (code) do nothing;

-- Свойства видов документов: колонка ссылки, SQL удаления, права (operator не удаляет платежные поручения)
insert into dbo.object_var_values (link_up, property, users, value)
select dbo.obj_id(d.code), dbo.obj_id(p.prop), p.users, p.value
from (values ('DOCUMENTS_0401060'), ('DOCUMENTS_GOS_NEED')) d(code)
cross join (values ('CLOSE_CODE', null::int, 'LINK'), ('OPEN_CODE', null, 'NUMDOC'),
                   ('REMOVE_OBJECT_METHOD', null, 'exec DOC_DELETE'), ('OBJECT_ACCESS', null, '7')) p(prop, users, value);
insert into dbo.object_var_values (link_up, property, users, value) values
    (dbo.obj_id('DOCUMENTS_0401060'), dbo.obj_id('OBJECT_ACCESS'), 2, '3');

insert into dbo.doc_aliases (object, calias, orders, name, multirow, required, storage) values
    (dbo.obj_id('DOCUMENTS_0401060'),  'doc',  1, 'Платежное поручение', 0, 0, 'doc_header'),
    (dbo.obj_id('DOCUMENTS_GOS_NEED'), 'doc',  1, 'Заявка на закупку',   0, 0, 'doc_header'),
    (dbo.obj_id('DOCUMENTS_GOS_NEED'), 'spec', 2, 'Спецификация',        1, 1, 'doc_rows');

insert into dbo.doc_fields (object, calias, field, title, ftype, dict, orders, list_orders, select_orders, required, read_only, len, prec, width, def_value)
select dbo.obj_id(x.code), x.calias, x.field, x.title, x.ftype, x.dict, x.orders, x.lo, x.so, x.req, x.ro, x.len, x.prec, x.width, x.def
from (values
    -- платежное поручение: только шапка
    ('DOCUMENTS_0401060', 'doc', 'NUMDOC',   'Номер',               'TEXT',   null, 1, 1, 1, 1, 0, 50, null, 80,
        'dbo.doc_next_number(''DOCUMENTS_0401060'')'),
    ('DOCUMENTS_0401060', 'doc', 'DATE_DOC', 'Дата',                'DATE',   null, 2, 2, 2, 1, 0, null, null, 100,
        'coalesce(dbo.get_val(''NASTR_RASH_DATE'', ''DATE_VALUE'', 0)::date, current_date)'),
    ('DOCUMENTS_0401060', 'doc', 'ACCOUNT',  'Лицевой счет',        'DICT',   'DICTIONARY_PERSONAL_ACCOUNT', 3, 3, null, 1, 0, null, null, 200,
        '(select r.record from dbo.get_val_rec_user(''NASTR_DEFAULT_PERSONAL_ACCOUNT'', ''USED_VALUES_02'', 0) r limit 1)'),
    ('DOCUMENTS_0401060', 'doc', 'CORR',     'Получатель',          'DICT',   'DICTIONARY_CORR', 4, 4, null, 1, 0, null, null, 250, null),
    ('DOCUMENTS_0401060', 'doc', 'KBK',      'КБК',                 'DICT',   'DICTIONARY_KBK',  5, 6, null, 1, 0, null, null, 200, null),
    ('DOCUMENTS_0401060', 'doc', 'SUMMA',    'Сумма',               'NUMBER', null, 6, 5, 3, 1, 0, null, 2, 120, null),
    ('DOCUMENTS_0401060', 'doc', 'NAZN',     'Назначение платежа',  'TEXT',   null, 7, 7, null, 1, 0, 500, null, 400, null),
    -- заявка на закупку: шапка и спецификация
    ('DOCUMENTS_GOS_NEED', 'doc', 'NUMDOC',    'Номер',              'TEXT',   null, 1, 1, 1, 1, 0, 50, null, 80,
        'dbo.doc_next_number(''DOCUMENTS_GOS_NEED'')'),
    ('DOCUMENTS_GOS_NEED', 'doc', 'DATE_DOC',  'Дата',               'DATE',   null, 2, 2, 2, 1, 0, null, null, 100,
        'coalesce(dbo.get_val(''NASTR_RASH_DATE'', ''DATE_VALUE'', 0)::date, current_date)'),
    ('DOCUMENTS_GOS_NEED', 'doc', 'ACCOUNT',   'Лицевой счет',       'DICT',   'DICTIONARY_PERSONAL_ACCOUNT', 3, null, null, 1, 0, null, null, 200,
        '(select r.record from dbo.get_val_rec_user(''NASTR_DEFAULT_PERSONAL_ACCOUNT'', ''USED_VALUES_02'', 0) r limit 1)'),
    ('DOCUMENTS_GOS_NEED', 'doc', 'CORR',      'Поставщик',          'DICT',   'DICTIONARY_CORR', 4, 3, null, 0, 0, null, null, 250, null),
    ('DOCUMENTS_GOS_NEED', 'doc', 'DATE_PLAN', 'Срок поставки',      'DATE',   null, 5, 4, null, 0, 0, null, null, 100, null),
    ('DOCUMENTS_GOS_NEED', 'doc', 'NOTE',      'Обоснование',        'TEXT',   null, 6, 6, null, 0, 0, 500, null, 400, null),
    ('DOCUMENTS_GOS_NEED', 'doc', 'SUMMA',     'Сумма',              'NUMBER', null, 7, 5, 3, 0, 1, null, 2, 120, null),
    ('DOCUMENTS_GOS_NEED', 'spec', 'NAME',     'Наименование',       'TEXT',   null, 1, null, null, 1, 0, 254, null, 250, null),
    ('DOCUMENTS_GOS_NEED', 'spec', 'KBK',      'КБК',                'DICT',   'DICTIONARY_KBK', 2, null, null, 1, 0, null, null, 180, null),
    ('DOCUMENTS_GOS_NEED', 'spec', 'KOL',      'Количество',         'NUMBER', null, 3, null, null, 1, 0, null, 3, 80, null),
    ('DOCUMENTS_GOS_NEED', 'spec', 'PRICE',    'Цена',               'NUMBER', null, 4, null, null, 1, 0, null, 2, 100, null),
    ('DOCUMENTS_GOS_NEED', 'spec', 'SUMMA',    'Сумма',              'NUMBER', null, 5, null, null, 0, 0, null, 2, 100, null)
) x(code, calias, field, title, ftype, dict, orders, lo, so, req, ro, len, prec, width, def);

-- Документы: платежные поручения и заявки со строками
insert into dbo.doc_header (link, object, numdoc, date_doc, summa, account, corr, kbk, nazn, state, users) values
    (800, dbo.obj_id('DOCUMENTS_0401060'), '1', '2024-01-15', 12500.00, 101, 700, 720, 'Оплата канцтоваров по счету 15 от 10.01.2024', 2, 1),
    (801, dbo.obj_id('DOCUMENTS_0401060'), '2', '2024-02-01', 84300.50, 101, 701, 721, 'Оплата теплоснабжения за январь 2024', 1, 1),
    (802, dbo.obj_id('DOCUMENTS_0401060'), '3', '2024-02-12', 3200.00,  102, 702, 720, 'Оплата ремонта оргтехники', 0, 1),
    (803, dbo.obj_id('DOCUMENTS_0401060'), '4', '2024-03-05', 990.00,   101, 700, 720, 'Оплата бумаги', 3, 2);
insert into dbo.doc_header (link, object, numdoc, date_doc, summa, account, corr, date_plan, note, state, users) values
    (810, dbo.obj_id('DOCUMENTS_GOS_NEED'), '1', '2024-01-20', 18250.00, 101, 700, '2024-02-15', 'Обеспечение канцтоварами на I квартал', 1, 1),
    (811, dbo.obj_id('DOCUMENTS_GOS_NEED'), '2', '2024-03-11', 4800.00,  102, null, '2024-04-01', 'Картриджи для принтеров', 0, 1);
insert into dbo.doc_rows (link, link_up, calias, nrow, name, kbk, kol, price, summa) values
    (820, 810, 'spec', 0, 'Бумага А4, пачка',   720, 50,  350.00, 17500.00),
    (821, 810, 'spec', 1, 'Ручка шариковая',    720, 100, 7.50,   750.00),
    (822, 811, 'spec', 0, 'Картридж лазерный',  720, 4,   1200.00, 4800.00);

-- Панели инструментов журналов (menu = код вида, place = list) и форм документа (place = edit) для get_doc_menu.
-- access — маска прав (OBJECT_ACCESS): 2 — создание/изменение, 4 — удаление, 0 — всем.
insert into dbo.s_menu (menu, place, obj_code, title, plugin, icon, access, obj_parent_code, tool_type, orders)
select d.code, t.place, t.obj_code, t.title, t.plugin, null, t.access, t.parent, t.tool_type, t.orders
from (values ('DOCUMENTS_0401060'), ('DOCUMENTS_GOS_NEED')) d(code)
cross join (values
    ('list', 'BUTTON_NEW',       'Создать документ',             'SmartBudget.NewDocument',                   2, null, 'BUTTON', 1),
    ('list', 'BUTTON_EDIT',      'Открыть документ',             'SmartBudget.EditDocument',                  0, null, 'BUTTON', 2),
    ('list', 'BUTTON_COPY',      'Копировать документы',         'SmartBudget.CopyDocuments',                 2, null, 'BUTTON', 3),
    ('list', 'BUTTON_DELETE',    'Удалить документы',            'SmartBudget.DeleteDocuments',               4, null, 'BUTTON', 4),
    ('list', 'BUTTON_REFRESH',   'Обновить список',              'SmartBudget.GetServerDocumentsList',        0, null, 'BUTTON', 5),
    ('list', 'POPUP_SELECT',     'Выделение',                    null,                                        0, null, 'POPUP',  6),
    ('list', 'BUTTON_GALKA',     'Выделить все',                 'SmartBudget.GridSelectAll',                 0, 'POPUP_SELECT', 'BUTTON', 7),
    ('list', 'BUTTON_UNMARK',    'Снять выделение',              'SmartBudget.GridUnSelectAll',               0, 'POPUP_SELECT', 'BUTTON', 8),
    ('list', 'BUTTON_INVERSE',   'Обратить выделение',           'SmartBudget.GridSelectInverse',             0, 'POPUP_SELECT', 'BUTTON', 9),
    ('list', 'BUTTON_TO_CURRENT','Выделить от начала до текущей','SmartBudget.GridCheckFromStartTillCurrent', 0, 'POPUP_SELECT', 'BUTTON', 10),
    ('list', 'BUTTON_FROM_CURRENT','Выделить от текущей до конца','SmartBudget.GridCheckFromCurrenttTillEnd', 0, 'POPUP_SELECT', 'BUTTON', 11),
    ('list', 'BUTTON_BETWEEN',   'Выделить между выбранными',    'SmartBudget.GridCheckBeetwenSelected',      0, 'POPUP_SELECT', 'BUTTON', 12),
    ('list', 'BUTTON_EXCEL',     'Выгрузить список в Excel',     'SmartBudget.ExportListToExcell',            0, null, 'BUTTON', 13),
    ('list', 'BUTTON_PRINT_LIST','Печать списка',                'SmartBudget.PrintList',                     0, null, 'BUTTON', 14),
    ('list', 'BUTTON_GRID_SETTINGS','Сохранить настройки колонок','SmartBudget.SaveGridSettings',             0, null, 'BUTTON', 15),
    ('edit', 'BUTTON_SAVE',      'Сохранить',                    'SmartBudget.SaveDocument',                  2, null, 'BUTTON', 1),
    ('edit', 'BUTTON_CLOSE',     'Закрыть',                      'SmartBudget.CloseDocument',                 0, null, 'BUTTON', 9)
) t(place, obj_code, title, plugin, access, parent, tool_type, orders);

-- строки спецификации заявки
insert into dbo.s_menu (menu, place, obj_code, title, plugin, icon, access, obj_parent_code, tool_type, orders) values
    ('DOCUMENTS_GOS_NEED', 'edit', 'BUTTON_ADD_LINE', 'Добавить строку', 'SmartBudget.AddLine', null, 2, null, 'BUTTON', 2),
    ('DOCUMENTS_GOS_NEED', 'edit', 'BUTTON_DEL_LINE', 'Удалить строку',  'SmartBudget.DelLine', null, 2, null, 'BUTTON', 3);
