-- Замена SQL Server: настройки документов (библиотека 005, форма FormDocumentSettings).
-- Загружается после 60_documents.sql. Соглашение о процедурах — в начале schema.sql.
-- Веб-методы DocumentSettingsService (KSSmartService/Services/DocumentSettingsService.cs) и что они вызывают:
--   GetDocumentSettings  exec SETTINGS_GET @cDocCode             2 набора: (ADMIN, NAME), дерево (CODE, NAME, PARENT_CODE, KIND)
--   GetUserList          exec SETTINGS_USERS                      (NAME, UID): 'Общие настройки'/NULL и пользователи
--   SaveParamValue       exec SETTINGS_SET @cSettCode, @cPropCode, @nUser, @cValue, @cLinks
--   GetOperData ...      exec AUTOMAT_GET / AUTOMAT_* (автомат операций), GetFmtData ... exec FMT_GET / FMT_* (формат)
-- Клиент сам читает и сбрасывает свойства узла (ExecutePackedDataSet/ExecNonQuery):
--   exec SETTINGS_PROPS @cSettCode, @nUser -> (NAME, CODE, TYPE, USERS, RESET_ALL, VALUE, HINT, EXTRA, LINKS)
--   exec SETTINGS_RESET @cSettCode, @cPropCode, @nUser, @nAll
-- ======================= КОНТРАКТ С КЛИЕНТОМ =======================
-- Дерево: KIND узла — CHECKUP (настройки объекта), COLUMN (колонка), пусто (ссылка). Узлы в порядке обхода.
-- Свойство (string[] PropertyDescription): 0 NAME, 1 CODE, 2 TYPE (VARCHAR, NUMERIC, INT, SMALLINT, DATETIME,
--   DIRPATH, BIT, CASE, MCASE, REFER*, LIMIT, OPERATION, FMT_PRIM), 3 USERS (uid, если значение пользовательское,
--   иначе пусто), 4 RESET_ALL ('1' — разрешен сброс у всех), 5 VALUE, 6 HINT, 7 EXTRA (CASE/MCASE: 'код#имя@код#имя',
--   REFER: код справочника), 8 LINKS (REFER: линки выбранных через запятую); клиент добавляет 9 — код настройки,
--   10 — uid пользователя, для которого прочитаны свойства.
-- Пользователь nUser: NULL — общее значение, N — uid; чтение берет значение пользователя, а если его нет — общее.
-- ================================================================================
set search_path = dbo, public;

create table dbo.settings_tree (
    link        int primary key default nextval('dbo.link_seq'),
    doc_code    varchar(100) not null,
    code        varchar(100) not null,
    name        varchar(254),
    parent_code varchar(100),
    kind        varchar(20) not null default '',
    orders      int
);

create table dbo.settings_props (
    link      int primary key default nextval('dbo.link_seq'),
    sett_code varchar(100) not null,
    code      varchar(100) not null,
    name      varchar(254),
    ptype     varchar(20) not null,
    hint      text,
    extra     text,
    reset_all smallint not null default 1,
    orders    int,
    unique (sett_code, code)
);

create table dbo.settings_values (
    link      int primary key default nextval('dbo.link_seq'),
    sett_code varchar(100) not null,
    prop_code varchar(100) not null,
    users     int,
    value     text,
    links     text
);

-- Администратор настроек — владелец данных (он правит общие значения и значения других пользователей).
create function dbo.settings_is_admin() returns boolean language sql stable as
$$ select session_user = (select tableowner from pg_tables where schemaname = 'dbo' and tablename = 's_objects') $$;

create function dbo.settings_get(cdoccode varchar) returns setof refcursor language plpgsql as $$
declare h refcursor; t refcursor; nm varchar;
begin
    select o.name into nm from dbo.s_objects o where upper(o.code) = upper(cdoccode);
    open h for select case when dbo.settings_is_admin() then 'true' else 'false' end as "ADMIN", coalesce(nm, cdoccode) as "NAME";
    return next h;
    open t for
        with recursive r as (
            select x.code, x.name, coalesce(x.parent_code, '') as parent_code, x.kind, array[x.orders] as path
            from dbo.settings_tree x where upper(x.doc_code) = upper(cdoccode) and x.parent_code is null
            union all
            select x.code, x.name, x.parent_code, x.kind, r.path || x.orders
            from dbo.settings_tree x join r on x.parent_code = r.code where upper(x.doc_code) = upper(cdoccode))
        select z.code as "CODE", z.name as "NAME", z.parent_code as "PARENT_CODE", z.kind as "KIND"
        from (select r.code, r.name, r.parent_code, r.kind, r.path from r
              union all
              select cdoccode, coalesce(nm, cdoccode), '', 'CHECKUP', array[0]
              where not exists (select 1 from dbo.settings_tree x where upper(x.doc_code) = upper(cdoccode))) z
        order by z.path;
    return next t;
end $$;

create function dbo.settings_users() returns table("NAME" varchar, "UID" varchar) language sql stable as $$
    select * from (select 'Общие настройки'::varchar, 'NULL'::varchar where dbo.settings_is_admin()
                   union all
                   select u.loginame::varchar, u.uid::varchar from dbo.s_users u
                   where dbo.settings_is_admin() or u.uid = dbo.cur_uid()) x
$$;

create function dbo.settings_props(csettcode varchar, nuser int default null)
returns table("NAME" varchar, "CODE" varchar, "TYPE" varchar, "USERS" varchar, "RESET_ALL" varchar, "VALUE" text,
              "HINT" text, "EXTRA" text, "LINKS" text) language sql stable as $$
    select p.name, p.code, p.ptype, coalesce(u.users::varchar, ''), p.reset_all::varchar,
           coalesce(u.value, c.value, ''), coalesce(p.hint, ''), coalesce(p.extra, ''), coalesce(u.links, c.links, '')
    from dbo.settings_props p
    left join dbo.settings_values u on u.sett_code = p.sett_code and u.prop_code = p.code and u.users = nuser
    left join dbo.settings_values c on c.sett_code = p.sett_code and c.prop_code = p.code and c.users is null
    where upper(p.sett_code) = upper(csettcode)
    order by p.orders, p.link
$$;

create function dbo.settings_set(csettcode varchar, cpropcode varchar, nuser int, cvalue text, clinks text default null)
returns void language plpgsql as $$
begin
    update dbo.settings_values v set value = cvalue, links = coalesce(clinks, v.links)
     where v.sett_code = csettcode and v.prop_code = cpropcode and v.users is not distinct from nuser;
    if not found then
        insert into dbo.settings_values (sett_code, prop_code, users, value, links) values (csettcode, cpropcode, nuser, cvalue, clinks);
    end if;
end $$;


-- ---------- автомат операций (свойство OPERATION) ----------
create table dbo.automat (
    link      int primary key default nextval('dbo.link_seq'),
    sett_code varchar(100) not null,
    prop_code varchar(100) not null,
    oper_dict varchar(100),          -- справочник видов операций (ключ — код операции)
    allow_sql smallint not null default 1,
    caption   varchar(254),
    sql_text  text
);
create table dbo.automat_fields (
    link    int primary key default nextval('dbo.link_seq'),
    automat int not null references dbo.automat(link),
    name    varchar(254),
    ftype   varchar(30),             -- 'Числовое значение', 'Список значений', 'Справочник', 'Строка'
    fvalues text,                    -- список значений через запятую или код справочника
    field   varchar(100)             -- колонка документа (для SQL автомата)
);
-- Элементы: OPERATION (opnum, opcode), AUTO_OPERATOR_AND/OR/NOT, AUTO_EXPR (field, func, value).
create table dbo.automat_items (
    link    int primary key default nextval('dbo.link_seq'),
    automat int not null references dbo.automat(link),
    parent  int,
    itype   varchar(30) not null,
    opnum   int,
    opcode  varchar(20),
    field   int references dbo.automat_fields(link),
    func    varchar(20),
    value   text
);
create table dbo.automat_checks (item int not null, record varchar(100));
create table dbo.automat_oper_kinds (link int primary key, name varchar(254));

-- Текст элемента, как его показывает дерево автомата.
create function dbo.automat_item_text(nlink int) returns varchar language sql stable as $$
    select case i.itype
        when 'OPERATION' then i.opnum || ' - ' || i.opcode || ' ' || coalesce((select k.name from dbo.automat_oper_kinds k where k.link::varchar = i.opcode), '')
        when 'AUTO_OPERATOR_AND' then 'И' when 'AUTO_OPERATOR_OR' then 'ИЛИ' when 'AUTO_OPERATOR_NOT' then 'НЕ'
        else (select f.name from dbo.automat_fields f where f.link = i.field) || ' ' || i.func
             || case when i.func in ('= Пусто', '= Не пусто') then ''
                     when (select f.ftype from dbo.automat_fields f where f.link = i.field) = 'Список значений'
                     then ' ' || split_part((select f.fvalues from dbo.automat_fields f where f.link = i.field), ',', i.value::int)
                     else ' ' || coalesce(i.value, '') end end
    from dbo.automat_items i where i.link = nlink
$$;

create function dbo.automat_get(csettcode varchar, cpropcode varchar) returns setof refcursor language plpgsql as $$
declare a dbo.automat; h refcursor; f refcursor; t refcursor;
begin
    select * into a from dbo.automat x where upper(x.sett_code) = upper(csettcode) and upper(x.prop_code) = upper(cpropcode);
    if a.link is null then raise exception 'Автомат % свойства % не найден', csettcode, cpropcode; end if;
    open h for select a.link::varchar, a.sett_code, a.link::varchar, a.prop_code, a.oper_dict,
                      case when a.allow_sql = 1 then 'true' else 'false' end, coalesce(a.caption, '');
    return next h;
    open f for select x.name, x.link::varchar, x.ftype, coalesce(x.fvalues, '') from dbo.automat_fields x where x.automat = a.link order by x.link;
    return next f;
    open t for
        with recursive r as (
            select i.*, array[i.opnum, i.link] as path from dbo.automat_items i where i.automat = a.link and i.parent is null
            union all
            select i.*, r.path || array[0, i.link] from dbo.automat_items i join r on i.parent = r.link)
        select r.link::varchar, dbo.automat_item_text(r.link),
               r.itype, r.parent::varchar, f.ftype, f.fvalues, ''
        from r left join dbo.automat_fields f on f.link = r.field order by r.path;
    return next t;
end $$;

create function dbo.automat_checked(nitem int) returns table("RECORD" varchar) language sql stable as
$$ select c.record from dbo.automat_checks c where c.item = nitem order by 1 $$;

-- Удаление элемента с поддеревом.
create function dbo.automat_item_delete(nlink int) returns void language sql as $$
    with recursive r as (select link from dbo.automat_items where link = nlink
                         union all select i.link from dbo.automat_items i join r on i.parent = r.link)
    , c as (delete from dbo.automat_checks c using r where c.item = r.link)
    delete from dbo.automat_items i using r where i.link = r.link
$$;

create function dbo.automat_oper_delete(nautomat int, nlink int, nopnum int) returns void language plpgsql as $$
begin
    perform dbo.automat_item_delete(nlink);
    update dbo.automat_items i set opnum = r.n from (select link, row_number() over (order by opnum, link) as n
        from dbo.automat_items where automat = nautomat and parent is null) r where i.link = r.link;
end $$;

create function dbo.automat_oper_insert(nautomat int, nopnum int, copcode varchar) returns int language sql as $$
    insert into dbo.automat_items (automat, itype, opnum, opcode) values (nautomat, 'OPERATION', nopnum, copcode) returning link
$$;

-- Функция И/ИЛИ/НЕ под элементом nparent; cchildren — линки уже сохраненных элементов, которые она охватывает.
create function dbo.automat_func_insert(ctype varchar, nparent int, cchildren varchar default '') returns int language plpgsql as $$
declare n int;
begin
    insert into dbo.automat_items (automat, parent, itype)
    select p.automat, p.link, 'AUTO_OPERATOR_' || upper(ctype) from dbo.automat_items p where p.link = nparent returning link into n;
    update dbo.automat_items set parent = n where link::varchar = any(string_to_array(cchildren, ','));
    return n;
end $$;

create function dbo.automat_func_update(nlink int, ctype varchar, nparent int) returns void language sql as
$$ update dbo.automat_items set itype = 'AUTO_OPERATOR_' || upper(ctype), parent = nparent where link = nlink $$;

create function dbo.automat_cond_save(nlink int, nparent int, nfield int, cfunc varchar, cvalue text, cchecks varchar default null)
returns int language plpgsql as $$
declare n int := nlink;
begin
    if n is null then
        insert into dbo.automat_items (automat, parent, itype, field, func, value)
        select p.automat, p.link, 'AUTO_EXPR', nfield, cfunc, cvalue from dbo.automat_items p where p.link = nparent returning link into n;
    else
        update dbo.automat_items set parent = nparent, field = nfield, func = cfunc, value = cvalue where link = n;
    end if;
    if cchecks is not null then
        delete from dbo.automat_checks where item = n;
        insert into dbo.automat_checks select n, x from unnest(string_to_array(cchecks, ',')) x where x <> '';
    end if;
    return n;
end $$;

-- Элементы автомата в порядке обхода для экспорта и SQL: (LINK, PARENT, ITYPE, OPNUM, OPCODE, FIELD_NAME, FIELD, FTYPE, FUNC, VALUE, CHECKS)
create function dbo.automat_items_list(nautomat int) returns table("LINK" int, "PARENT" int, "ITYPE" varchar, "OPNUM" int,
    "OPCODE" varchar, "FIELD_NAME" varchar, "FIELD" varchar, "FTYPE" varchar, "FUNC" varchar, "VALUE" text, "CHECKS" text)
language sql stable as $$
    with recursive r as (
        select i.*, array[i.opnum, i.link] as path from dbo.automat_items i where i.automat = nautomat and i.parent is null
        union all
        select i.*, r.path || array[0, i.link] from dbo.automat_items i join r on i.parent = r.link)
    select r.link, r.parent, r.itype, r.opnum, r.opcode, f.name, f.field, f.ftype, r.func, r.value,
           (select string_agg(c.record, ',' order by c.record) from dbo.automat_checks c where c.item = r.link)
    from r left join dbo.automat_fields f on f.link = r.field order by r.path
$$;

create function dbo.automat_set_sql(nautomat int, csql text) returns void language sql as
$$ update dbo.automat set sql_text = csql where link = nautomat $$;

-- ---------- формат первичного документа (свойство FMT_PRIM) ----------
create table dbo.fmt_prim (
    link      int primary key default nextval('dbo.link_seq'),
    sett_code varchar(100) not null,
    prop_code varchar(100) not null,
    users     int,
    query_id  varchar(100)
);
-- Строки формата: FIELDNAME (text — заголовок, info — описание поля), затем CONDITION/OPERATION (parent — номер строки).
create table dbo.fmt_prim_items (
    fmt    int not null references dbo.fmt_prim(link),
    idx    int not null,
    parent int,
    itype  varchar(20) not null,
    text   varchar(500),
    info   text
);
-- Поля запросов формата (запрос — переменная SQUERY_USER с кодом SYS_*).
create table dbo.fmt_query_fields (query_id varchar(100), code varchar(100), name varchar(254), dict varchar(100), orders int);

-- Формат пользователя nuser, а если его нет — общий.
create function dbo.fmt_find(csettcode varchar, cpropcode varchar, nuser int) returns int language sql stable as $$
    select f.link from dbo.fmt_prim f where upper(f.sett_code) = upper(csettcode) and upper(f.prop_code) = upper(cpropcode)
       and (f.users is null or f.users = nuser) order by f.users is null limit 1
$$;

create function dbo.fmt_get(csettcode varchar, cpropcode varchar, nuser int default null) returns setof refcursor language plpgsql as $$
declare f int := dbo.fmt_find(csettcode, cpropcode, nuser); q varchar; a refcursor; b refcursor; c refcursor;
begin
    select x.query_id into q from dbo.fmt_prim x where x.link = f;
    open a for select coalesce(i.parent, i.idx)::varchar as "PARENT", i.text as "TEXT", i.itype as "TYPE", coalesce(i.info, '') as "INFO"
               from dbo.fmt_prim_items i where i.fmt = f order by i.idx;
    return next a;
    open b for select x.name as "NAME", x.code as "CODE", coalesce(x.dict, '') as "DICT" from dbo.fmt_query_fields x where x.query_id = q order by x.orders;
    return next b;
    open c for select coalesce(q, '') as "QUERY_ID";
    return next c;
end $$;

-- Формат пользователя для записи (создается копией общего).
create function dbo.fmt_own(csettcode varchar, cpropcode varchar, nuser int) returns int language plpgsql as $$
declare f int; src int := dbo.fmt_find(csettcode, cpropcode, nuser);
begin
    select x.link into f from dbo.fmt_prim x where x.link = src and x.users is not distinct from nuser;
    if f is null then
        insert into dbo.fmt_prim (sett_code, prop_code, users, query_id)
        select csettcode, cpropcode, nuser, x.query_id from dbo.fmt_prim x where x.link = src returning link into f;
        insert into dbo.fmt_prim_items select f, i.idx, i.parent, i.itype, i.text, i.info from dbo.fmt_prim_items i where i.fmt = src;
    end if;
    return f;
end $$;

create function dbo.fmt_clear(csettcode varchar, cpropcode varchar, nuser int) returns int language plpgsql as $$
declare f int := dbo.fmt_own(csettcode, cpropcode, nuser);
begin
    delete from dbo.fmt_prim_items where fmt = f;
    return f;
end $$;

create function dbo.fmt_item_add(nfmt int, nidx int, nparent int, ctype varchar, ctext varchar, cinfo text) returns void language sql as
$$ insert into dbo.fmt_prim_items values (nfmt, nidx, nparent, ctype, ctext, cinfo) $$;

create function dbo.fmt_set_query(csettcode varchar, nuser int, cqueryid varchar) returns void language plpgsql as $$
declare x record;
begin
    for x in select distinct p.prop_code from dbo.fmt_prim p where upper(p.sett_code) = upper(csettcode) loop
        update dbo.fmt_prim set query_id = cqueryid where link = dbo.fmt_own(csettcode, x.prop_code, nuser);
    end loop;
end $$;

-- Сброс пользовательского значения (и формата FMT_PRIM) на общее; nAll = 1 — у всех пользователей.
create function dbo.settings_reset(csettcode varchar, cpropcode varchar, nuser int default null, nall int default 0)
returns void language sql as $$
    delete from dbo.settings_values v where v.sett_code = csettcode and v.prop_code = cpropcode and v.users is not null
       and (nall = 1 or v.users = nuser);
    delete from dbo.fmt_prim_items i using dbo.fmt_prim f where i.fmt = f.link and f.sett_code = csettcode
       and f.prop_code = cpropcode and f.users is not null and (nall = 1 or f.users = nuser);
    delete from dbo.fmt_prim f where f.sett_code = csettcode and f.prop_code = cpropcode and f.users is not null
       and (nall = 1 or f.users = nuser);
$$;

-- ---------- начальные данные ----------
insert into dbo.automat_oper_kinds values (1, 'Оплата поставщику'), (2, 'Перечисление налога'), (3, 'Возврат средств');
insert into dbo.s_objects (code, name, class) values
    ('DICTIONARY_OPER_KIND', 'Виды операций автомата', dbo.obj_id('DICTIONARY_CLASS')),
    ('AUTO_OPERATOR_AND', 'И', dbo.obj_id('AUTO_OPERATOR_CLASS')),
    ('AUTO_OPERATOR_OR',  'ИЛИ', dbo.obj_id('AUTO_OPERATOR_CLASS')),
    ('AUTO_OPERATOR_NOT', 'НЕ', dbo.obj_id('AUTO_OPERATOR_CLASS'))
on conflict (code) do nothing;
insert into dbo.doc_dicts (code, storage, key_column, name_column, filter) values
    ('DICTIONARY_OPER_KIND', 'automat_oper_kinds', 'link', 'name', null);

insert into dbo.settings_tree (doc_code, code, name, parent_code, kind, orders) values
    ('DOCUMENTS_0401060', 'DOCUMENTS_0401060', 'Платежные поручения', null, 'CHECKUP', 1),
    ('DOCUMENTS_0401060', 'DOCUMENTS_0401060_COLUMNS', 'Колонки журнала', 'DOCUMENTS_0401060', '', 1),
    ('DOCUMENTS_0401060', 'DOCUMENTS_0401060_SUMMA', 'Сумма', 'DOCUMENTS_0401060_COLUMNS', 'COLUMN', 1),
    ('DOCUMENTS_0401060', 'DOCUMENTS_0401060_NUMDOC', 'Номер', 'DOCUMENTS_0401060_COLUMNS', 'COLUMN', 2),
    ('DOCUMENTS_GOS_NEED', 'DOCUMENTS_GOS_NEED', 'Заявки на закупку', null, 'CHECKUP', 1);

insert into dbo.settings_props (sett_code, code, name, ptype, hint, extra, reset_all, orders) values
    ('DOCUMENTS_0401060', 'DOC_NUM_PREFIX', 'Префикс номера', 'VARCHAR', 'Подставляется перед номером нового документа', null, 1, 1),
    ('DOCUMENTS_0401060', 'DOC_PRINT_COPIES', 'Число экземпляров при печати', 'INT', 'Сколько копий печатать', null, 1, 2),
    ('DOCUMENTS_0401060', 'DOC_CHECK_SIGN', 'Проверять подпись при открытии', 'BIT', '', null, 0, 3),
    ('DOCUMENTS_0401060', 'DOC_PAY_KIND', 'Вид платежа', 'CASE', 'Вид платежа по умолчанию', 'EL#Электронно@PO#Почтой@TG#Телеграфом', 1, 4),
    ('DOCUMENTS_0401060', 'DOC_DEFAULT_CORR', 'Получатель по умолчанию', 'REFER', 'Корреспондент нового документа', 'DICTIONARY_CORR', 1, 5),
    ('DOCUMENTS_0401060', 'OPER_AUTOMAT', 'Автомат операций', 'OPERATION', 'Вид операции по реквизитам документа', null, 1, 6),
    ('DOCUMENTS_0401060', 'FMT_PRIM_0401060', 'Формат первичного документа', 'FMT_PRIM', 'Строка описания первичного документа', null, 1, 7),
    ('DOCUMENTS_0401060_SUMMA', 'COLUMN_TOTAL', 'Итог по колонке', 'BIT', 'Показывать итог колонки в журнале', null, 1, 1),
    ('DOCUMENTS_0401060_NUMDOC', 'COLUMN_WIDTH', 'Ширина колонки', 'INT', '', null, 1, 1),
    ('DOCUMENTS_GOS_NEED', 'DOC_NUM_PREFIX', 'Префикс номера', 'VARCHAR', '', null, 1, 1),
    ('DOCUMENTS_GOS_NEED', 'DOC_LIMIT_KBK', 'КБК лимита', 'LIMIT', 'Коды бюджетной классификации для контроля лимита', 'DICTIONARY_KBK', 1, 2),
    ('DOCUMENTS_GOS_NEED', 'OPER_AUTOMAT', 'Автомат операций', 'OPERATION', '', null, 1, 3),
    ('DOCUMENTS_GOS_NEED', 'FMT_PRIM_GOS_NEED', 'Формат первичного документа', 'FMT_PRIM', '', null, 1, 4),
    ('NASTR_USE_EDS', 'CASE_VALUE', 'Использовать ЭЦП', 'CASE', 'Подписывать первичные документы', '0#Нет@1#Да', 1, 1),
    ('NASTR_RASH_DATE', 'DATE_VALUE', 'Текущая дата расходов', 'DATETIME', '', null, 1, 1),
    ('NASTR_DEFAULT_PERSONAL_ACCOUNT', 'USED_VALUES_02', 'Лицевой счет по умолчанию', 'REFER_02', '', 'DICTIONARY_PERSONAL_ACCOUNT', 1, 1);

insert into dbo.settings_values (sett_code, prop_code, users, value, links) values
    ('DOCUMENTS_0401060', 'DOC_NUM_PREFIX', null, 'ПП-', null),
    ('DOCUMENTS_0401060', 'DOC_PRINT_COPIES', null, '2', null),
    ('DOCUMENTS_0401060', 'DOC_CHECK_SIGN', null, 'True', null),
    ('DOCUMENTS_0401060', 'DOC_PAY_KIND', null, 'EL', null),
    ('DOCUMENTS_0401060', 'DOC_DEFAULT_CORR', null, 'ООО «Канцторг»', '700'),
    ('DOCUMENTS_0401060', 'OPER_AUTOMAT', null, '1 - 1 Оплата поставщику', null),
    ('DOCUMENTS_0401060_SUMMA', 'COLUMN_TOTAL', null, 'True', null),
    ('DOCUMENTS_GOS_NEED', 'DOC_NUM_PREFIX', null, 'ЗК-', null),
    ('NASTR_USE_EDS', 'CASE_VALUE', null, '0', null),
    ('NASTR_RASH_DATE', 'DATE_VALUE', null, '2024-01-01', null);

do $$
declare a int; f1 int; f2 int; f3 int; o int; n int;
begin
    insert into dbo.automat (sett_code, prop_code, oper_dict, caption) values
        ('DOCUMENTS_0401060', 'OPER_AUTOMAT', 'DICTIONARY_OPER_KIND', 'Автомат операций платежных поручений') returning link into a;
    insert into dbo.automat_fields (automat, name, ftype, fvalues, field) values
        (a, 'Сумма', 'Числовое значение', '', 'SUMMA') returning link into f1;
    insert into dbo.automat_fields (automat, name, ftype, fvalues, field) values
        (a, 'Очередность', 'Список значений', '1,2,3,4,5', 'QUEUE') returning link into f2;
    insert into dbo.automat_fields (automat, name, ftype, fvalues, field) values
        (a, 'Получатель', 'Справочник', 'DICTIONARY_CORR', 'CORR') returning link into f3;
    o := dbo.automat_oper_insert(a, 1, '1');
    n := dbo.automat_func_insert('AND', o);
    perform dbo.automat_cond_save(null, n, f1, '>', '1000');
    perform dbo.automat_cond_save(null, n, f3, '=', 'ООО «Канцторг»', '700');
    insert into dbo.automat (sett_code, prop_code, oper_dict, caption) values
        ('DOCUMENTS_GOS_NEED', 'OPER_AUTOMAT', 'DICTIONARY_OPER_KIND', 'Автомат операций заявок') returning link into a;
    insert into dbo.automat_fields (automat, name, ftype, fvalues, field) values (a, 'Сумма', 'Числовое значение', '', 'SUMMA');

    insert into dbo.object_var (object, code, name) values
        (dbo.obj_id('SQUERY_USER'), 'SYS_FMT_0401060', 'Формат: реквизиты платежного поручения'),
        (dbo.obj_id('SQUERY_USER'), 'SYS_FMT_GOS_NEED', 'Формат: реквизиты заявки');
    insert into dbo.fmt_query_fields values
        ('SYS_FMT_0401060', 'NUMDOC', 'Номер', '', 1), ('SYS_FMT_0401060', 'SUMMA', 'Сумма', '', 2),
        ('SYS_FMT_0401060', 'CORR', 'Получатель', 'DICTIONARY_CORR', 3),
        ('SYS_FMT_GOS_NEED', 'NUMDOC', 'Номер', '', 1), ('SYS_FMT_GOS_NEED', 'SUMMA', 'Сумма', '', 2);
    insert into dbo.fmt_prim (sett_code, prop_code, query_id) values ('DOCUMENTS_0401060', 'FMT_PRIM_0401060', 'SYS_FMT_0401060') returning link into n;
    insert into dbo.fmt_prim_items values
        (n, 0, null, 'FIELDNAME', 'Номер документа', '#NUMDOC##Номер##10#1#0#0#0#0#0#0#0#0#0#0#'),
        (n, 1, null, 'FIELDNAME', 'Сумма', '#SUMMA##Сумма##15#1#0#0#0#0#0#0#0#0#0#0#'),
        (n, 2, 1, 'OPERATION', 'AND', null),
        (n, 3, 2, 'CONDITION', 'SUMMA > 0', null),
        (n, 4, 2, 'CONDITION', 'NUMDOC <> 0', null);
    insert into dbo.fmt_prim (sett_code, prop_code, query_id) values ('DOCUMENTS_GOS_NEED', 'FMT_PRIM_GOS_NEED', 'SYS_FMT_GOS_NEED');
end $$;

grant select, insert, update, delete on all tables in schema dbo to public;
