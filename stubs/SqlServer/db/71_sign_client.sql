-- Замена SQL Server: ЭЦП на клиенте. Загружается после 70_signatures.sql и 60_documents.sql.
-- 1. Журнал первичных документов (DOCUMENT_MODE_PRIMARY_IMAGE): «Передать на сервер» (FormTransferDocumets подписывает
--    образ после сохранения при настройке SignPrimarySave) и «Подписать (ЭЦП)» (FormCrypto для первичных документов).
-- 2. Журнал автономных (оффлайн) документов DOCUMENTS_AUTONOM_SIGN над sign_autonom: колонки, которые читают плагины
--    (PluginFunctions.cs InitPaths): link (doc_link — его передает SaveAuttonomSign), squery_object (объект для GetSignLevel),
--    sig_count, sig_names, status, date, date_exec, doc_name, name_bp, file_name (путь к файлу у клиента).
--    exec GET_DOC_LIST отдает для этого вида строки sign_autonom, для остальных — как прежде (get_doc_list_nosign).
set search_path = dbo, public;

insert into dbo.s_menu (menu, place, obj_code, title, plugin, icon, access, obj_parent_code, tool_type, orders) values
    ('DOCUMENT_MODE_PRIMARY_IMAGE', 'list', 'BUTTON_TRANSFER', 'Передать на сервер', 'SmartBudget.TransferToServer',  null, 2, null, 'BUTTON', 4),
    ('DOCUMENT_MODE_PRIMARY_IMAGE', 'list', 'BUTTON_SIGN',     'Подписать (ЭЦП)',    'SmartBudget.SignDocumentList', null, 0, null, 'BUTTON', 5);

-- ---------- автономные документы ----------
alter table dbo.sign_autonom add column squery_object varchar(100), add column doc_name varchar(254),
                             add column name_bp varchar(254), add column date_exec date;

insert into dbo.s_objects (code, name, class) values
    ('DOCUMENTS_AUTONOM_SIGN', 'Автономные документы (ЭЦП)', dbo.obj_id('DOCUMENT_CLASS')),
    ('AUTONOM_0401002',        'Автономная заявка на кассовый расход', dbo.obj_id('NASTR_CLASS'));

insert into dbo.object_var_values (link_up, property, users, value)
select dbo.obj_id('DOCUMENTS_AUTONOM_SIGN'), dbo.obj_id(p.prop), null, p.value
from (values ('CLOSE_CODE', 'LINK'), ('OPEN_CODE', 'DOC_NAME'), ('OBJECT_ACCESS', '1')) p(prop, value);

insert into dbo.doc_aliases (object, calias, orders, name, multirow, required, storage) values
    (dbo.obj_id('DOCUMENTS_AUTONOM_SIGN'), 'doc', 1, 'Автономный документ', 0, 0, 'sign_autonom');

insert into dbo.doc_fields (object, calias, field, title, ftype, dict, orders, list_orders, select_orders, required, read_only, len, prec, width, def_value)
select dbo.obj_id('DOCUMENTS_AUTONOM_SIGN'), 'doc', x.field, x.title, x.ftype, null, x.o, x.o, null, 0, 1, x.len, x.prec, x.width, null
from (values
    ('SQUERY_OBJECT', 'Вид',                    'TEXT',   1, 100, null, 120),
    ('SIG_COUNT',     'Уровень подписи',        'NUMBER', 2, null, 0,   80),
    ('SIG_NAMES',     'Сертификаты',            'TEXT',   3, 254, null, 150),
    ('STATUS',        'Состояние',              'TEXT',   4, 254, null, 150),
    ('DATE',          'Дата',                   'DATE',   5, null, null, 90),
    ('DATE_EXEC',     'Дата выгрузки',          'DATE',   6, null, null, 90),
    ('DOC_NAME',      'Наименование',           'TEXT',   7, 254, null, 200),
    ('NAME_BP',       'Бюджетополучатель',      'TEXT',   8, 254, null, 200),
    ('FILE_NAME',     'Файл',                   'TEXT',   9, 1000, null, 300)
) x(field, title, ftype, o, len, prec, width);

insert into dbo.gate (link_up, name, object, orders)
select g.link, 'Автономные документы (ЭЦП)', dbo.obj_id('DOCUMENTS_AUTONOM_SIGN'), 4 from dbo.gate g where g.name = 'Документы';

-- Заявки — две подписи (руководитель и бухгалтер)
insert into dbo.sign_levels (object, max_level) values ('AUTONOM_0401002', 2);

insert into dbo.s_menu (menu, place, obj_code, title, plugin, icon, access, obj_parent_code, tool_type, orders)
select 'DOCUMENTS_AUTONOM_SIGN', 'list', t.code, t.title, t.plugin, null, 0, null, 'BUTTON', t.o
from (values
    ('BUTTON_VIEW_OFFLINE',   'Просмотр файла',    'SmartBudget.ViewOfflineDoc',      1),
    ('BUTTON_SIGN_OFFLINE',   'Подписать (ЭЦП)',   'SmartBudget.SignOfflineDoc',      2),
    ('BUTTON_CHECK_OFFLINE',  'Проверить подписи', 'SmartBudget.CheckOfflineDocSign', 3),
    ('BUTTON_UNSIGN_OFFLINE', 'Снять подпись',     'SmartBudget.UnsignOfflineDoc',    4),
    ('BUTTON_LAST_OFFLINE',   'Последний протокол','SmartBudget.LastOfflineDocSign',  5),
    ('BUTTON_REFRESH',        'Обновить список',   'SmartBudget.GetServerDocumentsList', 6)
) t(code, title, plugin, o);

alter function dbo.get_doc_list(int, varchar, varchar) rename to get_doc_list_nosign;

create function dbo.get_doc_list(nlinknavigator int default null, cobjcode varchar default null, cfields varchar default null)
returns refcursor language plpgsql as $$
declare c refcursor;
begin
    if coalesce((select g.object from dbo.gate g where g.link = nlinknavigator), dbo.obj_id(cobjcode)) is distinct from dbo.obj_id('DOCUMENTS_AUTONOM_SIGN') then
        return dbo.get_doc_list_nosign(nlinknavigator, cobjcode, cfields);
    end if;
    open c for
        select a.doc_link as "LINK", cast(a.squery_object as varchar(100)) as "SQUERY_OBJECT", cast(a.sig_count as numeric(18,0)) as "SIG_COUNT",
               cast(a.sig_names as varchar(254)) as "SIG_NAMES", cast(a.status as varchar(254)) as "STATUS", cast(a.date as timestamp) as "DATE",
               cast(a.date_exec as timestamp) as "DATE_EXEC", cast(a.doc_name as varchar(254)) as "DOC_NAME",
               cast(a.name_bp as varchar(254)) as "NAME_BP", cast(a.file_name as varchar(1000)) as "FILE_NAME",
               cast(a.status as varchar(100)) as "CANALITIC"
        from dbo.sign_autonom a order by a.date desc, a.doc_link desc;
    return c;
end $$;
