-- Замена SQL Server: формы, открываемые из документа (панель формы документа, place = edit):
--   ViewBudgetMode   схема FORM_BUDGET_MODE (поля column_doc_budg_account, column_doc_budg_ccorr), поля BACCOUNT/BCORR шапки
--   ShowBK           exec get_bk_fields (60_documents.sql) и справочник DICTIONARY_KBK
--   ViewBasis        схема BASISES (колонки грида оснований) и таблица оснований basis заявки
--   AdditionalEntries схема DOCUMENTS_EXTRA_ATTR_EDIT: колонки журнала — грид (Реквизит, Значение), поля формы — реквизиты
--   ViewOperationTree exec SELECT_OPER_RELATION 'номер', 0  -> dbo.select_oper_relation(oper, nmode)
--                     дерево: LEVELS (уровень), link_self (номер родителя в порядке строк, с 1; 0 — корень), link, code, image_id, name
--   FormOperationJournal exec g_adm_sys_events 9, <линк>, Null, <obj_id справочника> -> dbo.g_adm_sys_events(...)
--   OperationTreeChange… справочник операций DICTIONARY_OPER_PROV (GET_DOC_LIST @cObjCode): OPER, OPER_SNAME, CDEBIT, CCREDIT
-- Журналы: настройка вида документа (SmartBudget.Settings) и итоги (SmartBudget.CountTotal).
set search_path = dbo, public;

-- ---------- код элемента формы ----------
-- Элементы формы получают код EDIT_/COL_<алиас>_<поле>; ctrl_code задает код, который ищет форма (FormBudgetMode).
alter table dbo.doc_fields add column ctrl_code varchar(100);
alter function dbo.doc_controls(varchar) rename to doc_controls_fields;
create function dbo.doc_controls(cobj varchar)
returns table(obj_code varchar, class_name varchar, parent_code varchar, alias varchar, field_key varchar, field_data varchar,
              control_source_edit varchar, title varchar, asp_type varchar, dictionary varchar, required int, read_only int,
              length int, "precision" int, width int, display_order int, list_order int, select_order int, attributes text,
              multirow int)
language sql stable as $$
    select coalesce(f.ctrl_code, c.obj_code)::varchar, c.class_name, c.parent_code, c.alias, c.field_key, c.field_data,
           c.control_source_edit, c.title, c.asp_type, c.dictionary, c.required, c.read_only, c.length, c."precision", c.width,
           c.display_order, c.list_order, c.select_order, c.attributes, c.multirow
    from dbo.doc_controls_fields(cobj) c
    left join dbo.doc_fields f on f.object = dbo.obj_id(cobj) and f.calias = c.alias and upper(f.field) = c.control_source_edit
$$;

-- ---------- справочник операций и связи операций ----------
-- Операции: номер, наименование, счета дебета и кредита; oper_parent — операция, из которой следует эта.
create table dbo.s_oper_prov (
    link        int primary key default nextval('dbo.link_seq'),
    oper        varchar(20) not null unique,
    oper_sname  varchar(254) not null,
    cdebit      varchar(30),
    ccredit     varchar(30),
    oper_parent varchar(20),
    image_id    int not null default 1        -- 4..7 — операция-ссылка (значок doc_child)
);

-- Системный журнал событий объектов (по справочнику и линку записи).
create table dbo.adm_sys_events (
    link     int primary key default nextval('dbo.link_seq'),
    object   int not null,                    -- справочник (obj_id)
    obj_link int not null,
    date     timestamp not null default localtimestamp,
    users    varchar(100) not null default current_user,
    event    varchar(500) not null
);

-- exec GET_DOC_LIST @cObjCode = 'DICTIONARY_OPER_PROV' — строки справочника операций; остальное — как прежде.
alter function dbo.get_doc_list(int, varchar, varchar) rename to get_doc_list_docs;
create function dbo.get_doc_list(nlinknavigator int default null, cobjcode varchar default null, cfields varchar default null)
returns refcursor language plpgsql as $$
declare c refcursor;
begin
    if upper(coalesce(cobjcode, '')) = 'DICTIONARY_OPER_PROV' then
        open c for select cast(o.link as int) as "LINK", o.oper as "OPER", o.oper_sname as "OPER_SNAME",
                          o.cdebit as "CDEBIT", o.ccredit as "CCREDIT", o.oper_sname as "NAME"
                   from dbo.s_oper_prov o order by o.oper;
        return c;
    end if;
    return dbo.get_doc_list_docs(nlinknavigator, cobjcode, cfields);
end $$;

-- exec SELECT_OPER_RELATION 'номер', 0 — операции, связанные с операцией: все потомки ее корневой операции.
create function dbo.select_oper_relation(oper varchar, nmode int default 0)
returns table("LEVELS" int, link_self int, link int, code varchar, image_id int, name varchar)
language sql stable as $$
    with recursive up as (
        select o.oper, o.oper_parent from dbo.s_oper_prov o where o.oper = select_oper_relation.oper
        union all
        select p.oper, p.oper_parent from dbo.s_oper_prov p join up on p.oper = up.oper_parent
    ), tree as (
        select o.link, o.oper, 0 as lvl, array[o.oper]::varchar[] as path
        from dbo.s_oper_prov o where o.oper = (select u.oper from up u where u.oper_parent is null limit 1)
        union all
        select o.link, o.oper, t.lvl + 1, t.path || o.oper from dbo.s_oper_prov o join tree t on o.oper_parent = t.oper
    ), ordered as (
        select t.*, row_number() over (order by t.lvl, t.path) as n from tree t
    )
    select r.lvl, coalesce((select p.n from ordered p where p.path = r.path[1:r.lvl]), 0)::int, r.link,
           'DICTIONARY_OPER_PROV'::varchar, o.image_id, (o.oper || ' ' || o.oper_sname)::varchar
    from ordered r join dbo.s_oper_prov o on o.link = r.link
    order by r.n
$$;

-- exec g_adm_sys_events 9, <линк>, Null, <объект> — события записи справочника (режим 9).
create function dbo.g_adm_sys_events(nmode int, nlink int default null, cparam varchar default null, nobject int default null)
returns table("Дата" timestamp, "Пользователь" varchar, "Событие" varchar)
language sql stable as $$
    select e.date, e.users, e.event from dbo.adm_sys_events e
    where nmode = 9 and e.obj_link = nlink and e.object = nobject order by e.date, e.link
$$;

-- ---------- объекты форм ----------
insert into dbo.s_objects (code, name, class) values
    ('FORM_BUDGET_MODE',          'Счет бюджета',              dbo.obj_id('DOCUMENT_CLASS')),
    ('BASISES',                   'Основания',                 dbo.obj_id('DOCUMENT_CLASS')),
    ('DOCUMENTS_EXTRA_ATTR_EDIT', 'Дополнительные реквизиты',  dbo.obj_id('DOCUMENT_CLASS')),
    ('DICTIONARY_OPER_PROV',      'Операции',                  dbo.obj_id('DICTIONARY_CLASS')),
    ('DICTIONARY_BUDG_ACCOUNT',   'Счета бюджета',             dbo.obj_id('DICTIONARY_CLASS')),
    ('DICTIONARY_BUDG_CORR',      'Коррекция счета бюджета',   dbo.obj_id('DICTIONARY_CLASS'))
on conflict (code) do nothing;

-- Хранение новых полей документов
alter table dbo.doc_header add column baccount varchar(30), add column bcorr varchar(30);
alter table dbo.doc_rows add column bnum varchar(50), add column bdate date, add column oper varchar(20),
    add column oper_sname varchar(254), add column cdebit varchar(30), add column ccredit varchar(30);

insert into dbo.doc_aliases (object, calias, orders, name, multirow, required, storage) values
    (dbo.obj_id('FORM_BUDGET_MODE'),          'bm',    1, 'Счет бюджета',            0, 0, 'doc_header'),
    (dbo.obj_id('BASISES'),                   'basis', 1, 'Основания',               1, 0, 'doc_rows'),
    (dbo.obj_id('DOCUMENTS_EXTRA_ATTR_EDIT'), 'attr',  1, 'Дополнительные реквизиты', 0, 0, 'doc_header'),
    (dbo.obj_id('DOCUMENTS_GOS_NEED'),        'basis', 3, 'Основания',               1, 0, 'doc_rows');

insert into dbo.doc_fields (object, calias, field, title, ftype, dict, orders, list_orders, len, width, ctrl_code)
select dbo.obj_id(x.code), x.calias, x.field, x.title, x.ftype, x.dict, x.orders, x.lo, x.len, x.width, x.ctrl
from (values
    ('FORM_BUDGET_MODE',  'bm', 'BACCOUNT', 'Счет бюджета', 'DICT', 'DICTIONARY_BUDG_ACCOUNT', 1, null::int, null::int, 250, 'column_doc_budg_account'),
    ('FORM_BUDGET_MODE',  'bm', 'BCORR',    'Коррекция',    'DICT', 'DICTIONARY_BUDG_CORR',    2, null, null, 250, 'column_doc_budg_ccorr'),
    ('DOCUMENTS_0401060', 'doc', 'BACCOUNT', 'Счет бюджета', 'TEXT', null, 8, null, 30, 200, null),
    ('DOCUMENTS_0401060', 'doc', 'BCORR',    'Коррекция',    'TEXT', null, 9, null, 30, 100, null),
    ('BASISES',            'basis', 'BNUM',  'Номер',        'TEXT', null, 1, null, 50, 80, null),
    ('BASISES',            'basis', 'BDATE', 'Дата',         'DATE', null, 2, null, null, 100, null),
    ('BASISES',            'basis', 'NAME',  'Основание',    'TEXT', null, 3, null, 254, 300, null),
    ('DOCUMENTS_GOS_NEED', 'basis', 'BNUM',  'Номер',        'TEXT', null, 1, null, 50, 80, null),
    ('DOCUMENTS_GOS_NEED', 'basis', 'BDATE', 'Дата',         'DATE', null, 2, null, null, 100, null),
    ('DOCUMENTS_GOS_NEED', 'basis', 'NAME',  'Основание',    'TEXT', null, 3, null, 254, 300, null),
    ('DOCUMENTS_GOS_NEED', 'spec', 'OPER',       'Операция',        'TEXT', null, 6, null, 20, 70, null),
    ('DOCUMENTS_GOS_NEED', 'spec', 'OPER_SNAME', 'Наименование операции', 'TEXT', null, 7, null, 254, 200, null),
    ('DOCUMENTS_GOS_NEED', 'spec', 'CDEBIT',     'Дебет',           'TEXT', null, 8, null, 30, 90, null),
    ('DOCUMENTS_GOS_NEED', 'spec', 'CCREDIT',    'Кредит',          'TEXT', null, 9, null, 30, 90, null),
    -- доп. реквизиты: колонки грида (журнал) и реквизиты документов (поля формы)
    ('DOCUMENTS_EXTRA_ATTR_EDIT', 'attr', 'PROP',      'Реквизит',            'TEXT', null, 1, 1, 254, 200, null),
    ('DOCUMENTS_EXTRA_ATTR_EDIT', 'attr', 'VALUE',     'Значение',            'TEXT', null, 2, 2, 254, 250, null),
    ('DOCUMENTS_EXTRA_ATTR_EDIT', 'attr', 'NOTE',      'Обоснование',         'TEXT', null, 3, null, 500, 250, null),
    ('DOCUMENTS_EXTRA_ATTR_EDIT', 'attr', 'DATE_PLAN', 'Срок поставки',       'DATE', null, 4, null, null, 100, null),
    ('DOCUMENTS_EXTRA_ATTR_EDIT', 'attr', 'NAZN',      'Назначение платежа',  'TEXT', null, 5, null, 500, 250, null)
) x(code, calias, field, title, ftype, dict, orders, lo, len, width, ctrl);

-- ---------- данные ----------
update dbo.doc_header set baccount = '40201810000000000001', bcorr = '0' where link = 800;

insert into dbo.s_oper_prov (link, oper, oper_sname, cdebit, ccredit, oper_parent, image_id) values
    (900, '100', 'Принятие обязательства',          '050211000', '050212000', null,  1),
    (901, '101', 'Поставка товаров по договору',     '010534000', '030234000', '100', 1),
    (902, '102', 'Оплата поставщику',                '030234000', '020111000', '101', 4),
    (903, '103', 'Возврат аванса',                   '020111000', '020634000', '100', 5);
update dbo.doc_rows set oper = '101', oper_sname = 'Поставка товаров по договору', cdebit = '010534000', ccredit = '030234000'
where link = 820;

insert into dbo.doc_rows (link, link_up, calias, nrow, name, bnum, bdate) values
    (830, 810, 'basis', 0, 'Договор поставки канцтоваров', '15-К', '2024-01-10'),
    (831, 810, 'basis', 1, 'Счет на оплату',               '112',  '2024-01-12');

insert into dbo.adm_sys_events (object, obj_link, date, users, event) values
    (dbo.obj_id('DICTIONARY_OPER_PROV'), 901, '2024-01-05 10:00', 'budget', 'Операция добавлена'),
    (dbo.obj_id('DICTIONARY_OPER_PROV'), 901, '2024-01-09 15:30', 'budget', 'Изменены счета дебета и кредита');

-- ---------- панели ----------
-- журналы: настройка вида документа и итоги по колонкам
insert into dbo.s_menu (menu, place, obj_code, title, plugin, icon, access, obj_parent_code, tool_type, orders)
select d.code, 'list', t.obj_code, t.title, t.plugin, null, 0, null, 'BUTTON', t.orders
from (values ('DOCUMENTS_0401060'), ('DOCUMENTS_GOS_NEED')) d(code)
cross join (values ('BUTTON_SETTINGS', 'Настройка вида документа', 'SmartBudget.Settings',   16),
                   ('BUTTON_TOTAL',    'Итоги по колонкам',        'SmartBudget.CountTotal', 17)) t(obj_code, title, plugin, orders);

-- форма документа: формы, открываемые из документа
insert into dbo.s_menu (menu, place, obj_code, title, plugin, icon, access, obj_parent_code, tool_type, orders) values
    ('DOCUMENTS_0401060',  'edit', 'BUTTON_BUDGET_MODE', 'Счет бюджета',            'SmartBudget.ViewBudgetMode(BACCOUNT,1)', null, 2, null, 'BUTTON', 4),
    ('DOCUMENTS_0401060',  'edit', 'BUTTON_ADD_ATTR',    'Дополнительные реквизиты', 'SmartBudget.AdditionalEntries',          null, 2, null, 'BUTTON', 5),
    ('DOCUMENTS_GOS_NEED', 'edit', 'BUTTON_BK',          'Бюджетная классификация', 'SmartBudget.ShowBK(5,1)',                null, 2, null, 'BUTTON', 4),
    ('DOCUMENTS_GOS_NEED', 'edit', 'BUTTON_BASIS',       'Основания',               'SmartBudget.ViewBasis(3)',               null, 2, null, 'BUTTON', 5),
    ('DOCUMENTS_GOS_NEED', 'edit', 'BUTTON_ADD_ATTR',    'Дополнительные реквизиты', 'SmartBudget.AdditionalEntries',          null, 2, null, 'BUTTON', 6),
    ('DOCUMENTS_GOS_NEED', 'edit', 'POPUP_OPER',         'Операция',                null,                                     null, 0, null, 'POPUP',  7),
    ('DOCUMENTS_GOS_NEED', 'edit', 'BUTTON_OPER_TREE',   'Дерево операций',         'SmartBudget.ViewOperationTree(2,OPER)',  null, 0, 'POPUP_OPER', 'BUTTON', 8),
    ('DOCUMENTS_GOS_NEED', 'edit', 'BUTTON_OPER_CHANGE', 'Выбрать операцию',        'SmartBudget.OperationTreeChange(2,OPER)', null, 2, 'POPUP_OPER', 'BUTTON', 9),
    ('DOCUMENTS_GOS_NEED', 'edit', 'BUTTON_OPER_ALL',    'Выбрать операцию для всех строк', 'SmartBudget.OperationTreeChangeAll(2,OPER)', null, 2, 'POPUP_OPER', 'BUTTON', 10),
    ('DOCUMENTS_GOS_NEED', 'edit', 'BUTTON_OPER_RESET',  'Сбросить операцию',       'SmartBudget.OperationTreeReset(2,OPER)', null, 2, 'POPUP_OPER', 'BUTTON', 11),
    ('DOCUMENTS_GOS_NEED', 'edit', 'BUTTON_OPER_RESET_ALL', 'Сбросить операцию во всех строках', 'SmartBudget.OperationTreeResetAll(2,OPER)', null, 2, 'POPUP_OPER', 'BUTTON', 12);
