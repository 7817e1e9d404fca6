-- Замена SQL Server: объекты и данные для старта клиента: параметры комплекса, навигатор, меню.
-- Загружается после schema.sql и seed.sql (пользователь budget). Соглашение о процедурах — в начале schema.sql.
--   exec GET_COMPLEX_DATA                       -> dbo.get_complex_data()          (ComplexData, complexdata.xml)
--   exec [dbo].[Navigator] @nCut = 1            -> dbo.navigator(ncut)             (TreeManager, navigator.xml)
--   GET_DOC_MENU @code, @visibility1, @visibility2[, @nLinkObjVar]
--                                               -> dbo.get_doc_menu(...)          (ToolBarManager, Toolbars/*.xml)
set search_path = dbo, public;

-- ---------- меню (панели инструментов) ----------
-- menu — код меню или объекта (MAIN_MENU_WEB, код документа); place — место показа (navigator, list, edit; null — везде);
-- plugin — строка вызова плагина (Tag инструмента); access — маска прав (0 — всем); obj_parent_code — подменю.
create table dbo.s_menu (
    link            int primary key default nextval('dbo.link_seq'),
    menu            varchar(100) not null,
    place           varchar(20),
    obj_code        varchar(100) not null,
    title           varchar(254),
    plugin          varchar(1000),
    icon            varchar(100),
    access          int not null default 0,
    obj_parent_code varchar(100),
    tool_type       varchar(10) not null default 'BUTTON',
    orders          int
);
grant select, insert, update, delete on dbo.s_menu to public;

-- Панель инструментов объекта: строки для места visibility1 (или для всех мест).
-- visibility2 — '1' для формы документа; nlinkobjvar — переменная узла навигатора (пока не влияет).
create function dbo.get_doc_menu(code varchar, visibility1 varchar default null, visibility2 varchar default null,
                                 nlinkobjvar varchar default null)
returns table(obj_code varchar, title varchar, plugin varchar, icon varchar, access int, obj_parent_code varchar,
              tool_type varchar, orders int)
language sql stable as $$
    select m.obj_code, m.title, m.plugin, m.icon, m.access, m.obj_parent_code, m.tool_type, m.orders
    from dbo.s_menu m
    where upper(m.menu) = upper(get_doc_menu.code)
      and (m.place is null or get_doc_menu.visibility1 is null or lower(m.place) = lower(get_doc_menu.visibility1))
    order by m.orders, m.link
$$;

-- ---------- навигатор ----------
-- Дерево из gate: code — код переменной (отчет) или объекта (журнал, настройка); parent = '1' у ветвей.
-- ncut = 1 — только узлы с кодом или с потомками.
create function dbo.navigator(ncut int default 0)
returns table(link int, link_up int, name varchar, code varchar, parent varchar, orders int)
language sql stable as $$
    select g.link, g.link_up, g.name,
           coalesce(v.code, o.code)::varchar as code,
           case when exists (select 1 from dbo.gate c where c.link_up = g.link) or (g.object is null and g.object_var is null)
                then '1' else '0' end::varchar as parent,
           g.orders
    from dbo.gate g
    left join dbo.s_objects o on o.link = g.object
    left join dbo.object_var v on v.link = g.object_var
    where coalesce(navigator.ncut, 0) = 0
       or g.object is not null or g.object_var is not null
       or exists (select 1 from dbo.gate c where c.link_up = g.link)
    order by g.link_up nulls first, g.orders, g.link
$$;

-- ---------- параметры комплекса ----------
create function dbo.get_complex_data()
returns table(code varchar, value text)
language sql stable as $$
    select 'TITLE'::varchar, coalesce(dbo.get_val('PROJECT', 'COMPLEX_TITLE', 0), 'СмартБюджет')
    union all
    select 'RELEASE'::varchar, dbo.get_val('PROJECT', 'RELEASE_NUMBER', 0)
$$;

-- ---------- данные ----------
-- Наименование комплекса
insert into dbo.s_objects (code, name, class) values ('COMPLEX_TITLE', 'Наименование комплекса', dbo.obj_id('PROPERTY_CLASS'))
on conflict (code) do nothing;
insert into dbo.object_var_values (link_up, property, users, value)
values (dbo.obj_id('PROJECT'), dbo.obj_id('COMPLEX_TITLE'), null, 'СмартБюджет: исполнение бюджета');

-- Виды документов навигатора (если их еще не завели другие задачи)
insert into dbo.s_objects (code, name, class) values
    ('DOCUMENTS_0401060',            'Платежное поручение',           dbo.obj_id('DOCUMENT_CLASS')),
    ('DOCUMENTS_GOS_NEED',           'Заявка на закупку',             dbo.obj_id('DOCUMENT_GZ_CLASS')),
    ('DOCUMENT_MODE_PRIMARY_IMAGE',  'Первичные документы',           dbo.obj_id('DOCUMENT_CLASS')),
    ('PROTOCOLS_EOD_TAX_OUT',        'Выгрузка документов (28н)',     dbo.obj_id('DOCUMENT_CLASS'))
on conflict (code) do nothing;

-- Отчеты навигатора: переменные отчетов (код SQUERY_*/QUERY_*)
insert into dbo.object_var (object, code, name, orders)
select dbo.obj_id('SQUERY_USER'), x.code, x.name, x.orders
from (values ('SQUERY_BUDGET_EXEC', 'Исполнение бюджета', 1)) x(code, name, orders)
where not exists (select 1 from dbo.object_var v where v.code = x.code);

-- Дерево навигатора
do $$
declare
    root int; docs int; gz int; reps int; nastr int; eod int;
begin
    insert into dbo.gate (link_up, name, orders) values (null, 'СмартБюджет', 1) returning link into root;

    insert into dbo.gate (link_up, name, orders) values (root, 'Документы', 1) returning link into docs;
    insert into dbo.gate (link_up, name, object, orders) values
        (docs, 'Платежные поручения', dbo.obj_id('DOCUMENTS_0401060'), 1);

    insert into dbo.gate (link_up, name, orders) values (root, 'Госзаказ', 2) returning link into gz;
    insert into dbo.gate (link_up, name, object, orders) values
        (gz, 'Заявки на закупку', dbo.obj_id('DOCUMENTS_GOS_NEED'), 1);

    insert into dbo.gate (link_up, name, orders) values (root, 'Отчеты', 3) returning link into reps;
    insert into dbo.gate (link_up, name, object_var, orders)
    select reps, v.name, v.link, v.orders from dbo.object_var v
    where v.code = 'SQUERY_BUDGET_EXEC';

    insert into dbo.gate (link_up, name, orders) values (root, 'Обмен', 4) returning link into eod;
    insert into dbo.gate (link_up, name, object, orders) values
        (eod, 'Выгрузка документов 28н', dbo.obj_id('PROTOCOLS_EOD_TAX_OUT'), 1);

    insert into dbo.gate (link_up, name, orders) values (root, 'Настройки', 5) returning link into nastr;
    insert into dbo.gate (link_up, name, object, orders) values
        (nastr, 'Электронная подпись', dbo.obj_id('NASTR_USE_EDS'), 1),
        (nastr, 'Расчетный период', dbo.obj_id('NASTR_RASH_DATE'), 2),
        (nastr, 'Лицевой счет по умолчанию', dbo.obj_id('NASTR_DEFAULT_PERSONAL_ACCOUNT'), 3);
end $$;

-- Панель навигатора MAIN_MENU_WEB: строки вызова плагинов, которые запускает навигатор (параметр FORM)
insert into dbo.s_menu (menu, place, obj_code, title, plugin, icon, access, obj_parent_code, tool_type, orders) values
    ('MAIN_MENU_WEB', 'navigator', 'EDELoadDocument', 'Загрузка ЭОД',       'SmartBudget.EDELoadDocument', null, 0, null, 'BUTTON', 1),
    ('MAIN_MENU_WEB', 'navigator', 'BUTTON_EXEC_BO',  'Исполнение БО',      'SmartBudget.ExecBO',          null, 0, null, 'BUTTON', 2),
    ('MAIN_MENU_WEB', 'navigator', 'BUTTON_EXEC_LS',  'Состояние ЛС',       'SmartBudget.ExecLS',          null, 0, null, 'BUTTON', 3),
    ('MAIN_MENU_WEB', 'navigator', 'BUTTON_SETTINGS', 'Настройки',          'SmartBudget.Settings',        null, 0, null, 'BUTTON', 4),
    ('MAIN_MENU_WEB', 'navigator', 'BUTTON_INFO',     'О программе',        'SmartBudget.Info',            null, 0, null, 'BUTTON', 5),
    ('MAIN_MENU_WEB', 'navigator', 'BUTTON_EXIT',     'Выход из комплекса', 'SmartBudget.ExitComplecs',    null, 0, null, 'BUTTON', 6);
