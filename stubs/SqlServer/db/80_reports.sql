-- Замена SQL Server (stubs/SqlServer): объекты модуля отчетов (NewReportService.cs, reportData.cs) и пример отчета.
-- Загружается после schema.sql, seed.sql и остальных db/*.sql (по порядку имен). Соглашение — в начале schema.sql.
--
-- Модель отчета (squery) в object_var:
--   отчет R (object = SQUERY_USER, code = SQUERY_*), в навигаторе — gate.object_var = R;
--   объекты отчета (link_self = R): SQUERY_NASTR — общий контрол (свойства SQUERY_KEY, SQUERY_CONTROL_TYPE,
--     SQUERY_CONTROL_SOURCE, значение SQUERY_NASTR_VALUE: общее users is null, пользователя users = uid);
--     SQUERY_LINK_TREE — дерево группировки (link_state = корень иерархий, выбранный вариант — SQUERY_NASTR_VALUE);
--     SQUERY_OTBOR — отбор (свойства SQUERY_OTBOR_DICTIONARY, SQUERY_KEY, SQUERY_DICT_WHERE);
--   варианты SQUERY_USER_VARIANT (link_self = R, users = владелец) и пользовательские фильтры SQUERY_FILTER
--     (link_self = R, users = uid); их дети — SQUERY_USER_OTBOR (link_state = отбор отчета), отобранные записи —
--     object_var_records (link_up = SQUERY_USER_OTBOR);
--   иерархии: корень SQUERY_TREE, его варианты SQUERY_TREE_VARIANT (link_self = корень), поля варианта —
--     object_var_tree (link_up = вариант, record = поле SQUERY_FIELD со свойством SQUERY_FIELD_CODE);
--   текст запроса — свойство SQUERY_SQL отчета (SQL PostgreSQL с подстановками @ключ), суммируемые колонки —
--     SQUERY_SUM_FIELDS; выполняет его M_EXEC_SQUERY.
-- link-и здесь не задаются явно: строки берут link из dbo.link_seq, ссылки ищутся по кодам.
set search_path = dbo, public;

-- ======================= метаданные =======================
insert into s_objects (code, name, class) values
    -- объекты отчетов
    ('SQUERY_NASTR',            'Параметр отчета',                 obj_id('SQUERY_CLASS')),
    ('SQUERY_LINK_TREE',        'Дерево группировки отчета',       obj_id('SQUERY_CLASS')),
    ('SQUERY_TREE',             'Иерархии группировки',            obj_id('SQUERY_CLASS')),
    ('SQUERY_TREE_VARIANT',     'Вариант иерархии',                obj_id('SQUERY_CLASS')),
    ('SQUERY_FIELD',            'Поле группировки',                obj_id('SQUERY_CLASS')),
    -- свойства отчетов
    ('SQUERY_KEY',              'Ключ параметра отчета',           obj_id('PROPERTY_CLASS')),
    ('SQUERY_CONTROL_TYPE',     'Тип контрола параметра',          obj_id('PROPERTY_CLASS')),
    ('SQUERY_CONTROL_SOURCE',   'Значения контрола параметра',     obj_id('PROPERTY_CLASS')),
    ('SQUERY_OTBOR_DICTIONARY', 'Справочник отбора',               obj_id('PROPERTY_CLASS')),
    ('SQUERY_DICT_WHERE',       'Условие справочника отбора',      obj_id('PROPERTY_CLASS')),
    ('SQUERY_SQL',              'Текст запроса отчета',            obj_id('PROPERTY_CLASS')),
    ('SQUERY_SUM_FIELDS',       'Суммируемые колонки отчета',      obj_id('PROPERTY_CLASS')),
    ('SQUERY_REPORT',           'Шаблон отчета',                   obj_id('PROPERTY_CLASS')),
    ('QUERY_REPORT',            'Шаблон отчета (старые отчеты)',   obj_id('PROPERTY_CLASS')),
    ('QUERY_SQL',               'Текст запроса (старые отчеты)',   obj_id('PROPERTY_CLASS')),
    ('QUERY_OTBOR_FIELD',       'Поле отбора (старые отчеты)',     obj_id('PROPERTY_CLASS')),
    ('QUERY_OTBOR_DICTIONARY_CODE', 'Справочник отбора (старые отчеты)', obj_id('PROPERTY_CLASS')),
    -- настройки печати документа (второй аргумент get_val)
    ('NASTR_XL_USER_SHABLON',   'Шаблон Excel пользователя',       obj_id('PROPERTY_CLASS')),
    ('NASTR_XL_FOOTER',         'Нижний колонтитул Excel',         obj_id('PROPERTY_CLASS')),
    ('NASTR_PRINT_LEVEL_BUDGET','Уровень бюджета в печати',        obj_id('PROPERTY_CLASS')),
    ('NASTR_LINE_PL',           'Очередность платежа',             obj_id('PROPERTY_CLASS')),
    ('NASTR_CODE_PL',           'Код платежа',                     obj_id('PROPERTY_CLASS')),
    ('NASTR_VALUE_PL',          'Назначение платежа',              obj_id('PROPERTY_CLASS')),
    ('NASTR_VIEW_PL',           'Вид платежа',                     obj_id('PROPERTY_CLASS')),
    ('NASTR_TIME_PL',           'Срок платежа',                    obj_id('PROPERTY_CLASS')),
    ('NASTR_MONTH_WORD',        'Месяц прописью',                  obj_id('PROPERTY_CLASS')),
    ('NASTR_LONG_YEAR',         'Год четырьмя цифрами',            obj_id('PROPERTY_CLASS')),
    ('NASTR_PAD_KOP',           'Копейки нулями',                  obj_id('PROPERTY_CLASS')),
    ('NASTR_SUM_SIGN',          'Знак в сумме',                    obj_id('PROPERTY_CLASS')),
    -- настройки подписей отчетов (первый аргумент get_val, свойство CHAR_VALUE)
    ('NASTR_REPORT_BOSS_NAME',         'Руководитель',                 obj_id('NASTR_CLASS')),
    ('NASTR_REPORT_ZAM_BOSS_NAME',     'Заместитель руководителя',     obj_id('NASTR_CLASS')),
    ('NASTR_REPORT_BUH_NAME',          'Главный бухгалтер',            obj_id('NASTR_CLASS')),
    ('NASTR_REPORT_ZAM_BUH_NAME',      'Заместитель главного бухгалтера', obj_id('NASTR_CLASS')),
    ('NASTR_REPORT_BUH_DOL',           'Должность главного бухгалтера', obj_id('NASTR_CLASS')),
    ('NASTR_REPORT_CHEF_DEP_NAME',     'Начальник отдела',             obj_id('NASTR_CLASS')),
    ('NASTR_REPORT_ZAM_CHEF_DEP_NAME', 'Заместитель начальника отдела', obj_id('NASTR_CLASS')),
    ('NASTR_REPORT_CHEF_DEP_DOL',      'Должность начальника отдела',  obj_id('NASTR_CLASS')),
    ('NASTR_REPORT_STRUCT_PODRAZ',     'Структурное подразделение',    obj_id('NASTR_CLASS')),
    ('NASTR_ORG_NAME',                 'Наименование организации',     obj_id('NASTR_CLASS')),
    ('NASTR_ORG_INN',                  'ИНН организации',              obj_id('NASTR_CLASS')),
    ('NASTR_ORG_KPP',                  'КПП организации',              obj_id('NASTR_CLASS')),
    -- справочник разделов для отбора примера
    ('DICTIONARY_REP_RAZDEL',          'Разделы классификации расходов', obj_id('DICTIONARY_CLASS'))
on conflict (code) do nothing;

-- Общие значения настроек подписей и реквизитов (если их еще нет)
insert into object_var_values (link_up, property, users, value)
select obj_id(x.code), prop_id(x.prop), null, x.value
from (values ('NASTR_REPORT_BOSS_NAME',     'CHAR_VALUE', 'Руководителев П. С.'),
             ('NASTR_REPORT_BUH_NAME',      'CHAR_VALUE', 'Счетоводова А. В.'),
             ('NASTR_REPORT_BUH_DOL',       'CHAR_VALUE', 'Главный бухгалтер'),
             ('NASTR_REPORT_CHEF_DEP_NAME', 'CHAR_VALUE', 'Отделов К. Н.'),
             ('NASTR_REPORT_CHEF_DEP_DOL',  'CHAR_VALUE', 'Начальник отдела'),
             ('NASTR_REPORT_STRUCT_PODRAZ', 'CHAR_VALUE', 'Финансовое управление'),
             ('NASTR_ORG_NAME',             'CHAR_VALUE', 'Финансовое управление администрации'),
             ('NASTR_ORG_INN',              'CHAR_VALUE', '7700000000'),
             ('NASTR_ORG_KPP',              'CHAR_VALUE', '770001001'),
             ('DICTIONARY_REP_RAZDEL',      'OPEN_CODE',  'CODE'),
             ('DICTIONARY_REP_RAZDEL',      'CLOSE_CODE', 'LINK')) x(code, prop, value)
where not exists (select 1 from object_var_values v where v.link_up = obj_id(x.code) and v.property = prop_id(x.prop));

-- ======================= данные примера =======================
-- Справочник разделов и строки исполнения бюджета (своя небольшая таблица отчета-примера).
create table dbo.rep_razdel (
    link int primary key default nextval('dbo.link_seq'),
    code varchar(10) not null,
    name varchar(254)
);
create table dbo.rep_budget_line (
    link     int primary key default nextval('dbo.link_seq'),
    doc      int,                        -- номер росписи (SELECT_DOC_7700022)
    date_doc date,
    razdel   int references dbo.rep_razdel(link),
    kbk      varchar(30),
    name     varchar(254),
    summa    numeric(18,2),
    kv_1     numeric(18,2), kv_2 numeric(18,2), kv_3 numeric(18,2), kv_4 numeric(18,2)
);
grant select, insert, update, delete on dbo.rep_razdel, dbo.rep_budget_line to public;

insert into rep_razdel (code, name) values
    ('0100', 'Общегосударственные вопросы'),
    ('0500', 'Жилищно-коммунальное хозяйство'),
    ('0700', 'Образование');

insert into rep_budget_line (doc, date_doc, razdel, kbk, name, kv_1, kv_2, kv_3, kv_4)
select x.doc, x.d::date, r.link, x.kbk, x.name, x.k1, x.k2, x.k3, x.k4
from (values (1, '2024-01-15', '0100', '0100 0102 9900000000 121', 'Оплата труда главы',         100.00, 100.00, 100.00, 100.00),
             (1, '2024-02-10', '0100', '0100 0104 9900000000 244', 'Закупка товаров аппарата',    50.00,  60.00,  70.00,  80.00),
             (1, '2024-03-05', '0500', '0500 0502 0100000000 244', 'Ремонт теплосетей',            0.00, 300.00, 200.00,   0.00),
             (2, '2024-04-20', '0500', '0500 0503 0200000000 244', 'Благоустройство',             10.00,  20.00,  30.00,  40.00),
             (2, '2024-05-12', '0700', '0700 0701 0300000000 611', 'Субсидии детским садам',     250.00, 250.00, 250.00, 250.00),
             (2, '2025-01-10', '0700', '0700 0702 0300000000 611', 'Субсидии школам (след. год)', 500.00, 500.00, 500.00, 500.00)
     ) x(doc, d, razdel, kbk, name, k1, k2, k3, k4)
join rep_razdel r on r.code = x.razdel;
update rep_budget_line set summa = kv_1 + kv_2 + kv_3 + kv_4;

-- ======================= функции модуля отчетов =======================

-- Свойства объектов отчета для пользователя: значение пользователя, иначе общее; объект с link_state
-- (пользовательский отбор) получает недостающие свойства своего объекта-образца.
create function dbo.rep_obj_props(links int[], nuser int)
returns table(link_up int, prop_code varchar, value text) language sql stable as $$
    select distinct on (x.link_up, x.property) x.link_up, p.code, x.value
    from (select v.link_up, v.property, v.value, v.users, 0 as inh, v.link
          from dbo.object_var_values v
          where v.link_up = any(links) and (v.users is null or v.users = nuser)
          union all
          select ov.link, b.property, b.value, b.users, 1, b.link
          from dbo.object_var ov join dbo.object_var_values b on b.link_up = ov.link_state
          where ov.link = any(links) and (b.users is null or b.users = nuser)) x
    join dbo.s_objects p on p.link = x.property
    order by x.link_up, x.property, x.inh, x.users is null, x.link desc
$$;

-- Строки объектов отчета в виде, который читают NewReportService и ReportOtbor.
create function dbo.rep_obj_rows(links int[])
returns table(obj_code varchar, link int, name varchar, orders int, users int, link_self int, link_state int)
language sql stable as $$
    select o.code, v.link, v.name, coalesce(v.orders, 0), v.users, v.link_self, coalesce(v.link_state, 0)
    from dbo.object_var v join dbo.s_objects o on o.link = v.object
    where v.link = any(links)
    order by v.orders, v.link
$$;

-- m_get_squery_objects @nLink, @nUser: объекты отчета (obj) и их свойства для пользователя.
-- obj: объекты отчета (кроме вариантов и фильтров) и отборы последнего фильтра пользователя (SQUERY_USER_OTBOR).
-- Свойства: link_up, prop_code, value — объектов и самого отчета (SQUERY_USE_VARIANT, SQUERY_USER_VARIANT...).
create function dbo.m_get_squery_objects(nlink int, nuser int default null)
returns setof refcursor language plpgsql as $$
declare
    u int := coalesce(nuser, dbo.cur_uid());
    links int[];
    c1 refcursor := 'obj'; c2 refcursor := 'props';
begin
    select array_agg(v.link) into links
    from dbo.object_var v
    where (v.link_self = nlink and v.object not in (dbo.obj_id('SQUERY_USER_VARIANT'), dbo.obj_id('SQUERY_FILTER')))
       or v.link_self = (select f.link from dbo.object_var f
                         where f.link_self = nlink and f.object = dbo.obj_id('SQUERY_FILTER') and f.users = u
                         order by f.orders desc, f.link desc limit 1);
    open c1 for select * from dbo.rep_obj_rows(coalesce(links, '{}'));
    return next c1;
    open c2 for select * from dbo.rep_obj_props(coalesce(links, '{}') || nlink, u);
    return next c2;
end $$;

-- M_GET_QUERY_OBJ_PROP @nLink, @nUser: то же для старых отчетов (QUERY_*): объекты отчета, объекты его
-- QUERY_FILTER (коды OTBOR_QUERY_*) и последнего фильтра пользователя QUERY_OTBORS.
create function dbo.m_get_query_obj_prop(nlink int, nuser int default null)
returns setof refcursor language plpgsql as $$
declare
    u int := coalesce(nuser, dbo.cur_uid());
    links int[];
    c1 refcursor := 'obj'; c2 refcursor := 'props';
begin
    select array_agg(v.link) into links
    from dbo.object_var v
    where (v.link_self = nlink and v.object <> dbo.obj_id('QUERY_OTBORS'))
       or v.link_self in (select f.link from dbo.object_var f where f.link_self = nlink and f.object = dbo.obj_id('QUERY_FILTER'))
       or v.link_self = (select f.link from dbo.object_var f
                         where f.link_self = nlink and f.object = dbo.obj_id('QUERY_OTBORS') and f.users = u
                         order by f.orders desc, f.link desc limit 1);
    open c1 for select * from dbo.rep_obj_rows(coalesce(links, '{}'));
    return next c1;
    open c2 for select * from dbo.rep_obj_props(coalesce(links, '{}') || nlink, u);
    return next c2;
end $$;

-- ISV_get_squery_variants @nLink, @nUser, @nVariant: варианты отчета (все или один) с их отборами
-- SQUERY_USER_OTBOR (всех пользователей или nuser); второй набор — свойства: значения вариантов и отборов,
-- а также значения общих контролов и деревьев отчета владельца варианта (иначе общие).
create function dbo.isv_get_squery_variants(nlink int, nuser int default null, nvariant int default null)
returns setof refcursor language plpgsql as $$
declare
    vars int[]; links int[]; owner int;
    c1 refcursor := 'variants'; c2 refcursor := 'props';
begin
    select array_agg(v.link), min(v.users) into vars, owner
    from dbo.object_var v
    where v.link_self = nlink and v.object = dbo.obj_id('SQUERY_USER_VARIANT') and (nvariant is null or v.link = nvariant);
    select array_agg(v.link) into links
    from dbo.object_var v
    where v.link = any(vars)
       or (v.link_self = any(vars) and v.object = dbo.obj_id('SQUERY_USER_OTBOR') and (nuser is null or v.users = nuser));
    open c1 for select * from dbo.rep_obj_rows(coalesce(links, '{}'));
    return next c1;
    open c2 for
        select * from dbo.rep_obj_props(coalesce(links, '{}'), owner)
        union all
        select * from dbo.rep_obj_props((select coalesce(array_agg(c.link), '{}') from dbo.object_var c
                                         where c.link_self = nlink
                                           and c.object in (dbo.obj_id('SQUERY_NASTR'), dbo.obj_id('SQUERY_LINK_TREE'))),
                                        coalesce(owner, nuser, dbo.cur_uid()));
    return next c2;
end $$;

-- IsvSqueryCreateVariant @nMode, @nLink, @nUser, @cName, @nSource, @resVar OUTPUT
-- nMode = 1: новый вариант отчета nLink пользователя nUser (имя cName или "Вариант <пользователь>"),
-- с отборами SQUERY_USER_OTBOR по отборам отчета; записи отборов берутся из варианта nSource или из отборов отчета.
-- Новый вариант становится текущим вариантом пользователя (SQUERY_USER_VARIANT отчета).
create function dbo.isvsquerycreatevariant(nmode int, nlink int, nuser int, cname varchar default null,
                                           nsource int default null, out resvar int, out return_value int)
language plpgsql as $$
declare
    o record; uo int;
    p_var int := dbo.prop_id('SQUERY_USER_VARIANT');
begin
    if nmode is distinct from 1 then raise exception 'IsvSqueryCreateVariant: режим % не поддержан', nmode; end if;
    if not exists (select 1 from dbo.object_var where link = nlink) then raise exception 'Отчет % не найден', nlink; end if;
    insert into dbo.object_var (object, name, orders, users, link_self)
    values (dbo.obj_id('SQUERY_USER_VARIANT'),
            coalesce(cname, 'Вариант ' || coalesce((select u.name from dbo.s_users u where u.uid = nuser), nuser::text)),
            (select coalesce(max(v.orders), 0) + 1 from dbo.object_var v
              where v.link_self = nlink and v.object = dbo.obj_id('SQUERY_USER_VARIANT')),
            nuser, nlink)
    returning link into resvar;
    for o in select v.* from dbo.object_var v
             where v.link_self = nlink and v.object = dbo.obj_id('SQUERY_OTBOR') order by v.orders, v.link loop
        insert into dbo.object_var (object, name, orders, users, link_self, link_state)
        values (dbo.obj_id('SQUERY_USER_OTBOR'), o.name, o.orders, nuser, resvar, o.link)
        returning link into uo;
        insert into dbo.object_var_values (link_up, property, value, users) values
            (uo, dbo.prop_id('SQUERY_OTBOR_CHECK'), '', nuser),
            (uo, dbo.prop_id('SQUERY_OTBOR_VALUE'), '', nuser);
        insert into dbo.object_var_records (link_up, record)
        select uo, r.record from dbo.object_var_records r
        where r.link_up = coalesce((select s.link from dbo.object_var s
                                     where s.link_self = nsource and s.link_state = o.link order by s.link limit 1), o.link)
        order by r.link;
    end loop;
    update dbo.object_var_values set value = resvar::text
     where link_up = nlink and property = p_var and users = nuser;
    if not found then
        insert into dbo.object_var_values (link_up, property, users, value) values (nlink, p_var, nuser, resvar::text);
    end if;
    return_value := 0;
end $$;

-- M_DEL_STEP @cTable, @cField, @cTemp: удаляет строки таблицы cTable, у которых cField — в колонке cField
-- временной таблицы cTemp. Для OBJECT_VAR — вместе с подчиненными переменными (link_self), их значениями,
-- записями и деревьями.
create function dbo.m_del_step(ctable varchar, cfield varchar, ctemp varchar)
returns void language plpgsql as $$
declare
    ids int[];
begin
    execute format('select array_agg(%I) from %I', lower(cfield), lower(ctemp)) into ids;
    if ids is null then return; end if;
    if lower(ctable) = 'object_var' then
        if lower(cfield) <> 'link' then
            select array_agg(v.link) into ids from dbo.object_var v
            where (to_jsonb(v) ->> lower(cfield))::int = any(ids);
        end if;
        with recursive t(link) as (
            select v.link from dbo.object_var v where v.link = any(ids)
            union
            select v.link from dbo.object_var v join t on v.link_self = t.link)
        select array_agg(link) into ids from t;
        delete from dbo.object_var_records r
         where r.link_up = any(ids)
            or r.link_up in (select x.link from dbo.object_var_values x where x.link_up = any(ids));
        delete from dbo.object_var_values where link_up = any(ids);
        delete from dbo.object_var_tree where link_up = any(ids);
        delete from dbo.object_var where link = any(ids);
    else
        execute format('delete from dbo.%I where %I = any($1)', lower(ctable), lower(cfield)) using ids;
    end if;
end $$;

-- Подстановка значений в текст запроса отчета: @ключ -> литерал (слово целиком, без учета регистра).
create function dbo.rep_subst(sqltext text, key varchar, val text)
returns text language sql immutable as $$
    select regexp_replace(sqltext, '@' || ltrim(key, '@') || '(?![A-Za-z0-9_])', replace(val, '\', '\\'), 'gi')
$$;

-- Выполнение запроса отчета nlink: текст SQUERY_SQL (или QUERY_SQL), параметры по порядку ключей,
-- отборы (link пользовательских отборов, 0 — без отбора), группировка по варианту иерархии.
-- Открывает курсор 'data' (строки) и 'head' (шапка: отчет, параметры, отборы, группировка).
create function dbo.rep_exec(nlink int, params text[], otbors int[], trees int[])
returns setof refcursor language plpgsql as $$
declare
    q text; sums text; fields text[]; tv int; r record; i int := 0; val text;
    head text := '';
    c1 refcursor := 'data'; c2 refcursor := 'head';
    u int := dbo.cur_uid();
begin
    select v.value into q from dbo.object_var_values v
     where v.link_up = nlink and v.property in (dbo.prop_id('SQUERY_SQL'), dbo.prop_id('QUERY_SQL')) and v.users is null
     order by v.link desc limit 1;
    if q is null then raise exception 'У отчета % нет текста запроса (SQUERY_SQL)', coalesce(dbo.obj_name(nlink), nlink::text); end if;
    -- параметры: общие контролы по порядку ключей (как сортирует строку параметров сервер)
    for r in select p.value as key from dbo.object_var c
             join dbo.object_var_values p on p.link_up = c.link and p.property = dbo.prop_id('SQUERY_KEY')
             where c.link_self = nlink and c.object = dbo.obj_id('SQUERY_NASTR')
             order by lower(ltrim(p.value, '@')) loop
        i := i + 1;
        val := nullif(btrim(params[i], ''' '), '');
        -- дата, которую сервер не перевел в yyyymmdd (ДД.ММ.ГГГГ), -> ГГГГ-ММ-ДД
        if val ~ '^\d{1,2}\.\d{1,2}\.\d{4}$' then val := to_char(to_date(val, 'DD.MM.YYYY'), 'YYYY-MM-DD'); end if;
        q := dbo.rep_subst(q, r.key, quote_nullable(val));
        head := head || ltrim(r.key, '@') || '=' || coalesce(val, '') || '; ';
    end loop;
    -- отборы: по порядку отборов отчета
    i := 0;
    for r in select c.link, c.name, p.value as key from dbo.object_var c
             left join dbo.object_var_values p on p.link_up = c.link and p.property = dbo.prop_id('SQUERY_KEY')
             where (c.link_self = nlink and c.object = dbo.obj_id('SQUERY_OTBOR'))
                or c.link_self in (select f.link from dbo.object_var f where f.link_self = nlink and f.object = dbo.obj_id('QUERY_FILTER'))
             order by c.orders, c.link loop
        i := i + 1;
        q := dbo.rep_subst(q, coalesce(r.key, '@otbor' || i), coalesce(otbors[i], 0)::text);
        head := head || r.name || ': ' || coalesce((select string_agg(rr.record::text, ',' order by rr.link)
                                                     from dbo.object_var_records rr where rr.link_up = otbors[i]), 'все') || '; ';
    end loop;
    -- группировка: вариант иерархии из параметров, иначе сохраненный выбор дерева отчета
    tv := nullif(trees[1], 0);
    if tv is null then
        select p.value::int into tv
        from dbo.rep_obj_props((select array_agg(c.link) from dbo.object_var c
                                where c.link_self = nlink and c.object = dbo.obj_id('SQUERY_LINK_TREE')), u) p
        where p.prop_code = 'SQUERY_NASTR_VALUE' and p.value ~ '^[0-9]+$'
        limit 1;
    end if;
    select array_agg(f.value order by t.orders) into fields
    from dbo.object_var_tree t
    join dbo.object_var_values f on f.link_up = t.record and f.property = dbo.prop_id('SQUERY_FIELD_CODE')
    where t.link_up = tv and t.checked = 1;
    select v.value into sums from dbo.object_var_values v
     where v.link_up = nlink and v.property = dbo.prop_id('SQUERY_SUM_FIELDS') order by v.link desc limit 1;
    if fields is not null then
        q := format('select %s from (%s) q group by %s order by %s',
                    array_to_string(array(select format('%I', x) from unnest(fields) x)
                                 || array(select format('sum(%1$I) as %1$I', trim(x)) from unnest(string_to_array(coalesce(sums, ''), ',')) x
                                          where trim(x) <> ''), ', '),
                    q,
                    array_to_string(array(select format('%I', x) from unnest(fields) x), ', '),
                    array_to_string(array(select format('%I', x) from unnest(fields) x), ', '));
    end if;
    open c1 for execute q;
    return next c1;
    open c2 for select dbo.obj_name(nlink)::varchar as report_name, rtrim(head, '; ')::varchar as params,
                       dbo.obj_name(tv)::varchar as tree_name, array_to_string(fields, ',')::varchar as group_fields;
    return next c2;
end $$;

-- M_EXEC_SQUERY @nLink, @cParams, @c3, @c4, @cOtbors, @cTree — новые отчеты (reportData.CreateQueryString):
-- cParams = значения параметров по порядку ключей ('yyyymmdd' у дат), затем отборы и деревья;
-- cOtbors — link-и пользовательских отборов по порядку отборов (0 — без отбора); cTree — варианты иерархий.
create function dbo.m_exec_squery(nlink int, cparams text default '', c3 text default '', c4 text default '',
                                  cotbors text default '', ctree text default '')
returns setof refcursor language sql as $$
    select dbo.rep_exec(nlink, string_to_array(coalesce(cparams, ''), ','),
                        (select array_agg(coalesce(nullif(trim(x), ''), '0')::int) from unnest(string_to_array(coalesce(cotbors, ''), ',')) x),
                        (select array_agg(coalesce(nullif(trim(x), ''), '0')::int) from unnest(string_to_array(coalesce(ctree, ''), ',')) x))
$$;

-- m_exec_query @nLink, @cParams, @c3, @c4, @nOtbor — старые отчеты: параметры, затем отбор (пользовательский
-- фильтр QUERY_OTBORS: его записи — записи отборов по порядку).
create function dbo.m_exec_query(nlink int, cparams text default '', c3 text default '', c4 text default '',
                                 notbor int default 0)
returns setof refcursor language sql as $$
    select dbo.rep_exec(nlink, string_to_array(coalesce(cparams, ''), ','),
                        (select array_agg(v.link order by v.orders, v.link) from dbo.object_var v where v.link_self = notbor),
                        null)
$$;

-- SELECT_DOC_7700022 @nMode, @nLink, ..., @cDocCode — строки бюджетной росписи для печати:
-- summa и поквартальные kv_1..kv_4 строк росписи nLink (здесь — строки rep_budget_line с doc = nLink или link = nLink).
create function dbo.select_doc_7700022(nmode int, nlink int, c1 text default '', c2 text default '', c3 text default '',
                                       c4 text default '', c5 text default '', cdoccode varchar default null)
returns table(link int, kbk varchar, name varchar, razdel varchar, summa numeric, kv_1 numeric, kv_2 numeric, kv_3 numeric, kv_4 numeric)
language sql stable as $$
    select l.link, l.kbk, l.name, r.code, l.summa, l.kv_1, l.kv_2, l.kv_3, l.kv_4
    from dbo.rep_budget_line l left join dbo.rep_razdel r on r.link = l.razdel
    where l.doc = nlink or l.link = nlink
    order by l.kbk, l.link
$$;

-- G_EOD_PREPARE_TABLES @nMode, @nParam — режим 6: реквизиты организации для печати (таблица rekv).
create function dbo.g_eod_prepare_tables(nmode int, nparam int default 0)
returns table(org_name text, inn text, kpp text, boss_fio text, buh_fio text, user_fio text, user_phone text)
language plpgsql stable as $$
begin
    if nmode is distinct from 6 then raise exception 'G_EOD_PREPARE_TABLES: режим % не поддержан', nmode; end if;
    return query select dbo.get_val('NASTR_ORG_NAME', 'CHAR_VALUE', 0), dbo.get_val('NASTR_ORG_INN', 'CHAR_VALUE', 0),
                        dbo.get_val('NASTR_ORG_KPP', 'CHAR_VALUE', 0), dbo.get_val('NASTR_REPORT_BOSS_NAME', 'CHAR_VALUE', 0),
                        dbo.get_val('NASTR_REPORT_BUH_NAME', 'CHAR_VALUE', 0), dbo.get_val('NASTR_REPORT_USER_MAKER', 'CHAR_VALUE', 0),
                        dbo.get_val('NASTR_REPORT_USER_PHONE', 'CHAR_VALUE', 0);
end $$;

-- Печать выбранных строк отчета-примера (SQL_PRINT: строки, связанные в sys_link с RID запроса).
create function dbo.rep_print_budget_lines(rid varchar)
returns table(link int, kbk varchar, name varchar, razdel varchar, date_doc date, summa numeric)
language sql stable as $$
    select l.link, l.kbk, l.name, r.code, l.date_doc, l.summa
    from dbo.sys_link s join dbo.rep_budget_line l on l.link = s.link left join dbo.rep_razdel r on r.link = l.razdel
    where s.rid = rep_print_budget_lines.rid
    order by l.kbk, l.link
$$;

-- ======================= отчет-пример: "Исполнение бюджета" =======================
do $$
declare
    rep int; reps int; tree int; tv1 int; tv2 int; f1 int; f2 int; n1 int; n2 int; lt int; ot int; var1 int;
    c_nastr int := obj_id('SQUERY_NASTR');
begin
    -- сам отчет: переменная SQUERY_BUDGET_EXEC (ее заводит и ставит в навигатор 50_client_start.sql)
    select v.link into rep from object_var v where v.code = 'SQUERY_BUDGET_EXEC' order by v.link limit 1;
    if rep is null then
        insert into object_var (object, code, name, orders) values (obj_id('SQUERY_USER'), 'SQUERY_BUDGET_EXEC', 'Исполнение бюджета', 1)
        returning link into rep;
    end if;
    if not exists (select 1 from gate g where g.object_var = rep) then
        select g.link into reps from gate g where g.name = 'Отчеты' and g.object is null and g.object_var is null order by g.link limit 1;
        insert into gate (link_up, name, object_var, orders) values (reps, 'Исполнение бюджета', rep, 1);
    end if;

    -- иерархии группировки: поля и два варианта
    insert into object_var (object, code, name) values (obj_id('SQUERY_FIELD'), 'SQUERY_FIELD_RAZDEL', 'Раздел') returning link into f1;
    insert into object_var (object, code, name) values (obj_id('SQUERY_FIELD'), 'SQUERY_FIELD_KBK', 'КБК') returning link into f2;
    insert into object_var_values (link_up, property, value) values
        (f1, prop_id('SQUERY_FIELD_CODE'), 'razdel'), (f2, prop_id('SQUERY_FIELD_CODE'), 'kbk');
    insert into object_var (object, code, name) values (obj_id('SQUERY_TREE'), 'SQUERY_TREE_BUDGET_EXEC', 'Иерархии отчета') returning link into tree;
    insert into object_var (object, name, orders, link_self) values (obj_id('SQUERY_TREE_VARIANT'), 'По разделам', 1, tree) returning link into tv1;
    insert into object_var (object, name, orders, link_self) values (obj_id('SQUERY_TREE_VARIANT'), 'По разделам и КБК', 2, tree) returning link into tv2;
    insert into object_var_tree (link_up, record, name, checked, orders) values
        (tv1, f1, 'Раздел', 1, 1), (tv1, f2, 'КБК', 0, 2),
        (tv2, f1, 'Раздел', 1, 1), (tv2, f2, 'КБК', 1, 2);

    -- общие контролы: период
    insert into object_var (object, name, orders, link_self) values (c_nastr, 'Дата с', 1, rep) returning link into n1;
    insert into object_var (object, name, orders, link_self) values (c_nastr, 'Дата по', 2, rep) returning link into n2;
    insert into object_var_values (link_up, property, value) values
        (n1, prop_id('SQUERY_KEY'), '@date1'), (n1, prop_id('SQUERY_CONTROL_TYPE'), 'DATE'), (n1, prop_id('SQUERY_NASTR_VALUE'), '01.01.2024'),
        (n2, prop_id('SQUERY_KEY'), '@date2'), (n2, prop_id('SQUERY_CONTROL_TYPE'), 'DATE'), (n2, prop_id('SQUERY_NASTR_VALUE'), '31.12.2024');

    -- дерево группировки (выбран вариант "По разделам")
    insert into object_var (object, name, orders, link_self, link_state) values (obj_id('SQUERY_LINK_TREE'), 'Группировка', 3, rep, tree)
    returning link into lt;
    insert into object_var_values (link_up, property, value) values (lt, prop_id('SQUERY_NASTR_VALUE'), tv1::text);

    -- отбор по разделам
    insert into object_var (object, name, orders, link_self) values (obj_id('SQUERY_OTBOR'), 'Разделы', 4, rep) returning link into ot;
    insert into object_var_values (link_up, property, value) values
        (ot, prop_id('SQUERY_OTBOR_DICTIONARY'), 'DICTIONARY_REP_RAZDEL'),
        (ot, prop_id('SQUERY_KEY'), '@razdel'),
        (ot, prop_id('SQUERY_DICT_WHERE'), '');

    -- вариант отчета пользователя budget
    insert into object_var (object, name, orders, users, link_self) values (obj_id('SQUERY_USER_VARIANT'), 'Основной вариант', 1, 1, rep)
    returning link into var1;

    -- свойства отчета: варианты, текст запроса, суммы, шаблон, печать выбранных строк
    insert into object_var_values (link_up, property, value) values
        (rep, prop_id('SQUERY_USE_VARIANT'), '1'),
        (rep, prop_id('SQUERY_SUM_FIELDS'), 'summa,kv_1,kv_2,kv_3,kv_4'),
        (rep, prop_id('SQUERY_REPORT'), '[budget_exec.xls]'),
        (rep, prop_id('NASTR_XL_SHABLON'), '[budget_exec.xls]'),
        (rep, prop_id('SQL_PRINT'), 'exec REP_PRINT_BUDGET_LINES @RID'),
        (rep, prop_id('SQUERY_SQL'),
'select r.code as razdel, r.name as razdel_name, l.kbk, l.name, l.date_doc, l.summa, l.kv_1, l.kv_2, l.kv_3, l.kv_4
from dbo.rep_budget_line l join dbo.rep_razdel r on r.link = l.razdel
where (@date1::date is null or l.date_doc >= @date1::date)
  and (@date2::date is null or l.date_doc <= @date2::date)
  and (@razdel = 0 or l.razdel in (select o.record from dbo.object_var_records o where o.link_up = @razdel))
order by l.kbk');
end $$;
